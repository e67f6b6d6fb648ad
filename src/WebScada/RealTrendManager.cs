/*
 * Stores real-time trend groups, each an array of RealTrend pens, under case-insensitive group
 * names. Load rebuilds them from server XML, reading each group's trend children and converting
 * colour integers through ColorHelper. The indexer and TrendNames serve readers, while Add and
 * Remove edit single groups.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace WebScada
{
    public class RealTrendManager
    {
        Dictionary<string, RealTrend[]> dictTrends = new Dictionary<string, RealTrend[]>(
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Unknown names yield a fresh empty array, so callers can loop without a null check.
        /// </summary>
        public RealTrend[] this[string name]
        {
            get
            {
                if (dictTrends.ContainsKey(name))
                {
                 return   dictTrends[name];
                }
                else
                {
                    return new RealTrend[0];
                }
            }
        }

        public string[] TrendNames
        {
            get
            {
                string[] names = new string[dictTrends.Count];
                // Keys go into a new array, so callers may change it without touching the
                // dictionary.
                dictTrends.Keys.CopyTo(names, 0);
                return names;
            }
        }
        

        public void Clear()
        {
            dictTrends.Clear();
        }

        /// <summary>
        /// A name already present, in any letter case, keeps its old array.
        /// </summary>
        public void Add(string name, RealTrend[] trend)
        {
            if (!dictTrends.ContainsKey(name))
            {
                dictTrends.Add(name, trend);
            }
        }

        public void Remove(string name)
        {
            if (dictTrends.ContainsKey(name))
            {
                dictTrends.Remove(name);
            }
        }

        public void Load(byte[] bs)
        {
            if (bs != null && bs.Length > 0)
            {
                // Clearing happens only for non-empty input and before parsing, so an error midway
                // leaves only the groups read before it.
                Clear();
                using (MemoryStream ms = new MemoryStream(bs))
                {
                  
                    if (ms == null || ms.Length == 0)
                    {
                        return;
                    }
                      XmlDocument xmldoc = new XmlDocument();
                    // With a null resolver, no external DTDs or entities are fetched.
                    xmldoc.XmlResolver = null;
                    try
                    {
                        xmldoc.Load(ms);
                        XmlNodeList groupList = xmldoc.GetElementsByTagName("group");
                        if (groupList == null)
                        {
                            return;
                        }
                        foreach (XmlElement group in groupList)
                        {
                            string groupname = group.Attributes["name"].Value;
                            XmlNodeList trendList = group.SelectNodes("trend");
                            List<RealTrend> trendinfo = new List<RealTrend>();
                            foreach (XmlElement trend in trendList)
                            {
                                RealTrend realTrend = new RealTrend();
                                realTrend.channelName = trend.Attributes["channelname"].Value;
                                // The colour is a decimal integer; for example, "255" (0x0000FF)
                                // becomes "#0000FF".
                                int color = int.Parse(trend.Attributes["color"].Value);
                              
                                realTrend.penColor = ColorHelper.ColorFromInt32(color);
                                // All five attributes are required, and a missing one throws.
                                // double.Parse follows the current culture's decimal separator.
                                // Any exception is logged below and ends the load.
                                realTrend.penWidth = int.Parse(trend.Attributes["penwidth"].Value);
                                realTrend.rangeMax = double.Parse( trend.Attributes["rangemax"].Value);
                                realTrend.rangeMin = double.Parse(trend.Attributes["rangemin"].Value);
                                trendinfo.Add(realTrend);
                            }
                            // A repeated group name, in any letter case, overwrites the earlier
                            // one.
                            dictTrends[groupname] = trendinfo.ToArray();
                        }
                    }
                    catch (Exception err)
                    {
                        Env.Current.Logger.LogError("RealTrendManager", err.ToString());
                    }
                }
            }
        }
    }
}
