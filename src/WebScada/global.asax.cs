/*
 * Holds application-wide hooks and helpers shared by the pages and handlers. Application_Start
 * initializes the shared Env before requests use Env.Current, and Application_End deinitializes
 * it. NeedLogin mirrors the Login setting, and IsMoblie picks the mobile or desktop login page
 * from a user-agent string.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace WebScada
{
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Read from the application-scoped settings on every call, so it always reflects the
        /// configured Login value.
        /// </summary>
        public static bool NeedLogin
        {
            get
            {
                return Properties.Settings.Default.Login;
            }
        }
        /// <summary>
        /// True when the Login setting is off or the session has logged in through login.ashx;
        /// the handlers answer no tag data and take no command otherwise.
        /// </summary>
        public static bool LoggedIn(HttpContext context)
        {
            return !NeedLogin || context.Session["user"] != null;
        }

        protected void Application_Start(object sender, EventArgs e)
        {
            lock (this)
            {
                Env.Initialize();
            }
        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {
        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {
            lock (this)
            {
                Env.Deinitialize();
            }

        }
        
        public static bool IsMoblie(string str)
        {
            // A null user agent is treated as empty, and an empty one counts as mobile.
            string userAgent = (str ?? "").ToLower().Trim();
            // Each key is a plain substring test on the lower-cased agent, so a key found
            // anywhere, even inside a longer word, returns true; for example, an agent containing
            // Android matches android.
            if (userAgent == "" || userAgent.IndexOf("mobile") != -1 || userAgent.IndexOf("mobi") != -1
                || userAgent.IndexOf("nokia") != -1 || userAgent.IndexOf("samsung") != -1
                || userAgent.IndexOf("sonyericsson") != -1 || userAgent.IndexOf("mot") != -1
                || userAgent.IndexOf("blackberry") != -1 || userAgent.IndexOf("lg") != -1
                || userAgent.IndexOf("htc") != -1 || userAgent.IndexOf("j2me") != -1
                || userAgent.IndexOf("ucweb") != -1 || userAgent.IndexOf("opera mini") != -1
                || userAgent.IndexOf("mobi") != -1 || userAgent.IndexOf("android") != -1
                || userAgent.IndexOf("iphone") != -1)
            {
                //终端可能是移动设备
                return true;
            }

            return false;
        }
    }
}
