/*
 * Validates and converts sensor ID text, and builds a station panel as HTML. GetSensorIDTableType
 * turns comma-separated IDs into a one-column Int32 table. GetStationNestedSensor calls
 * __GetStationNestedSensor, which reads stations from a stored procedure's first result set and
 * attaches the second set's sensors to them, then writes one div and table per station. Database
 * text is HTML-encoded as it is read, so the writer inserts it unchanged.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL
{
    public partial class Logic
    {
        /// <summary>
        /// Each value divides 60, so stepping a whole day by any of them in minutes ends exactly at
        /// the next midnight, after 288, 144, 96, 48 or 24 steps.
        /// </summary>
        internal static readonly int[] IntervalTime = new[] { 5, 10, 15, 30, 60 };

        internal static bool SensorIDIsUInt(string value)
        {
            uint i;
            // Null, empty and fractional text, and numbers outside 0 to 4294967295, give false.
            // The parsed number is discarded.
            return uint.TryParse(value, out i);
        }

        internal static DataTable GetSensorIDTableType(string str)
        {
            if (string.IsNullOrWhiteSpace(str)) throw new System.ArgumentException();
            using (var dt = new DataTable()
            {
                Columns =
                { 
                    new DataColumn()
                    {
                        AllowDBNull = false,
                        ColumnName = "SensorID",
                        DataType = System.Type.GetType("System.Int32")
                    }
                }
            })
            {
                var parts = str.Split(',');
                // Every comma-separated piece must parse as Int32. "3,7" gives rows 3 and 7, while
                // "3,,7" or a trailing comma throws FormatException, and a value past int.MaxValue
                // throws OverflowException. Repeated IDs become separate rows.
                var sensorIDs = System.Array.ConvertAll(parts, x => int.Parse(x));
                foreach (var item in sensorIDs)
                {
                    var dtrow = dt.NewRow();
                    dtrow["SensorID"] = item;
                    dt.Rows.Add(dtrow);
                }
                return dt;
            }
        }

        internal static string GetStationNestedSensor()
        {
            StringBuilder sb = new StringBuilder();
            var list = __GetStationNestedSensor();
            // A null list means no station rows came back, and the method then returns an empty
            // string.
            if (list != null)
            {
                foreach (var station in list)
                {
                    sb.AppendFormat("<div id='{0}'>", station.Item1);
                    sb.AppendFormat("<table class='edit'><caption>{0}</caption>", station.Item2);
                    foreach (var sensor in station.Item3)
                    {
                        // The key fills the accesskey attribute and the name fills the header
                        // cell. The span before the group text stays empty.
                        sb.AppendFormat("<tr><th accesskey='{0}'>{1}:</th><td><span></span> {2}</td></tr>", sensor.Key, sensor.Value.Item1, sensor.Value.Item2);
                    }
                    sb.Append("</table></div>");
                }
            }
            return sb.ToString();
        }
        static List<System.Tuple<int, string, Dictionary<string, System.Tuple<string, string>>>> __GetStationNestedSensor()
        {
            List<System.Tuple<int, string, Dictionary<string, System.Tuple<string, string>>>> result = null;
            using (var conn = new SqlConnection(DB.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Logic_GetStationNestedSensor]";
                conn.Open();
                using (var dr = cmd.ExecuteReader())
                {
                    // HasRows covers only the first result set. When it holds no stations, the
                    // sensor set is never read and null is returned.
                    if (dr.HasRows)
                    {
                        result = new List<System.Tuple<int, string, Dictionary<string, System.Tuple<string, string>>>>();
                        while (dr.Read())
                        {
                            result.Add(System.Tuple.Create(dr.GetInt32(0), HttpUtility.HtmlEncode(dr.GetString(1)), new Dictionary<string, System.Tuple<string, string>>()));
                        }
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                var SensorKey = HttpUtility.HtmlEncode(dr.GetString(0));
                                var SensorName = HttpUtility.HtmlEncode(dr.GetString(1));
                                var StationSN =dr.GetInt32(2); 
                                var SensorGroup = HttpUtility.HtmlEncode(dr.GetString(3));
                                // A sensor is attached to the station with the same number from
                                // the first set, and is dropped if none matches. Dictionary.Add
                                // throws ArgumentException when one station receives the same
                                // encoded key twice.
                                var sensor = result.Find(x => x.Item1 == StationSN);
                                if (sensor != null)
                                {
                                    // A blank or whitespace-only group is stored as empty text.
                                    sensor.Item3.Add(SensorKey, System.Tuple.Create(SensorName, string.IsNullOrWhiteSpace(SensorGroup) ? "" : string.Format("{0}", SensorGroup)));
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
