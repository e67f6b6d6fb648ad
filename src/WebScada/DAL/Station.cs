/*
 * Maps rows of the Station table to Station objects and back through ADO.NET. Each method opens
 * its own SqlConnection from DB.ConnectionString and disposes it before returning. Readers call
 * GetAll, GetByStationID, GetStationMap or GetStationCount; writers fill a Station and call Create
 * or Update, or pass an ID to Delete. Text columns are HTML-encoded as they are read, so loaded
 * objects hold encoded names. Create and Update turn the stored procedure's integer scalar into a
 * success flag plus a display message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Web;

namespace webSCADA.DAL
{
    /// <summary>
    /// Setters are internal or private, so only code in this assembly can fill an instance, mainly
    /// the loaders below through object initializers. The string setters reject null, empty or
    /// whitespace with ArgumentNullException.
    /// </summary>
    public class Station
    {
        /// <summary>
        /// These backing fields exist so the setters can validate; each stays null until its
        /// property is assigned.
        /// </summary>
        private string _StationName;
        private string _EquipmentName;
        private string _DistrictName;

        public int StationID
        {
            get;
            internal set;
        }

        public int StationSN
        {
            get;
            internal set;
        }

        public string StationName
        {
            get
            {
                return _StationName;
            }
            internal set
            {
                // A blank name read from the database makes the whole load throw here rather than
                // produce a Station with an empty name.
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _StationName = value;
            }
        }

        public string EquipmentName
        {
            get
            {
                return _EquipmentName;
            }
            internal set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _EquipmentName = value;
            }
        }

        public int DistrictID
        {
            get;
            internal set;
        }

        public int PostInterval
        {
            get;
            internal set;
        }

        public int CollectInterval
        {
            get;
            internal set;
        }

        public int Sort
        {
            get;
            internal set;
        }

        public string DistrictName
        {
            get
            {
                return _DistrictName;
            }
            // Private setter, so only the loaders in this class assign it. Create and Update never
            // send it; the district is written through DistrictID.
            private set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentNullException();
                _DistrictName = value;
            }
        }

        /// <summary>
        /// Only GetByStationID fills Longitude and Latitude. Instances from GetAll keep the decimal
        /// default 0, and Create and Update send whatever value is held.
        /// </summary>
        internal decimal Longitude 
        {
            get;
            set;
        }

        internal decimal Latitude 
        {
            get;
            set;
        }

        /// <summary>
        /// ExecuteScalar returns the count as a boxed int, which the cast unboxes. The table is
        /// counted without a filter.
        /// </summary>
        internal static int GetStationCount()
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select count(*) from Station;";
                    conn.Open();
                    int count = (int)cmd.ExecuteScalar();
                    return count;
                }
            }
        }

        internal static List<Station> GetAll()
        {
            // Stays null when the procedure returns no rows, so callers get null rather than an
            // empty list and must check for it.
            List<Station> stations = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_GetAll]";
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            stations = new List<Station>();
                            while (reader.Read())
                            {
                                // Columns are read by position 0 to 8 in the procedure's order, so
                                // a reordered result set or a NULL in any column makes the typed
                                // getters throw. HtmlEncode runs before the setters, so a stored
                                // name "A&B" is held as "A&amp;B".
                                stations.Add(new Station()
                                {
                                    StationID = reader.GetInt32(0),
                                    StationSN = reader.GetInt32(1),
                                    StationName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                    EquipmentName = HttpUtility.HtmlEncode(reader.GetString(3)),
                                    DistrictID = reader.GetInt32(4),
                                    PostInterval = reader.GetInt32(5),
                                    CollectInterval = reader.GetInt32(6),
                                    Sort = reader.GetInt32(7),
                                    DistrictName = HttpUtility.HtmlEncode(reader.GetString(8)),
                                });
                            }
                        }
                    }
                }
            }
            return stations;
        }

        /// <summary>
        /// Returns one untyped ArrayList per row: element 0 is the int ID, element 1 the
        /// HTML-encoded name, and elements 2 and 3 the two decimal columns in reader order. Returns
        /// null when there are no rows.
        /// </summary>
        internal static List<ArrayList> GetStationMap() 
        {
            List<ArrayList> stations = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_GetStationMap]";
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            stations = new List<ArrayList>();
                            while (reader.Read())
                            {
                                ArrayList station = new ArrayList();
                                station.Add(reader.GetInt32(0));
                                station.Add(HttpUtility.HtmlEncode(reader.GetString(1)));
                                station.Add(reader.GetDecimal(2));
                                station.Add(reader.GetDecimal(3));
                                stations.Add(station);
                            }
                        }
                    }
                }
            }
            return stations;
        }

        /// <summary>
        /// Reads only the first row and returns null when the ID matches nothing. Unlike GetAll it
        /// also reads columns 9 and 10 into Longitude and Latitude.
        /// </summary>
        internal static Station GetByStationID(int StationID)
        {
            Station station = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_GetByStationID]";
                    cmd.Parameters.Add("@StationID", SqlDbType.Int).Value = StationID;
                    conn.Open();
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            station = new Station()
                            {
                                StationID = reader.GetInt32(0),
                                StationSN = reader.GetInt32(1),
                                StationName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                EquipmentName = HttpUtility.HtmlEncode(reader.GetString(3)),
                                DistrictID = reader.GetInt32(4),
                                PostInterval = reader.GetInt32(5),
                                CollectInterval = reader.GetInt32(6),
                                Sort = reader.GetInt32(7),
                                DistrictName = HttpUtility.HtmlEncode(reader.GetString(8)),
                                Longitude = reader.GetDecimal(9),
                                Latitude = reader.GetDecimal(10)
                            };
                        }
                    }
                }
            }
            return station;
        }

        /// <summary>
        /// Returns true only when exactly one row is reported affected; an unknown ID gives zero
        /// rows and false.
        /// </summary>
        internal static bool Delete(int StationID)
        {
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_Delete]";
                    cmd.Parameters.Add("@StationID", SqlDbType.Int).Value = StationID;
                    conn.Open();
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        /// <summary>
        /// Sends every editable field, with StationID as the key; Sort and DistrictName are not
        /// sent. The procedure's scalar decides the outcome: -1 means the station number is already
        /// taken, 1 means saved, and any other value is reported as an unexplained failure.
        /// </summary>
        internal Tuple<bool, string> Update()
        {
            Tuple<bool, string> ret = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_Update]";
                    // Stored-procedure parameters bind by name, so the order of these Add calls
                    // does not matter.
                    cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = this.StationSN;
                    cmd.Parameters.Add("@StationName", SqlDbType.NVarChar, 50).Value = this.StationName;
                    cmd.Parameters.Add("@EquipmentName", SqlDbType.NVarChar, 50).Value = this.EquipmentName;
                    cmd.Parameters.Add("@DistrictID", SqlDbType.Int).Value = this.DistrictID;
                    cmd.Parameters.Add("@PostInterval", SqlDbType.Int).Value = this.PostInterval;
                    cmd.Parameters.Add("@CollectInterval", SqlDbType.Int).Value = this.CollectInterval;
                    cmd.Parameters.Add("@StationID", SqlDbType.Int).Value = this.StationID;
                    cmd.Parameters.Add("@Longitude", SqlDbType.Decimal).Value = Longitude;
                    cmd.Parameters.Add("@Latitude", SqlDbType.Decimal).Value = Latitude;
                    conn.Open();
                    // A NULL or non-int scalar makes this cast throw instead of reaching the
                    // failure branch.
                    int returnValue = (int)cmd.ExecuteScalar();
                    if (returnValue == -1)
                        ret = Tuple.Create<bool, string>(false,"站号已经存在");
                    else if (returnValue == 1)
                        ret = Tuple.Create<bool, string>(true, "修改成功");
                    else
                        ret = Tuple.Create<bool, string>(false, "修改失败，原因未知。");
                }
            }
            return ret;
        }


        /// <summary>
        /// Same shape as Update but without StationID, since the row does not exist yet. The scalar
        /// maps -1 to a duplicate number, 1 to created, and anything else to an unknown failure.
        /// The new ID is not read back, so this instance keeps StationID 0.
        /// </summary>
        internal Tuple<bool, string> Create()
        {
            Tuple<bool, string> ret = null;
            using (SqlConnection conn = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Station_Create]";
                    cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = this.StationSN;
                    cmd.Parameters.Add("@StationName", SqlDbType.NVarChar, 50).Value = this.StationName;
                    cmd.Parameters.Add("@EquipmentName", SqlDbType.NVarChar, 50).Value = this.EquipmentName;
                    cmd.Parameters.Add("@DistrictID", SqlDbType.Int).Value = this.DistrictID;
                    cmd.Parameters.Add("@PostInterval", SqlDbType.Int).Value = this.PostInterval;
                    cmd.Parameters.Add("@CollectInterval", SqlDbType.Int).Value = this.CollectInterval;
                    cmd.Parameters.Add("@Longitude", SqlDbType.Decimal).Value = Longitude;
                    cmd.Parameters.Add("@Latitude", SqlDbType.Decimal).Value = Latitude;
                    conn.Open();
                    int returnValue = (int)cmd.ExecuteScalar();
                    if (returnValue == -1)
                        ret = Tuple.Create<bool, string>(false, "站号已经存在");
                    else if (returnValue == 1)
                        ret = Tuple.Create<bool, string>(true, "创建成功");
                    else
                        ret = Tuple.Create<bool, string>(false, "创建失败，原因未知。");
                }
            }
            return ret;
        }
    }
}
