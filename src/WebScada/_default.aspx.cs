/*
 * Renders the status page: sessions needing a login go to the mobile or desktop login page, and
 * everyone else sees labels showing whether the I/O server and TCP query service run, their
 * configured ports, the StartScada flag and the current time.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WebScada
{
    /// <summary>
    /// 系统状态界面
    /// </summary>
    public partial class _default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if(Properties.Settings.Default.Login && Session["user"] == null)
            {
                if (Global.IsMoblie(Request.UserAgent))
                {
                    Response.Redirect("mlogin.html");
                }
                else
                {
                    Response.Redirect("login.html");
                }
            }
            // Response.Redirect with one argument ends the response, so these labels are only
            // filled when login is off or the session has a user.
            this.ioserver.Text = Env.Current.ISIOServerRun ? "OK" : "Falut";
            this.tcpquery.Text = Env.Current.ISTcpQueryRun ? "OK" : "Falut";
            this.ioserverport.Text = Properties.Settings.Default.ioserverport.ToString();
            this.tcpqueryport.Text = Properties.Settings.Default.CommunctionPort.ToString();
            this.startscada.Text = Properties.Settings.Default.StartScada ? "Enable" : "Disable";
            this.state.Text = "更新时间:" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        }
    }
}
