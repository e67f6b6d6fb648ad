/*
 * Returns the current alarm list as JSON from the alarm manager, and can acknowledge one alarm
 * first. A logged-in session may post ack with an alarm id, while area and count select what
 * GetAlarms returns, defaulting to 0 and 5. A session that is not logged in gets an empty 200
 * response, and exceptions give status 500.
 */
using System.Web;

namespace WebScada
{
    /// <summary>
    /// 返回实时报警数据
    /// </summary>
    public class getrealalarms : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                bool loggedIn = Global.LoggedIn(context);
                if (context.Request.Form["ack"] != null && loggedIn)
                {
                    //确认一条报警
                    int id = -1;
                    // TryParse leaves 0 on failure, and 0 is a valid id, so the value is reset to
                    // -1 to skip the acknowledgement.
                    if (!int.TryParse(context.Request.Form["ack"], out id)) id = -1;
                    if (id >= 0)
                    {
                        Env.Current.AlarmManager.Ack(id);
                    }
                }

                int area = 0;
                if (context.Request.Form["area"] != null)
                {
                    // A failed parse writes 0 here, which matches the default; a failed count
                    // parse also gives 0, not 5.
                    int.TryParse(context.Request.Form["area"], out area);
                }

                int count = 5;
                if (context.Request.Form["count"] != null)
                {
                    int.TryParse(context.Request.Form["count"], out count);
                }

                //获取所有的报警
                if (Env.Current != null && loggedIn)
                {
                    string result = Env.Current.AlarmManager.GetAlarms(count, area);
                    context.Response.Write(result);
                }
            }
            catch
            {
                context.Response.StatusCode = 500;
                context.Response.Close();
            }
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
