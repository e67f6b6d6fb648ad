/*
 * Builds the alarm table page. When login is required and the session has no user, it redirects to
 * the mobile or desktop login page. Otherwise it writes the requested row count into the script
 * variable acount and renders that many empty rows with numbered span ids.
 */
namespace WebScada
{
    using System;
    using System.Web;
    using System.Web.UI;
    using WebScada.Properties;
    using System.Text;

    public class alarmview : System.Web.UI.Page
    {
        protected System.Web.UI.WebControls.Literal headscript;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Literal alarmdata;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Response.Redirect with one argument ends the response, so the rest of the method
            // doesn't run for a request without a session user.
            if (Settings.Default.Login && Session["user"] == null)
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
            int rows = 5;
            string tmp = "<script type='text/javascript'>var acount = {0};</script>";
            if (Request.QueryString["count"] != null)
            {
                // A count that doesn't parse sets rows to 0, giving acount = 0 and no rows. For
                // example count=3 gives rows row0 to row2, with span ids such as name0 through
                // desc2.
                int.TryParse(Request.QueryString["count"], out rows);
            }

            tmp = string.Format(tmp, rows);
            headscript.Text = tmp;
            string srow = "<tr id='row{0}'><td><span id='name{0}'>&nbsp;</span></td>" +
                "<td><span id='value{0}'>&nbsp;</span></td>" +
                "<td><span id='stime{0}'>&nbsp;</span></td>" +
                "<td><span id='etime{0}'>&nbsp;</span></td>" +
                "<td><span id='state{0}'>&nbsp;</span></td>" +
                "<td><span id='desc{0}'>&nbsp;</span></td></tr>";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < rows; ++i)
            {
                sb.AppendLine(string.Format(srow, i));
            }
            alarmdata.Text = sb.ToString();
        }
    }
}
