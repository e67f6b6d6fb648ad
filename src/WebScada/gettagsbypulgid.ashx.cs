/*
 * Returns the full ids of every channel whose PlugId matches the plugid parameter, as JSON {count,
 * names}. The id comes from the form on POST or the query string on GET, and with no id nothing is
 * written. A session that is not logged in gets count 0 and an empty names array, since this reply
 * has no login field. Exceptions return status 500 with the connection closed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;

namespace WebScada
{
    /// <summary>
    /// 返回指定插件的变量名称列表
    /// </summary>
    public class gettagsbypulgid : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// count always equals the length of names, because both are set from the same list.
        /// </summary>
        private class TagNames
        {
            public int count;
            public string[] names;
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                string plugid = "";
                if (context.Request.HttpMethod == "POST")
                {
                    plugid = context.Request.Form["plugid"];
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    plugid = context.Request.QueryString["plugid"];
                }

                if (!string.IsNullOrEmpty(plugid))
                {
                    TagNames result = new TagNames();
                    List<string> names = new List<string>();
                    BaseChannel[] channels = Global.LoggedIn(context) ? Env.Current.Channels : new BaseChannel[0];
                    foreach (BaseChannel channel in channels)
                    {
                        // The comparison is ordinal and ignores case, so a request for "Dev"
                        // matches a channel whose PlugId is "dev".
                        if (channel.PlugId.Equals(plugid, StringComparison.OrdinalIgnoreCase))
                        {
                            names.Add(channel.FullId);
                        }
                    }
                    result.count = names.Count;
                    result.names = names.ToArray();
                    JavaScriptSerializer serialize = new JavaScriptSerializer();
                    string json = serialize.Serialize(result);
                    context.Response.Write(json);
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
