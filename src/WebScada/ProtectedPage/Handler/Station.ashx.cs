/*
 * Creates, updates or deletes stations from posted form fields, choosing the operation by the
 * action request header; Create and Update share the validation in Put. Global's BeginRequest
 * gates requests to /ProtectedPage/Handler/Station.ashx and refuses Create when the licensed
 * station limit would be exceeded. Each method returns the first failing field's text or the data
 * layer's reply. ProcessRequest writes that as plain text and reports exceptions by their message.
 */
using System;
using System.Web;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage.Handler
{
    /// <summary>
    /// 站点
    /// </summary>
    public class Station : IHttpHandler
    {
        private enum AllowedAction : byte
        {
            Create,
            Update,
            Delete
        }

        /// <summary>
        /// 创建、更新、删除 站点
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            string message = string.Empty;
            try
            {
                AllowedAction action;
                // The header must name a member exactly; anything else gets the refusal text.
                if (Enum.TryParse<AllowedAction>(context.Request.Headers.Get("action"), out action))
                {
                    switch (action)
                    {
                        case AllowedAction.Create:
                        case AllowedAction.Update:
                            message = Put(context, action);
                            break;
                        case AllowedAction.Delete:
                            message = Delete(context);
                            break;
                    }
                }
                else
                {
                    message = "请求被拒绝";
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
            }
            finally
            {
                //返回用户数据
                context.Response.ContentType = "text/plain;charset=utf-8";
                context.Response.Write(message);
            }
        }

        private static string Put(HttpContext context, AllowedAction action)
        {
            #region validate
            // Fields are checked in this order and only the first failure is reported, so a bad
            // StationSN hides a missing StationName.
            int stationSN;
            if (!Int32.TryParse(context.Request.Form.Get("StationSN"), out stationSN))
                return "站号输入不正确";
            
            string stationName = context.Request.Form.Get("StationName");
            if (string.IsNullOrWhiteSpace(stationName))
                return "站名必须填写";

            string equipment = context.Request.Form.Get("EquipmentName");
            if (string.IsNullOrWhiteSpace(equipment))
                return "未选择安装设备";

            int districtID;
            if (!Int32.TryParse(context.Request.Form.Get("DistrictID"), out districtID))
                return "所属分区不正确";

            // Both intervals only need to parse as integers; zero or negative values pass.
            int postInterval;
            if (!Int32.TryParse(context.Request.Form.Get("PostInterval"), out postInterval))
                return "上发频率必须是一个整数";

            int collectInterval;
            if (!Int32.TryParse(context.Request.Form.Get("CollectInterval"), out collectInterval))
                return "采集频率必须是一个整数";

            // Coordinates parse as decimal under the server's current culture, with no range
            // check.
            decimal longitude;
            if (!decimal.TryParse(context.Request.Form.Get("Longitude"), out longitude))
                return "经度数据类型错误";

            decimal latitude;
            if (!decimal.TryParse(context.Request.Form.Get("Latitude"), out latitude))
                return "纬度数据类型错误";
            #endregion

            var station = new DAL.Station
            {
                StationSN = stationSN,
                StationName = stationName,
                EquipmentName = equipment,
                DistrictID = districtID,
                PostInterval = postInterval,
                CollectInterval = collectInterval,
                Longitude = longitude,
                Latitude = latitude
            };

            int id;
            // StationID is required only for Update, and it is set on the object after the other
            // fields are validated.
            if (action == AllowedAction.Update)
            {
                if (!Int32.TryParse(context.Request.Form.Get("StationID"), out id))
                    return "修改站点信息时主键错误";
                station.StationID = id;
            }

            // Item2 of the tuple returned by Create or Update is the reply text.
            return action == AllowedAction.Create ? station.Create().Item2 : station.Update().Item2;
        }

        private static string Delete(HttpContext context)
        {
            #region validate
            int id;
            if (!Int32.TryParse(context.Request.Form.Get("StationID"), out id))
                return "删除时主键错误";
            #endregion

            // The boolean from Delete maps to a success or a failure text.
            return DAL.Station.Delete(id) ? "删除成功" : "删除失败";
        }

        /// <summary>
        /// 是否可重用
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
    }
}
