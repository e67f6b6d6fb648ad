/*
 * Returns curve data as JSON for a posted time range and comma-separated sensor list. Invalid
 * input gives an empty JSON array with status 200. If the query or serialization throws, the
 * status becomes 500 and the body is still the initial empty array, because responseString is
 * assigned only after serialization succeeds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using Newtonsoft.Json;
using webSCADA.DAL;
using webSCADA.DAL.Chart;
namespace webSCADA.CommonPage.Handler
{
    public class CurveAnalysis : IHttpHandler
    {

        public void ProcessRequest(HttpContext context)
        {
            string responseString = "[]";
            try
            {
                string queryQueue = context.Request.Form.Get("QueryQueue");
                DateTime startDateTime; DateTime endDateTime;
                bool validstartTime = DateTime.TryParse(context.Request.Form.Get("StartDateTime"), out startDateTime);
                bool validendTime = DateTime.TryParse(context.Request.Form.Get("EndDateTime"), out endDateTime);
                bool validQueryQueue = !string.IsNullOrWhiteSpace(queryQueue) && Array.TrueForAll(queryQueue.Split(','), Logic.SensorIDIsUInt);
                // Both times must parse and every sensor entry must pass Logic.SensorIDIsUInt
                // before any query runs.
                if (validstartTime && validendTime != false && validQueryQueue == true)
                {
                    using (DataTable sensorid = Logic.GetSensorIDTableType(queryQueue))
                    {
                        List<webSCADA.DAL.Chart.CurveAnalysis> list = webSCADA.DAL.Chart.CurveAnalysis.Gets(startDateTime, endDateTime, sensorid);
                        //使用JSON库将实例类序列化成JSON数据
                        var jsonnet = new JsonSerializerSettings()
                        {
                            //[重要]采用的序列化列命名规则,用来形成和js通用的命名规则
                            ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                        };
                        responseString = JsonConvert.SerializeObject(list, jsonnet);
                    }
                }
            }
            catch (Exception)
            {
                // The exception detail is dropped; the client sees only status 500.
                context.Response.StatusCode = 500;
            }
            finally
            {
                //返回JSON数据
                context.Response.ContentType = "application/json;charset=utf-8";
                context.Response.Write(responseString);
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
