/*
 * Produces a daily report as an HTML table of readings per time slot. GetDayReportDataTable runs a
 * stored procedure. Its first result set becomes one nullable Double column per sensor, named from
 * the group alias and sensor ID. A row is made for each interval of the day, and the second result
 * set's values are then dropped into matching row and column pairs. OutDayReport renders the
 * header captions and formats each cell.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL.Report
{
    /// <summary>
    /// 日报表
    /// </summary>
    public partial class DayReport
    {
        /// <summary>
        /// 格式化输出
        /// </summary>
        internal static string OutDayReport(DateTime StartDate, int IntervalTime, DataTable QueryQueue)
        {
            StringBuilder sb = new StringBuilder(@"<table class='listview'><caption><br />日报表<br />制表人：　　制表时间：</caption><thead><tr>");
            using (var dt = GetDayReportDataTable(StartDate, IntervalTime, QueryQueue))
            {
                // Captions are not encoded here because they carry a <br /> tag; their parts were
                // encoded when read.
                foreach (DataColumn dc in dt.Columns) sb.AppendFormat("<th>{0}</th>", dc.Caption);
                sb.Append("</tr></thead><tbody>");
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("<tr>");
                    foreach (DataColumn dc in dt.Columns)
                    {
                        sb.Append("<td>");
                        // The order of checks matters: DBNull prints blank before any cast is
                        // tried. Then 'K'-prefixed columns show the first label for 0 and the
                        // second otherwise, the time key prints to the minute, and the remaining
                        // values print with two decimals.
                        if (dr[dc] == System.DBNull.Value) sb.Append("");
                        else if (dc.ColumnName[0] == 'K') sb.Append((double)dr[dc] == 0 ? "开" : "关");
                        else if (dc.ColumnName == "PostDateTime") sb.Append(((DateTime)dr[dc]).ToString("yyyy-MM-dd HH:mm"));
                        else sb.Append(((double)dr[dc]).ToString("f2"));
                        sb.Append("</td>");
                    }
                    sb.Append("</tr>");
                }
            }
            return sb.Append("</tbody></table>").ToString();
        }

        /// <summary>
        /// 获取表数据
        /// </summary>
        private static DataTable GetDayReportDataTable(DateTime StartDate, int IntervalTime, DataTable QueryQueue)
        {
            using (var dt = new DataTable())
            {
                var pkdc = new DataColumn()
                {
                    AllowDBNull = false,
                    Caption = "时间",
                    ColumnName = "PostDateTime",
                    DataType = System.Type.GetType("System.DateTime"),
                    ReadOnly = true,
                    Unique = true
                };
                dt.Columns.Add(pkdc);
                // Unique, read-only slot times form the primary key that Rows.Find relies on
                // below.
                dt.PrimaryKey = new[] { pkdc };
                using (var conn = new SqlConnection(DB.ConnectionString))
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Logic_GetDayReport]";
                    cmd.Parameters.Add("@StartDate", SqlDbType.DateTime).Value = StartDate;
                    cmd.Parameters.Add("@IntervalTime", SqlDbType.Int).Value = IntervalTime;
                    cmd.Parameters.Add("@QueryQueue", SqlDbType.Structured).Value = QueryQueue;
                    conn.Open();
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            var columnStationName = HttpUtility.HtmlEncode(dr.GetString(0));
                            var columnSensorID = dr.GetInt32(1);
                            var columnGroupAlias = HttpUtility.HtmlEncode(dr.GetString(2));
                            var columnSensorName = HttpUtility.HtmlEncode(dr.GetString(3));
                            var columnGroupName = HttpUtility.HtmlEncode(dr.GetString(4));
                            var dtc = new DataColumn()
                            {
                                DefaultValue = System.DBNull.Value,
                                AllowDBNull = true,
                                Caption = string.Format("{0}<br />{1}{2}", columnStationName, columnSensorName, string.IsNullOrWhiteSpace(columnGroupName) ? "" : string.Format("({0})", columnGroupName)),
                                ColumnName = string.Format("{0}-{1}",columnGroupAlias,columnSensorID),
                                DataType = System.Type.GetType("System.Double"),
                            };
                            dt.Columns.Add(dtc);
                        }
                        var EndDate = StartDate.AddDays(1);
                        // A zero or negative IntervalTime keeps this loop from ending. From
                        // midnight, 60 gives 24 rows and 10 gives 144. The last row is the final
                        // step before the next day begins.
                        for (; StartDate < EndDate; StartDate = StartDate.AddMinutes(IntervalTime))
                        {
                            var dr1 = dt.NewRow();
                            dr1["PostDateTime"] = StartDate;
                            dt.Rows.Add(dr1);
                        }
                        // Rows are laid out before this second result set is read, because a value
                        // needs its slot row to exist.
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                var SensorID = dr.GetInt32(0);
                                var PostDateTime = dr.GetDateTime(1);
                                // The alias is encoded exactly as in the first result set so that
                                // the column name built here matches.
                                var GroupAlias = HttpUtility.HtmlEncode(dr.GetString(2));
                                var Value = dr.GetDouble(3);
                                // The lookup drops seconds and milliseconds, so 09:00:45 fills the
                                // 09:00 row, but 09:05 on an hourly grid finds nothing and is
                                // skipped. Values whose column was not defined are skipped too. A
                                // repeated slot keeps the last value read.
                                var drf = dt.Rows.Find(new DateTime(PostDateTime.Year, PostDateTime.Month, PostDateTime.Day, PostDateTime.Hour, PostDateTime.Minute, 0));
                                var column = string.Format("{0}-{1}",GroupAlias,SensorID);
                                if (drf != null && dt.Columns.Contains(column))
                                {
                                    drf[column] = Value;
                                }
                            }

                        }
                    }
                }
                return dt;
            }
        }
    }
}
