/*
 * Checks a user name and password, taken from the form on POST or the query string on GET, against
 * the user manager, and answers {"login":1} on success or {"login":0} otherwise. On success it
 * stores the user name in the session, where the other pages and handlers look for it, and sets
 * the session timeout to 60 minutes.
 */
using System.Web;

namespace WebScada
{
    /// <summary>
    /// 登录
    /// </summary>
    public class login : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            string userName = "";
            string userPassword = "";
            if(context.Request.RequestType == "POST")
            {
                userName = context.Request.Form["user"];
                userPassword = context.Request.Form["pwd"];
            }
            else if(context.Request.RequestType == "GET")
            {
                userName = context.Request.QueryString["user"];
                userPassword = context.Request.QueryString["pwd"];
            }
            // Both fields must be non-empty. A missing field, any other request method or a null
            // Env.Current all answer login 0 and leave the session unchanged.
            if ( !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(userPassword))
            {
                string result = "{\"login\":0}";
                if (Env.Current != null)
                {
                    if (Env.Current.UserManager.DoLogin(userName, userPassword) != null)
                    {
                        result = "{\"login\":1}";
                        context.Session.Timeout = 60;
                        context.Session["user"] = userName;
                    }
                }
                context.Response.Write(result);
                
            }
            else//错误请求
            {
                string result = "{\"login\":0}";
                context.Response.Write(result);
            }
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
