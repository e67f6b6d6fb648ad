/*
 * Receives station readings that monitoring servers forward as an HTTP POST body. It pushes them
 * to every connected SignalR client, archives them through Save, then checks them against the
 * station's alarm settings and broadcasts any breaches. A request needs a receiveDataKey header
 * equal to the app setting of that name, and a non-empty body. Every exit path, including
 * rejection and exceptions, leaves its text in message, which the finally block writes back to the
 * sender as plain text.
 */
using System;
using System.Web;
using webSCADA.BLL;
using webSCADA.DAL;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using Microsoft.AspNet.SignalR;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace webSCADA
{
    /// <summary>
    /// 测站数据接收
    /// </summary>
    public class Data : IHttpHandler
    {
        /// <summary>
        /// 接收各监控服务器转发过来的气象数据
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            // Holds the reply for the sender, and the last assignment wins: an exception after
            // saving replaces the success text with the exception message.
            string message = null;
            try
            {
                string key = context.Request.Headers.Get("receiveDataKey");
                // 密钥比较，不成功，立刻返回
                if (key != ConfigurationManager.AppSettings["receiveDataKey"])
                {
                    message = "此次请求被拒绝。";
                    // Returning inside try still runs the finally block, so the rejection text is
                    // written as the response.
                    return;
                }

                string postData;
                // 后台服务器转发过来的站点的数据
                using (var sr = new StreamReader(context.Request.InputStream)){postData = sr.ReadToEnd();}//转发过来的站点数据串

                if(string.IsNullOrWhiteSpace(postData))
                {
                    message = "不能接收空字符串";
                    return;
                }

                var packets = new PacketsProtocol(postData);

                // 广播收到的测站数据
                var json = JsonConvert.SerializeObject(packets, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                // Clients receive the data before it is saved, so the broadcast has already gone
                // out even if Save then throws.
                GlobalHost.ConnectionManager.GetHubContext<NoticeHub>().Clients.All.broadcastStationData(json);

                // 数据存档到数据库
                packets.Save();
                message = string.Format("站号{0}数据保存成功", packets.StationSN);

                // 报警判断
                List<AlarmSetting> settings = AlarmSetting.GetsByStationSN(packets.StationSN);
                // A null result skips the alarm check entirely; an empty list simply yields no
                // alarms.
                if (settings != null)
                {
                    List<string[]> triggerAlarms = new List<string[]>();
                    using (DataTable dt = packets.ToDataTable())
                    {
                        foreach (var s in settings)
                        {
                            // 设置与上报的测站数据进行比对，当 通道一致， 且满足 | 或者 的判断条件时，则需要记录报警 并且主动弹出
                            foreach (DataRow row in dt.Rows)
                            {
                                // Every setting is compared with every row, so a channel with two
                                // rows, or two settings on one channel, can add several entries.
                                if (s.Channel == (string)row["Channel"])
                                {
                                    // The cast needs the Value column to hold a double; any other
                                    // type throws, and the reply becomes the exception message.
                                    double value = (double)row["Value"];
                                    // 最高值 测量值大于设置值，记录报警
                                    if (s.AlarmType == 0)
                                    {
                                        if (value > s.LitmitValue)
                                        {
                                            // Type 0 is an upper limit: with limit 35 and value
                                            // 36.274 the entry is [name, "35.00", "36.27"].
                                            triggerAlarms.Add(new string[] { s.AlarmName, s.LitmitValue.ToString("f2"), value.ToString("f2") });
                                        }
                                    }
                                    else if (s.AlarmType == 1)
                                    {
                                        // Type 1 is a lower limit; any other AlarmType value never
                                        // triggers.
                                        if (value < s.LitmitValue)
                                        {
                                            triggerAlarms.Add(new string[] { s.AlarmName, s.LitmitValue.ToString("f2"), value.ToString("f2") });
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // At most one alarm broadcast is sent per request, carrying all triggered
                    // entries, and only when there is at least one.
                    if (triggerAlarms.Count > 0)
                    {
                        var backJson = JsonConvert.SerializeObject(triggerAlarms, new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" });
                        GlobalHost.ConnectionManager.GetHubContext<NoticeHub>().Clients.All.broadcastAlarm(backJson); // 测站超标报警
                    }
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                //给站点返回处理过程信息
                context.Response.ContentType = "text/plain;charset=utf-8";
                context.Response.Write(message);
            }
        }

        /// <summary>
        /// 是否可重用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                // False tells ASP.NET not to reuse this handler instance for another request.
                return false;
            }
        }
    }
}
