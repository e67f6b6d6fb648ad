/*
 * Builds chart series from one stored procedure that returns two result sets. The first holds
 * every data point (station, time, channel, value), and the second has one row per requested
 * station channel with its display names. Each series is named from station, sensor and unit. Its
 * points are the matching first-set rows as [milliseconds since 1970, value] pairs. Returns null
 * when the second set is absent or empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;

namespace webSCADA.DAL.Chart
{
    public class CurveAnalysis
    {
        /// <summary>
        /// Base for chart x values, so a reading one day after it becomes 86400000. No time-zone
        /// conversion is applied to the stored times.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        private string _Name;
        private List<ArrayList> _Data;
        public string Name
        {
            get { return _Name; }
            private set
            {
                // A blank name is rejected, so a row whose station name, sensor name and unit are
                // all blank makes Gets throw.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException();
                _Name = value;
            }
        }
        public List<ArrayList> Data
        {
            get
            {
                // Created on first read, so Data is never null, even for a series with no points.
                if (_Data == null){ _Data = new List<ArrayList>();}
                return _Data;
            }
            private set { _Data = value; }
        }

        internal static List<CurveAnalysis> Gets(DateTime StartDateTime, DateTime EndDateTime, DataTable QueryQueue)
        {
            List<CurveAnalysis> l = null;
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Logic_CurveAnalysis]";
                    cmd.Parameters.Add("@StartDateTime", SqlDbType.DateTime).Value = StartDateTime;
                    cmd.Parameters.Add("@EndDateTime", SqlDbType.DateTime).Value = EndDateTime;
                    // Passed as a table-valued parameter, so the DataTable's columns must match
                    // the table type the procedure declares.
                    cmd.Parameters.Add("@QueryQueue", SqlDbType.Structured).Value = QueryQueue;
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        // Stays null when the first set has no rows. In that case every series
                        // keeps an empty Data list.
                        List<Tuple<int, DateTime, string, double>> Temporary = null;
                        //读取数据点结果
                        if (reader.HasRows)
                        {
                            Temporary = new List<Tuple<int, DateTime, string, double>>();
                            while (reader.Read())
                            {
                                int StationSN = reader.GetInt32(0);
                                DateTime CreateDateTime = reader.GetDateTime(1);
                                string Channel = HttpUtility.HtmlEncode(reader.GetString(2));
                                double RealTimeData = reader.GetDouble(3);
                                Temporary.Add(Tuple.Create<int, DateTime, string, double>(StationSN, CreateDateTime, Channel, RealTimeData));
                            }
                        }

                        //读取CurveAnalysis结果
                        if (reader.NextResult())
                        {
                            if (reader.HasRows)
                            {
                                l = new List<CurveAnalysis>();
                                while (reader.Read())
                                {
                                    string StationName = HttpUtility.HtmlEncode(reader.GetString(0));
                                    int StationSN = reader.GetInt32(1);
                                    string Channel = HttpUtility.HtmlEncode(reader.GetString(2));
                                    string SensorName = HttpUtility.HtmlEncode(reader.GetString(3));
                                    string Unit = HttpUtility.HtmlEncode(reader.GetString(4));
                                    CurveAnalysis ca = new CurveAnalysis()
                                    {
                                        Name = $"{StationName}{SensorName}{(string.IsNullOrWhiteSpace(Unit) ? "" : $"({Unit})")}"
                                    };
                                    if (Temporary != null)
                                    {
                                        // Points are matched on station number and channel. Both
                                        // channel strings were HTML-encoded the same way, so the
                                        // comparison lines up. Points keep the order of the first
                                        // set, and x is a double count of milliseconds.
                                        ca.Data = (from Result in Temporary where Result.Item1 == StationSN && Result.Item3 == Channel select new ArrayList() { Result.Item2.Subtract(Epoch).TotalMilliseconds, Result.Item4 }).ToList();
                                    }
                                    l.Add(ca);
                                }
                            }
                        }
                    }
                }
            }
            return l;
        }
    }
}
