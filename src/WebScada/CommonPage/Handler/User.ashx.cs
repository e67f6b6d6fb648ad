/*
 * Handler for account actions selected by the action header, of which ChangePassword is the only
 * one. Its plain-text reply always comes from the finally block, whether the action succeeded, was
 * refused or threw.
 */
using System;
using System.Web;
using System.Web.Security;
using webSCADA.DAL;

namespace webSCADA.CommonPage.Handler
{
    public class User : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string msg = string.Empty;

            try
            {
                AllowedAction act;
                //【1】：取出头部action值向服务端查询数据
                if (Enum.TryParse(context.Request.Headers.Get("action"), out act))
                {
                    switch (act)
                    {
                        case AllowedAction.ChangePassword:
                            msg = ChangePassword(context);
                            break;
                    }
                }
                else
                {
                    msg = "请求被拒绝";
                }
            }
            catch (Exception ex)
            {
                msg = ex.Message;
            }
            finally
            {
                context.Response.ContentType = "text/plain;charset=utf-8";
                context.Response.Write(msg);
            }

        }
        /// <summary>
        /// 允许改变的操作类型
        /// </summary>
        enum AllowedAction : byte
        {
            ChangePassword = 0
        }



        /// <summary>
        /// Both passwords must be present and match DAL.User.Pattern before the DAL call, which
        /// receives the authenticated user's name from context.User. The text in the result's
        /// second item is returned whether or not the change succeeded.
        /// </summary>
        private static string ChangePassword(HttpContext context)
        {
            string password = context.Request.Form.Get("Password");
            string newPassword = context.Request.Form.Get("NewPassword");
            if (string.IsNullOrWhiteSpace(password) || string.IsNullOrWhiteSpace(newPassword))
                return "所有项目都必须填写";

            if (!webSCADA.DAL.User.Pattern.IsMatch(password))
                return string.Format("旧密码{0}", webSCADA.DAL.User.PatternInfo);

            if (!webSCADA.DAL.User.Pattern.IsMatch(newPassword))
                return string.Format("新密码{0}", webSCADA.DAL.User.PatternInfo);

            var result = webSCADA.DAL.User.ChangePassword(context.User.Identity.Name, password, newPassword);
            return result.Item2;
        }

        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
