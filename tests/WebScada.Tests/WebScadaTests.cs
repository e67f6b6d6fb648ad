/*
 * Drives the WebScada site over HTTP and checks its pages and handlers against the IO server the
 * tests run against: status, login, tag lists, values, commands, alarms, history, rendered pages
 * and the Login setting. Helpers wrap the value and command handlers, and Until polls until a
 * change made through the IO server shows up on the site. Tests change shared tags such as
 * plc1.counter and plc1.temperature, so each test that raises an alarm brings its tags back to
 * normal and has the alarm acknowledged before it ends.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebScada.Tests
{
    /// <summary>The WebScada half through the running site and the IO server stand-in.</summary>
    public class WebScadaTests
    {
        private static JObject Values(string tags)
        {
            // Only the tag list is escaped, so the commas that separate tags reach the handler as
            // %2C.
            return JObject.Parse(Site.Get("/getvalues.ashx?tags=" + Uri.EscapeDataString(tags)));
        }

        private static string Value(string tag)
        {
            // Reads the first row only, so it throws when the tag is unknown and the handler
            // returns no rows.
            return (string)Values(tag)["rows"][0]["value"];
        }

        private static void Command(string command, string tag, string value = "")
        {
            // Only the value is escaped; command and tag names are passed into the form body
            // unchanged.
            Site.Post("/command.ashx", "command=" + command + "&tagname=" + tag + "&value=" + Uri.EscapeDataString(value));
        }

        /// <summary>Waits, a bounded time, until the stand-in's answer reaches the site.</summary>
        private static void Until(Func<bool> done)
        {
            // A failed request surfaces from .Result as AggregateException, for example while the
            // site restarts, and counts as not done yet.
            Func<bool> tried = () => { try { return done(); } catch (AggregateException) { return false; } };
            // Up to 50 tries with 200 ms sleeps, about 10 seconds; the loop stops at the first try
            // that returns true.
            for (int i = 0; i < 50 && !tried(); i++) Thread.Sleep(200);
            // Called unwrapped, so on timeout the assertion fails or the underlying exception is
            // reported.
            Assert.True(done());
        }

        [Fact]
        public void StatusPageShowsBothConnectionsOk()
        {
            string page = Site.Get("/_default.aspx");
            Assert.Contains("id=\"ioserver\">OK<", page);
            Assert.Contains("id=\"tcpquery\">OK<", page);
        }

        [Fact]
        public void LoginChecksTheStandInsUsers()
        {
            using (var client = Site.Client())
            {
                Assert.Equal("{\"login\":1}", Site.Post("/login.ashx", "user=operator&pwd=op1234", client));
                // Uses the same client as the login, so the handler sees the logged-in session and
                // both the short and the system name of the user tag resolve.
                var values = JObject.Parse(client.GetStringAsync("/getvalues.ashx?tags=username,system.username").Result);
                Assert.Equal("operator", (string)values["rows"][0]["value"]);
                Assert.Equal("system.username", (string)values["rows"][1]["id"]);
            }
            // Posted without the client, so it is a fresh session; a wrong or empty password both
            // answer login 0.
            Assert.Equal("{\"login\":0}", Site.Post("/login.ashx", "user=operator&pwd=wrong"));
            Assert.Equal("{\"login\":0}", Site.Post("/login.ashx", "user=operator&pwd="));
        }

        [Fact]
        public void TagListsFollowTypeStoreAndPlug()
        {
            string all = Site.Get("/gettags.ashx");
            Assert.Contains("\"t\":\"plc1.counter\"", all);
            Assert.DoesNotContain("plc2.mode", all); // a string tag cannot be stored
            string his = Site.Get("/gethistags.ashx");
            Assert.Contains("\"t\":\"plc1.temperature\"", his);
            Assert.DoesNotContain("plc1.counter", his); // store="false"
            // Names come back in the order of the PLC2 tags; an unknown plugid gives count 0 and
            // an empty array, not an error.
            Assert.Equal("{\"count\":2,\"names\":[\"plc2.pump\",\"plc2.mode\"]}", Site.Get("/gettagsbypulgid.ashx?plugid=PLC2"));
            Assert.Equal("{\"count\":0,\"names\":[]}", Site.Get("/gettagsbypulgid.ashx?plugid=none"));
        }

        [Fact]
        public void TagTablePagesAndClampsToTheLastPage()
        {
            var first = JObject.Parse(Site.Get("/gettagstable.ashx?page=1&rows=4"));
            int total = (int)first["total"];
            Assert.Equal(21, total);
            Assert.Equal(4, ((JArray)first["rows"]).Count);
            var last = JObject.Parse(Site.Get("/gettagstable.ashx?page=99&rows=4"));
            // Page 99 is past the end and is served as the last page: 21 tags in pages of 4 leave
            // 21 % 4 = 1 row, which must be plc2.mode.
            Assert.Equal(total % 4, ((JArray)last["rows"]).Count);
            Assert.Equal("plc2.mode", (string)last["rows"].Last["id"]);
        }

        [Fact]
        public void ValuesByShortAndFullNameSkipUnknownTags()
        {
            // The short name keeps the id as asked, the full name comes back lowercased, and the
            // unknown tag is dropped, so total is 2.
            var values = Values("pressure,PLC1.Pressure,nothing");
            Assert.Equal(2, (int)values["total"]);
            Assert.Equal("pressure", (string)values["rows"][0]["id"]);
            Assert.Equal("plc1.pressure", (string)values["rows"][1]["id"]);
            Assert.Equal("MPa", (string)values["rows"][0]["unit"]);
            // Unlike getvalues, getrealdatas keeps a slot for the unknown tag: an empty name and a
            // rangeMax of 100, against 10 for plc1.pressure.
            var data = JObject.Parse(Site.Get("/getrealdatas.ashx?tags=plc1.pressure,nothing"));
            Assert.Equal("", (string)data["names"][1]);
            Assert.Equal(100, (double)data["rangeMax"][1]);
            Assert.Equal(10, (double)data["rangeMax"][0]);
        }

        [Fact]
        public void CommandsChangeIOServerTags()
        {
            Command("writetag", "plc1.counter", "10");
            Until(() => Value("counter") == "10");
            Command("addtagvalue", "counter", "5");
            // addtagvalue adds to the current value, 10 + 5 = 15, and takes the short name.
            Until(() => Value("counter") == "15");
            string pump = Value("pump");
            Command("toogletag", "plc2.pump");
            Until(() => Value("pump") != pump);
            // A writetag without tagname must change nothing; the sleep gives the IO server time
            // before counter is checked to still be 15.
            Site.Post("/command.ashx", "command=writetag&value=99");
            Thread.Sleep(500);
            Assert.Equal("15", Value("counter"));
        }

        [Fact]
        public void AlarmsShowFilterAndAcknowledge()
        {
            Command("writetag", "plc1.temperature", "95");
            Command("writetag", "plc1.pressure", "9");
            // 95 on temperature and 9 on pressure raise two alarms; count caps the rows returned,
            // as count=1 shows.
            Until(() => (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5"))["count"] == 2);
            Assert.Equal(1, (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=1"))["count"]);
            // area=2 keeps only the pressure alarm, whose id is then sent back as ack.
            var area2 = JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=2"));
            Assert.Equal("plc1.pressure", (string)area2["values"].Single()["name"]);
            string id = (string)area2["values"][0]["id"];

            var acked = JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=2&ack=" + id));
            Assert.Equal(1, (int)acked["values"][0]["ack"]);
            // Back to normal after the stand-in took the acknowledgement: the alarm is gone.
            Thread.Sleep(1000);
            Command("writetag", "plc1.pressure", "2");
            Until(() => (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=2"))["count"] == 0);

            // The unacknowledged temperature alarm stays listed in state Normal after the value
            // returns, and goes only after ack=0 is sent.
            Command("writetag", "plc1.temperature", "20");
            Until(() => (string)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=1"))["values"][0]["state"] == "Normal");
            Site.Post("/getrealalarms.ashx", "ack=0");
            Until(() => (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5"))["count"] == 0);
        }

        [Fact]
        public void HistoryComesBackScaled()
        {
            // Start is two seconds back, so the first write falls inside the queried window.
            string start = DateTime.Now.AddSeconds(-2).ToString("yyyy-M-d HH:mm:ss");
            foreach (var v in new[] { "3", "7", "5" })
            {
                Command("writetag", "plc1.pressure", v);
                // The site shows values with two decimals, so 3 must read as 3.00 before the next
                // write.
                Until(() => Value("pressure") == v + ".00");
            }
            // The full name is asked in mixed case and the answer name comes back lowercased.
            var hist = JArray.Parse(Site.Post("/queryhist.ashx", "tm=" + Uri.EscapeDataString(start) + "&len=60&tags=PLC1.Pressure"));
            var data = (JArray)hist[0]["data"];
            Assert.Equal("plc1.pressure", (string)hist[0]["name"]);
            Assert.Equal(new[] { "3", "7", "5" }, new[] { (string)data[0]["name"], (string)data[1]["name"], (string)data[2]["name"] });
            // spread 4 is shown on a range of 10: (v - min) / (max - min) * 10
            Assert.Equal(new[] { 0.0, 10.0, 5.0 }, new[] { (double)data[0]["value"][1], (double)data[1]["value"][1], (double)data[2]["value"][1] });
        }

        [Fact]
        public void PagesRenderTheirRowsAndSeries()
        {
            string alarms = Site.Get("/alarmview.aspx?count=3");
            Assert.Contains("var acount = 3;", alarms);
            // count=3 sets both the script variable and the number of rendered alarm rows.
            Assert.Equal(3, Regex.Matches(alarms, "<tr id='row").Count);

            string log = Site.Get("/logview.aspx");
            var times = Regex.Matches(log, @"<tr><td>([^<]+)</td>");
            Assert.True(times.Count > 1);
            // The log rows are newest first, so the first time is not earlier than the last.
            Assert.True(DateTime.Parse(times[0].Groups[1].Value) >= DateTime.Parse(times[times.Count - 1].Groups[1].Value));

            string real = Site.Get("/realtrend.aspx?tags=system.second,temperature,nothing");
            // The unknown tag is dropped and the short name temperature resolves to
            // plc1.temperature.
            Assert.Contains("querytags='system.second,plc1.temperature';", real);
            Assert.Contains("units['plc1.temperature']='℃';", real);
            string his = Site.Get("/rpthistrend.aspx?tags=plc1.temperature");
            Assert.Contains("lengthname['plc1.temperature'] = '温度';", his);
        }

        /// <summary>Replaces a file in one step, so the site sees one change.</summary>
        private static void Replace(string path, string text)
        {
            // Writing to a side file first means the site never reads a half-written Web.config.
            File.WriteAllText(path + ".new", text);
            File.Delete(path);
            File.Move(path + ".new", path);
        }

        [Fact]
        public void LoginSettingSendsPagesToLoginHtml()
        {
            string config = Path.Combine(Site.Folder, "Web.config");
            string original = File.ReadAllText(config);
            try
            {
                // Flips only the Login setting from False to True; the rest of the file stays as
                // read.
                Replace(config, original.Replace("<setting name=\"Login\" serializeAs=\"String\"><value>False</value>", "<setting name=\"Login\" serializeAs=\"String\"><value>True</value>"));
                // The first request after a change of Web.config can be lost while the site restarts.
                using (var client = Site.Client(timeout: 5))
                {
                    // Retried because requests during the restart can fail; a redirect shows the
                    // login check is active.
                    Until(() => client.GetAsync("/logview.aspx").Result.StatusCode == HttpStatusCode.Redirect);
                    // Without a login the handlers take no command and answer no tag data.
                    Site.Post("/command.ashx", "command=writetag&tagname=plc1.counter&value=-1", client);
                    Assert.Equal("[]", Site.Post("/queryhist.ashx", "tm=2026-1-1&len=60&tags=plc1.pressure", client));
                    var data = JObject.Parse(client.GetStringAsync("/getrealdatas.ashx?tags=plc1.pressure").Result);
                    Assert.Equal(0, (int)data["login"]);
                    Assert.Empty((JArray)data["names"]);
                    Assert.Equal("0", (string)JObject.Parse(client.GetStringAsync("/getvalues.ashx?tags=plc1.counter").Result)["login"]);
                    Assert.Equal("", Site.Post("/getrealalarms.ashx", "count=5&ack=0", client));
                    // A client without a browser User-Agent is sent to mlogin.html, while a
                    // desktop Linux agent is sent to login.html.
                    Assert.EndsWith("/mlogin.html", client.GetAsync("/alarmview.aspx").Result.Headers.Location.ToString());
                    client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (X11; Linux x86_64)");
                    Assert.EndsWith("/login.html", client.GetAsync("/realtrend.aspx").Result.Headers.Location.ToString());
                    // Retried since the session may still be lost while the site settles.
                    Until(() => Site.Post("/login.ashx", "user=admin&pwd=admin123", client) == "{\"login\":1}");
                    Assert.Equal(HttpStatusCode.OK, client.GetAsync("/logview.aspx").Result.StatusCode);
                    Assert.NotEqual("-1", (string)JObject.Parse(client.GetStringAsync("/getvalues.ashx?tags=plc1.counter").Result)["rows"][0]["value"]);
                    // An alarm stays unacknowledged by a client without a login.
                    Site.Post("/command.ashx", "command=writetag&tagname=plc1.temperature&value=95", client);
                    Until(() => Site.Post("/getrealalarms.ashx", "count=5&area=1", client).Contains("\"state\":\"High\""));
                    // ack=0 is posted from a fresh session without login, so the alarm's ack flag
                    // must stay 0.
                    Site.Post("/getrealalarms.ashx", "ack=0");
                    Thread.Sleep(1000);
                    Assert.Equal(0, (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=1", client))["values"][0]["ack"]);
                    Site.Post("/command.ashx", "command=writetag&tagname=plc1.temperature&value=20", client);
                    Until(() => Site.Post("/getrealalarms.ashx", "count=5&area=1", client).Contains("\"state\":\"Normal\""));
                    // The logged-in client acknowledges the alarm once it is back to normal, which
                    // removes it.
                    Site.Post("/getrealalarms.ashx", "ack=0", client);
                    Until(() => (int)JObject.Parse(Site.Post("/getrealalarms.ashx", "count=5&area=1", client))["count"] == 0);
                    Thread.Sleep(1000); // until the stand-in took the acknowledgement
                }
            }
            finally
            {
                // Restores the file even when an assertion failed, so later tests run with the
                // login off.
                Replace(config, original);
            }
            // Waits for the restarted site to serve pages without login and for its TCP query
            // connection to report OK again.
            Until(() => Site.Client(timeout: 5).GetAsync("/logview.aspx").Result.StatusCode == HttpStatusCode.OK);
            Until(() => Site.Get("/_default.aspx").Contains("id=\"tcpquery\">OK<"));
        }
    }
}
