// Stand-in for the outside weather service that DAL.Weather reads through the weatherUrl app
// setting: GET /weather?city=<city, URL-encoded in GB2312> answers the /Profiles/Weather XML of
// that city from cities.xml, or an empty /Profiles for a city it does not know.
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;

Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
var gb2312 = Encoding.GetEncoding(936);
// args: the site's Web.config (its weatherUrl names the address), the data file
string url = XDocument.Load(args[0]).Descendants("add").First(a => (string)a.Attribute("key") == "weatherUrl").Attribute("value").Value;
var cities = XDocument.Load(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "cities.xml")).Root.Elements("Weather").ToList();
var uri = new Uri(url.Replace("{0}", ""));
var listener = new HttpListener();
listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
listener.Start();
Console.WriteLine("Weather stand-in on " + uri.GetLeftPart(UriPartial.Path));
while (true)
{
    var context = listener.GetContext();
    string query = context.Request.Url.Query.TrimStart('?');
    string city = query.Split('&').Select(p => p.Split('=', 2)).Where(p => p[0] == "city" && p.Length == 2)
        .Select(p => HttpUtility.UrlDecode(p[1], gb2312)).FirstOrDefault();
    var weather = cities.FirstOrDefault(c => (string)c.Element("city") == city);
    var body = Encoding.UTF8.GetBytes(new XElement("Profiles", weather).ToString());
    context.Response.ContentType = "text/xml; charset=utf-8";
    context.Response.OutputStream.Write(body);
    context.Response.Close();
}
