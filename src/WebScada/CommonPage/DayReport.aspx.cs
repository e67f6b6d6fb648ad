/*
 * Code-behind for the day report page. Defaults come first: today's date and the
 * Logic.IntervalTime options. A report is built only when all three posted values check out,
 * namely a parsable start date, an interval that is one of the options and a comma list of
 * unsigned sensor IDs; then DayReport.OutDayReport fills litContent and the download control
 * appears. Exceptions are caught and shown in lit.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;
using webSCADA.DAL.Report;
namespace webSCADA.CommonPage
{
    public partial class DayReport : Page
    {
        protected HtmlInputControl _StartDate;
        protected HtmlSelect _IntervalTime;
        protected HtmlInputHidden _QueryQueue;

        protected HtmlGenericControl downloadify;
        protected Literal litContent;
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                _StartDate.Value = DateTime.Now.ToString("yyyy-MM-dd");
                _IntervalTime.DataSource = Logic.IntervalTime;
                _IntervalTime.DataBind();

                DateTime startDate; int intervalTime;

                string queryQueue = Request.Form.Get("_QueryQueue");

                bool validStartDate = DateTime.TryParse(Context.Request.Form.Get("_StartDate"), out startDate);
                // A parsed number outside Logic.IntervalTime counts as invalid.
                bool validIntervalTime = int.TryParse(Context.Request.Form.Get("_IntervalTime"), out intervalTime) && Logic.IntervalTime.Contains(intervalTime);
                // An empty queue fails at once; otherwise every split entry is checked by
                // Logic.SensorIDIsUInt.
                bool validQueryQueue = !string.IsNullOrWhiteSpace(queryQueue) && Array.TrueForAll(queryQueue.Split(','), Logic.SensorIDIsUInt);
                if (validStartDate && validIntervalTime != false && validQueryQueue)
                {
                    _StartDate.Value = startDate.ToString("yyyy-MM-dd");
                    // Reselects the posted interval so the list shows what produced the report.
                    var listItem = _IntervalTime.Items.FindByValue(intervalTime.ToString());
                    if (listItem != null) listItem.Selected = true;

                    using (var table = Logic.GetSensorIDTableType(queryQueue))
                    {
                        litContent.Text = webSCADA.DAL.Report.DayReport.OutDayReport(startDate, intervalTime, table);
                        downloadify.Visible = true;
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
