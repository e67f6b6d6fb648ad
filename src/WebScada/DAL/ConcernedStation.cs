/*
 * Manages the stations a user follows. Reading runs one procedure with two result sets: first
 * every followed sensor of the user, then the followed stations, each given the sensors whose
 * station number matches. Toggle turns a comma-separated list of station numbers into a
 * user/station table and sends it in one call. Delete removes a single user/station pair.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL
{
    public class ConcernedStation
    {
        public int StationSN { get; set; }
        public string StationName { get; set; }
        public string EquipmentName { get; set; }
        public List<Sensor> Sensors { get; set; }

        /// <summary>
        /// 删除用户关注的站点
        /// </summary>
        /// <param name="UserID">用户编号</param>
        /// <param name="StationSN">站点SN</param>
        /// <returns>删除成功返回 true 否则返回 false</returns>
        public static bool Delete(int UserID, int StationSN)
        {
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_ConcernedStation_Delete";
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = StationSN;
                    con.Open();
                    // True only when exactly one row was removed.
                    return cmd.ExecuteNonQuery() == 1;
                }
            }
        }

        /// <summary>
        /// 获取用户关注站点列表
        /// </summary>
        /// <param name="UserID">用户编号</param>
        /// <returns>用户关注站点列表</returns>
        public static List<ConcernedStation> GetsByUserID(int UserID)
        {
            // Created up front, so a user with no followed stations gets an empty list, never
            // null.
            List<ConcernedStation> l = new List<ConcernedStation>();
            using (SqlConnection con = new SqlConnection(DB.ConnectionString))
            {
                using (SqlCommand cmd = con.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "usp_ConcernedStation_Gets";
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    con.Open();
                    using (var reader = cmd.ExecuteReader())
                    {

                        #region 读取该用户关注的所有传感器
                        // All sensors of the first set are held in memory, because stations can
                        // only be matched to them after the reader has moved to the second set.
                        List<Sensor> concernedSensors = new List<Sensor>();
                        while (reader.Read())
                        {
                            concernedSensors.Add(new Sensor
                            {
                                SensorName = HttpUtility.HtmlEncode(reader.GetString(0)),
                                Channel = HttpUtility.HtmlEncode(reader.GetString(1)),
                                Unit = HttpUtility.HtmlEncode(reader.GetString(2)),
                                StationSN = reader.GetInt32(3),
                            });
                        }
                        #endregion

                        #region 读取关注站点以及其关注的传感器
                        if (reader.NextResult())
                        {
                            while (reader.Read())
                            {
                                l.Add(new ConcernedStation()
                                {
                                    StationSN = reader.GetInt32(0),
                                    StationName = HttpUtility.HtmlEncode(reader.GetString(1)),
                                    EquipmentName = HttpUtility.HtmlEncode(reader.GetString(2)),
                                    Sensors = concernedSensors.FindAll(x => x.StationSN == reader.GetInt32(0))
                                });
                            }
                        }
                        #endregion
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// 根据提供的字符串构建DataTable
        /// </summary>
        /// <param name="str">站点编号以逗号连接的字符串</param>
        /// <param name="UserID">用户编号</param>
        /// <returns>构建的DataTable，字符串无效时返回 null</returns>
        private static DataTable BuildTableFromString(string str, int UserID)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;
            string[] SNs = str.Split(',');

            // Every part must parse as an int or nothing is built. int.TryParse allows surrounding
            // spaces, so "3, 5" passes, while "3,,5" or "3,x" fails and null is returned.
            if (Array.TrueForAll(SNs, x => int.TryParse(x, out int stationSN)))
            {
                DataTable dt = new DataTable("dt");
                dt.Columns.AddRange(new DataColumn[]{
                    new DataColumn("UserID",Type.GetType("System.Int32")),
                    new DataColumn("StationSN",Type.GetType("System.Int32"))});

                // For example, "3,5" with UserID 7 gives rows (7,3) and (7,5). Repeated numbers
                // become repeated rows.
                foreach (string SN in SNs)
                {
                    DataRow r = dt.NewRow();
                    r[0] = UserID;
                    r[1] = int.Parse(SN);
                    dt.Rows.Add(r);
                }
                return dt;
            }
            else { return null; }
        }

        /// <summary>
        /// 更新关注站点
        /// </summary>
        /// <param name="str">站点编号以逗号连接的字符串</param>
        /// <param name="UserID">用户编号</param>
        /// <returns>更新状态</returns>
        public static bool Toggle(string str, int UserID)
        {
            // A null table, from a blank or bad list, returns false here before any connection is
            // opened. A using block accepts a null reference.
            using (DataTable dt = BuildTableFromString(str, UserID))
            {
                if (dt == null)
                    return false;
                using (SqlConnection con = new SqlConnection(DB.ConnectionString))
                {
                    using (SqlCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "usp_ConcernedStation_Toggle";
                        cmd.Parameters.Add("@ConcernedStation", SqlDbType.Structured).Value = dt;
                        con.Open();
                        // True when the procedure affected at least one row.
                        return cmd.ExecuteNonQuery() > 0;
                    }
                }
            }
        }
    }
}
