/*
 * Sends requests to a data server over one TCP connection and reads the replies. Each request is a
 * JSON-serialised DataService_ReceiveData carrying the command, the stored user name and password
 * and up to five text parameters, framed by SendText with a 4-byte length. Each query then waits
 * for a 4-byte reply length and gathers that many bytes chunk by chunk under an idle timeout.
 * Table queries unzip the reply into a DataTable, tag queries into an XmlDocument, and GetXml and
 * GetRealAlarms return raw bytes or UTF-8 text. Calls must not overlap, since each reads its reply
 * straight after its request on the shared stream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Data;
using System.Xml.Serialization;
using System.Xml;
using System.Web.Script.Serialization;
using System.Web;
using ICSharpCode.SharpZipLib.GZip;
using System.Threading;

namespace WebScada
{
    public sealed class TCPQuery
    {
        /// <summary>
        /// 40960 bytes, used both as the socket receive buffer size and as the largest chunk one
        /// Read takes.
        /// </summary>
        const int bufsize = 4096*10;
        TcpClient client;
         string serverAdr="";
         /// <summary>
         /// Default only; the constructor always sets port from serverport, which itself defaults
         /// to 125.
         /// </summary>
         int port = 125;
         /// <summary>
         /// Never changed in this class, so the table and tag queries always take their unzip
         /// branch.
         /// </summary>
         bool gzip = true;
         string username = "";
         string password = "";

         /// <summary>
         /// Stores settings only. No connection is made until ConnectServer, which must run before
         /// any query method reads client.
         /// </summary>
         public TCPQuery(string serveradr,string username,string password,int serverport=125)
        {
            this.serverAdr = serveradr;
            this.port = serverport;
            this.username = username;
            this.password = password;
        }

         /// <summary>
         /// False before the first ConnectServer and after any Close, including the one a query
         /// makes on timeout; that is how QueryThread knows to reconnect. Connected reflects the
         /// last socket operation, so a silently dropped peer may still show true until a read or
         /// write fails.
         /// </summary>
         public bool IsConnected
         {
             get {
                 return client != null && client.Connected;
                  }
         }

        /// <summary>
        /// Writes one frame in a single Write: the UTF-8 byte count as 4 bytes in BitConverter
        /// order, then the bytes. For example, "{}" goes out as 02 00 00 00 7B 7D, and the prefix
        /// counts bytes, not characters. Returns false for a null stream, an empty string or a
        /// write error; the error is traced rather than logged.
        /// </summary>
        private bool SendText(string str, NetworkStream stream)
        {
            bool sent = false;
            if (stream != null && !string.IsNullOrEmpty(str))
            {
                try
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(str);
                    byte[] lenBytes = new byte[bytes.Length + 4];
                    byte[] head = BitConverter.GetBytes(bytes.Length);
                    head.CopyTo(lenBytes, 0);
                    bytes.CopyTo(lenBytes, 4);
                    stream.Write(lenBytes, 0, lenBytes.Length);
                    sent = true;
                }
                catch(Exception err)
                {
                    System.Diagnostics.Trace.WriteLine("SendText Error:" + err.Message);
                 sent = false;
                }
            }
            return sent;
        }

        /// <summary>
        /// Closes any previous client and opens a fresh one on every call, so it also serves to
        /// reconnect. sleep delays the attempt by that many milliseconds. A failed Connect is
        /// logged and gives false.
        /// </summary>
        public bool ConnectServer(int sleep = 0)
        {
            if (sleep > 0)
            {
                Thread.Sleep(sleep);
            }
            bool bConnected = true;
            try
            {
                // The old client is closed first so its socket is not left open when replaced.
                if (client != null)
                {
                    client.Close();
                    client = null;
                }
                client = new TcpClient();
                // Connect blocks until the server answers or the attempt fails; a failure throws
                // and lands in the catch.
                client.Connect(serverAdr, port) ;
                client.ReceiveBufferSize = bufsize;

                Env.Current.Logger.LogInfo("TCPQuery", "TCPQuery连接成功");
            }
            catch (Exception err)
            {
                Env.Current.Logger.LogError("TCPQuery", err.Message);
                bConnected = false;
            }
            return bConnected;
        }

        /// <summary>
        /// Closes the client but keeps the reference, so IsConnected turns false and a later
        /// ConnectServer replaces the client.
        /// </summary>
        public void Close()
        {
            if (client != null)
            {
                client.Close();
            }
        }

       /// <summary>
       /// Sends report_query with table, tag, start, end and second as five parameters and returns
       /// the unzipped, deserialised table. Returns null when the socket is down, no reply starts
       /// within 30 s, the length read is short or not positive, the transfer stalls for 30 s, or
       /// anything throws.
       /// </summary>
       public DataTable ReadReportData(string table, string tag, DateTime start, DateTime end, int second)
        {
            DataTable dt = null;
            if (client.Connected)
            {
                try
                {
                    // Measures idle time between chunks rather than total time; it is restarted
                    // before the loop and after every chunk.
                    Stopwatch sw = new Stopwatch();
                    NetworkStream ns = client.GetStream();
                    // A new request object is built per call; username and pwd come from the
                    // constructor and go into every request.
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    recv.command = "report_query";
                    recv.username = username;
                    recv.pwd = password;
                    recv.param1 = table;
                    recv.param2 = tag;
                    // Dates travel as yyyy-M-d HH:mm:ss text: month and day without leading zeros,
                    // hours on a 24-hour clock, no time zone.
                    recv.param3 = start.ToString("yyyy-M-d HH:mm:ss");
                    recv.param4 = end.ToString("yyyy-M-d HH:mm:ss");
                    recv.param5 = second.ToString();

                    // paramcount tells the server how many of the param fields to read.
                    recv.paramcount = 5;
                 

                    // JavaScriptSerializer turns the request object into one JSON string.
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    // The return value is ignored; if the send failed, null follows from the Poll
                    // timeout or a short read.
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // Poll counts microseconds, so 30000000 waits up to 30 s for the reply to
                    // begin. On timeout the method returns null without reading.
                    if (client.Client.Poll(30000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        // A Read may return fewer than 4 bytes; the method then gives up and
                        // returns null.
                        if (nr == 4)
                        {
                            // Decoded in the same BitConverter order that SendText writes, so both
                            // ends agree on the length field.
                            int realLen = BitConverter.ToInt32(lenBuf,0);
                            // Reusable chunk buffer; sms collects the whole reply.
                            byte[] datas = new byte[bufsize];
                            // A zero or negative length means an empty reply, and null is
                            // returned.
                            if(realLen>0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    // Reads happen only when Available is positive, so Read does
                                    // not block. The stopwatch restarts after each chunk, so the
                                    // 30 s limit applies to idle gaps, not the whole transfer. For
                                    // example, a 100000-byte reply may arrive as 40960, 40960 and
                                    // 18080 bytes, taking realLen from 100000 to 0.
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            // After 30 s without new bytes the socket is closed.
                                            // This ends the query with realLen still positive and
                                            // makes IsConnected false for QueryThread.
                                            if (sw.ElapsedMilliseconds > 30000)//超时30秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    // Only a fully received reply is decoded.
                                    if (realLen == 0)
                                    {
                                        // Rewinding lets the unzip step read the reply from its
                                        // first byte.
                                        sms.Position = 0;
                                        if (gzip)
                                        {
                                            using (MemoryStream ms = GZip.UnGZip(sms))
                                            {
                                                if (ms != null && ms.Length > 0)
                                                {
                                                    // The unzipped stream is copied into one array of
                                                    // its full length and parsed by DeSerialDataTable.
                                                    byte[] xmlbytes = new byte[ms.Length];
                                                    ms.Read(xmlbytes, 0, xmlbytes.Length);
                                                    dt = DeSerialDataTable(xmlbytes);
                                                    ms.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    // Only the message is logged; dt stays null unless decoding had already
                    // finished.
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }

            }
            return dt;
        }

       /// <summary>
       /// Like ReadReportData, but sends his_query with four parameters: tag, start, end and
       /// second. It uses the same 30 s limits and returns null on the same failures.
       /// </summary>
       public DataTable ReadHisData(string tag, DateTime start, DateTime end, int second)
       {
           DataTable dt = null;
           if (client.Connected)
           {
               try
               {
                   Stopwatch sw = new Stopwatch();
                   NetworkStream ns = client.GetStream();
                   DataService_ReceiveData recv = new DataService_ReceiveData();
                   recv.command = "his_query";
                   recv.username = username;
                  
                   recv.pwd = password;
                   // Set before the parameters; the order does not matter because the object is
                   // serialised only once it is complete.
                   recv.paramcount = 4;
                   recv.param1 = tag;
                   recv.param2 = start.ToString("yyyy-M-d HH:mm:ss");
                   recv.param3 = end.ToString("yyyy-M-d HH:mm:ss");
                   recv.param4 = second.ToString();

                   JavaScriptSerializer jss = new JavaScriptSerializer();
                   string jsons = jss.Serialize(recv);
                   SendText(jsons, ns);

                   byte[] lenBuf = new byte[4];
                   int nr = 0;
                   // Same 30 s wait for the reply to begin as the report query.
                   if (client.Client.Poll(30000000, SelectMode.SelectRead))
                   {
                       // 读取数据长度
                       nr = ns.Read(lenBuf, 0, 4);
                       if (nr == 4)
                       {
                           int realLen = BitConverter.ToInt32(lenBuf, 0);
                           byte[] datas = new byte[bufsize];
                           if (realLen > 0)
                           {
                               using (MemoryStream sms = new MemoryStream())
                               {
                                   sw.Restart();
                                   while (realLen > 0)
                                   {
                                       // 有未读取的数据
                                       if (client.Available > 0)
                                       {
                                           // Each chunk is at most bufsize bytes and is appended
                                           // to sms in arrival order.
                                           nr = ns.Read(datas, 0, bufsize);
                                           sms.Write(datas, 0, nr);
                                           realLen -= nr;
                                           sw.Restart();
                                       }
                                       else
                                       {
                                           // Idle limit of 30 s, reset by every chunk received.
                                           if (sw.ElapsedMilliseconds > 30000)//超时30秒
                                           {
                                               Trace.WriteLine("Time Out");
                                               client.Close();
                                               break;
                                           }
                                           Thread.Sleep(100);
                                       }
                                   }

                                   if (realLen == 0)
                                   {
                                       sms.Position = 0;
                                       if (gzip)
                                       {
                                           using (MemoryStream ms = GZip.UnGZip(sms))
                                           {
                                               if (ms != null && ms.Length > 0)
                                               {
                                                   byte[] xmlbytes = new byte[ms.Length];
                                                   ms.Read(xmlbytes, 0, xmlbytes.Length);
                                                   // The unzipped XML must be a DataTable's
                                                   // XmlSerializer form, otherwise DeSerialDataTable
                                                   // yields null.
                                                   dt = DeSerialDataTable(xmlbytes);
                                                   ms.Close();
                                               }
                                           }
                                       }
                                   }
                               }
                           }
                       }
                   }
               }
               catch (Exception err)
               {
                   Env.Current.Logger.LogError("TCPQuery", err.Message);
               }

           }
           return dt;

       }

        /// <summary>
        /// Sends alarmlog_query with just the start and end times and returns the alarm log as a
        /// table. Returns null on any failure, using the same 30 s limits as the other table
        /// queries.
        /// </summary>
        public DataTable ReadAlarmsData(DateTime start, DateTime end)
        {
            DataTable dt = null;
            if (client.Connected)
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    NetworkStream ns = client.GetStream();
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    recv.command = "alarmlog_query";
                    recv.username = username;
                    recv.pwd = password;
                    // Two parameters, so only param1 and param2 are set.
                    recv.paramcount = 2;
                    recv.param1 = start.ToString("yyyy-M-d HH:mm:ss");
                    recv.param2 = end.ToString("yyyy-M-d HH:mm:ss");

                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // Waits up to 30 s for the first reply byte.
                    if (client.Client.Poll(30000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        if (nr == 4)
                        {
                            int realLen = BitConverter.ToInt32(lenBuf, 0);
                            byte[] datas = new byte[bufsize];
                            if (realLen > 0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            // 30 s idle limit; on expiry the socket closes and
                                            // null is returned.
                                            if (sw.ElapsedMilliseconds > 30000)//超时30秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    if (realLen == 0)
                                    {
                                        sms.Position = 0;
                                        if (gzip)
                                        {
                                            using (MemoryStream ms = GZip.UnGZip(sms))
                                            {
                                                if (ms != null && ms.Length > 0)
                                                {
                                                    byte[] xmlbytes = new byte[ms.Length];
                                                    ms.Read(xmlbytes, 0, xmlbytes.Length);
                                                    // The columns of the returned table are whatever the
                                                    // server's XML declares.
                                                    dt = DeSerialDataTable(xmlbytes);
                                                    ms.Close();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }

            }
            return dt;
        }


        /// <summary>
        /// Sends realalarms with no parameters and returns the uncompressed reply as UTF-8 text.
        /// Its limits are 3 s, a tenth of the table queries'. Returns "" when the socket is down,
        /// no reply begins, the transfer stalls or anything throws.
        /// </summary>
        public string GetRealAlarms()
        {
            string sRet = "";
            if (client.Connected)
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    // The stream belongs to client and is not disposed here, so the connection
                    // stays open for the next call.
                    NetworkStream ns = client.GetStream();
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    recv.command = "realalarms";
                    recv.username = username;
                    recv.pwd = password;
                    recv.paramcount = 0;
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // 3000000 µs is 3 s.
                    if (client.Client.Poll(3000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        if (nr == 4)
                        {
                            int realLen = BitConverter.ToInt32(lenBuf, 0);
                            // Chunk buffer of 40960 bytes, the same as the other queries.
                            byte[] datas = new byte[bufsize];
                            if (realLen > 0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            // After 3 s without new bytes the socket is closed and
                                            // "" is returned.
                                            if (sw.ElapsedMilliseconds > 3000)//超时3秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    // An incomplete reply after a timeout leaves sRet as "".
                                    if (realLen == 0)
                                    {
                                        sms.Position = 0;
                                        byte[] bs = new byte[sms.Length];
                                        sms.Read(bs, 0, (int)sms.Length);
                                        // Decoded as UTF-8 with no unzip step, unlike the table
                                        // queries.
                                        sRet = Encoding.UTF8.GetString(bs);
                                    }

                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }
            }
            return sRet;
        }

        /// <summary>
        /// Sends name itself as the command, such as "users", "realtrends" or "histrends" from
        /// QueryThread, and returns the reply bytes unchanged and not unzipped. Null means the
        /// socket was down, no reply came within 3 s, the length was short or not positive, the
        /// transfer stalled, or anything threw.
        /// </summary>
        public byte[] GetXml(string name)
        {
            byte[] xmldata = null;
            if (client.Connected)
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    NetworkStream ns = client.GetStream();
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    // Whatever string is passed goes out as the command, with no parameters.
                    recv.command = name;
                    recv.username = username;
                    recv.pwd = password;
                    recv.paramcount = 0;
                   
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // Waits up to 3 s for the reply to begin, matching GetRealAlarms.
                    if (client.Client.Poll(3000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        if (nr == 4)
                        {
                            int realLen = BitConverter.ToInt32(lenBuf, 0);
                            byte[] datas = new byte[bufsize];
                            if (realLen > 0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            // 3 s idle limit; a stall closes the socket and null
                                            // is returned.
                                            if (sw.ElapsedMilliseconds > 3000)//超时3秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    if (realLen == 0)
                                    {
                                        sms.Position = 0;
                                        // The full buffer is copied; the managers' Load methods
                                        // parse these bytes as XML.
                                        xmldata = new byte[sms.Length];
                                        sms.Read(xmldata, 0, (int)sms.Length);
                                   
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }
            }
            return xmldata;
        }

        /// <summary>
        /// Sends report_tag and loads the unzipped reply into an XmlDocument. A document is
        /// returned even on failure, empty and with a null DocumentElement, so callers must check
        /// it before use.
        /// </summary>
        public XmlDocument GetReportTagsXml()
        {
            XmlDocument xmldoc = new XmlDocument();
            // Null resolver, so loading the reply fetches no external DTDs or entities.
            xmldoc.XmlResolver = null;
            if (client.Connected)
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    NetworkStream ns = client.GetStream();
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    recv.command = "report_tag";
                    recv.username = username;
                    recv.pwd = password;
                    recv.paramcount = 0;
                   
                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // Tag lists get the same 30 s limits as the table queries.
                    if (client.Client.Poll(30000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        if (nr == 4)
                        {
                            int realLen = BitConverter.ToInt32(lenBuf, 0);
                            byte[] datas = new byte[bufsize];
                            if (realLen > 0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            // realLen counts down by the bytes actually read,
                                            // which can be fewer than bufsize.
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            if (sw.ElapsedMilliseconds > 30000)//超时30秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    if (realLen == 0)
                                    {
                                        sms.Position = 0;
                                        if (gzip)
                                        {
                                            // Compressed like the table replies, but loaded
                                            // straight into the document rather than a DataTable.
                                            using (MemoryStream ms = GZip.UnGZip(sms))
                                            {
                                                if (ms != null && ms.Length > 0)
                                                {
                                                    // A parse error here is caught below, and the
                                                    // document is returned as it stands.
                                                    xmldoc.Load(ms);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }
            }
            return xmldoc;
        }

        /// <summary>
        /// Sends pending alarm acknowledgements as one ackalarm request and reads no reply. Does
        /// nothing when AlarmManager holds none or the socket is down; the ids then wait for the
        /// next call from QueryThread.
        /// </summary>
        public void AckAlarm()
        {
            // AckCount gates the call, so no empty request is sent when nothing is pending.
            if (Env.Current.AlarmManager.AckCount > 0)
            {
                if (client.Connected)
                {
                    try
                    {
                        NetworkStream ns = client.GetStream();
                        DataService_ReceiveData recv = new DataService_ReceiveData();
                        recv.command = "ackalarm";
                        recv.username = username;
                        recv.pwd = password;
                        recv.paramcount = 1;
                        // Ids are taken and cleared before sending, so acknowledgements added
                        // meanwhile stay queued for the next round.
                        int[] nums = Env.Current.AlarmManager.Ackids;
                        Env.Current.AlarmManager.ClearAckIDs();
                        string numstr = "";
                        // Joins ids with semicolons, so {3, 17, 42} gives "3;17;42".
                        foreach (int i in nums)
                        {
                            if (numstr == "")
                            {
                                numstr = i.ToString();
                            }
                            else
                            {
                                numstr += ";" + i.ToString();
                            }
                        }
                        // The whole list goes in param1, matching paramcount 1.
                        recv.param1 = numstr;
                        JavaScriptSerializer jss = new JavaScriptSerializer();
                        string jsons = jss.Serialize(recv);
                        // On a failed send each id goes back through Ack, so the next round sends
                        // it again.
                        if (!SendText(jsons, ns))
                        {
                            // Not sent: the acknowledgements wait for the next round.
                            foreach (int i in nums)
                            {
                                Env.Current.AlarmManager.Ack(i);
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        Env.Current.Logger.LogError("TCPQuery", err.Message);
                    }
                }
            }
        }



        /// <summary>
        /// Same exchange as GetReportTagsXml but with the his_tag command; here too, an empty
        /// document means no data.
        /// </summary>
        public XmlDocument GetHisTagsXml()
        {
            XmlDocument xmldoc = new XmlDocument();
            // No resolver, as in GetReportTagsXml.
            xmldoc.XmlResolver = null;
            if (client.Connected)
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    NetworkStream ns = client.GetStream();
                    DataService_ReceiveData recv = new DataService_ReceiveData();
                    recv.command = "his_tag";
                    recv.username = username;
                     recv.pwd = password;
                    recv.paramcount = 0;

                    JavaScriptSerializer jss = new JavaScriptSerializer();
                    string jsons = jss.Serialize(recv);
                    SendText(jsons, ns);

                    byte[] lenBuf = new byte[4];
                    int nr = 0;
                    // Waits up to 30 s for the reply to begin.
                    if (client.Client.Poll(30000000, SelectMode.SelectRead))
                    {
                        // 读取数据长度
                        nr = ns.Read(lenBuf, 0, 4);
                        if (nr == 4)
                        {
                            int realLen = BitConverter.ToInt32(lenBuf, 0);
                            byte[] datas = new byte[bufsize];
                            if (realLen > 0)
                            {
                                using (MemoryStream sms = new MemoryStream())
                                {
                                    sw.Restart();
                                    while (realLen > 0)
                                    {
                                        // 有未读取的数据
                                        if (client.Available > 0)
                                        {
                                            nr = ns.Read(datas, 0, bufsize);
                                            sms.Write(datas, 0, nr);
                                            realLen -= nr;
                                            sw.Restart();
                                        }
                                        else
                                        {
                                            // 30 s idle limit, reset by every chunk.
                                            if (sw.ElapsedMilliseconds > 30000)//超时30秒
                                            {
                                                Trace.WriteLine("Time Out");
                                                client.Close();
                                                break;
                                            }
                                            Thread.Sleep(100);
                                        }
                                    }

                                    if (realLen == 0)
                                    {
                                        sms.Position = 0;
                                        if (gzip)
                                        {
                                            using (MemoryStream ms = GZip.UnGZip(sms))
                                            {
                                                if (ms != null && ms.Length > 0)
                                                {
                                                    // Loads from the unzipped stream; a malformed reply
                                                    // throws and is logged below.
                                                    xmldoc.Load(ms);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                    Env.Current.Logger.LogError("TCPQuery", err.Message);
                }
            }
            return xmldoc;
        }

        /// <summary>
        /// Parses XML bytes with XmlSerializer into a DataTable, so the reply must be in the form a
        /// DataTable writes when serialised that way. Returns null when the result is not a
        /// DataTable or parsing throws, and logs the error.
        /// </summary>
        DataTable DeSerialDataTable(byte[] bs)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                ms.Write(bs, 0, bs.Length);
                // Writing left the position at the end; rewinding lets the reader see the data
                // from the first byte.
                ms.Seek(0, SeekOrigin.Begin);
                XmlReader reader = XmlReader.Create(ms);
                System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(System.Data.DataTable));
                object xmldt = xmlSer.Deserialize(reader);
                ms.Close();
                // Deserialize returns object; the type test turns any other result into null
                // instead of a failed cast.
                if (xmldt is DataTable)
                {
                    return xmldt as DataTable;
                }
                else
                    return null;
            }
            catch (Exception err)
            {
                Env.Current.Logger.LogError("TCPQuery", err.Message);
            }
            return null;
        }
       
    }
}
