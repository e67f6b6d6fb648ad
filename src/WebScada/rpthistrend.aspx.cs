/*
 * Prepares the script for the history trend page. After the same login check as the other pages,
 * it turns the comma-separated tags query into chart series data for each known channel and
 * exposes the generated JavaScript through JavascriptCode.
 */
namespace WebScada
{
    using System;
    using System.Text;
    using System.Web;
    using WebScada.Properties;

    public class histrend : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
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

            StringBuilder sb = new StringBuilder();
            string querytext = Request.QueryString["tags"];
            if (!string.IsNullOrEmpty(querytext))
            {
                string title = Request.QueryString["title"];
                if (!string.IsNullOrEmpty(title))
                {
                    // Query text and channel data pass through JavaScriptStringEncode before going
                    // inside single-quoted script strings.
                    sb.AppendLine("title='" + HttpUtility.JavaScriptStringEncode(title) + "';");
                }
                // Series template; {0} is filled with Replace rather than string.Format, because
                // string.Format would read the object literal's own braces as format items and
                // throw.
                string seriesdefine = @"
            seriesdefine.push({
            name: '{0}',
            type: 'line',
            showSymbol: false,
            hoverAnimation: false,
            data: seriesdata['{0}']});";

                // Unknown tag names are skipped, and each found channel is keyed by its
                // lower-cased FullId. For tags=X,Y with both found, querytags lists their two ids
                // joined by a comma, in query order.
                string[] strs = querytext.Split(',');
                string tags = "";
                foreach (string tag in strs)
                {
                    var c = Env.Current.GetChannel(tag);
                    if (c != null)
                    {
                        string fullid = HttpUtility.JavaScriptStringEncode(c.FullId.ToLower());
                        if (tags == "")
                        {
                            tags = fullid;
                        }
                        else
                        {
                            tags = tags + "," + fullid;
                        }
                        sb.AppendLine(string.Format("seriesdata['{0}'] = new Array();lengthdefine.push('{0}');", fullid));
                        // The legend name falls back to the id when the channel has an empty
                        // description.
                        sb.AppendLine(string.Format("lengthname['{0}'] = '{1}';", fullid, (c.Description == "") ? fullid : HttpUtility.JavaScriptStringEncode(c.Description)));
                        sb.AppendLine(string.Format("units['{0}']='{1}';", fullid, HttpUtility.JavaScriptStringEncode(c.Unit)));
                        sb.AppendLine(seriesdefine.Replace("{0}", fullid));
                    }
                }

                sb.AppendLine("querytags='" + tags + "';");
            }

            js = sb.ToString();
        }

        /// <summary>
        /// Empty until Page_Load runs, and stays empty when the tags query is missing or empty.
        /// </summary>
        private string js = "";
        public string JavascriptCode { get { return js; } }
    }
}
