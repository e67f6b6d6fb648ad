/*
 * Reads history for a list of tags over a time window and returns a JSON array with one object per
 * tag, holding its name and a list of points. The window starts at the posted tm and lasts len
 * seconds. Each point keeps the raw value as text in name, plus the time and a scaled value.
 * Without all three fields or a login, the reply is an empty array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Data;

namespace WebScada
{
    /// <summary>
    /// 查询变量历史数据并返回
    /// </summary>
    public class queryhist : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        /// <summary>
        /// Serializes as {name, value}, where value holds two items: the time string and the scaled
        /// number.
        /// </summary>
        private class histvalue
        {
            public string name = "";
            public List<object> value = new List<object>();
        }

        private class hist
        {
            public string name = "";
            public List<histvalue> data = new List<histvalue>();
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "application/json";
            string tm = context.Request.Form["tm"]; //开始时间
            string len = context.Request.Form["len"];//时间段长度
            string tags = context.Request.Form["tags"];//查询的变量

            List<hist> histdatalist = new List<hist>();
            if (!string.IsNullOrEmpty(tm) && !string.IsNullOrEmpty(len) && !string.IsNullOrEmpty (tags) && Global.LoggedIn(context))
            {
                int while_second = 3600;
                // Tags are lower-cased before splitting, so every returned name is the lower-case
                // form of the request.
                tags = tags.ToLower();
                int count = 1;
                // TryParse writes 0 or MinValue on failure, so the duration and the start time are
                // reset afterwards to 3600 seconds and one hour ago.
                if (!int.TryParse(len, out while_second)) while_second = 3600;
                DateTime startTime = DateTime.Now.AddHours(-1);
                if (!DateTime.TryParse(tm, out startTime)) startTime = DateTime.Now.AddHours(-1);
                //查询的变量列表
                string[] historytags= tags.Split(',');
                if (historytags.Length > 0)
                {
                    if (while_second > 3600)//数据大于一个小时
                    {
                        // The count grows by one for each started hour. For example, len 7200
                        // gives count 2, and len 5400 gives 1.5, rounded up to 2; windows of an
                        // hour or less keep count 1.
                        count = (int)Math.Ceiling((double)while_second / 3600);//每小时取一次
                    }
                    //数据库查询对象
                    TCPQuery query = Env.Current.GetQuery();
                    // When the connection fails nothing is queried and the reply is an empty
                    // array; Close is reached only after a successful connect.
                    if (query.ConnectServer(0))//连接数据库
                    {
                        foreach (string tag in historytags)
                        {
                            hist h1 = new hist();
                            h1.name = tag;//设置变量名称
                            DataTable dt = query.ReadHisData(tag, startTime, startTime.AddSeconds(while_second), count);
                            // A tag with no rows still adds an entry with its name and an empty
                            // data list.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                //区间数据
                                double maxdata = double.MinValue;
                                // The first pass finds the minimum and maximum of column 1,
                                // skipping rows with a null time or value.
                                double mindata = double.MaxValue;
                                foreach(DataRow row in dt.Rows)
                                {
                                    if (row[0] is DBNull || row[1] is DBNull)
                                    {
                                        continue;
                                    }
                                    double rowdata = (double)row[1];
                                    maxdata = Math.Max(rowdata, maxdata);
                                    mindata = Math.Min(mindata, rowdata);
                                }
                                //数据展示区域数值
                                double showrange = 100;
                                // showrange is the first step of 10, 20, 40, 60 or 80 above the
                                // spread, or 100 when the spread is 80 or more or when all values
                                // are equal. For example, min 5 and max 30 give a spread of 25 and
                                // a range of 40.
                                if (mindata != maxdata)
                                {
                                    double showdata = maxdata - mindata;
                                    if (showdata < 10)
                                    {
                                        showrange = 10;
                                    }
                                    else if (showdata < 20)
                                    {
                                        showrange = 20;
                                    }
                                    else if (showdata < 40)
                                    {
                                        showrange = 40;
                                    }
                                    else if (showdata < 60)
                                    {
                                        showrange = 60;
                                    }
                                    else if (showdata < 80)
                                    {
                                        showrange = 80;
                                    }
                                }
                                foreach (DataRow row in dt.Rows)
                                {
                                    if (row[0] is DBNull || row[1] is DBNull)
                                    {
                                        continue;
                                    }
                                    DateTime time = (DateTime)row[0];
                                    double data = (double)row[1];

                                    histvalue hv = new histvalue();
                                    hv.name = data.ToString();//设置数据的名称
                                    //数值包含小数点时保留四位小数
                                    if (hv.name.Contains('.'))
                                    {
                                        // Values whose default text contains a decimal point are
                                        // rewritten with four decimals, so 3.14159 becomes 3.1416
                                        // while 42 stays 42.
                                        hv.name = data.ToString("F4");
                                    }

                                    hv.value.Add(time.ToString("yyyy-M-d HH:mm:ss"));//时间
                                    if (mindata != maxdata)
                                    {
                                       // The value is rescaled into 0..showrange; with min 5, max
                                       // 30 and range 40, a value of 17.5 becomes 20. When all
                                       // values are equal, the raw value is kept.
                                       data = ((data - mindata) / (maxdata - mindata)) * (showrange);//记录数据
                                    }
                                    hv.value.Add(data);//工程数据
                                    h1.data.Add(hv);
                                }
                            }
                            histdatalist.Add(h1);
                        }
                        query.Close();
                    }
                }
            }
            JavaScriptSerializer serialize = new JavaScriptSerializer();
            string json = serialize.Serialize(histdatalist);
            context.Response.Write(json);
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
