/*
 * Prepares the new alarm setting form for the sensor named by the SensorID query value. It shows
 * the sensor's station and sensor names and stores the id in a hidden field; an unknown sensor
 * disables submit.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 新建报警设置
    /// </summary>
    public partial class AlarmSetting : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int id;
                // A missing or non-numeric SensorID leaves the form untouched, with submit still
                // enabled.
                if (Int32.TryParse(Request.QueryString.Get("SensorID"), out id))
                {
                    var sensor = DAL.Sensor.GetBySensorID(id);
                    if (sensor != null)
                    {
                        // InnerText HTML-encodes its value, so the names are decoded first to
                        // avoid showing entities twice.
                        this.caption.InnerText = string.Format("新增 {0} {1} 报警设置", global::System.Web.HttpUtility.HtmlDecode(sensor.StationName), global::System.Web.HttpUtility.HtmlDecode(sensor.SensorName));
                        this.SensorID.Value = id.ToString();
                    }
                    else
                    {
                        this.btnSubmit.Disabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
