/*
 * Loads parent–child relations between sensors from one stored procedure with two result sets,
 * HTML-encoding text columns as they are read. The first set lists child sensors with their parent
 * ID and is buffered as tuples. The second set lists parent sensors, and each one gets its
 * matching children copied into its ChildrenSensor map.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data;

namespace webSCADA.DAL
{
    /// <summary>
    /// 传感器关系中的元素
    /// </summary>
    public class SensorRelations
    {
        public Int32 SensorID { get; set; }
        public string SensorName { get; set; }
        public string Channel { get; set; }
        public string StationName { get; set; }
        public Dictionary<int, string> ChildrenSensor
        {
            get
            {
                return _ChildrenSensor;
            }
        }
        /// <summary>
        /// The map is created with the object and exposed only through a getter, so it is never
        /// replaced, though its contents can still be changed.
        /// </summary>
        Dictionary<int, string> _ChildrenSensor = new Dictionary<int, string>();

        internal static List<SensorRelations> GetSensorRelations()
        {
            List<SensorRelations> result = null;
            // The tuple items are child ID, name, channel, station name and parent ID. The buffer
            // is needed because the reader moves forward only and the parents arrive after the
            // children.
            var Temp = new List<Tuple<int, string, string, string, Int32>>();

            using (var conn = new SqlConnection(DB.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "usp_Sensor_GetSensorRelations";
                conn.Open();
                using (var sdr = cmd.ExecuteReader())
                {
                    if(sdr.HasRows)
                    while (sdr.Read())
                    {
                        var SensorID = sdr.GetInt32(0);
                        var SensorName = HttpUtility.HtmlEncode(sdr.GetString(1));
                        var Channel = HttpUtility.HtmlEncode(sdr.GetString(2));
                        var StationName = HttpUtility.HtmlEncode(sdr.GetString(3));
                        // GetInt32 throws on NULL, so every row of the first set has to carry a
                        // parent ID.
                        var ParentSensorID = sdr.GetInt32(4);

                        Temp.Add(Tuple.Create(SensorID, SensorName, Channel, StationName, ParentSensorID));
                    }

                    // 根据Temp，填充子传感器
                    if (sdr.NextResult())
                    {
                        // When the second set is missing or empty, the method returns null rather
                        // than an empty list.
                        if (sdr.HasRows)
                        {
                            result = new List<SensorRelations>();
                            while(sdr.Read())
                            {
                                // SensorID, SensorName, Channel, StationName
                                var SensorID = sdr.GetInt32(0);
                                var SensorName = HttpUtility.HtmlEncode(sdr.GetString(1));
                                var Channel = HttpUtility.HtmlEncode(sdr.GetString(2));
                                var StationName = HttpUtility.HtmlEncode(sdr.GetString(3));
                                // Each parent scans the whole child buffer, so a child whose
                                // parent ID matches no row of the second set is left out.
                                var Children = Temp.FindAll(x => x.Item5 == SensorID);
                                var newone = new SensorRelations
                                {
                                    SensorID = SensorID,
                                    SensorName = SensorName,
                                    Channel = Channel,
                                    StationName = StationName
                                };
                                // Each value reads as StationName-SensorName(Channel), so station
                                // "S1", sensor "T" and channel "A1" give "S1-T(A1)". A child ID
                                // repeated under one parent makes Dictionary.Add throw.
                                Children.ForEach(x=>newone.ChildrenSensor.Add(x.Item1, string.Format("{0}-{1}({2})", x.Item4, x.Item2,x.Item3)));
                                result.Add(newone);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
