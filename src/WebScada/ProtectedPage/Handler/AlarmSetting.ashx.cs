/*
 * Creates or deletes alarm settings from posted form fields, choosing the operation by the action
 * request header. Each operation checks its fields in order and returns the first failure text, or
 * else the outcome text from the data layer. ProcessRequest writes that text, or an exception
 * message, as the plain-text response.
 */
using System;
using System.Linq;
using System.Web;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage.Handler
{
    /// <summary>
    /// 报警设置
    /// </summary>
    public class AlarmSetting : IHttpHandler
    {
        private enum AllowedAction : byte
        {
            Create,
            Delete
        }

        /// <summary>
        /// 创建、删除 报警设置
        /// </summary>
        /// <param name="context"></param>
        public void ProcessRequest(HttpContext context)
        {
            string message = string.Empty;
            try
            {
                AllowedAction action;
                // Enum.TryParse matches member names case-sensitively and also accepts numeric
                // text such as "1". A number outside the members parses but matches no case, which
                // leaves the response empty.
                if (Enum.TryParse<AllowedAction>(context.Request.Headers.Get("action"), out action))
                {
                    switch (action)
                    {
                        case AllowedAction.Create:
                            message = Create(context, action);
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

        private static string Create(HttpContext context, AllowedAction action)
        {
            #region validate

            int sensorID;
            if (!Int32.TryParse(context.Request.Form.Get("SensorID"), out sensorID))
                return "SensorID不是有效的数据类型";

            string alarmName = context.Request.Form.Get("AlarmName");
            if (string.IsNullOrWhiteSpace(alarmName))
                return "报警名称必须填写";

            byte alarmType;
            // Only 0 and 1 are accepted, the two types the data receiver evaluates: 0 alarms above
            // the limit and 1 below it.
            if (!Byte.TryParse(context.Request.Form.Get("AlarmType"), out alarmType) || !(new byte[] { 0, 1 }).Contains(alarmType))
                return "报警类型值不在允许的范围内";

            double litmitValue;
            // The limit can be any parseable double; no range is enforced here.
            if (!double.TryParse(context.Request.Form.Get("LitmitValue"), out litmitValue))
                return "报警限值数据类型错误";
            #endregion

            // Item2 of the tuple returned by Create is the text sent back to the browser.
            return new DAL.AlarmSetting
            {
                AlarmName = alarmName,
                SensorID = sensorID,
                AlarmType = alarmType,
                LitmitValue = litmitValue
            }.Create().Item2;
        }

        private static string Delete(HttpContext context)
        {
            #region validate
            int id;
            if (!Int32.TryParse(context.Request.Form.Get("ID"), out id))
                return "删除报警设置时主键错误";
            #endregion

            // The boolean result of Delete is mapped to a success or a failure text.
            return DAL.AlarmSetting.Delete(id) ? "删除成功" : "删除失败";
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
