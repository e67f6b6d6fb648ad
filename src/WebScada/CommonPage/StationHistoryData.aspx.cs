/*
 * Renders a station history report page. When the posted form has a valid station number and both
 * date-times, it fetches the report markup for that range, shows it and echoes the range back into
 * the inputs. Otherwise it prefills today's full day. Any exception replaces the output with an
 * error message.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.DAL.Report;

namespace webSCADA.CommonPage
{
    public class StationHistoryData : Page
    {
        protected HtmlInputControl StartDateTime;
        protected HtmlInputControl EndDateTime;
        protected HtmlGenericControl chartControl;
        protected Literal lit;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int StationSN;

                if (int.TryParse(Request.Form.Get("StationSN"), out StationSN) &&
                    DateTime.TryParse(Request.Form.Get("StartDateTime"), out var StartDateTime) &&
                    DateTime.TryParse(Request.Form.Get("EndDateTime"), out var EndDateTime))
                {
                    var report = StationHistoryDataReport.GetStationHistoryDataReport(StationSN, StartDateTime, EndDateTime);
                    lit.Text = report;
                    // The locals declared in the condition hide the fields of the same name, so
                    // the fields are reached through this. The format keeps hours and minutes and
                    // drops seconds.
                    this.StartDateTime.Value = StartDateTime.ToString("yyyy-MM-ddTHH:mm");
                    this.EndDateTime.Value = EndDateTime.ToString("yyyy-MM-ddTHH:mm");
                    // The chart is shown only when the report markup contains a table body.
                    chartControl.Visible = report.Contains("tbody");
                }
                else
                {
                    this.StartDateTime.Value = $"{DateTime.Now.ToString("yyyy-MM-dd")}T00:00";
                    this.EndDateTime.Value = $"{DateTime.Now.ToString("yyyy-MM-dd")}T23:59";
                }
            }
            catch (Exception ex) { lit.Text = BLL.Common.GetErrorMessage(ex); }
        }
    }
}
