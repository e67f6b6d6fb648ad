/*
 * Data access for sensors: a Sensor entity plus methods that each open their own SqlConnection,
 * run one stored procedure and close it. Read methods build Sensor objects or lookup maps from
 * reader rows, HTML-encoding every text column as it is read. Write methods send a sensor's fields
 * as typed parameters and translate the procedure's integer return code into a success flag and a
 * Chinese message. Setters are internal or private, so code outside the assembly can only read a
 * Sensor. The setters reject blank names, channels and station names and a null unit.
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
    /// The read methods fill an instance from columns 0 to 6 in the order SensorID, SensorName,
    /// Channel, StationSN, Unit, Sort, StationName.
    /// </summary>
    public class Sensor
    {
        /// <summary>
        /// 传感器ID
        /// </summary>
        public int SensorID { get; internal set; }

        /// <summary>
        /// 传感器名称
        /// </summary>
        public string SensorName
        {
            get
            {
                return _SensorName;
            }
            internal set
            {
                // Null, empty and whitespace-only names all throw ArgumentNullException, so a
                // blank name is never stored, though the field stays null until the setter runs.
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException();
                _SensorName = value;
            }
        }
        string _SensorName;

        /// <summary>
        /// 站点通道
        /// </summary>
        public string Channel
        {
            get
            {
                return _Channel;
            }
            internal set
            {
                // The channel follows the same rule as the name: blank text throws instead of
                // being stored.
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException();
                _Channel = value;
            }
        }
        string _Channel;

        /// <summary>
        /// 所属的站号
        /// </summary>
        public int StationSN { get; internal set; }

        /// <summary>
        /// 传感器的单位
        /// </summary>
        public string Unit
        {
            get
            {
                return _Unit;
            }
            internal set
            {
                // Unlike the name and channel, the unit only rejects null, so an empty string is
                // an accepted unit.
                if (value == null) throw new ArgumentNullException();
                _Unit = value;
            }
        }
        string _Unit;

        /// <summary>
        /// 在站点详情中的排序
        /// </summary>
        public int Sort { get; internal set; }

        /// <summary>
        /// The setter is private, so only the read methods of this class fill the station name;
        /// Create and Update never send it.
        /// </summary>
        public string StationName
        {
            get
            {
                return _StationName;
            }
            private set
            {
                if (string.IsNullOrWhiteSpace(value)) throw new ArgumentNullException();
                _StationName = value;
            }
        }
        string _StationName;



        /// <summary>
        /// 更新累积量，10次记录平均的时间传感器ID
        /// </summary>
        /// <param name="SensorID">累积量ID</param>
        /// <param name="ParentSensorID">累积量10次记录平均的时间传感器ID</param>
        /// <returns>成功，和结果原因</returns>
        /// <remarks>没特殊情况不要动设计上的传感器ID</remarks>
        internal static Tuple<bool, string> UpdateParentSensorID(int SensorID, int? ParentSensorID)
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "usp_Sensor_UpdateParentSensorID";
                cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                // When ParentSensorID is null, the parameter is left out entirely rather than sent
                // as NULL.
                if (ParentSensorID.HasValue)
                    cmd.Parameters.Add("@ParentSensorID", SqlDbType.Int).Value = ParentSensorID.Value;
                conn.Open();
                // The unboxing cast needs the procedure's scalar to be an int; a null or
                // differently typed result throws before reaching the switch.
                var ret = (int)cmd.ExecuteScalar();
                Tuple<bool, string> result = null;

                // Return code 1 is the only success. Codes 0 and -1 to -5 each map to their own
                // failure message, and any other value falls through to the generic unknown-reason
                // message.
                switch (ret)
                {
                    case 1:
                        result = new Tuple<bool, string>(true, "操作成功");
                        break;
                    case 0:
                        result = new Tuple<bool, string>(false, "更新失败");
                        break;
                    case -2:
                        result = new Tuple<bool, string>(false, "待修改的传感器不存在");
                        break;
                    case -3:
                        result = new Tuple<bool, string>(false, "指定的父传感器不存在");
                        break;
                    case -1:
                        result = new Tuple<bool, string>(false, "父传感器不能是自身");
                        break;
                    case -4:
                        result = new Tuple<bool, string>(false, "待修改的传感器不是累积量");
                        break;
                    case -5:
                        result = new Tuple<bool, string>(false, "父传感器不是累积量");
                        break;
                    default:
                        result = new Tuple<bool, string>(false, "更新失败原因未知");
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// 获取所有的传感器
        /// </summary>
        /// <returns>传感器ID，站点名-传感器名</returns>
        internal static Dictionary<string, string> GetAllForSensorIDAndChannel()
        {
            // Keys are sensor IDs as decimal strings, so 15 becomes "15"; values are the second
            // column, HTML-encoded. A repeated ID makes Dictionary.Add throw.
            Dictionary<string, string> result = new Dictionary<string,string>();
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "usp_Sensor_GetAllForSensorIDAndChannel";
                conn.Open();
                using (var sdr = cmd.ExecuteReader())
                {
                    while (sdr.Read())
                        result.Add(sdr.GetInt32(0).ToString(), HttpUtility.HtmlEncode(sdr.GetString(1)));
                }
            }
            return result;
        }

        /// <summary>
        /// 根据传感器ID获取传感器实体
        /// </summary>
        /// <param name="SensorID"></param>
        /// <returns></returns>
        internal static Sensor GetBySensorID(Int32 SensorID)
        {
            Sensor sensor = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Sensor_GetBySensorID]";
                cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                conn.Open();
                using (var sdr = cmd.ExecuteReader())
                {
                    // Only the first row is read, and the method returns null when the procedure
                    // returns no row.
                    if (sdr.Read())
                    {
                        // Text columns are encoded before reaching the validating setters, so a
                        // blank name, channel or station name throws ArgumentNullException. A NULL
                        // in any of the seven columns makes the typed Get call throw.
                        sensor = new Sensor()
                        {
                            SensorID = sdr.GetInt32(0),
                            SensorName = HttpUtility.HtmlEncode(sdr.GetString(1)),
                            Channel = HttpUtility.HtmlEncode(sdr.GetString(2)),
                            StationSN = sdr.GetInt32(3),
                            Unit = HttpUtility.HtmlEncode(sdr.GetString(4)),
                            Sort = sdr.GetInt32(5),
                            StationName = HttpUtility.HtmlEncode(sdr.GetString(6))
                        };
                    }
                }
            }
            return sensor;
        }

        /// <summary>
        /// 根据站号获取所有的传感器的详情
        /// </summary>
        /// <param name="StationSN">站号</param>
        /// <returns>没有返回Null</returns>
        internal static List<Sensor> GetsByStationSN(Int32 StationSN)
        {
            // With no rows the result is null rather than an empty list, so a caller has to test
            // for null before iterating.
            List<Sensor> sensors = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Sensor_GetsByStationSN]";
                cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = StationSN;
                conn.Open();
                using (var sdr = cmd.ExecuteReader())
                    if (sdr.HasRows)
                    {
                        sensors = new List<Sensor>();
                        // Sensors are added in the order the procedure returns them.
                        while (sdr.Read())
                        {
                            sensors.Add(new Sensor()
                            {
                                SensorID = sdr.GetInt32(0),
                                SensorName = HttpUtility.HtmlEncode(sdr.GetString(1)),
                                Channel = HttpUtility.HtmlEncode(sdr.GetString(2)),
                                StationSN = sdr.GetInt32(3),
                                Unit = HttpUtility.HtmlEncode(sdr.GetString(4)),
                                Sort = sdr.GetInt32(5),
                                StationName = HttpUtility.HtmlEncode(sdr.GetString(6))
                            });
                        }
                    }
            }
            return sensors;
        }

        /// <summary>
        /// 删除传感器
        /// </summary>
        /// <param name="SensorID">传感器编号ID</param>
        /// <returns>true:成功 false：失败</returns>
        internal static bool Delete(Int32 SensorID)
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Sensor_Delete]";
                cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                conn.Open();
                // Success here means a return value of 0, unlike UpdateParentSensorID, Update and
                // Create, where 1 means success.
                return (int)cmd.ExecuteScalar() == 0;
            }
        }

        /// <summary>
        /// 更改传感器信息
        /// </summary>
        /// <returns>元组， 第一值：成功或失败，第二值：原因</returns>
        internal Tuple<bool, string> Update()
        {
            // 待返回的值
            Tuple<bool, string> result = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Sensor_Update]";
                // Values are stored as entered; the getters HTML-encode them on reading.
                cmd.Parameters.Add("@SensorName", SqlDbType.NVarChar, 20).Value = this.SensorName;
                // The declared NVarChar sizes of 20, 3 and 10 limit how many characters of the
                // name, channel and unit are sent.
                cmd.Parameters.Add("@Channel", SqlDbType.NVarChar, 3).Value = this.Channel;
                cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = this.StationSN;
                cmd.Parameters.Add("@Unit", SqlDbType.NVarChar, 10).Value = this.Unit;
                cmd.Parameters.Add("@Sort", SqlDbType.Int).Value = this.Sort;
                // The row to change is chosen by SensorID, while StationSN, Channel and the other
                // fields are overwritten from this object.
                cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                conn.Open();
                // A result of -1 means the station already has a sensor on this channel, and its
                // message includes the station number and the HTML-encoded channel. A result of 1
                // is success, and 0 or any other value gives the generic failure.
                switch ((int)cmd.ExecuteScalar())
                {
                    case -1:
                        result = Tuple.Create(false, string.Format("站号{0}的站点已经存在{1}通道号", this.StationSN, HttpUtility.HtmlEncode(this.Channel)));
                        break;
                    case 1:
                        result = Tuple.Create(true, "修改成功");
                        break;
                    case 0:
                    default:
                        {
                            result = Tuple.Create(false, "修改失败，原因未知。");
                            break;
                        }
                }
            }
            // The default branch covers every other code, so the returned tuple is never null.
            return result;
        }

        /// <summary>
        /// 新增一个传感器
        /// </summary>
        /// <returns>成功还是失败以及理由</returns>
        internal Tuple<bool, string> Create()
        {
            // 待返回的值
            Tuple<bool, string> result = null;
            // Create sends the same fields as Update except SensorID, which it neither sends nor
            // sets on this object afterwards.
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            using (SqlCommand cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_Sensor_Create]";
                cmd.Parameters.Add("@SensorName", SqlDbType.NVarChar, 20).Value = SensorName;
                cmd.Parameters.Add("@Channel", SqlDbType.NVarChar, 3).Value = Channel;
                cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = StationSN;
                cmd.Parameters.Add("@Unit", SqlDbType.NVarChar, 10).Value = Unit;
                cmd.Parameters.Add("@Sort", SqlDbType.Int).Value = Sort;
                conn.Open();
                // The codes match Update: 1 is success, -1 is a duplicate channel within the
                // station, and any other value is a generic failure.
                switch ((int)cmd.ExecuteScalar())
                {
                    case -1:
                        result = Tuple.Create(false, "该站点下已经存在此通道号的传感器");
                        break;
                    case 1:
                        result = Tuple.Create(true, "添加传感器成功");
                        break;
                    case 0:
                    default:
                        result = Tuple.Create(false, "添加失败，未知原因。");
                        break;
                }
            }
            return result;
        }
    }
}
