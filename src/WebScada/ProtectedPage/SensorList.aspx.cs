/*
 * Lists the sensors of the station given by the StationSN query value in the repeater, captioned
 * with the StationName query value when present; errors go to lit.
 */
using System;
using System.Web;
using System.Web.UI;
using webSCADA.BLL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 传感器管理
    /// </summary>
    public partial class SensorList : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Without a numeric StationSN nothing is bound, so the repeater renders no rows.
                if (int.TryParse(Request.QueryString.Get("StationSN"), out int stationSN))
                {
                    string stationName = Request.QueryString.Get("StationName");
                    // The station name comes from the query string; InnerText encodes it for
                    // display.
                    if (!string.IsNullOrWhiteSpace(stationName)) this.caption.InnerText = string.Format("传感器管理({0})", stationName);
                    this.rep.DataSource = DAL.Sensor.GetsByStationSN(stationSN);
                    this.rep.DataBind();
                }
            }
            catch (Exception ex)
            {
                this.lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
