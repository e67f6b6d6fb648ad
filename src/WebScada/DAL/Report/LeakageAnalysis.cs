/*
 * Builds an hourly leakage-analysis table for one sensor and date. GetDataTable reads three result
 * sets from a stored procedure into lists: a caption row, the column definitions, and per-hour
 * sums. Only after the connection closes does it build a table with an hour key, one Double column
 * per listed sensor, and 24 rows, filling cells from the sums. OutputHTML renders that table with
 * two extra blank columns after the data columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;

namespace webSCADA.DAL.Report
{
    /// <summary>
    /// 漏损分析
    /// </summary>
    public partial class LeakageAnalysis
    {
        internal static string OutputHTML(int SensorID, DateTime QueryDateTime)
        {
            using (var dt = GetDataTable(SensorID, QueryDateTime))
            {
                // The caption comes from the extended property set in GetDataTable. data-colsize
                // carries the column count, which includes the hour column but not the two extra
                // columns.
                StringBuilder sb = new StringBuilder(string.Format("<table data-colsize='{1}' class='listview'><caption>{0}</caption><thead><tr>", dt.ExtendedProperties["tableCaption"], dt.Columns.Count));
                foreach (DataColumn dc in dt.Columns) sb.AppendFormat("<th>{0}</th>", dc.Caption);
                // The two extra headers, and the matching empty cells per row, appear only when
                // there are data columns.
                if (dt.Columns.Count > 0) sb.Append("<th>漏损</th><th>漏损率</th>");
                sb.Append("</tr></thead><tbody>");
                // With no columns the body stays empty even though 24 rows exist.
                if (dt.Columns.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        sb.Append("<tr>");
                        foreach (DataColumn dc in dt.Columns)
                        {
                            sb.Append("<td>");
                            // The hour prints as a plain integer. Other DBNull cells print
                            // nothing, and numbers print with two decimals.
                            if (dc.ColumnName == "HH") sb.Append((int)dr[dc]);
                            else if (!(dr[dc] == System.DBNull.Value)) sb.Append(((double)dr[dc]).ToString("f2"));
                            sb.Append("</td>");
                        }
                        sb.Append("<td></td><td></td></tr>");
                    }
                }
                return sb.Append("</tbody></table>").ToString();
            }
        }

        private static DataTable GetDataTable(int SensorID, DateTime QueryDateTime)
        {
            string tableCaption = string.Empty;
            List<Tuple<int, string, string, string, string>> columnList = new List<Tuple<int, string, string, string, string>>();
            List<Tuple<int, double, string>> valueList = new List<Tuple<int, double, string>>();
            using (var conn = new SqlConnection(DB.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "usp_Sensor_LeakageAnalysis";
                cmd.Parameters.Add("@SensorID", SqlDbType.Int).Value = SensorID;
                cmd.Parameters.Add("@QueryDateTime", SqlDbType.DateTime).Value = QueryDateTime;
                conn.Open();
                using (var dr = cmd.ExecuteReader())
                {
                    // The caption is built only if the first result set has a row; otherwise it
                    // stays empty.
                    if (dr.Read())
                    {
                        // ToShortDateString follows the current culture, so the date format in the
                        // caption varies with it.
                        tableCaption = string.Format("{0} {1} {2} 漏损分析报表", HttpUtility.HtmlEncode(dr.GetString(0)), HttpUtility.HtmlEncode(dr.GetString(1)), QueryDateTime.ToShortDateString());
                    }
                    if (dr.NextResult())
                    {
                        while (dr.Read())
                        {
                            columnList.Add(Tuple.Create(dr.GetInt32(0), HttpUtility.HtmlEncode(dr.GetString(1)), HttpUtility.HtmlEncode(dr.GetString(2)), HttpUtility.HtmlEncode(dr.GetString(3)), HttpUtility.HtmlEncode(dr.GetString(4))));
                        }
                    }
                    if (dr.NextResult())
                    {
                        while (dr.Read())
                        {
                            var PostDateHH = dr.GetInt32(0);
                            var Sum = dr.GetDouble(1);
                            var column =string.Format("{0}-{1}", HttpUtility.HtmlEncode( dr.GetString(3)), dr.GetInt32(2));   // 加工列名
                            valueList.Add(Tuple.Create(PostDateHH, Sum, column));
                        }
                    }
                }
            }
            using (var dt = new DataTable())
            {
                dt.ExtendedProperties.Add("tableCaption", tableCaption);
                // The hour key is added only when there are sensor columns. Without it the table
                // has no primary key.
                if (columnList.Count > 0)
                {
                    var PostDateHH = new DataColumn()
                    {
                        AllowDBNull = false,
                        Caption = "小时",
                        ColumnName = "HH",
                        DataType = System.Type.GetType("System.Int32"),
                        ReadOnly = true,
                        Unique = true,
                        AutoIncrement=true,AutoIncrementSeed=0,AutoIncrementStep=1
                    };
                    dt.Columns.Add(PostDateHH);
                    dt.PrimaryKey = new[] { PostDateHH };
                }
                foreach (var item in columnList)
                {
                    var dc = new DataColumn()
                    {
                        DefaultValue = System.DBNull.Value,
                        AllowDBNull = true,
                        Caption = string.Format("{0}<br />{1}{2}", item.Item2, item.Item3, string.IsNullOrWhiteSpace(item.Item4) ? "" : string.Format("({0})", item.Item4)),
                        ColumnName = string.Format("{0}-{1}", item.Item5, item.Item1),      // 标准列名
                        DataType = System.Type.GetType("System.Double"),
                    };
                    dt.Columns.Add(dc);
                }
                for (int HH = 1; HH <= 24; HH++)
                {
                    var dr = dt.NewRow();
                    dt.Rows.Add(dr);
                }
                foreach (var item in valueList)
                {
                    // Each hour must be 0 to 23 and each column name must come from the second
                    // result set, because the row and column are used without a check.
                    var dr = dt.Rows.Find(item.Item1);
                    // A zero sum is skipped and leaves DBNull, so that hour shows a blank cell
                    // instead of 0.00.
                    if (item.Item2 != 0) dr[item.Item3] = item.Item2;
                }
                return dt;
            }
        }
    }
}
