/*
 * Parses one station packet, a semicolon-separated list of HEAD:BODY fields, into per-channel
 * value arrays with matching timestamps, then bulk-inserts them as rows into the station history
 * table. The constructor does all of the parsing: TM gives the base time, D picks a minute step,
 * and T sets how many packed samples each A, P or K channel carries and builds Interval from TM
 * and the step. Fields are read in packet order, so D must come before T, and T before the channel
 * fields, or those channels are checked against the default count of 1. Save then turns Data into
 * rows and writes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using webSCADA.DAL;

namespace webSCADA.BLL
{
    public class PacketsProtocol
    {
        /// <summary>
        /// The match includes the leading TM, the colon after it and the closing semicolon, which
        /// the next steps strip off.
        /// </summary>
        private static readonly Regex _RegexTM = new Regex("TM(?<TM>[^;]*);");

        /// <summary>
        /// Minute step between packed samples, taken from the D field; stays null until D is read.
        /// </summary>
        private Nullable<uint> _D = null;
        /// <summary>
        /// Packed samples per channel; remains 1 unless a T field above 1 is seen.
        /// </summary>
        private int _T = 1;
        private DateTime _TM;

        /// <summary>
        /// Timestamp for each sample index; starts as just TM and is rebuilt when T is parsed.
        /// </summary>
        private DateTime[] _Interval = null;
        /// <summary>
        /// Add throws on a repeated channel name, so a duplicate field rejects the whole packet.
        /// </summary>
        private Dictionary<string, float[]> _Data = new Dictionary<string, float[]>();

        public Dictionary<string, float[]> Data
        {
            get { return _Data; }
        }
        public DateTime[] Interval
        {
            get { return _Interval; }
        }
        /// <summary>
        /// Stays zero unless an STA or STB field supplies it.
        /// </summary>
        public uint StationSN { get; private set; }
        /// <summary>
        /// 报文收到日期时间
        /// </summary>
        public DateTime PostDateTime { get; set; }

        public PacketsProtocol(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                throw new ArgumentNullException("data");

            //TM模式匹配检查TM的报文格式
            Match match = _RegexTM.Match(data);
            if (!match.Success)
                throw new ArgumentException("报文缺少TM部分", "data");
            //格式化TM部分
            string TM = match.Value.Replace("TM:", "").Replace(";", "").Replace(",", " ");
            string[] array = TM.Split('/');
            if (array.Length < 3)
                throw new ArgumentException("TM部分格式错误", "data");
            string dateTimeString = string.Format("{0}/{1}/{2}", array[1], array[0], array[2]);

            //检查TM的值是否有效的日期格式
            DateTime tmDateTime;
            if (!DateTime.TryParse(dateTimeString, out tmDateTime))
                throw new ArgumentException("TM部分格式错误", "data");

            PostDateTime = DateTime.Now;
            _TM = tmDateTime;
            _Interval = new DateTime[] { _TM };

            //每隔";"分割字符串
            string[] splits = data.Split(';');
            foreach (string sp in splits)
            {
                //每隔":"分割字符串
                string[] arr = sp.Split(':');

                //约定合法的报文类似:ABC:123
                if (arr.Length == 2)
                {
                    string head = arr[0];
                    string body = arr[1];
                    // STA replaces the base time with the server clock; when an earlier T has
                    // already built Interval, only index 0 is replaced.
                    if (head == "STA") _Interval[0] = _TM = DateTime.Now;

                    if (head == "STA" || head == "STB")
                    {
                        uint stationSN;
                        if (!uint.TryParse(body, out stationSN))
                            throw new ArgumentException("必须是一个32位无符号整数", head);
                        this.StationSN = stationSN;
                    }
                    else if (head == "D")
                    {
                        byte value;
                        if (!byte.TryParse(body, out value))
                            throw new ArgumentException("无法转换为字节类型", head);

                        // Code 0 to 5 gives a step of 0, 5, 15, 30, 60 or 120 minutes; any other
                        // byte is rejected.
                        switch (value)
                        {
                            case 0: _D = 0;
                                break;
                            case 1:
                                _D = 5;
                                break;
                            case 2:
                                _D = 15;
                                break;
                            case 3:
                                _D = 30;
                                break;
                            case 4:
                                _D = 60;
                                break;
                            case 5:
                                _D = 120;
                                break;
                            default:
                                throw new ArgumentException("参数值不在允许的范围内", head);
                        }
                    }
                    else if (head == "T")
                    {
                        int value;
                        if (!int.TryParse(body, out value))
                            throw new ArgumentException("无法转换为整数", head);

                        // A T of 1 or less leaves _T at 1 and Interval as the single base
                        // timestamp.
                        if (value > 1)
                        {
                            //每个打包数据至少占用一个字符,打包个数不会超过报文长度
                            if (value > data.Length)
                                throw new ArgumentException("参数值不在允许的范围内", head);
                            // The timestamps need the step, so D must appear earlier in the
                            // packet.
                            if (!_D.HasValue)
                                throw new ArgumentException("报文缺少D部分", head);

                            _T = value;
                            _Interval = new DateTime[_T];
                            // Example: base 10:00, D code 2 (15 minutes) and T 4 give 10:00,
                            // 10:15, 10:30 and 10:45; D code 0 gives T identical timestamps.
                            for (int i = 0; i < _T; i++)
                            {
                                _Interval[i] = _TM.AddMinutes(i * _D.Value);
                            }
                        }
                    }
                    else if (head == "V")
                    {
                        float value;
                        if (!float.TryParse(body, out value))
                            throw new ArgumentException("必须是浮点值", head);

                        // V always stores exactly one value, whatever T is; ToDataTable depends on
                        // this.
                        _Data.Add("V", new float[] { value });
                    }
                    /*
                     * 特殊对待
                     */
                    else if (head.StartsWith("A") || head.StartsWith("P") || head.StartsWith("K"))
                    {
                        string[] datas = body.Split('|');
                        if (!(datas.Length == _T))
                            throw new ArgumentException(string.Format("该通道应该有{0}个打包数据,但实际有{1}个数据", _T, datas.Length), head);

                        if (head.StartsWith("K"))
                        {
                            // The parts are joined and read column-wise: the n-th character of
                            // each part becomes channel Kn at that sample index, with '1' as 1 and
                            // anything else as 0. Example with T 2 and body 101|110: s is 101110,
                            // size is 3, K01 = [1,1], K02 = [0,1], K03 = [1,0].
                            string s = body.Replace("|", "");
                            int length = s.Length;
                            // size is the per-part length when all parts are equally long; integer
                            // division drops any remainder.
                            int size = length / _T;

                            for (int buildingIndex = 0; buildingIndex < size; buildingIndex++)
                            {
                                float[] values = new float[_T];
                                for (int arrayIndex = 0; arrayIndex < _T; arrayIndex++)
                                {
                                    char res = s[arrayIndex * size + buildingIndex];
                                    values[arrayIndex] = res == '1' ? 1f : 0f;
                                }
                                // Keys come from character position, not from the head, so a
                                // second K field produces the same keys and Add throws.
                                _Data.Add(string.Format("K{0:d2}", buildingIndex + 1), values);
                            }
                        }
                        else
                        {
                            // Each part is parsed as a float into the slot of its sample index;
                            // the count check above guarantees datas fits values.
                            float[] values = new float[_T];
                            uint index = 0;
                            while (index < datas.Length)
                            {
                                float f;
                                if (!float.TryParse(datas[index], out f))
                                    throw new ArgumentException(string.Format("该通道的索引位置为{0}的值无法转换为浮点数", index), head);

                                values[index] = f;
                                index++;
                            }

                            _Data.Add(head, values);
                        }
                    }
                }
            }
        }




        /// <summary>
        /// Returns an empty table shaped like the history table; FillSchema reads only the column
        /// schema of the stored procedure's result and no rows.
        /// </summary>
        static DataTable GetStationHistoryDataTableStructure()
        {
            using (DataTable table = new DataTable())
            {
                using (SqlConnection conn = new SqlConnection(webSCADA.DAL.DB.ConnectionString))
                {
                    using (SqlCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "[dbo].[usp_StationHistoryData_GetTableStructure]";

                        using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                        {
                            ///使用DataAdapter.FillSchema方法设置DataTable的表结构
                            sda.FillSchema(table, SchemaType.Mapped);
                            return table;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds one row per channel per sample, pairing the value at index i with Interval[i].
        /// Example: with T 3, channels A1 and P1 give six rows, plus one row for V if present.
        /// </summary>
        internal DataTable ToDataTable()
        {
            using (DataTable table = GetStationHistoryDataTableStructure())
            {
                foreach (var kvp in Data)
                {
                    for (int index = 0, length = kvp.Value.Length; index < length; index++)
                    {
                        DataRow row = table.NewRow();
                        row["StationSN"] = StationSN;
                        row["Channel"] = kvp.Key;
                        // V holds one value, so its loop runs once and reads element 0 at the
                        // first timestamp.
                        if (kvp.Key == "V")
                            row["Value"] = kvp.Value[0];
                        else
                            row["Value"] = kvp.Value[index];
                        row["PostDateTime"] = this.Interval[index];
                        table.Rows.Add(row);
                    }
                }
                return table;
            }
        }



        /// <summary>
        /// No column mappings are set, so SqlBulkCopy matches by ordinal and the column order from
        /// GetStationHistoryDataTableStructure must match the destination table.
        /// </summary>
        static void FillData(DataTable table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            using (SqlConnection conn = new SqlConnection(webSCADA.DAL.DB.ConnectionString))
            {
                conn.Open();
                using (SqlBulkCopy bulk = new SqlBulkCopy(conn))
                {
                    bulk.DestinationTableName = "[dbo].[StationHistoryData]";
                    bulk.WriteToServer(table);
                }
            }
        }

        /// <summary>
        /// No database work happens until this call; the schema read and the bulk insert each open
        /// their own connection.
        /// </summary>
        public void Save()
        {
            using (DataTable table = ToDataTable())
            {
                FillData(table);
            }
        }
    }
}
