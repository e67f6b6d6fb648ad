/*
 * Returns the current values of a comma-separated tag list, read from the form on POST or the
 * query string on GET, as JSON {total, rows, login, time}. The names username and system.username
 * are answered from the session user instead of a channel. Other names go through GetChannel, and
 * names it cannot resolve are dropped. A missing list gets a fixed empty reply, and a session that
 * is not logged in gets no rows and login "0".
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Collections.Generic;

namespace WebScada
{
    /// <summary>
    /// 请求变量的所有值
    /// </summary>
    public class getvalues : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                string strChannel = "";
                if (context.Request.HttpMethod == "POST")
                {
                    strChannel = context.Request.Form["tags"];
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    strChannel = context.Request.QueryString["tags"];
                }
                
                if (!string.IsNullOrEmpty(strChannel))
                {
                    bool loggedIn = Global.LoggedIn(context);
                    // An empty array instead of the split names lets a session that is not logged
                    // in follow the same serialization path with zero rows.
                    string[] channels = loggedIn ? strChannel.Split(',') : new string[0];//分割成数组
                    TagsTable result = new TagsTable();
                    List<TagValue> st = new List<TagValue>();
                    result.time =  DateTime.Now.ToString("yyyy-M-d HH:m:s");
                    foreach (string t in channels)
                    {
                        // The user pseudo tag is matched regardless of case, and its id echoes the
                        // form asked for: a name with a dot becomes system.username, otherwise
                        // username.
                        if (t.Equals("username", StringComparison.OrdinalIgnoreCase)
                            || t.Equals("system.username", StringComparison.OrdinalIgnoreCase))
                        {
                            TagValue value = new TagValue();
                            if (context.Session["user"] != null)
                            {
                                // The session holds the name that the login handler stored; with
                                // no session user the value is an empty string.
                                value.value = context.Session["user"].ToString();
                            }
                            else
                            {
                                value.value = "";
                            }
                            value.time = DateTime.Now.ToString("yyyy-M-d HH:m:s");
                            if (t.Contains('.'))
                            {
                                value.id = "system.username";
                            }
                            else
                            {
                                value.id = "username";
                            }

                            value.unit = "";
                            value.desc = "";
                            // The pseudo tag is always reported as a Good String with no alarm,
                            // unit or description.
                            value.status = (int)ChannelStatusFlags.Good;
                            value.type = "String";
                            value.alarm = 0;
                            st.Add(value);
                        }
                        else
                        {
                            //返回唯一的通道
                            BaseChannel channel = Env.Current.GetChannel(t);

                            // A name that GetChannel cannot resolve adds no row, so total can be
                            // smaller than the number of names requested, unlike the real-data
                            // handler, which keeps a placeholder.
                            if (channel != null)//存在的通道
                            {
                                TagValue tag = new TagValue();
                                if (channel.Type == typeof(Single))
                                {
                                    tag.value = channel.strValue;
                                }
                                else if (channel.Type == typeof(Double))
                                {
                                    tag.value = channel.strValue;
                                }
                                else
                                {
                                    tag.value = channel.Value.ToString();
                                }
                                //变量更新时间
                                if (channel.ModifyTime > DateTime.MinValue)
                                {
                                    // Minutes and seconds are left unpadded here, unlike the table
                                    // handler; when ModifyTime equals DateTime.MinValue, time
                                    // keeps its default.
                                    tag.time = channel.ModifyTime.ToString("yyyy-M-d HH:m:s");
                                }
                                // A dotted request gets the lower-cased full id back, and a bare
                                // name gets the lower-cased channel name, as in the real-data
                                // handler.
                                if (t.Contains("."))
                                {
                                    tag.id = channel.FullId.ToLower();
                                }
                                else
                                {
                                    tag.id = channel.Name.ToLower();
                                }
                                tag.unit = channel.Unit;//变量单位
                                tag.desc = channel.Description;//变量描述
                                tag.status = (int)channel.StatusFlags;//变量状态
                                tag.type = channel.Type.Name;//数据类型
                                tag.alarm = channel.AlarmState;//报警
                                st.Add(tag);
                            }

                        }
                    }
                    result.login = loggedIn ? "1" : "0";
                    result.rows = st.ToArray();
                    result.total = st.Count;
                    JavaScriptSerializer serialize = new JavaScriptSerializer();
                    string json = serialize.Serialize(result);
                    context.Response.Write(json);
                }
                else
                {
                    // This reply is built by hand; formatting with 0 and an empty string gives
                    // {"total":0,"rows":[],"login":"1"}, which has no time field and makes no
                    // login check.
                    string strcontent = "\"total\":{0},\"rows\":[{1}],\"login\":\"1\"";
                    string result = "{" + string.Format(strcontent, 0, "") + "}";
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
