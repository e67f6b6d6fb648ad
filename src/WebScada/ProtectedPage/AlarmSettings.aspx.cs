/*
 * Lists the alarm settings of the station named by the StationSN query value in a repeater. A
 * missing or non-numeric value binds nothing, and errors appear in the literal.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using webSCADA.BLL;
using webSCADA.DAL;

namespace webSCADA.ProtectedPage
{
    public partial class AlarmSettings : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int sn;
                if (Int32.TryParse(Request.QueryString.Get("StationSN"), out sn))
                {
                    this.rep.DataSource = DAL.AlarmSetting.GetAlarmSettingsByStationSN(sn);
                    this.rep.DataBind();
                }
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
