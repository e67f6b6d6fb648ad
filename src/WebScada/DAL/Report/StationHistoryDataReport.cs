/*
 * Builds an HTML history report for one station over a time range. GetStationHistoryData runs one
 * stored procedure that returns three result sets in order: the station name, then one column
 * definition per channel, then (time, channel, value) readings. It pivots the readings into a
 * DataTable keyed by time, with one Single column per channel. GetStationHistoryDataReport turns
 * that table into caption, thead and tbody markup with no enclosing table element. Channels whose
 * name starts with 'K' are shown as on/off text.
 */
using System;
using System.Data;
using System.Text;
using System.Web;

using System.Data.SqlClient;
using System.Linq;

namespace webSCADA.DAL.Report
{
    /// <summary>
    /// 站点历史数据报表
    /// </summary>
    public  class StationHistoryDataReport
    {

        /// <summary>
        /// 获取站点历史数据
        /// </summary>
        /// <param name="StationSN">站号</param>
        /// <param name="StartDateTime">开始时间</param>
        /// <param name="EndDateTime">结束时间</param>
        /// <returns>数据表包含1个扩展属性：
        /// StationName, 此次查询的站点名。
        /// </returns>
        /// <remarks>
        /// 数据表的Colums是一些传感器的通道
        /// 数据表的Rows则记录了时间和对应的值
        /// 如果值为NULL，那么Rows[值对应的InMemoryColume] = DBNull.Value
        /// </remarks>
        static DataTable GetStationHistoryData(int StationSN, DateTime StartDateTime, DateTime EndDateTime)
        {
            // The time column is added before any reading, so it always exists. When the first
            // result set is empty, the table keeps only this column and gets no StationName
            // property.
            var dt = new DataTable();
            dt.Columns.Add(new DataColumn()
            {
                AllowDBNull = false,
                ColumnName = "PostDateTime", 
                DataType = Type.GetType("System.DateTime"),
                ReadOnly = true,
                Caption = "时间"
            });

            // Making the time the primary key lets Rows.Find locate the row for a timestamp, so
            // readings that share a time merge into one row.
            dt.PrimaryKey = new[] { dt.Columns["PostDateTime"] };

            using (var conn = new SqlConnection(webSCADA.DAL.DB.ConnectionString))
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandText = "[dbo].[usp_StationHistoryData_GetStationHistoryData]";
                cmd.Parameters.Add("@StationSN", SqlDbType.Int).Value = StationSN;
                cmd.Parameters.Add("@StartDateTime", SqlDbType.DateTime).Value = StartDateTime;
                cmd.Parameters.Add("@EndDateTime", SqlDbType.DateTime).Value = EndDateTime;
                conn.Open();
                using (var sdr = cmd.ExecuteReader())
                {
                    if (sdr.HasRows)
                    {
                        // stationName
                        sdr.Read();
                        // The reader moves forward only, so the name row must be consumed before
                        // NextResult moves on to the column definitions.
                        dt.ExtendedProperties.Add("StationName", sdr.GetString(0));
                      
                        if (sdr.NextResult())
                        // 构架表结构
                        {
                            while (sdr.Read())
                            {
                                // Column 1 of each definition row becomes the column name and is
                                // later matched against the readings' channel. The caption is
                                // column 0 followed by column 2 in parentheses when column 2 is
                                // not blank: "Flow" and "m3" give "Flow(m3)", while "Flow" and ""
                                // give "Flow". A repeated column name makes Columns.Add throw
                                // DuplicateNameException.
                                dt.Columns.Add(new DataColumn()
                                {
                                    AllowDBNull = true,
                                    ColumnName = sdr.GetString(1),
                                    DataType = Type.GetType("System.Single"),//必须是Single，SqlDataReader.GetFloat返回这个类型。Double和Float可以互相转换，反之不行
                                    Caption = string.Format("{0}{1}", sdr.GetString(0), (string.IsNullOrWhiteSpace(sdr.GetString(2))?"":string.Format("({0})", sdr.GetString(2))))
                                });
                            }
                        }

                        if (sdr.NextResult())
                            // 填充数据
                        {
                            while (sdr.Read())
                            {
                                // 三列分别是时间 通道 数值
                                var dt_post_date_time = sdr.GetDateTime(0);
                                // The channel text is HTML-encoded before it is compared with the
                                // column names.
                                var dt_channel = HttpUtility.HtmlEncode(sdr.GetString(1));
                                var dt_value = sdr.GetDouble(2);
                                // 扫描Rows找到自身，没有就新开一行
                                var row_found = dt.Rows.Find(dt_post_date_time);
                                // Rows are appended in the order their timestamps first appear,
                                // with no sorting. For example, readings (10:00,A1), (10:00,A2)
                                // and (10:05,A1) yield two rows, the first with both A1 and A2
                                // filled.
                                if (row_found == null)
                                {
                                    row_found = dt.NewRow();
                                    row_found["PostDateTime"] = dt_post_date_time;
                                    // The row is added before the column check, so a reading for
                                    // an unknown channel still leaves a row holding only its time.
                                    // Channels with no reading at that time keep DBNull in their
                                    // cells.
                                    dt.Rows.Add(row_found);
                                }
                                    
                                // 更新值，如果有必要
                                if(dt.Columns.Contains(dt_channel))
                                row_found[dt_channel] = dt_value;
                            }
                        }
                    }
                }
            }

            return dt;
        }


        /// <summary>
        /// 返回站点历史数据报表
        /// </summary>
        /// <param name="StationSN">站号</param>
        /// <param name="StartDateTime">开始时间</param>
        /// <param name="EndDateTime">结束时间</param>
        /// <returns>报表的HTML</returns>
        internal static string GetStationHistoryDataReport(int StationSN, DateTime StartDateTime, DateTime EndDateTime)
        {
            // 包含报表的HTML
            StringBuilder html = new StringBuilder();


            // The using disposes the DataTable once the markup has been built.
            using (var dt = StationHistoryDataReport.GetStationHistoryData(StationSN, StartDateTime, EndDateTime))
            {
                #region "报表标题" 
                // The caption appears only when the first result set supplied a station name. Both
                // ends of the range use the current culture's default DateTime format.
                const string strExtendPropertiesName = "StationName";
                // 装饰报表表头，如果出现额外属性，那么为此添加标题
                if (dt.ExtendedProperties.ContainsKey(strExtendPropertiesName))
                    html.AppendFormat("<caption>{0} {1}~{2} 历史数据报表</caption>", HttpUtility.HtmlEncode(dt.ExtendedProperties[strExtendPropertiesName]), StartDateTime, EndDateTime);
                #endregion

                #region "数据装饰"
                // 数据表头
                if (dt.Columns.Count > 0)
                {
                    // Because the time column always exists, the header row is always emitted.
                    // Each cell carries the column name in data-channel, and any column whose name
                    // contains 'K' anywhere gets data-graph-skip='1'.
                    html.Append("<thead><tr>");
                    foreach (DataColumn item in dt.Columns)
                        html.AppendFormat("<th {2} data-channel='{1}'>{0}</th>", item.Caption, item.ColumnName, item.ColumnName.Contains('K')?"data-graph-skip='1'":"");
                    html.Append("</tr></thead>");
                }

                if (dt.Rows.Count > 0)
                {
                    html.Append("<tbody>");
                    // Rows are written in table order and cells in column order, so the first cell
                    // of every row is the time.
                    foreach (DataRow current_row in dt.Rows)
                    {
                        html.Append("<tr>");
                        foreach (DataColumn current_col in dt.Columns)
                        {
                            // Missing readings become empty cells. In columns whose name starts
                            // with 'K', a value of exactly 1 shows as 关 and any other value as 开.
                            // The (float) unboxing works because these columns are typed Single.
                            // Other cells use the value's default string form.
                            if(current_row.IsNull(current_col))
                                html.Append("<td></td>");
                            else
                                // K代表开关量
                                if (current_col.ColumnName[0] == 'K')
                                    html.AppendFormat("<td>{0}</td>", ((float)current_row[current_col] == 1 ? "关" : "开"));
                                else
                                    html.AppendFormat("<td>{0}</td>", current_row[current_col]);
                        }
                        html.Append("</tr>");
                    }
                    html.Append("</tbody>");
                }
                #endregion
            }
            // When there are no rows, only the caption and the header are returned.
            return html.ToString();
        }

    }
}
