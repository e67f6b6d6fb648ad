/*
 * Stores historical trend groups, each an array of HisTreand pens, under case-insensitive group
 * names. Load rebuilds the whole set from XML bytes sent by the server. Each group element gives a
 * name, its trend children give the pens, and each colour integer goes through ColorHelper into a
 * hex string. The indexer, TrendNames, Add and Remove then read or edit the stored set.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;

namespace WebScada
{
    public class HisTrendManager
    {
        Dictionary<string, HisTreand[]> dictTrends = new Dictionary<string, HisTreand[]>(
                  StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Unknown names give a new empty array, not null.
        /// </summary>
        public HisTreand[] this[string name]
        {
            get
            {
                if (dictTrends.ContainsKey(name))
                {
                    return dictTrends[name];
                }
                else
                {
                    return new HisTreand[0];
                }
            }
        }

        public string[] TrendNames
        {
            get
            {
                string[] names = new string[dictTrends.Count];
                dictTrends.Keys.CopyTo(names, 0);
                return names;
            }
        }


        public void Clear()
        {
            dictTrends.Clear();
        }

        /// <summary>
        /// Add keeps an existing entry, so a name already present, in any letter case, is left
        /// unchanged.
        /// </summary>
        public void Add(string name, HisTreand[] histrend)
        {
            if (!dictTrends.ContainsKey(name))
            {
                dictTrends.Add(name, histrend);
            }
        }

        public void Remove(string name)
        {
            if (dictTrends.ContainsKey(name))
            {
                dictTrends.Remove(name);
            }
        }

        public void Load(byte[] datas)
        {
            if (datas != null && datas.Length > 0)
            {
                // Old groups are dropped only when there are bytes to parse, and before parsing
                // starts. A failure midway therefore leaves just the groups read so far.
                Clear();
                using (MemoryStream ms = new MemoryStream(datas))
                {

                    if (ms == null || ms.Length == 0)
                    {
                        return;
                    }
                    XmlDocument doc = new XmlDocument();
                    // A null resolver stops the parser from fetching external DTDs or entities.
                    doc.XmlResolver = null;
                    try
                    {
                        doc.Load(ms);
                        // Group elements are matched at any depth, but only each group's direct
                        // trend children are read.
                        XmlNodeList groups = doc.GetElementsByTagName("group");
                        if (groups == null)
                        {
                            return;
                        }
                        foreach (XmlElement group in groups)
                        {
                            string groupname = group.Attributes["name"].Value;
                            XmlNodeList trendList = group.SelectNodes("trend");
                            List<HisTreand> trendinfo = new List<HisTreand>();
                            foreach (XmlElement trend in trendList)
                            {
                                HisTreand hisTrend = new HisTreand();
                                // channelname, color, penwidth, rangemax, rangemin, description
                                // and unit are all required. A missing one makes Attributes[...]
                                // null and throws, and a bad number throws FormatException; the
                                // catch logs either and ends the load.
                                hisTrend.channelName = trend.Attributes["channelname"].Value;
                                int color = int.Parse(trend.Attributes["color"].Value);
                                hisTrend.penColor = ColorHelper.ColorFromInt32(color);
                                hisTrend.penWidth = int.Parse(trend.Attributes["penwidth"].Value);
                                hisTrend.rangeMax = double.Parse(trend.Attributes["rangemax"].Value);
                                hisTrend.rangeMin = double.Parse(trend.Attributes["rangemin"].Value);
                                hisTrend.description = trend.Attributes["description"].Value;
                                hisTrend.unit = trend.Attributes["unit"].Value;
                                // digCount is optional; when it is absent the constructor's 0
                                // stays.
                                if (trend.Attributes["digCount"] != null)
                                {
                                    hisTrend.digCount = int.Parse(trend.Attributes["digCount"].Value);
                                }
                                trendinfo.Add(hisTrend);
                            }
                            // Indexer assignment means a later group with the same name, ignoring
                            // case, replaces the earlier one.
                            dictTrends[groupname] = trendinfo.ToArray();
                        }
                    }
                    catch (Exception err)
                    {
                        Env.Current.Logger.LogError("HisTrendManager", err.ToString());
                    }
                }
            }
        }
    }
}
