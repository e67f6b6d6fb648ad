/*
 * Code-behind for the district page; Page_Load is empty, so no server-side work runs on load.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace webSCADA.ProtectedPage
{
    /// <summary>
    /// 分区管理
    /// </summary>
    public partial class District : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
