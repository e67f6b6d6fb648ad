/*
 * Serves user create, update and delete requests as plain text: the action header picks the
 * operation, form fields carry the data, and Put or Delete return a message that ProcessRequest
 * writes back. Validation failures, DAL results and exception messages all reach the client the
 * same way, as the response body.
 */
using System;
using System.Web;
using webSCADA.BLL;

namespace webSCADA.ProtectedPage.Handler
{
    /// <summary>
    /// 处理用户请求
    /// </summary>
    public class User : IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            string result = string.Empty;
            try
            {
                AllowedAction action;
                // Enum.TryParse is case-sensitive here and also accepts numbers, so "Delete" and
                // "2" both delete while "delete" is refused; a number such as "7" parses but
                // matches no case, leaving the body empty.
                if (Enum.TryParse<AllowedAction>(context.Request.Headers.Get("action"), out action))
                {
                    switch (action)
                    {
                        case AllowedAction.Create:
                        case AllowedAction.Update:
                            result = Put(context, action); break;
                        case AllowedAction.Delete:
                            result = Delete(context); break;
                    }
                }
                else
                {
                    result = "请求被拒绝";
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported by their message rather than propagated, so the finally
                // block still writes a response.
                result = ex.Message;
            }
            finally
            {
                context.Response.ContentType = "text/plain;charset=utf-8";
                context.Response.Write(result);
            }
        }

        /// <summary>
        /// 允许的操作
        /// </summary>
        private enum AllowedAction : byte
        {
            /// <summary>
            /// 创建新用户
            /// </summary>
            Create = 0,
            /// <summary>
            /// 更新用户资料
            /// </summary>
            Update = 1,
            /// <summary>
            /// 删除用户
            /// </summary>
            Delete = 2,
        }

        /// <summary>
        /// Checks run in order and return the first failing message; the DAL is called only after
        /// every check passes.
        /// </summary>
        private static string Put(HttpContext context, AllowedAction action)
        {
            string Name = context.Request.Form.Get("Name");
            if (string.IsNullOrWhiteSpace(Name)) return "姓名必须填写";
            string Role = context.Request.Form.Get("Role");
            if (string.IsNullOrWhiteSpace(Role)) return "必须选择一个角色";
            // The role must be a key of Common.Roles, the same set the user edit page binds to its
            // select.
            if (!Common.Roles.ContainsKey(Role)) return "角色不在允许的范围内";
            DAL.User model = new DAL.User() { Name = Name, Role = Role };
            string Password = context.Request.Form.Get("Password");
            if (action == AllowedAction.Create)
            {
                if (string.IsNullOrWhiteSpace(Password)) return "密码必须填写";
                if (!DAL.User.Pattern.IsMatch(Password)) return string.Format("密码{0}", DAL.User.PatternInfo);
                string LoginName = context.Request.Form.Get("LoginName");
                if (string.IsNullOrWhiteSpace(LoginName)) return "帐号必须填写";
                if (!DAL.User.Pattern.IsMatch(LoginName)) return string.Format("帐号{0}", DAL.User.PatternInfo);
                model.LoginName = LoginName;
                model.Password = Password;
            }
            else if (action == AllowedAction.Update)
            {
                // A blank password becomes null, matching the edit page's hint to leave the field
                // empty when not changing it.
                if (string.IsNullOrWhiteSpace(Password)) model.Password = null;
                else
                {
                    if (!DAL.User.Pattern.IsMatch(Password)) return string.Format("密码{0}", DAL.User.PatternInfo);
                    model.Password = Password;
                }
                int UserID;
                if (!int.TryParse(context.Request.Form.Get("UserID"), out UserID)) return "修改用户资料时主键错误";
                model.UserID = UserID;
            }

            // Parses as Create ? Item2 : (Update() ? success : failure); Create's tuple carries
            // its own message, while Update's bool is mapped to one.
            return action == AllowedAction.Create ? model.Create().Item2 : model.Update() ? "修改成功" : "修改失败";
        }

        private static string Delete(HttpContext context)
        {
            int UserID;
            if (!int.TryParse(context.Request.Form.Get("UserID"), out UserID)) return "删除用户时主键错误";
            return DAL.User.Delete(UserID) ? "删除成功" : "删除失败";
        }

        public bool IsReusable { get { return false; } }
    }
}
