/*
 * Builds JavaScript for the real-time trend page and exposes it through JavascriptCode for the
 * markup to embed. After the login redirect, it reads tags, timer, title and datacount from the
 * query string and emits assignments for the ones present. For each tag that resolves to a channel
 * it declares a data array, label, unit and line series. It ends with the comma-joined resolved
 * ids in querytags.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace WebScada
{
    /// <summary>
    /// 趋势页面
    /// </summary>
    public partial class realtrend : System.Web.UI.Page
    {
        /// <summary>
        /// This stays empty until Page_Load finishes, so reading JavascriptCode earlier returns an
        /// empty string.
        /// </summary>
        private string js = "";

        public string JavascriptCode
        {
            get
            {
                return js;
            }
        }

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
            StringBuilder strb = new StringBuilder();

            string tags = Request.QueryString["tags"];
            if (string.IsNullOrEmpty(tags))
            {
                // Without a tags parameter the page trends system.second.
                tags = "system.second";
            }

            string timer = Request.QueryString["timer"];
            if (!string.IsNullOrEmpty(timer))
            {
                int time = 1000;
                if (int.TryParse(timer, out time))
                {
                    // Intervals below 1000 ms are raised to 1000, so timer=200 emits timer=1000; a
                    // value that does not parse emits nothing.
                    time = Math.Max(1000, time);//获取间隔时间,不能小于1000毫秒
                    strb.AppendLine("timer=" + time.ToString()+";");
                }
            }

            string title = Request.QueryString["title"];
            if (!string.IsNullOrEmpty(title))
            {
                strb.AppendLine("title='" + HttpUtility.JavaScriptStringEncode(title) + "';");//设置标题
            }

            string datacount = Request.QueryString["datacount"];
            if (!string.IsNullOrEmpty(datacount))
            {
                int count = 600;
                if (int.TryParse(datacount, out count))
                {
                    // Math.Max makes 3600 a floor: datacount=600 gives 3600 and 5000 stays 5000.
                    // The number is emitted as a quoted string.
                    count = Math.Max(3600, count);//保存的数据条数，不少于3600条
                    strb.AppendLine("countdata='" + count.ToString() + "';");
                }
            }

            // The template is filled with Replace instead of string.Format, because its literal
            // braces would make Format fail.
            string seriesdefine = @"
            seriesdefine.push({
            name: '{0}',
            type: 'line',
            showSymbol: false,
            hoverAnimation: false,
            data: seriesdata['{0}']});";
            if (!string.IsNullOrEmpty(tags))
            {
                string[] tagstemp = tags.Split(',');//趋势变量
                string querytags = "";
                foreach (string n in tagstemp)
                {
                    //返回唯一的通道
                    BaseChannel channel = Env.Current.GetChannel(n);
                    if (channel != null)
                    {
                        // Keys use the lower-cased full id whatever form was requested, so the
                        // series keys and querytags agree.
                        string key = channel.FullId.ToLower();
                        if (querytags == "")
                        {
                            querytags = key;
                        }
                        else
                        {
                            querytags = querytags + "," + key;
                        }
                        strb.AppendLine(string.Format("     seriesdata['{0}'] = new Array();lengthdefine.push('{0}');",key));//产生具体键值
                        // Description and unit are encoded as JavaScript strings, and an empty
                        // description falls back to the key.
                        strb.AppendLine(string.Format("     lengthname['{0}'] = '{1}';", key, channel.Description == "" ? key : HttpUtility.JavaScriptStringEncode(channel.Description)));//设置描述
                        strb.AppendLine(string.Format("      units['{0}']='{1}';", key, HttpUtility.JavaScriptStringEncode(channel.Unit)));//设置单位
                        strb.AppendLine(seriesdefine.Replace("{0}", key));//产生具体键值
                        
                    }
                }

                strb.AppendLine("     querytags='" + querytags + "';");//查询变量表
            }
           

            js = strb.ToString();
        }
    }
}
