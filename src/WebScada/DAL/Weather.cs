/*
 * Builds a one-line weather summary for a city from XML fetched through a URL template in
 * appSettings. The text is cached per city in a MemoryCache until the next local midnight.
 * GetWeather is the entry point: on a miss or a blank cached value it calls GetWeatherString.
 * Download, parse or network errors come back from GetWeatherString as the exception message
 * rather than being thrown, and that text is cached like a real result.
 */
using System;
using System.Text;
using System.Net;
using System.Xml;
using System.Web;
using System.Configuration;
using System.Runtime.Caching;

namespace webSCADA.DAL
{
    public sealed class Weather
    {
        /// <summary>
        /// Read once, when the type is first used. It is a composite format string whose {0}
        /// receives the encoded city.
        /// </summary>
        private static readonly string requestUrl = ConfigurationManager.AppSettings["weatherUrl"];
        private static readonly MemoryCache memoryCache = new MemoryCache("weather");
        internal static string GetWeather(string city)
        {
            // A blank cached string counts as a miss, so an empty result is fetched again on every
            // call.
            string weather = memoryCache.Get(city) as string;
            if (string.IsNullOrWhiteSpace(weather))
            {
                weather = GetWeatherString(city);
                CacheItemPolicy policy = new CacheItemPolicy()
                    {
                        Priority = CacheItemPriority.Default
                    };
                // Expiry is midnight at the start of tomorrow. A call at 15:30 caches the value
                // until 00:00 the next day, whatever the time of the call.
                DateTime absoluteDate = DateTime.Now.AddDays(1);
                policy.AbsoluteExpiration = new DateTimeOffset(absoluteDate.Date);
                memoryCache.Set(city, weather, policy);
            }
            return weather;
        }


        private static string GetWeatherString(string city)
        {
            // These ArgumentExceptions are thrown before the try block, so they propagate to the
            // caller instead of being turned into text.
            if (string.IsNullOrWhiteSpace(city))
                throw new ArgumentException("city不能是空字符串或null引用");
            if (string.IsNullOrWhiteSpace(requestUrl))
                throw new ArgumentException("requestUrl不能是空字符串或null引用");
            string weather = string.Empty;
            try
            {
                using (WebClient wc = new WebClient())
                {
                    // The city is URL-encoded as code page 936 bytes, while the response below is
                    // decoded as UTF-8.
                    string url = string.Format(requestUrl, HttpUtility.UrlEncode(city, Encoding.GetEncoding(936)));
                    byte[] data = wc.DownloadData(url);
                    if (data != null)
                    {
                        string xml = Encoding.UTF8.GetString(data);
                        if (!string.IsNullOrWhiteSpace(xml))
                        {
                            XmlDocument xd = new XmlDocument();
                            // With no resolver, external DTDs or entities referenced by the
                            // response are not fetched.
                            xd.XmlResolver = null;
                            xd.LoadXml(xml);

                            // If the response has no /Profiles/Weather node, the result stays an
                            // empty string.
                            XmlNode root = xd.SelectSingleNode("/Profiles/Weather");
                            if (root != null)
                            {
                                // Each piece is HTML-encoded and appended only when its nodes
                                // exist. With city "X" and temperatures 20 and 25, the text starts
                                // "X 20℃~25℃ ".
                                StringBuilder sb = new StringBuilder();

                                #region 城市
                                XmlNode city_node = root.SelectSingleNode("city");

                                if (city_node != null)
                                    sb.Append(HttpUtility.HtmlEncode(city_node.InnerText));
                                #endregion

                                #region 温度
                                XmlNode temperature1_node = root.SelectSingleNode("temperature1");
                                XmlNode temperature2_node = root.SelectSingleNode("temperature2");
                                if (temperature1_node != null && temperature2_node != null)
                                    sb.AppendFormat(" {0}℃~{1}℃ ", HttpUtility.HtmlEncode(temperature1_node.InnerText),
                                        HttpUtility.HtmlEncode(temperature2_node.InnerText));
                                #endregion

                                #region 天气
                                XmlNode status_node = root.SelectSingleNode("status1");

                                if (status_node != null)
                                    sb.Append(HttpUtility.HtmlEncode(status_node.InnerText));
                                #endregion

                                #region 风向
                                XmlNode direction1_node = root.SelectSingleNode("direction1");
                                XmlNode direction2_node = root.SelectSingleNode("direction2");
                                if (direction1_node != null && direction2_node != null)
                                    sb.AppendFormat(" {0}转{1} ", HttpUtility.HtmlEncode(direction1_node.InnerText),
                                        HttpUtility.HtmlEncode(direction2_node.InnerText));
                                #endregion

                                #region 风力
                                XmlNode power1_node = root.SelectSingleNode("power1");

                                if (power1_node != null)
                                    sb.AppendFormat("{0}级", HttpUtility.HtmlEncode(power1_node.InnerText));
                                #endregion
                                weather = sb.ToString();
                            }
                        }
                    }
                    else
                    {
                        weather = "未获取到数据";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a network error or malformed XML, becomes the returned
                // message text, which GetWeather then caches.
                weather = ex.Message;
            }
            return weather;
        }
    }
}
