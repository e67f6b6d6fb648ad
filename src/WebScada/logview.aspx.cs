/*
 * Builds the log viewer table. After the same login redirect as the status page, it reads the
 * logger's entries and renders them as HTML rows of time, severity, source and message into the
 * logdata literal.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace WebScada
{
    /// <summary>
    /// 查看日记
    /// </summary>
    public partial class logview : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.Login && Session["user"] == null)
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
            Logger.LogData[] datas = Env.Current.Logger.LogDatas;
            StringBuilder strb = new StringBuilder();
            strb.AppendLine("<tr><th width='20%'>时间</th><th width='10%'>类别</th><th width='15%'>来源</th><th width='55%'>信息</th></tr>");

            string linekey = "<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td></tr>";
            int index = 0;
            for (int i = 0; i < datas.Length; i++)
            {
                // The loop walks the array backwards, so the last entry in LogDatas is shown
                // first; with 3 entries the indices run 2, 1, 0.
                index = datas.Length - i - 1;
                Logger.LogData data = datas[index];
                string line = string.Format(linekey, data.datetime.ToString("yyyy-M-d HH:mm:ss"), data.severity.ToString(),data.source,data.strdata);
                strb.AppendLine(line);
            }

            logdata.Text = strb.ToString();
        }
    }
}
