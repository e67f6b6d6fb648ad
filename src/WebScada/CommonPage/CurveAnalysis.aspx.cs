/*
 * Pre-fills the curve analysis range inputs with yesterday and today, both at midnight.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;
using webSCADA.DAL.Chart;

namespace webSCADA.CommonPage
{
    public partial class CurveAnalysis : Page
    {
        protected HtmlInputControl StartDateTime;
        protected HtmlInputControl EndDateTime;

        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            // The T and the zeros are literal text in the format, so both values fall on midnight
            // whatever the current time is.
            StartDateTime.Value = DateTime.Now.AddDays(-1).ToString("yyyy-MM-ddT00:00");
            EndDateTime.Value = DateTime.Now.ToString("yyyy-MM-ddT00:00");
        }
    }
}
