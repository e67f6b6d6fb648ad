/*
 * Code-behind for the monthly cumulative report. When the posted month and sensor list both
 * validate, it echoes the month as yyyy-MM, builds the report from the sensor table plus the q
 * query-string value, and shows the download control; otherwise the month box defaults to the
 * current month.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;
using webSCADA.DAL.Report;

namespace webSCADA.CommonPage
{
    public partial class CumulantMonthReport : Page
    {
        protected HtmlInputControl _QueryMonth;
        protected HtmlInputHidden _QueryQueue;

        protected HtmlGenericControl downloadify;
        protected Literal reportContent;
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                DateTime monthDate; string queryQueue = Request.Form.Get("_QueryQueue");

                // Any string TryParse accepts works; only year and month are shown back, while the
                // full DateTime is passed to the report.
                bool validmonthDate = DateTime.TryParse(Request.Form.Get("_QueryMonth"), out monthDate);
                bool validQueryQueue = !string.IsNullOrWhiteSpace(queryQueue) && Array.TrueForAll(queryQueue.Split(','), Logic.SensorIDIsUInt);
                if (validmonthDate && validQueryQueue)
                {
                    _QueryMonth.Value = monthDate.ToString("yyyy-MM");

                    using (var table = Logic.GetSensorIDTableType(queryQueue))
                    {
                        reportContent.Text = webSCADA.DAL.Report.CumulantMonthReport.OutputCumulantMonthReport(monthDate, table, Request.QueryString.Get("q"));
                        downloadify.Visible = true;
                    }
                }
                else
                {
                    _QueryMonth.Value = DateTime.Now.ToString("yyyy-MM");
                }
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
