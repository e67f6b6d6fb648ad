/*
 * Binds every station from DAL.Station.GetAll to the repeater on each load, and shows any
 * exception message in lit instead.
 */
using System;
using System.Web.UI;
using webSCADA.BLL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 站点管理
    /// </summary>
    public partial class StationList : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.rep.DataSource = DAL.Station.GetAll();
                this.rep.DataBind();
            }
            catch (Exception ex)
            {
                this.lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
