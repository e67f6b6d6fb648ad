/*
 * Keeps a TCP session with the IO server, which supplies the channel list and live channel values.
 * Start connects, sends a JSON login, and starts a reader thread and a 100 ms timer. The reader
 * takes framed, gzip-compressed XML packs and either rebuilds the channel list (the first pack
 * after a login that set tags) or pushes values into registered channels. The timer sends the
 * writes queued by WriteValue. The tcpclient field is shared by both threads and replaced on each
 * reconnect. After five receive failures in a row, or a closed stream, all listed channels are
 * marked Bad and the client is closed.
 */
namespace WebScada
{
    using System;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Web.Script.Serialization;
    using System.Xml;
    using System.Collections.Generic;
    using System.Globalization;
    using WebScada.Properties;
    using Timer = System.Threading.Timer;

    public class IOClient
    {
        /// <summary>
        /// Size in bytes of the receive buffer; a body is read in chunks of at most this many
        /// bytes.
        /// </summary>
        private const int BUFFERLEN = 1024000;
        private TcpClient tcpclient;
        /// <summary>
        /// Set by Stop and polled by the reader thread and its reconnect wait; volatile so the
        /// reader thread sees the change made on another thread.
        /// </summary>
        private volatile bool exit;
        private Thread readthread;
        /// <summary>
        /// Set when the server answers a login with reply byte 1, so ProcessData treats the next
        /// pack as the channel list; ProcessData clears it once that list has been read.
        /// </summary>
        private bool tags;
        private Timer timer;
        /// <summary>
        /// Channels built from the most recent channel list; SetBadChannel marks exactly these.
        /// </summary>
        private List<BaseChannel> lstChannels = new List<BaseChannel>();
        /// <summary>
        /// Writes queued by WriteValue and drained by the timer thread; every access takes a lock
        /// on this list.
        /// </summary>
        private List<WriteChannelPack> writeChannels = new List<WriteChannelPack>();
        /// <summary>
        /// Used by the reader thread for both header and body reads; the first 10 bytes hold the
        /// header while it is checked.
        /// </summary>
        private byte[] buffer = new byte[BUFFERLEN];
        /// <summary>
        /// One document reused for every pack; ProcessData clears it before loading and again after
        /// processing.
        /// </summary>
        private XmlDocument doc = new XmlDocument();

        public IOClient()
        {
        }

        /// <summary>
        /// True only while a client exists and reports a live connection; WriteValue applies the
        /// same test before queuing.
        /// </summary>
        public bool Conntectd
        {
            get
            {
                if (tcpclient != null && tcpclient.Connected)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Runs Stop so the timer and reader thread are shut down if the instance is finalized
        /// without an explicit Stop.
        /// </summary>
        ~IOClient()
        {
            Stop();
        }

        /// <summary>
        /// Replaces any existing client with a new connection and logs in. Returns true when the
        /// connection is made and the login reply is neither 0 nor a failed read. A reply byte of 1
        /// also sets tags, so the channel list is expected next. A reply other than 0 or 1, or no
        /// byte at all, still counts as connected without setting tags. Connection errors are
        /// logged and give false.
        /// </summary>
        private bool ConnectToServer()
        {
            bool connected = false;
            try
            {
                // On a reconnect the reader thread calls this after a dropped session, so the old
                // client is closed before a new one is made.
                if (tcpclient != null)
                {
                    tcpclient.Close();
                    tcpclient = null;
                }

                tcpclient = new TcpClient();
                tcpclient.Connect(Settings.Default.ioserverhost, Settings.Default.ioserverport);

                Log(Logger.Severity.Information,
                    "成功连接IO服务器");
                // The login goes out as bare UTF-8 JSON with no frame header. param2 carries the
                // password as an MD5 hex digest, and param3 asks for the channel list.
                IOServerPack ack = new IOServerPack();
                ack.packtype = "login";
                ack.paramcount = 3;
                ack.param1 = Settings.Default.ioserveruser;
                ack.param2 = md5.encrypt(Settings.Default.ioserverpassword);
                ack.param3 = "channels";

                JavaScriptSerializer serialiser = new JavaScriptSerializer();
                string rep = serialiser.Serialize(ack);
                byte[] buffer = Encoding.UTF8.GetBytes(rep);
                tcpclient.GetStream().Write(buffer, 0, buffer.Length);

                // Waits at most 20 seconds for the one-byte login reply; a timeout throws, and the
                // inner catch turns that into a closed client and false.
                tcpclient.ReceiveTimeout = 20000;

                try
                {
                    byte[] buf = new byte[1];
                    int len = tcpclient.GetStream().Read(buf, 0, 1);
                    if (len == 1)
                    {
                        // Reply 0 means the login was refused.
                        if (buf[0] == 0)
                        {
                            tcpclient.Close();
                            return false;
                        }
                        else if (buf[0] == 1)
                        {
                            this.tags = true;
                            Log(Logger.Severity.Information,
                                "成功登陆IO服务器");
                        }
                    }
                }
                catch
                {
                    tcpclient.Close();
                    return false;
                }

                connected = true;
            }
            catch (Exception exception)
            {
                Log(Logger.Severity.Error,
                    exception.Message);
            }

            return connected;
        }

        /// <summary>
        /// Always returns true. A failed first connection is left to the reader thread, which waits
        /// about five seconds between attempts while not connected. The timer's first write attempt
        /// comes 1 second after start, then every 100 ms.
        /// </summary>
        public bool Start()
        {
            this.exit = false;
            this.readthread = null;
            ConnectToServer();
            this.readthread = new Thread(new ThreadStart(this.OnRecive));
            this.readthread.Start();
            timer = new Timer(TimerCallback, null, 1000, 100);
            return true;
        }

        void TimerCallback(Object state)
        {
            WriteChannel();
        }

        /// <summary>
        /// Does nothing unless Start created a reader thread. The timer is stopped first so no
        /// write runs against a closing client. Closing the client lets a pending Read end so the
        /// reader can see exit, and a thread still running after 30 seconds is aborted.
        /// </summary>
        public void Stop()
        {
            if (this.readthread != null)
            {
                if (timer != null)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                    timer.Dispose();
                    timer = null;
                }

                this.exit = true;

                if (tcpclient != null)
                {
                    tcpclient.Close();
                }

                if (!this.readthread.Join(30000))
                {
                    this.readthread.Abort();
                }

                this.readthread = null;
            }
        }

        /// <summary>
        /// Validates the 10-byte frame header: bytes 0 and 9 must be 0xFF, and the Int32 values at
        /// offsets 1 and 5 must match; that value is the body length. For example FF 10 00 00 00 10
        /// 00 00 00 FF gives packlen 16 on a little-endian machine, since BitConverter uses machine
        /// byte order. Any mismatch gives false with packlen 0.
        /// </summary>
        private bool CheckHead(byte[] bs, ref int packlen)
        {
            bool valid = false;
            packlen = 0;
            if (bs.Length >= 10)
            {
                if (bs[0] == bs[9] && bs[0] == 0xFF)
                {
                    int head = BitConverter.ToInt32(bs, 1);
                    int tail = BitConverter.ToInt32(bs, 5);
                    if (head == tail)
                    {
                        packlen = head;
                        valid = true;
                    }
                }
            }

            return valid;
        }

        /// <summary>
        /// Reader thread loop, run until exit is set. Each pass either reads one header and its
        /// body or handles a lost connection; badcount counts failures since the last processed
        /// pack.
        /// </summary>
        private void OnRecive()
        {
            int datalen = 0;
            int badcount = 0;
            while (!this.exit)
            {
                if (tcpclient.Connected)
                {
                    try
                    {
                        // A header may take up to 120 seconds to arrive. Each silent 120-second
                        // period raises an exception that counts as one failure, so a server that
                        // sends nothing is dropped after about ten minutes.
                        tcpclient.ReceiveTimeout = 120000;
                        int count = 0, got;
                        while (count < 10 && (got = tcpclient.GetStream().Read(buffer, count, 10 - count)) > 0) count += got;
                        if (count == 10)
                        {
                            using (MemoryStream zipmem = new MemoryStream())
                            {
                                if (this.CheckHead(buffer, ref datalen))
                                {
                                    // A valid header with a length of 0 or less reads no body and
                                    // leaves badcount unchanged.
                                    if (datalen > 0)
                                    {
                                        // Body reads use a 60-second timeout and are appended to
                                        // zipmem chunk by chunk. For example, a 2,500,000-byte
                                        // body takes at least three Reads of up to 1,024,000 bytes
                                        // each.
                                        tcpclient.ReceiveTimeout = 60000;
                                        while (datalen > 0)
                                        {
                                            if (datalen <= BUFFERLEN)
                                            {
                                                int readlen = tcpclient.GetStream().Read(
                                                    buffer, 0, datalen);
                                                // A zero-byte read means the peer closed the
                                                // connection mid-body; the catch below counts the
                                                // exception as a failure.
                                                if (readlen == 0) throw new IOException("Connection closed");
                                                zipmem.Write(buffer, 0, readlen);
                                                datalen -= readlen;
                                            }
                                            else
                                            {
                                                int readlen = tcpclient.GetStream().Read(
                                                    buffer, 0, BUFFERLEN);
                                                if (readlen == 0) throw new IOException("Connection closed");
                                                zipmem.Write(buffer, 0, readlen);
                                                datalen -= readlen;
                                            }
                                        }

                                        if (zipmem.Length > 0)
                                        {
                                            // A processed pack resets badcount, so only failures
                                            // in a row lead to a reconnect.
                                            ProcessData(zipmem);
                                            badcount = 0;
                                        }
                                    }
                                }
                                else
                                {
                                    Log(Logger.Severity.Warning,
                                        "Bad Message");
                                    ++badcount;
                                }
                            }
                        }
                        else if (count == 0)
                        {
                            // Zero header bytes means the server closed the stream; setting
                            // badcount to 5 triggers the Bad marking and close below at once
                            // instead of after five passes.
                            badcount = 5;
                        }
                        else
                        {
                            Log(Logger.Severity.Warning,
                                "Bad Head");
                            ++badcount;
                        }
                    }
                    catch (Exception exception)
                    {
                        Log(Logger.Severity.Warning,
                            exception.Message);
                        ++badcount;
                    }

                    // Skipped during Stop, whose Close of the client also makes the pending read
                    // fail; the exit check keeps that failure from marking channels Bad.
                    if (!exit && badcount >= 5)
                    {
                        this.SetBadChannel();
                        tcpclient.Close();
                        badcount = 0;
                    }
                }
                else
                {
                    // While disconnected, channels are marked Bad. The thread then waits up to 5
                    // seconds in 500 ms steps, checking exit at each step so Stop isn't held up,
                    // before trying a new connection.
                    if (!exit)
                    {
                        this.SetBadChannel();
                        for (int i = 0; i < 10; ++i)
                        {
                            if (exit)
                            {
                                break;
                            }

                            Thread.Sleep(500);
                        }

                        ConnectToServer();
                    }
                }
            }
        }

        /// <summary>
        /// Sets each channel from the last channel list to Bad; channels registered by other
        /// sources are not touched.
        /// </summary>
        private void SetBadChannel()
        {
            foreach (var c in lstChannels)
            {
                if (c.StatusFlags != ChannelStatusFlags.Bad)
                {
                    c.StatusFlags = ChannelStatusFlags.Bad;
                }
            }
        }

        /// <summary>
        /// Decompresses a received body with GZip.UnGZip and reads it as XML. While tags is set,
        /// the body is the channel list: lstChannels is rebuilt and each channel is registered with
        /// Env.Current. Otherwise the body is a batch of tag values matched to registered channels
        /// by id.
        /// </summary>
        private void ProcessData(MemoryStream mem)
        {
            if (mem != null && mem.Length > 0)
            {
                try
                {
                    mem.Position = 0;
                    MemoryStream ms = GZip.UnGZip(mem);
                    if (ms != null && ms.Length > 0)
                    {
                        doc.RemoveAll();
                        doc.Load(ms);
                        if (tags)
                        {
                            this.lstChannels.Clear();
                        
                            XmlNode xnroot = doc.SelectSingleNode("channels");
                            if (xnroot != null)
                            {
                                XmlNodeList xndata = xnroot.SelectNodes("channel");
                                foreach (XmlNode xn in xndata)
                                {
                                    BaseChannelInfo info = new BaseChannelInfo();
                                    // Each attribute here must be present and must parse, or the
                                    // exception aborts the rest of the list. Numbers use the
                                    // invariant culture, so "12.5" reads the same under any server
                                    // culture. type is resolved with Type.GetType, which gives
                                    // null for a name it cannot find.
                                    info.name = xn.Attributes["name"].Value;
                                    info.plugid = xn.Attributes["pluginid"].Value;
                                    info.level = int.Parse(xn.Attributes["level"].Value);
                                    info.rangeMax = double.Parse(xn.Attributes["rangemax"].Value, CultureInfo.InvariantCulture);
                                    info.rangeMin = double.Parse(xn.Attributes["rangemin"].Value, CultureInfo.InvariantCulture);
                                    info.unit = xn.Attributes["unit"].Value;
                                    info.readOnly = bool.Parse(xn.Attributes["readonly"].Value);
                                    info.dataType = System.Type.GetType(xn.Attributes["type"].Value);
                                    info.deadzone = double.Parse(xn.Attributes["deadzone"].Value, CultureInfo.InvariantCulture);
                                    info.description = xn.Attributes["desc"].Value;
                                    info.digcount = int.Parse(xn.Attributes["digcount"].Value);
                                    info.enableStore = bool.Parse(xn.Attributes["store"].Value);
                                    BaseChannel c = new BaseChannel(info);
                                    Env.Current.AddChannel(c);
                                    lstChannels.Add(c);
                                }
                            }
                            // Cleared only after the whole list has loaded, so after a failure
                            // tags is still set for the catch below.
                            this.tags = false;
                        }
                        else
                        {
                            XmlNode xnroot = doc.SelectSingleNode("tagvalues");
                            if (xnroot != null)
                            {
                                XmlNodeList xndata = xnroot.SelectNodes("tagvalue");
                                int status = 0;
                                int alarm = 0;
                                foreach (XmlNode xn in xndata)
                                {
                                    try
                                    {
                                        string name = xn.Attributes["id"].Value;
                                        string s = xn.Attributes["v"].Value;
                                        // The s attribute is cast to ChannelStatusFlags and a is
                                        // the alarm value; a missing or bad attribute skips only
                                        // this tag, logged by the outer per-tag catch.
                                        status = int.Parse(xn.Attributes["s"].Value);
                                        alarm = int.Parse(xn.Attributes["a"].Value);
                                        string utc = xn.Attributes["t"].Value;
                                        // The timestamp text is parsed with the current culture.
                                        System.DateTime timestamp = System.DateTime.Parse(utc);
                                        // Ids with no registered channel are skipped without a log
                                        // entry.
                                        BaseChannel c = Env.Current.GetChannel(name);
                                        if (c != null)
                                        {
                                            try
                                            {
                                                if (c.Type == typeof(bool))
                                                {
                                                    // Empty text leaves a bool channel unchanged. Only
                                                    // the exact texts "0" and "False" give false; any
                                                    // other text, such as "1" or "True", gives true.
                                                    if (s != "")
                                                    {
                                                        if (s == "0" || s == "False")
                                                        {
                                                            c.DoUpdate(false, timestamp, (ChannelStatusFlags)status, alarm);
                                                        }
                                                        else
                                                        {
                                                            c.DoUpdate(true, timestamp, (ChannelStatusFlags)status, alarm);
                                                        }
                                                    }
                                                }
                                                else if (c.Type == typeof(string))
                                                {
                                                    // String channels take the text as is, even when it
                                                    // is empty.
                                                    c.DoUpdate(s, timestamp, (ChannelStatusFlags)status, alarm);
                                                }
                                                else if (s != "")
                                                {
                                                    // Other types convert with the invariant culture;
                                                    // for example, "3.5" becomes 3.5 for a double
                                                    // channel. Empty text skips the update, and a failed
                                                    // conversion is logged with the channel name.
                                                    object value = Convert.ChangeType(s, c.Type, CultureInfo.InvariantCulture);
                                                    c.DoUpdate(value, timestamp, (ChannelStatusFlags)status, alarm);
                                                }
                                            }
                                            catch (Exception exception)
                                            {
                                                Log(Logger.Severity.Warning, name + ":" + exception.Message);
                                            }
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        Log(Logger.Severity.Warning, exception.Message);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Log(Logger.Severity.Error, exception.Message);
                    // A channel list that could not be read is asked for again on a new login.
                    if (tags)
                    {
                        tcpclient.Close();
                    }
                }

                // The document is cleared after each pack, so the loaded XML is not kept until the
                // next pack arrives.
                doc.RemoveAll();
            }
        }

        /// <summary>
        /// Runs on the timer thread about every 100 ms. When the current socket is connected and
        /// writes are queued, all of them go out in one "write" pack. Its param1 holds the
        /// IOSetValuePack array as a JSON string, nested inside the outer pack's JSON. The queue is
        /// cleared only after a successful send; on failure it stays for the next tick.
        /// TimerCallback ignores the return value.
        /// </summary>
        private bool WriteChannel()
        {
            bool ok = true;
            // tcpclient is read once, so the checks and the send use the same client even if the
            // reader thread replaces the field meanwhile.
            TcpClient client = tcpclient;
            Socket socket = client != null ? client.Client : null;
            if (socket != null && socket.Connected)
            {
                try
                {
                    // The lock is held through the network send, so WriteValue callers wait until
                    // the send finishes.
                    lock (writeChannels)
                    {
                        if (writeChannels.Count > 0)
                        {
                            JavaScriptSerializer serialiser =
                                new JavaScriptSerializer();
                            IOServerPack ack = new IOServerPack();
                            ack.packtype = "write";
                            ack.paramcount = 1;
                            List<IOSetValuePack> vlist = new List<IOSetValuePack>();
                            for (int i = 0; i < writeChannels.Count; ++i)
                            {
                                IOSetValuePack pack = new IOSetValuePack()
                                                          {
                                                              command = writeChannels[i].Command,
                                                              tagname = writeChannels[i].Name,
                                                              strvalue = writeChannels[i].Value
                                                          };

                                vlist.Add(pack);
                            }

                            if (vlist.Count > 0)
                            {
                                ack.param1 = serialiser.Serialize(vlist.ToArray());
                            }

                            if (SendText(serialiser.Serialize(ack), client.GetStream()))
                            {
                                writeChannels.Clear();
                            }
                            else
                            {
                                ok = false;
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    ok = false;
                    Log(Logger.Severity.Error,
                        "WriteChannel:" +
                        exception.Message);
                }
            }

            return ok;
        }

        /// <summary>
        /// Sends the text as UTF-8 with no frame header. A null stream or empty text sends nothing
        /// and still reports success; only a failed Write gives false.
        /// </summary>
        private bool SendText(string str, NetworkStream stream)
        {
            bool ok = true;
            if (stream != null)
            {
                if (!string.IsNullOrEmpty(str))
                {
                    try
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(str);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception exception)
                    {
                        Log(Logger.Severity.Warning,
                            "SendText Error:" + exception.Message);
                        ok = false;
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Queues one write for the timer to send, in the order added. Nothing is queued while
        /// disconnected, for an empty name, or for a null value, and the caller is not told.
        /// </summary>
        public void WriteValue(string command, string Name, string Value)
        {
            if (tcpclient != null && tcpclient.Connected && !string.IsNullOrEmpty(Name) && Value != null)
            {
                lock (writeChannels)
                {
                    WriteChannelPack item = new WriteChannelPack();
                    item.Command = command;
                    item.Name = Name;
                    item.Value = Value;
                    writeChannels.Add(item);
                }
            }
        }

        /// <summary>
        /// Every message from this class goes to the shared logger under the source
        /// "IOServerClient".
        /// </summary>
        void Log(Logger.Severity level, string msg)
        {
            Env.Current.Logger.Log(
                level,
                        "IOServerClient",
                        msg);
        }
    }
}
