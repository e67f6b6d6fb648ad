/*
 * HTTP handler that adds or removes followed stations for the signed-in user. It reads the user ID
 * from the forms-auth ticket, picks the operation from the action request header and answers with
 * a plain-text status. Every path, including early returns and exceptions, ends in the finally
 * block that writes msg.
 */
using System;
using System.Web;
using System.Web.Security;
using webSCADA.DAL;

namespace webSCADA.CommonPage.Handler
{
    public class ConcernedStation : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string msg = string.Empty;

            try
            {
                string authCookieName = FormsAuthentication.FormsCookieName;
                HttpCookie authCookie = context.Request.Cookies[authCookieName];
                if (authCookie == null)
                {
                    msg = "authCookie是NULL错误";
                    // Returning inside try still runs finally, so the client receives this
                    // message.
                    return;
                }
                FormsAuthenticationTicket authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                if (authTicket == null)
                {
                    msg = "authTicket是NULL错误";
                    return;
                }
                string userData = authTicket.UserData;

                // The first NUL-separated part of UserData must be the numeric user ID, or
                // int.Parse throws and its message is returned.
                string[] datas = userData.Split('\0');
                int userID = int.Parse(datas[0]);

                AllowedAction act;
                //【1】：取出头部action值向服务端查询数据
                if (Enum.TryParse(context.Request.Headers.Get("action"), out act))
                {
                    switch (act)
                    {
                        case AllowedAction.Append:
                            msg = Append(userID, context);
                            break;
                        case AllowedAction.Delete:
                            msg = Delete(userID, context);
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
            Append = 0,
            Delete = 1,
        }


        /// <summary>
        /// Removes the single station named by the stationSN form field; the DAL result picks the
        /// success or failure text.
        /// </summary>
        private static string Delete(int userID, HttpContext context)
        {
            int stationSN;
            string str = context.Request.Form.Get("stationSN");
            if (!int.TryParse(str, out stationSN))
                return "stationSN必须是整数";

            return webSCADA.DAL.ConcernedStation.Delete(userID, stationSN) ? "操作成功" : "操作失败";
        }
        /// <summary>
        /// Checks that data is a comma list of integers, then passes the raw string unchanged to
        /// ConcernedStation.Toggle.
        /// </summary>
        private static string Append(int userID, HttpContext context)
        {
            string data = context.Request.Form.Get("data");
            if (string.IsNullOrWhiteSpace(data))
                return "参数data不能是NULL或空字符串";

            string[] stationSNs = data.Split(',');
            // Example: 3,7 passes, while 3,,7 fails because the empty entry does not parse.
            if (!Array.TrueForAll(stationSNs, x =>
            {
                int stationSN;
                return int.TryParse(x, out stationSN);
            }))
            {
                return "data中的每个值都必须是整数";
            }

            return webSCADA.DAL.ConcernedStation.Toggle(data, userID) ? "操作成功" : "操作失败,没有站点被新增到关注站点";
        }

        public bool IsReusable
        {
            get
            {
                // false makes ASP.NET create a new handler instance for each request.
                return false;
            }
        }
    }
}
