/*
 * Creates, renames or deletes districts from posted form fields, choosing the operation by the
 * action request header. Each operation checks its fields and returns the first failure text, or
 * else a result text from the data layer. ProcessRequest writes that text as plain text, and
 * exceptions are reported by their message.
 */
using System;
using System.Web;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage.Handler
{
    /// <summary>
    /// 分区管理
    /// </summary>
    public class District : IHttpHandler
    {
        private enum AllowedAction : byte
        {
            Create,
            Update,
            Delete
        }

        /// <summary>
        /// 创建、更新、删除 分区
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            string message = string.Empty;
            try
            {
                AllowedAction action;
                // Unrecognised header values get the refusal text. Numeric text for an undefined
                // member parses but matches no case, so the reply is empty.
                if (Enum.TryParse<AllowedAction>(context.Request.Headers.Get("action"), out action))
                {
                    switch (action)
                    {
                        case AllowedAction.Create:
                            message = Create(context, action);
                            break;
                        case AllowedAction.Update:
                            message = Update(context, action);
                            break;
                        case AllowedAction.Delete:
                            message = Delete(context);
                            break;
                    }
                }
                else
                {
                    message = "请求被拒绝";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                //返回用户数据
                context.Response.ContentType = "text/plain;charset=utf-8";
                context.Response.Write(message);
            }
        }

        private static string Create(HttpContext context, AllowedAction action)
        {
            #region validate
            string districtName = context.Request.Form.Get("DistrictName");
            if (string.IsNullOrWhiteSpace(districtName))
                return "分区名称必须填写";

            int parent;
            // The parent must be given as an integer; whether it exists is not checked here.
            if (!Int32.TryParse(context.Request.Form.Get("ParentDistrictID"), out parent))
                return "父分区不是一个整数类型";
            #endregion

            // Whatever District.Create returns is converted with ToString and sent back as the
            // reply.
            return DAL.District.Create(districtName, parent).ToString();
        }

        private static string Update(HttpContext context, AllowedAction action)
        {
            #region validate
            int id;
            if (!Int32.TryParse(context.Request.Form.Get("DistrictID"), out id))
                return "更新时主键错误";

            string name = context.Request.Form.Get("DistrictName");
            // Whitespace-only names are rejected the same way as missing ones.
            if (string.IsNullOrWhiteSpace(name))
                return "更新时分区名称必须填写";
            #endregion

            // Only the name is passed to Update, so the parent cannot change through this action.
            return DAL.District.Update(id, name) ? "更新成功" : "更新失败";
        }

        private static string Delete(HttpContext context)
        {
            #region validate
            int id;
            if (!Int32.TryParse(context.Request.Form.Get("DistrictID"), out id))
                return "删除分区时主键错误";
            #endregion

            // Item2 of the tuple returned by District.Delete is sent back as the reply.
            return DAL.District.Delete(id).Item2;
        }

        /// <summary>
        /// 是否可重用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
