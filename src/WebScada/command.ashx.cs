/*
 * Applies one posted command to a tag through Env.Current: writetag writes the value, addtagvalue
 * adds it, toogletag toggles the tag. It acts only when command and tagname are non-empty and the
 * session passes LoggedIn, and it always answers the JSON object {"result":0}.
 */
using System.Web.Script.Serialization;
using System.Web;

namespace WebScada
{
    /// <summary>
    ///用于处理接收命令的情况
    ///写值,添加值,切换值
    /// </summary>
    public class command:IHttpHandler,System.Web.SessionState.IRequiresSessionState
    {
        private class state
        {
            /// <summary>
            /// Nothing changes this field, so every reply reads result 0, whether the command ran,
            /// was unknown or was refused.
            /// </summary>
            public int result=0;
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentType = "application/json";
            string command = context.Request.Form["command"];
            //变量名称
            string tagname = context.Request.Form["tagname"];
            //变量值
            string value = context.Request.Form["value"];//提交值
            state s = new state();

            if (!string.IsNullOrEmpty(command) && !string.IsNullOrEmpty(tagname) && Global.LoggedIn(context))
            {
                // Command names are compared case-sensitively, and any other name falls through
                // without changing anything; value may be absent from the form and is passed on as
                // it arrives.
                if (command == "writetag")//写值
                {
                    Env.Current.SetTagValue(tagname, value);
                }
                else if (command == "addtagvalue")//添加值
                {
                    Env.Current.AddTagValue(tagname, value);
                }
                else if (command == "toogletag")//切换值
                {
                    Env.Current.ToogleTagValue(tagname);
                }
            }
            
            //返回结果
            JavaScriptSerializer serialize = new JavaScriptSerializer();
            string result = serialize.Serialize(s);
            context.Response.Write(result);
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
