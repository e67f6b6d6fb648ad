/*
 * Builds a monthly cumulative-quantity report as HTML with one row per calendar day and one column
 * per sensor. GetCumulantMonthReport reads column definitions from a stored procedure's first
 * result set, creates a row for every day of the requested month, and places the second result
 * set's daily sums by exact date and "alias-sensorID" column name. OutputCumulantMonthReport picks
 * a title from Flag and renders the table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL.Report
{
    /// <summary>
    /// 累积量月报
    /// </summary>
    public partial class CumulantMonthReport
    {
        /// <summary>
        /// 格式化输出
        /// </summary>
        internal static string OutputCumulantMonthReport(DateTime QueryMonth, DataTable QueryQueue, string Flag)
        {
            // A Flag of "1" selects the first title. Any other value, including null, selects the
            // second.
            string title = (Flag == "1" ? "当月用水量" : "累积量月报");
            StringBuilder sb = new StringBuilder(string.Format("<table class='listview'><caption><br />{0}<br />制表人：　　制表时间：</caption><thead><tr>", title));
            using (var dt = GetCumulantMonthReport(QueryMonth, QueryQueue))
            {
                // Header captions are inserted raw because they contain <br /> markup, and their
                // text was encoded on read.
                foreach (DataColumn dc in dt.Columns) sb.AppendFormat("<th>{0}</th>", dc.Caption);
                sb.Append("</tr></thead><tbody>");
                foreach (DataRow dr in dt.Rows)
                {
                    sb.Append("<tr>");
                    foreach (DataColumn dc in dt.Columns)
                    {
                        sb.Append("<td>");
                        // This report has no 'K' rule. Empty cells print nothing, the Day key
                        // prints as yyyy-MM-dd, and every sum prints with two decimals.
                        if (dr[dc] == System.DBNull.Value) sb.Append("");
                        else if (dc.ColumnName == "Day") sb.Append(((DateTime)dr[dc]).ToString("yyyy-MM-dd"));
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
        private static DataTable GetCumulantMonthReport(DateTime QueryMonth, DataTable QueryQueue)
        {
            using (var dt = new DataTable())
            {
                var pkdc = new DataColumn()
                {
                    AllowDBNull = false,
                    Caption = "日期",
                    ColumnName = "Day",
                    DataType = System.Type.GetType("System.DateTime"),
                    ReadOnly = true,
                    Unique = true
                };
                dt.Columns.Add(pkdc);
                // Keying rows by Day lets each sum be located with Rows.Find.
                dt.PrimaryKey = new[] { pkdc };
                using (var conn = new SqlConnection(DB.ConnectionString))
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = "[dbo].[usp_Logic_CumulantMonthReport]";
                    cmd.Parameters.Add("@QueryMonth", SqlDbType.DateTime).Value = QueryMonth;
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
                                ColumnName = string.Format("{0}-{1}", columnGroupAlias, columnSensorID),
                                DataType = System.Type.GetType("System.Double"),
                            };
                            dt.Columns.Add(dtc);
                        }
                        // Only the year and month of QueryMonth decide the rows, though the full
                        // value goes to the procedure. A 30-day month gives 30 rows and a
                        // leap-year February gives 29.
                        var DaysInMonth = DateTime.DaysInMonth(QueryMonth.Year, QueryMonth.Month);
                        for (int d = 1; d <= DaysInMonth; d++)
                        {
                            var dr1 = dt.NewRow();
                            dr1["Day"] = new DateTime(QueryMonth.Year, QueryMonth.Month,d);
                            dt.Rows.Add(dr1);
                        }
                        // The day rows must already exist before sums from this second result set
                        // are placed.
                        if (dr.NextResult())
                        {
                            while (dr.Read())
                            {
                                var SensorID = dr.GetInt32(0);
                                var Day = dr.GetDateTime(1);
                                var GroupAlias = HttpUtility.HtmlEncode(dr.GetString(2));
                                var Sum = dr.GetDouble(3);
                                // The lookup uses the exact DateTime, so a day value with any time
                                // part matches no row and its sum is dropped. A sum for a sensor
                                // that has no column is dropped too, and a second sum for the same
                                // cell replaces the first.
                                var drf = dt.Rows.Find(Day);
                                var column = string.Format("{0}-{1}", GroupAlias, SensorID);
                                if (drf != null && dt.Columns.Contains(column))
                                {
                                    drf[column] = Sum;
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
