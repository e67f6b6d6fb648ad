/*
 * These tests exercise the alarm manager's filtering and acknowledgements, the IO client's frame
 * handling and the query connection's timeout. They also cover write queueing, channel updates and
 * the login hash. Private members of IOClient are set and called through reflection, so the tests
 * depend on their names. Each test that touches the global Env.Current brackets its work with
 * Env.Initialize and a Deinitialize in a finally block. This keeps any failure from leaving
 * Env.Current alive for the next test.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebScada.Tests
{
    /// <summary>The rules the WebScada jobs rest on, through the first commit's classes.</summary>
    public class WebScadaRulesTests
    {
        /// <summary>
        /// Three alarms in two areas. Alarm b is already Normal.
        /// </summary>
        private const string ThreeAlarms = "[" +
            "{\"name\":\"a\",\"state\":\"High\",\"ack\":0,\"area\":1,\"id\":1}," +
            "{\"name\":\"b\",\"state\":\"Normal\",\"ack\":0,\"area\":2,\"id\":2}," +
            "{\"name\":\"c\",\"state\":\"Low\",\"ack\":0,\"area\":1,\"id\":3}]";

        /// <summary>
        /// Returns the names under "values" in their listed order.
        /// </summary>
        private static string[] Names(string json)
        {
            var values = (JArray)JObject.Parse(json)["values"];
            var names = new string[values.Count];
            for (int i = 0; i < names.Length; i++) names[i] = (string)values[i]["name"];
            return names;
        }

        [Fact]
        public void AlarmFilterCountsAndAreas()
        {
            var manager = new AlarmManager();
            manager.Update(ThreeAlarms);
            // A count of 2 keeps the first two. Area 1 keeps a and c. A count of 0 still returns
            // a.
            Assert.Equal(new[] { "a", "b" }, Names(manager.GetAlarms(2)));
            Assert.Equal(new[] { "a", "c" }, Names(manager.GetAlarms(5, 1)));
            Assert.Equal(new[] { "a" }, Names(manager.GetAlarms(0)));
            // Text that is not JSON leaves the previous three alarms in place, while "[]" clears
            // them.
            manager.Update("not json");
            Assert.Equal(3, Names(manager.GetAlarms(5)).Length);
            manager.Update("[]");
            Assert.Empty(Names(manager.GetAlarms(5)));
        }

        [Fact]
        public void AckRemovesNormalAlarmsAndMarksActiveOnes()
        {
            var manager = new AlarmManager();
            manager.Update(ThreeAlarms);
            // Acknowledging b, which is Normal, removes it. Acknowledging c, still Low, sets its
            // ack to 1 at values[1].
            manager.Ack(2);
            manager.Ack(3);
            Assert.Equal(new[] { "a", "c" }, Names(manager.GetAlarms(5)));
            Assert.Equal(1, (int)JObject.Parse(manager.GetAlarms(5))["values"][1]["ack"]);
            // The IDs are recorded in acknowledgement order. A later Ack(0) leaves only 0.
            Assert.Equal(new[] { 2, 3 }, manager.Ackids);
            manager.Ack(0);
            Assert.Equal(new[] { 0 }, manager.Ackids);
            manager.ClearAckIDs();
            Assert.Equal(0, manager.AckCount);
        }

        /// <summary>
        /// Reflection writes the out value back into the argument array, so the length is read from
        /// args[1] after the call.
        /// </summary>
        private static bool CheckHead(byte[] head, out int length)
        {
            var method = typeof(IOClient).GetMethod("CheckHead", BindingFlags.NonPublic | BindingFlags.Instance);
            var args = new object[] { head, 0 };
            bool ok = (bool)method.Invoke(new IOClient(), args);
            length = (int)args[1];
            return ok;
        }

        /// <summary>
        /// A ten-byte head: a marker byte, the length as Int32 at offset 1, again at offset 5, and
        /// a marker at offset 9. The Int32s use BitConverter's machine byte order.
        /// </summary>
        private static byte[] Head(byte first, int length, int second, byte last)
        {
            var head = new byte[10];
            head[0] = first;
            BitConverter.GetBytes(length).CopyTo(head, 1);
            BitConverter.GetBytes(second).CopyTo(head, 5);
            head[9] = last;
            return head;
        }

        [Fact]
        public void FrameHeadNeedsMarkersAndTwoEqualLengths()
        {
            int length;
            // Equal lengths of 300 between 0xFF markers are accepted and output 300. Unequal
            // lengths, other markers or a nine-byte head are rejected.
            Assert.True(CheckHead(Head(0xFF, 300, 300, 0xFF), out length));
            Assert.Equal(300, length);
            Assert.False(CheckHead(Head(0xFF, 300, 301, 0xFF), out length));
            Assert.False(CheckHead(Head(0xFE, 300, 300, 0xFE), out length));
            Assert.False(CheckHead(new byte[9], out length));
        }

        /// <summary>
        /// Gzips the XML and hands it to the private ProcessData as a stream, as if it had come off
        /// the socket.
        /// </summary>
        private static void Process(IOClient client, string xml)
        {
            var method = typeof(IOClient).GetMethod("ProcessData", BindingFlags.NonPublic | BindingFlags.Instance);
            method.Invoke(client, new object[] { new MemoryStream(GZip.GZipBytes(Encoding.UTF8.GetBytes(xml))) });
        }

        [Fact]
        public void ProcessDataConvertsValuesToTheTagTypes()
        {
            Env.Initialize();
            try
            {
                var client = new IOClient();
                // Sets the private tags flag and gives the client an unconnected TcpClient before
                // any data is processed.
                typeof(IOClient).GetField("tags", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, true);
                typeof(IOClient).GetField("tcpclient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, new TcpClient());
                // a channel list that cannot be read leaves the next one to be read as the list
                Process(client, "<channels><channel name='bad' pluginid='t'/></channels>");
                const string attributes = "level='0' rangemax='1' rangemin='0' unit='' readonly='false' deadzone='0' desc='' digcount='0' store='true'";
                Process(client, "<channels>" +
                    "<channel name='b' pluginid='t' type='System.Boolean' " + attributes + "/>" +
                    "<channel name='i' pluginid='t' type='System.Int32' " + attributes + "/>" +
                    "<channel name='s' pluginid='t' type='System.String' " + attributes + "/>" +
                    "<channel name='n' pluginid='t' type='System.Int32' " + attributes + "/></channels>");
                // v='1' becomes true for the Boolean tag and a='1' sets its alarm state. "42"
                // becomes an Int32, and an empty string stays empty for the String tag.
                Process(client, "<tagvalues>" +
                    "<tagvalue id='t.b' v='1' s='1' a='1' t='2026-01-02 03:04:05'/>" +
                    "<tagvalue id='t.i' v='42' s='1' a='0' t='2026-01-02 03:04:05'/>" +
                    "<tagvalue id='t.s' v='' s='1' a='0' t='2026-01-02 03:04:05'/></tagvalues>");
                Assert.Equal(true, Env.Current.GetChannel("t.b").Value);
                Assert.Equal(1, Env.Current.GetChannel("t.b").AlarmState);
                Assert.Equal(42, Env.Current.GetChannel("t.i").Value);
                Assert.Equal("", Env.Current.GetChannel("t.s").Value);
                // "False" converts to false. An empty or non-numeric value for t.i is dropped and
                // leaves 42.
                Process(client, "<tagvalues>" +
                    "<tagvalue id='t.b' v='False' s='1' a='0' t='2026-01-02 03:04:06'/>" +
                    "<tagvalue id='t.i' v='' s='1' a='0' t='2026-01-02 03:04:06'/>" +
                    "<tagvalue id='t.i' v='x' s='1' a='0' t='2026-01-02 03:04:06'/></tagvalues>");
                Assert.Equal(false, Env.Current.GetChannel("t.b").Value);
                Assert.Equal(42, Env.Current.GetChannel("t.i").Value);

                // the tag table gives a tag never updated no time, even after an updated one
                var writer = new StringWriter();
                // The handler writes its JSON to the response writer, read here with page 1 and up
                // to 100 rows.
                new gettagstable().ProcessRequest(new HttpContext(new HttpRequest("", "http://localhost/gettagstable.ashx", "page=1&rows=100"), new HttpResponse(writer)));
                var rows = (JArray)JObject.Parse(writer.ToString())["rows"];
                // Times print with month and day unpadded but the hour padded.
                Assert.Equal("2026-1-2 03:04:05", (string)rows.Single(r => (string)r["id"] == "t.s")["time"]);
                Assert.Equal("", (string)rows.Single(r => (string)r["id"] == "t.n")["time"]);
            }
            finally
            {
                Env.Deinitialize();
            }
        }

        [Fact]
        public void FramesAreReadWholeAndAClosedStreamEndsTheRead()
        {
            Env.Initialize();
            // Port 0 lets the system pick a free port, read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var client = new IOClient();
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                typeof(IOClient).GetField("tags", flags).SetValue(client, true);
                Process(client, "<channels><channel name='x' pluginid='f' type='System.Int32' level='0' rangemax='1' rangemin='0' unit='' readonly='false' deadzone='0' desc='' digcount='0' store='true'/></channels>");
                var tcp = new TcpClient();
                tcp.Connect((IPEndPoint)listener.LocalEndpoint);
                var server = listener.AcceptTcpClient().GetStream();
                typeof(IOClient).GetField("tcpclient", flags).SetValue(client, tcp);
                // OnRecive runs on a background thread so the test can wait on it with a timeout.
                var reader = new Thread(() => typeof(IOClient).GetMethod("OnRecive", flags).Invoke(client, null)) { IsBackground = true };
                reader.Start();

                // the ten header bytes in two segments
                byte[] body = GZip.GZipBytes(Encoding.UTF8.GetBytes("<tagvalues><tagvalue id='f.x' v='7' s='1' a='0' t='2026-01-02 03:04:05'/></tagvalues>"));
                byte[] head = Head(0xFF, body.Length, body.Length, 0xFF);
                // The head arrives in two writes 300 ms apart, so the reader must join both halves
                // before checking it.
                server.Write(head, 0, 5);
                Thread.Sleep(300);
                server.Write(head, 5, 5);
                server.Write(body, 0, body.Length);
                // Polls every 100 ms for at most five seconds until the value 7 lands.
                for (int i = 0; i < 50 && !Equals(Env.Current.GetChannel("f.x").Value, 7); i++) Thread.Sleep(100);
                Assert.Equal(7, Env.Current.GetChannel("f.x").Value);

                // the server closes in the middle of a body
                server.Write(Head(0xFF, 100, 100, 0xFF), 0, 10);
                server.Write(body, 0, 10);
                server.Close();
                Thread.Sleep(500);
                typeof(IOClient).GetField("exit", flags).SetValue(client, true);
                Assert.True(reader.Join(10000));
            }
            finally
            {
                listener.Stop();
                Env.Deinitialize();
            }
        }

        [Fact]
        public void AReplyCutByTheTimeoutDropsTheQueryConnection()
        {
            Env.Initialize();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var query = new TCPQuery("127.0.0.1", "admin", "admin123", ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(query.ConnectServer());
                var server = listener.AcceptTcpClient().GetStream();
                // 100 bytes announced, 10 sent: the other 90 would come after the 3 s timeout
                server.Write(BitConverter.GetBytes(100), 0, 4);
                server.Write(new byte[10], 0, 10);
                // The short reply yields null, and the query connection is marked disconnected.
                Assert.Null(query.GetXml("users"));
                Assert.False(query.IsConnected);
            }
            finally
            {
                listener.Stop();
                Env.Deinitialize();
            }
        }

        [Fact]
        public void WritesAndAcknowledgementsStayQueuedWhenTheSendFails()
        {
            Env.Initialize();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var flags = BindingFlags.NonPublic | BindingFlags.Instance;
                var client = new IOClient();
                var tcp = new TcpClient();
                tcp.Connect((IPEndPoint)listener.LocalEndpoint);
                typeof(IOClient).GetField("tcpclient", flags).SetValue(client, tcp);
                var query = new TCPQuery("127.0.0.1", "admin", "admin123", ((IPEndPoint)listener.LocalEndpoint).Port);
                Assert.True(query.ConnectServer());
                // the server resets both connections
                foreach (var accepted in new[] { listener.AcceptSocket(), listener.AcceptSocket() })
                {
                    // A zero linger timeout makes Close reset each connection instead of closing
                    // it gracefully.
                    accepted.LingerState = new LingerOption(true, 0);
                    accepted.Close();
                }
                Thread.Sleep(300);
                // The write is queued first. The failed send returns false and leaves exactly one
                // entry in the queue.
                client.WriteValue("write", "plc1.counter", "5");
                Assert.False((bool)typeof(IOClient).GetMethod("WriteChannel", flags).Invoke(client, null));
                Assert.Single((System.Collections.IEnumerable)typeof(IOClient).GetField("writeChannels", flags).GetValue(client));
                // The acknowledgement is sent over the reset query connection and fails, so ID 5
                // stays recorded.
                Env.Current.AlarmManager.Ack(5);
                query.AckAlarm();
                Assert.Equal(new[] { 5 }, Env.Current.AlarmManager.Ackids);
            }
            finally
            {
                listener.Stop();
                Env.Deinitialize();
            }
        }

        [Fact]
        public void ChannelWithoutDefaultTakesNullThenItsFirstValue()
        {
            // With no default, a null update gives Unknown status. The first real value then sets
            // both the double and string forms.
            var channel = new BaseChannel(new BaseChannelInfo { name = "n", plugid = "t" });
            channel.DoUpdate(null);
            Assert.Equal(ChannelStatusFlags.Unknown, channel.StatusFlags);
            channel.DoUpdate(5.5);
            Assert.Equal(5.5, channel.doubleValue);
            Assert.Equal("5.5", channel.strValue);
        }

        /// <summary>
        /// Each hash byte is written as two lowercase hex digits, 32 characters in all.
        /// </summary>
        [Fact]
        public void IOServerLoginSendsTheMd5HexOfThePassword()
        {
            // MD5("a") starts with the byte 0x0c, written as two digits
            Assert.Equal("0cc175b9c0f1b6a831c399e269772661", md5.encrypt("a"));
        }
    }
}
