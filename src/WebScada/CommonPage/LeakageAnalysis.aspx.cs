/*
 * Leakage analysis page for one sensor. SensorID must be an integer, and a report is built only on
 * POST with a valid StartDate; GET requests just show the sensor ID and today's date.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL.Report;

namespace webSCADA.CommonPage
{
    public partial class LeakageAnalysis : Page
    {
        protected HtmlInputControl StartDate;
        protected HtmlInputHidden SensorID;

        protected HtmlGenericControl downloadify;
        protected Literal litContent;
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                StartDate.Value = DateTime.Now.ToString("yyyy-MM-dd");

                int sensorID;
                // Request.Params also searches the query string, form, cookies and server
                // variables, so the ID may arrive through any of them.
                if (!int.TryParse(Request.Params.Get("SensorID"), out sensorID))
                {
                    lit.Text = "参数SensorID数据类型错误";
                    // Returning here leaves the page without a report or download control.
                    return;
                }
                SensorID.Value = sensorID.ToString();

                DateTime startDate;
                if (Request.HttpMethod == "POST")
                {
                    if (!DateTime.TryParse(Request.Form.Get("StartDate"), out startDate))
                    {
                        lit.Text = "参数StartDate数据类型错误";
                        return;
                    }
                    StartDate.Value = startDate.ToString("yyyy-MM-dd");

                    litContent.Text = webSCADA.DAL.Report.LeakageAnalysis.OutputHTML(sensorID, startDate);
                    downloadify.Visible = true;
                }
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
