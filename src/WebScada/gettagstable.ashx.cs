/*
 * Serves one page of the full channel table as JSON {total, rows, login} for a paged grid. page
 * and rows come from the query string on GET and from the form otherwise, defaulting to 1 and 20,
 * and the page is clamped into the valid range. Each row carries id, unit, formatted value, update
 * time, type name, description, status and alarm. total counts all channels, not the rows sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace WebScada
{
    /// <summary>
    /// 返回变量数据表
    /// </summary>
    public class gettagstable : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            try
            {
                BaseChannel[] channels = Global.LoggedIn(context) ? Env.Current.Channels : new BaseChannel[0];
                string strValue = ""; //变量值
                string strTime = "";//变量时间

                int page = 1;
                int rows = 20;
                if (context.Request.HttpMethod == "GET")
                {
                    if (context.Request.QueryString["page"] != null)
                    {
                        int.TryParse(context.Request.QueryString["page"],out page);
                    }
                    if (context.Request.QueryString["rows"] != null)
                    {
                        int.TryParse(context.Request.QueryString["rows"], out rows);
                    }
                }
                else
                {
                    if (context.Request.Form["page"] != null)
                    {
                        int.TryParse(context.Request.Form["page"], out page);
                    }
                    if (context.Request.Form["rows"] != null)
                    {
                        int.TryParse(context.Request.Form["rows"], out rows);
                    }
                }

                // Zero or negative row counts, including a failed parse that leaves 0, fall back
                // to 20, which also keeps the division below from dividing by zero.
                if (rows < 1)
                {
                    rows = 20;
                }

                TagsTable result = new TagsTable();
                result.login = Global.LoggedIn(context) ? "1" : "0";
                List<TagValue> st = new List<TagValue>();
                if (channels.Length > 0)
                {
                    int start = 0;//开始的分页 
                    // DivRem returns the number of whole pages and puts the remainder in start,
                    // and a partial last page adds one. For example, 45 channels at 20 rows give 2
                    // remainder 5, so endpage is 3.
                    int endpage = Math.DivRem(channels.Length, rows,out start);
                    if (start > 0)
                    {
                        endpage += 1;
                    }

                    // A page past the end shows the last page and a page below 1 shows the first;
                    // for example, page 9 in the 45-channel case starts at index 40 and shows
                    // channels 40 to 44.
                    if (page > endpage)
                    {
                        page = endpage;
                    }

                    if (page < 1)
                    {
                        page = 1;
                    }

                    int showpage = (page - 1) * rows;
                    for (int i = showpage; i < channels.Length; i++)
                    {
                        BaseChannel channel = channels[i];
                        //当前值
                        if (channel.Type == typeof(Single))
                        {
                            strValue = channel.strValue;
                        }
                        else if (channel.Type == typeof(Double))
                        {
                            strValue = channel.strValue;
                        }
                        else
                        {
                            strValue = channel.Value.ToString();
                        }

                        //变量更新时间
                        strTime = "";
                        if (channel.ModifyTime > DateTime.MinValue)
                        {
                            strTime = channel.ModifyTime.ToString("yyyy-M-d HH:mm:ss");
                        }

                        TagValue tag = new TagValue()
                        {
                            id = channel.FullId,
                            unit = channel.Unit,
                            value = strValue,
                            time = strTime,
                            type = channel.Type.Name,
                            desc = channel.Description,
                            status = (int)channel.StatusFlags,
                            alarm = channel.AlarmState
                        };
                        st.Add(tag);

                        // The loop stops once a full page is collected; on the last page it ends
                        // sooner when it reaches the end of the array.
                        if (st.Count >= rows)
                        {
                            break;
                        }
                    }
                }
                result.total = channels.Length;
                result.rows = st.ToArray();
                JavaScriptSerializer serialize = new JavaScriptSerializer();
                string json = serialize.Serialize(result);
                context.Response.Write(json);
            }
            catch
            {
                context.Response.StatusCode = 500;
            }
        }

        public bool IsReusable
        {
            get
            {
                // The handler keeps no state in fields, so the runtime may reuse one instance for
                // several requests.
                return true;
            }
        }
    }
}
