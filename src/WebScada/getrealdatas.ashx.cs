/*
 * Returns live values for a comma-separated tag list, read from the tags form field on POST or
 * from the query string on GET. For each name it looks up the channel and appends its name, value,
 * status flags, alarm state, range and unit to parallel lists, so index i in every list describes
 * the i-th requested tag. A session that is not logged in gets login 0 and empty lists. With no
 * tags nothing is written, and exceptions give status 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace WebScada
{
    /// <summary>
    /// 返回数据
    /// </summary>
    public class getrealdatas : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// The serializer writes these fields directly. time is set when the object is created, as
        /// year-month-day and hour:minute:second with single-digit minutes and seconds left
        /// unpadded.
        /// </summary>
        private class TrendData
        {
            public int login = 1;
            public string time = DateTime.Now.ToString("yyyy-M-d HH:m:s");
            public List<string> names = new List<string>();
            public List<double> values = new List<double>();
            public List<double> rangeMin = new List<double>();
            public List<double> rangeMax = new List<double>();
            public List<int> status = new List<int>();
            public List<int> alarms = new List<int>();
            public List<string> units = new List<string>();
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                context.Response.StatusCode = 200;
                context.Response.ContentType = "application/json";
                string tags = "";
                if (context.Request.HttpMethod == "POST")
                {
                    tags = context.Request.Form["tags"];
                }
                else if (context.Request.HttpMethod == "GET")
                {
                    tags = context.Request.QueryString["tags"];
                }
                
                if (!string.IsNullOrEmpty(tags))
                {
                    TrendData trendData = new TrendData(); 
                    trendData.login = Global.LoggedIn(context) ? 1 : 0;
                    // A list such as "a,,b" gives an empty entry, which is looked up like any
                    // other name.
                    string[] names = tags.Split(',');
                    if (names.Length > 0)
                    {
                        foreach (string t in trendData.login == 1 ? names : new string[0])
                        {
                            BaseChannel channel = Env.Current.GetChannel(t);
                            if (channel != null)
                            {
                                // A name containing a dot is answered with the lower-cased full
                                // id, and a bare name with the lower-cased channel name, so the
                                // client gets back the form it asked for.
                                if (t.Contains("."))
                                {
                                    trendData.names.Add(channel.FullId.ToLower());
                                }
                                else
                                {
                                    trendData.names.Add(channel.Name.ToLower());
                                }
                                trendData.values.Add(channel.doubleValue);
                                trendData.status.Add((int)channel.StatusFlags);
                                trendData.alarms.Add(channel.AlarmState);
                                trendData.rangeMin.Add(channel.RangeMin);
                                trendData.rangeMax.Add(channel.RangeMax);
                                trendData.units.Add(channel.Unit);
                            }
                            else
                            {
                                // An unknown tag still takes a slot, with an empty name, zero
                                // value and a range of 0 to 100, so every list stays the same
                                // length and keeps the request order.
                                trendData.names.Add("");
                                trendData.values.Add(0);
                                trendData.status.Add(0);
                                trendData.alarms.Add(0);
                                trendData.rangeMin.Add(0);
                                trendData.rangeMax.Add(100);
                                trendData.units.Add("");
                            }
                        }
                        JavaScriptSerializer json = new JavaScriptSerializer();
                        string strdata = json.Serialize(trendData);
                        context.Response.Write(strdata);
                    }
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
