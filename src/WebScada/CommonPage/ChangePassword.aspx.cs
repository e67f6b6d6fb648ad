/*
 * Password change page with no load logic; its input names Password and NewPassword are the form
 * fields User.ashx reads.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace webSCADA.CommonPage
{
    public partial class ChangePassword : Page
    {
        protected HtmlInputPassword Password;
        protected HtmlInputPassword NewPassword;

        protected Literal lit;
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
