/*
 * Fills the real-time page from the StationSN query value. It looks up the station header, shows
 * the name and intervals, stores the number on the caption and binds the sensors to the repeater.
 * A missing or unparsable number, or no header, leaves the page empty, and exceptions become an
 * error message.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.DAL;

namespace webSCADA.CommonPage
{
    public class StationRealTimeData : Page
    {
        protected HtmlGenericControl caption;
        protected HtmlGenericControl stationName;
        protected HtmlGenericControl stationMeta;
        protected Repeater rep;
        protected Literal lit;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (int.TryParse(Request.QueryString.Get("StationSN"), out int StationSN))
                {
                    var thead = StationRealTimeDataTHEAD.GetTHEAD(StationSN);
                    if (thead != null)
                    {
                        // InnerText encodes on render, so the stored name is decoded first and its
                        // entities are not shown twice.
                        stationName.InnerText = System.Web.HttpUtility.HtmlDecode(thead.StationName);
                        stationMeta.InnerText = $"采集间隔 {thead.CollectInterval}分钟 上发间隔 {thead.PostInterval}分钟";

                        caption.Attributes.Add("accesskey", thead.StationSN.ToString());
                        rep.DataSource = thead.Sensors;
                        rep.DataBind();
                    }
                }
            }
            catch (Exception ex) { lit.Text = BLL.Common.GetErrorMessage(ex); }
        }
    }
}
