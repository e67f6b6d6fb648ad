/*
 * Fills the sensor form for editing when the query string's SensorID names an existing sensor;
 * otherwise the markup's default create form is left as is, and any exception is shown through
 * lit.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 编辑传感器
    /// </summary>
    public partial class Sensor : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (int.TryParse(Request.QueryString.Get("SensorID"), out int sensorID))
                {
                    var model = DAL.Sensor.GetBySensorID(sensorID);
                    if (model != null)
                    {
                        btnSubmit.InnerText = caption.InnerText = "修改传感器";
                        btnSubmit.Attributes.Add("accesskey", "Update");
                        // The hidden SensorID is enabled only in edit mode, since browsers leave
                        // disabled inputs out of a form submission.
                        SensorID.Disabled = false;
                        SensorID.Value = model.SensorID.ToString();
                        // HtmlDecode turns entity text back into characters because the controls
                        // encode again on render; a stored &amp; would otherwise show literally.
                        SensorName.Value = global::System.Web.HttpUtility.HtmlDecode(model.SensorName);
                        Channel.Value = global::System.Web.HttpUtility.HtmlDecode(model.Channel);
                        Unit.Value = global::System.Web.HttpUtility.HtmlDecode(model.Unit);
                        Sort.Value = model.Sort.ToString();
                        StationName.InnerText = global::System.Web.HttpUtility.HtmlDecode(model.StationName);
                        StationSN.Value = model.StationSN.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                this.lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
