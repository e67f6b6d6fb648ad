/*
 * Manages sensors from posted form fields, choosing the operation by the action request header.
 * Create and Update share one validation path in Put, Delete removes a sensor by id, and
 * UpdateParentSensorID sets or clears a sensor's parent. Each method returns the first validation
 * failure or the data layer's reply text. ProcessRequest writes that, or an exception message, as
 * plain text.
 */
using System;
using System.Web;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage.Handler
{
    /// <summary>
    /// 测点
    /// </summary>
    public class Sensor : IHttpHandler
    {
        private enum AllowedAction : byte
        {
            Create,
            Update,
            Delete,
            UpdateParentSensorID // 更新父测点ID
        }

        /// <summary>
        /// 创建，更新，删除 测点
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            string message = string.Empty;
            try
            {
                AllowedAction action;
                if (Enum.TryParse<AllowedAction>(context.Request.Headers.Get("action"), out action))
                {
                    switch (action)
                    {
                        // Create and Update fall through to the same method, which uses the action
                        // value to decide whether a SensorID is needed.
                        case AllowedAction.Create:
                        case AllowedAction.Update:
                            message = Put(context, action);
                            break;
                        case AllowedAction.Delete:
                            message = Delete(context);
                            break;
                        case AllowedAction.UpdateParentSensorID:
                            message = UpdateParentSensorID(context);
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

        private static string UpdateParentSensorID(HttpContext context)
        {
            int sensorID;
            if (!Int32.TryParse(context.Request.Form.Get("sensorID"), out sensorID))
                return "参数sensorID数据类型错误";

            string pid = context.Request.Form.Get("parentSensorID");
            int parentSensorID;
            int? newpid = null;
            // The parent id must be numeric even when clearing it, because -1 is the value that
            // clears.
            if (!Int32.TryParse(pid, out parentSensorID))
                return "参数parentSensorID数据类型错误";
            
            // -1 becomes null, so "-1" detaches the sensor while "7" sets its parent to 7.
            if (parentSensorID != -1)
                newpid = parentSensorID;
            var result = DAL.Sensor.UpdateParentSensorID(sensorID, newpid);
            return result.Item2;
        }

        private static string Put(HttpContext context, AllowedAction action)
        {
            #region validate
            string sensorName = context.Request.Form.Get("SensorName");
            if (string.IsNullOrWhiteSpace(sensorName))
                return "传感器名称必须填写";

            string channel = context.Request.Form.Get("Channel");
            if (string.IsNullOrWhiteSpace(channel))
                return "通道号必须填写";

            int stationSN;
            // StationSN must parse as an integer.
            if (!Int32.TryParse(context.Request.Form.Get("StationSN"), out stationSN))
                return "站号必须是整数";

            // Unit only has to be present: an empty or blank unit is accepted, unlike the name and
            // channel.
            string unit = context.Request.Form.Get("Unit");
            if (unit == null)
                return "单位必须填写";

            int sort;
            // Sort can be any integer and sets the display order; it is not range-checked.
            if (!Int32.TryParse(context.Request.Form.Get("Sort"), out sort))
                return "显示顺序输入错误";
            #endregion

            var sensor = new DAL.Sensor
            {
                SensorName = sensorName,
                Channel = channel,
                StationSN = stationSN,
                Unit = unit,
                Sort = sort
            };

            // SensorID is read only for Update; a Create request ignores any SensorID it carries.
            int id;
            if (action == AllowedAction.Update)
            {
                if (!Int32.TryParse(context.Request.Form.Get("SensorID"), out id))
                    return "更新时主键错误";
                sensor.SensorID = id;
            }

            // Item2 of the tuple returned by Create or Update is the reply text.
            return action == AllowedAction.Create ? sensor.Create().Item2 : sensor.Update().Item2;
        }

        private static string Delete(HttpContext context)
        {
            #region validate
            int id;
            if (!Int32.TryParse(context.Request.Form.Get("SensorID"), out id))
                return "删除时主键错误";
            #endregion

            // The boolean from Delete maps to a success or a failure text.
            return DAL.Sensor.Delete(id) ? "删除成功" : "删除失败";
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
