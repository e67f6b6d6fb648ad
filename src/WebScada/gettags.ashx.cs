/*
 * Lists the channels whose data type passes BaseChannel.CanStore, as JSON {total, rows, login}. t
 * holds the full id, and v holds the description, or the full id when the description is empty.
 * Unlike the history list, this filter checks the channel's type, not its store flag. A session
 * that is not logged in gets an empty list and login "0", and exceptions return status 500 and
 * close the connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace WebScada
{
    /// <summary>
    /// 返回变量名称列表
    /// </summary>
    public class gettags : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// The public fields become the JSON keys total, rows and login; login is sent as the
        /// string "1" or "0", not as a number.
        /// </summary>
        class TagsTable
        {
            public int total = 0;
            public Tag[] rows = null;
            public string login = "1";
        }

        class Tag
        {
            public string v;
            public string t;
        }
        public void ProcessRequest(HttpContext context)
        {
           
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                BaseChannel[] channels = Global.LoggedIn(context) ? Env.Current.Channels : new BaseChannel[0];
                TagsTable result = new TagsTable();
                result.login = Global.LoggedIn(context) ? "1" : "0";
                List<Tag> st = new List<Tag>();
                foreach (BaseChannel channel in channels)
                {
                    if (BaseChannel.CanStore(channel.Type))
                    {
                        Tag tags = new Tag();
                        tags.t = channel.FullId;
                        // Only an exactly empty description falls back to the id, so a description
                        // made of spaces is sent as it is.
                        if (channel.Description == "")
                        {
                            tags.v = channel.FullId;
                        }
                        else
                        {
                            tags.v = channel.Description;
                        }
                        st.Add(tags);
                    }
                }
                result.total = st.Count;
                result.rows = st.ToArray();
                JavaScriptSerializer serialize = new JavaScriptSerializer();
                string json = serialize.Serialize(result);
                context.Response.Write(json);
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
