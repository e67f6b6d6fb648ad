/*
 * Data access for alarm limits on sensors, where each method opens its own connection and calls
 * one stored procedure. Create inserts the current instance and maps the procedure's scalar to a
 * success flag and message, and Delete removes a limit by ID. The two station lookups return
 * differently shaped lists: one names each limit by equipment and sensor, the other carries the
 * channel. Both return null rather than an empty list when the station has no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL
{
    /// <summary>
    /// One alarm limit on one sensor; the alarm name is stored as entered and HTML-encoded when read
    /// back.
    /// </summary>
    public class AlarmSetting
    {
        /// <summary>
        /// Filled only by GetAlarmSettingsByStationSN; GetsByStationSN leaves it 0.
        /// </summary>
        public int ID { get; set; }
        public string AlarmName { get; set; }
        public byte AlarmType { get; set; }
        public double LitmitValue { get; set; }
        /// <summary>
        /// Filled only by GetsByStationSN.
        /// </summary>
        public string Channel { get; set; }
        /// <summary>
        /// Read only by Create; neither lookup sets it.
        /// </summary>
        public int SensorID { get; set; }

        internal Tuple<bool, string> Create()
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_AlarmSetting_Create";
                    cmd.Parameters.Add("@AlarmName", SqlDbType.NVarChar, 50).Value = AlarmName;
                    cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                    cmd.Parameters.Add("@AlarmType", SqlDbType.TinyInt).Value = AlarmType;
                    cmd.Parameters.Add("@LitmitValue", SqlDbType.Float).Value = LitmitValue;
                    con.Open();
                    // The scalar is cast straight to int, so the procedure must return an integer.
                    // -1 means this sensor already has this alarm type, 0 means the insert failed,
                    // and any other value counts as success. The messages are returned to the
                    // caller as they are.
                    switch ((int)cmd.ExecuteScalar())
                    {
                        case -1: return new Tuple<bool, string>(false, "该传感器已经存在该报警类型");
                        case 0: return new Tuple<bool, string>(false, "添加报警设置失败");
                        default: return new Tuple<bool, string>(true, "添加报警设置成功");
                    }
                }
            }
        }

        internal static bool Delete(int ID)
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_AlarmSetting_Delete";
                    cmd.Parameters.Add("@ID", SqlDbType.Int).Value = ID;
                    con.Open();
                    // True only when exactly one row was affected, so an ID that does not exist
                    // gives false.
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        /// <summary>
        /// 通过站编号获取该站报警设置
        /// </summary>
        /// <param name="StationSN">站编号</param>
        /// <returns>该站报警设置</returns>
        internal static List<AlarmSetting> GetAlarmSettingsByStationSN(int StationSN)
        {
            // Stays null when the reader has no rows, so callers must check for null rather than
            // for an empty list.
            List<AlarmSetting> l = null;
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_AlarmSetting_GetAlarmSettingsByStationSN";
                    cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = StationSN;
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            l = new List<AlarmSetting>();
                            while (reader.Read())
                            {
                                // Columns are read by position: 0 ID, 1 sensor name, 2 alarm type,
                                // 3 limit, 4 equipment name. Changing the procedure's column order
                                // or types breaks these typed reads.
                                int ID = reader.GetInt32(0);
                                string SensorName = HttpUtility.HtmlEncode(reader.GetString(1));
                                byte AlarmType = reader.GetByte(2);
                                double LitmitValue = reader.GetDouble(3);
                                string EquipmentName = HttpUtility.HtmlEncode(reader.GetString(4));
                                // The name is composed as "equipment - sensor", for example "Pump1
                                // - Pressure", from parts already encoded above, so it needs no
                                // further encoding when shown.
                                l.Add(new AlarmSetting()
                                {
                                    ID = ID,
                                    AlarmName = string.Format("{0} - {1}", EquipmentName, SensorName),
                                    AlarmType = AlarmType,
                                    LitmitValue = LitmitValue
                                });
                            }
                        }
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// 通过站编号获取该站报警设置
        /// </summary>
        /// <param name="StationSN">站编号</param>
        /// <returns>该站报警设置</returns>
        internal static List<AlarmSetting> GetsByStationSN(uint StationSN)
        {
            List<AlarmSetting> l = null;
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_AlarmSetting_GetsByStationSN";
                    // The SQL parameter is a signed int, so the unsigned station number is cast to
                    // it.
                    cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = (int)StationSN;
                    con.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            l = new List<AlarmSetting>();
                            while (reader.Read())
                            {
                                // Here the columns are 0 alarm name, 1 type, 2 limit and 3
                                // channel. The name comes straight from the row rather than being
                                // composed as in the other lookup.
                                string AlarmName = HttpUtility.HtmlEncode(reader.GetString(0));
                                byte AlarmType = reader.GetByte(1);
                                double LitmitValue = reader.GetDouble(2);
                                string Channel = HttpUtility.HtmlEncode(reader.GetString(3));
                                l.Add(new AlarmSetting()
                                {
                                    AlarmName = AlarmName,
                                    AlarmType = AlarmType,
                                    LitmitValue = LitmitValue,
                                    Channel = Channel
                                });
                            }
                        }
                    }
                }
            }
            return l;
        }
    }
}
