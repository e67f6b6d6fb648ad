/*
 * Home page code-behind: renders station and sensor markup from Logic.GetStationNestedSensor and
 * shows weather for the city named by the weatherDefaultCity app setting.
 */
using System;
using System.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using webSCADA.BLL;
using webSCADA.DAL;
namespace webSCADA.CommonPage
{
    public partial class Default : Page
    {
        protected HtmlGenericControl currentWeather;
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                lit.Text = Logic.GetStationNestedSensor();
                // If the weather lookup throws, lit is overwritten by the error, replacing the
                // station markup already set.
                currentWeather.InnerText = Weather.GetWeather(ConfigurationManager.AppSettings["weatherDefaultCity"]);
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
