/*
 * Binds all users from DAL.User.Gets to the repeater on each load; a failure leaves the list
 * unbound and shows the error through lit.
 */
using System;
using System.Web.UI;
using webSCADA.BLL;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 用户管理
    /// </summary>
    public partial class UserList : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                this.rep.DataSource = DAL.User.Gets();
                this.rep.DataBind();
            }
            catch (Exception ex)
            {
                this.lit.Text = Common.GetErrorMessage(ex);
            }
        }
    }
}
