/*
 * Loads the header for one station's real-time data table from a stored procedure that returns two
 * result sets. The first set holds one row of station fields; the second holds one row per sensor
 * with three text columns. GetTHEAD reads the sets in that order and builds the object only when
 * both are present. Every string is HTML-encoded as it is read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace webSCADA.DAL
{
    internal class StationRealTimeDataTHEAD
    {
        private string _StationName;
        /// <summary>
        /// Each tuple carries the three text columns of one sensor row, in reader order.
        /// </summary>
        private List<Tuple<string, string, string>> _Sensors;

        internal int StationSN
        {
            get;
            private set;
        }

        internal string StationName
        {
            get
            {
                return _StationName;
            }
            private set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _StationName = value;
            }
        }

        internal int PostInterval
        {
            get;
            private set;
        }

        internal int CollectInterval
        {
            get;
            private set;
        }

        /// <summary>
        /// Null rather than empty when the second result set has no rows.
        /// </summary>
        public List<Tuple<string, string, string>> Sensors
        {
            get
            {
                return _Sensors;
            }
            private set
            {
                _Sensors = value;
            }
        }

        /// <summary>
        /// Returns null when the first result set is empty or no second result set follows. The
        /// header values are held in locals because the instance is built only after the sensors
        /// have been read.
        /// </summary>
        internal static StationRealTimeDataTHEAD GetTHEAD(int StationSN)
        {
            StationRealTimeDataTHEAD records = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_StationRealTimeDataTHEAD]";
                    cmd.Parameters.Add("@StationSN", System.Data.SqlDbType.Int).Value = StationSN;
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int stationSN = reader.GetInt32(0);
                            string stationName = HttpUtility.HtmlEncode(reader.GetString(1));
                            int postInterval = reader.GetInt32(2);
                            int collectInterval = reader.GetInt32(3);

                            // NextResult moves the reader to the sensor rows, after which the
                            // header row can no longer be read; that is why its columns were
                            // copied first.
                            if (reader.NextResult())
                            {
                                List<Tuple<string, string, string>> sensors = null;
                                while (reader.Read())
                                {
                                    // The list is created on the first sensor row only, so a
                                    // station with no sensor rows gets Sensors == null.
                                    if (sensors == null)
                                        sensors = new List<Tuple<string, string, string>>();
                                    sensors.Add(Tuple.Create<string, string, string>(
                                        HttpUtility.HtmlEncode(reader.GetString(0)),
                                        HttpUtility.HtmlEncode(reader.GetString(1)),
                                        HttpUtility.HtmlEncode(reader.GetString(2))));
                                }

                                // If stationName is blank, the private setter throws here and the
                                // method fails instead of returning null.
                                records = new StationRealTimeDataTHEAD()
                                {
                                    StationSN = stationSN,
                                    StationName = stationName,
                                    PostInterval = postInterval,
                                    CollectInterval = collectInterval,
                                    Sensors = sensors,
                                };
                            }
                        }
                    }
                }
            }
            return records;
        }
    }   
}
