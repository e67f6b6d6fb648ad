/*
 * Binds the sensor relations from DAL.SensorRelations to rep; a failure shows a generic message in
 * lit, with the detail in an HTML comment.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using webSCADA.BLL;

namespace webSCADA.CommonPage
{
    public partial class SensorRelations : Page
    {
        protected Repeater rep;
        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                rep.DataSource = DAL.SensorRelations.GetSensorRelations();
                rep.DataBind();
            }
            catch (Exception ex)
            {
                lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
