/*
 * These tests check the site end to end against one station of this run. The class fixture creates
 * the station, its five sensors, a parent link and two alarm settings through the admin handlers.
 * It then opens /signalr and posts one packet to Data.ashx. xUnit builds the fixture once and
 * shares it across every test in StationDataTests. Each test reads pages, reports and handlers
 * built on that saved packet, or takes the broadcasts the background reader queued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace WebScada.Tests
{
    /// <summary>
    /// One station of this run with water level A1 (alarm above 3), temperature A2 (alarm below 10),
    /// flow P1, use P2 under P1 and a switch K01, and one packet of three readings 5 minutes apart.
    /// </summary>
    public class StationFixture
    {
        /// <summary>
        /// The run's random number times ten plus 3, so Run 12345 gives station 123453 and runs do
        /// not collide.
        /// </summary>
        internal readonly int SN = Site.Run * 10 + 3;
        internal readonly string A1, A2, P1, P2;
        internal readonly string Answer;
        internal readonly BlockingCollection<string> Broadcasts = new BlockingCollection<string>();
        /// <summary>
        /// D:1 with T:3 gives readings at 08:00, 08:05 and 08:10. The single-digit K values give
        /// K01 = 1, 0, 1.
        /// </summary>
        internal const string Packet = "STB:{0};TM:15/01/2026,08:00:00;D:1;T:3;A1:1.5|3|3.5;A2:20|10|9.5;P1:10|20|30;P2:5|5|5;K:1|0|1;";

        public StationFixture()
        {
            Site.NewStation(SN);
            // Each sensor string carries its own Channel and Unit fields after the name, so the
            // form is posted as several fields.
            foreach (var sensor in new[] { "水位&Channel=A1&Unit=m", "温度&Channel=A2&Unit=℃", "流量&Channel=P1&Unit=m3", "用水&Channel=P2&Unit=m3", "泵&Channel=K01&Unit=" })
                Site.Admin("/ProtectedPage/Handler/Sensor.ashx", "SensorName=" + sensor + "&Sort=0&StationSN=" + SN, "Create");
            // Sensor IDs are only shown in the list page, so they are scraped from the link whose
            // text is the sensor name.
            string list = Site.Get("/ProtectedPage/SensorList.aspx?StationSN=" + SN, Site.AdminTicket);
            A1 = Site.Id(list, "SensorID=(\\d+)\">水位<");
            A2 = Site.Id(list, "SensorID=(\\d+)\">温度<");
            P1 = Site.Id(list, "SensorID=(\\d+)\">流量<");
            P2 = Site.Id(list, "SensorID=(\\d+)\">用水<");
            // Puts P2 under P1. The month report and the leakage analysis rely on this when they
            // show P2 beside P1.
            Site.Admin("/ProtectedPage/Handler/Sensor.ashx", "sensorID=" + P2 + "&parentSensorID=" + P1, "UpdateParentSensorID");
            // AlarmType 0 with limit 3 on A1 and AlarmType 1 with limit 10 on A2. These are the
            // high and low alarms the broadcast test expects.
            Site.Admin("/ProtectedPage/Handler/AlarmSetting.ashx", "SensorID=" + A1 + "&AlarmName=高水位&AlarmType=0&LitmitValue=3", "Create");
            Site.Admin("/ProtectedPage/Handler/AlarmSetting.ashx", "SensorID=" + A2 + "&AlarmName=低温&AlarmType=1&LitmitValue=10", "Create");

            // Every browser holding /signalr open gets the broadcasts.
            var client = Site.Client(timeout: 600);
            // ResponseHeadersRead returns once the headers arrive, leaving the event stream open.
            // The 600-second timeout keeps the client from cancelling it during the run.
            var stream = client.GetAsync("/signalr", HttpCompletionOption.ResponseHeadersRead).Result.Content.ReadAsStreamAsync().Result;
            var reader = new StreamReader(stream);
            // The endpoint writes this comment line first. Reading it here proves the subscription
            // is live before the packet is posted.
            Assert.Equal(": connected", reader.ReadLine());
            // The reader queues every "data: " payload without its six-character prefix. It stops
            // when ReadLine returns null at end of stream.
            Task.Run(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    if (line.StartsWith("data: ")) Broadcasts.Add(line.Substring(6));
            });
            // The packet is posted only after subscribing, so its broadcasts cannot be missed. The
            // reply text is kept for the save test.
            Answer = Post(string.Format(Packet, SN));
        }

        /// <summary>
        /// The body is sent as plain text. Data.ashx authorises it by the receiveDataKey header
        /// alone, and a wrong key is refused.
        /// </summary>
        internal static string Post(string body, string key = "webscada-station-key")
        {
            using (var client = Site.Client())
            {
                var content = new StringContent(body);
                content.Headers.Add("receiveDataKey", key);
                return client.PostAsync("/Data.ashx", content).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// Without a form this is a GET as the administrator. With one it is a url-encoded POST on
        /// a client holding the admin ticket cookie.
        /// </summary>
        internal string Page(string path, string form = null)
        {
            if (form == null) return Site.Get(path, Site.AdminTicket);
            using (var client = Site.Client(Site.AdminTicket)) return Site.Post(path, form, client);
        }
    }

    public class StationDataTests : IClassFixture<StationFixture>
    {
        private readonly StationFixture station;

        public StationDataTests(StationFixture station)
        {
            this.station = station;
        }

        [Fact]
        public void PacketIsSavedAndBroadcastWithItsAlarms()
        {
            Assert.Equal("站号" + station.SN + "数据保存成功", station.Answer);
            string message;
            // TryTake waits up to ten seconds. The data broadcast comes first and the alarm
            // broadcast second.
            Assert.True(station.Broadcasts.TryTake(out message, 10000));
            var data = JObject.Parse(message);
            Assert.Equal("broadcastStationData", (string)data["M"]);
            // The packet travels as a JSON string inside the hub message's argument array, so it
            // is parsed a second time.
            var packet = JObject.Parse((string)data["A"][0]);
            Assert.Equal(station.SN, (int)packet["StationSN"]);
            // The third reading is TM plus two 5-minute steps, 08:10.
            Assert.Equal("2026-01-15 08:10:00", (string)packet["Interval"][2]);
            Assert.True(station.Broadcasts.TryTake(out message, 10000));
            var alarm = JObject.Parse(message);
            // Of A1's 1.5, 3 and 3.5 only 3.5 exceeds 3. Of A2's 20, 10 and 9.5 only 9.5 is below
            // 10. Each row is name, limit and value with two decimals.
            Assert.Equal("broadcastAlarm", (string)alarm["M"]);
            // strictly above or below the limit: 3 and 10 raise nothing
            Assert.Equal("[[\"高水位\",\"3.00\",\"3.50\"],[\"低温\",\"10.00\",\"9.50\"]]", (string)alarm["A"][0]);
        }

        [Fact]
        public void HistoryQueriesInARowEachReturnTheirRows()
        {
            // each query posts the page's own form back to its URL, hidden StationSN included
            string path = "/CommonPage/StationHistoryData.aspx?StationSN=" + station.SN;
            // 07:00 to 09:00 covers all three readings. The switch column K01 is marked with
            // data-graph-skip.
            string first = Query(path, station.Page(path), "07:00", "09:00");
            Assert.Contains("<th  data-channel='A1'>水位(m)</th>", first);
            Assert.Contains("<th data-graph-skip='1' data-channel='K01'>泵</th>", first);
            Assert.Contains("<td>3.5</td>", first);
            Assert.Contains("id=\"chartControl\"", first);
            // The second query reads StationSN from the result page, so the result must still
            // carry the hidden field. 08:00 to 08:05 takes 1.5 but not 3.5 at 08:10.
            string second = Query(path, first, "08:00", "08:05");
            Assert.Contains("<td>1.5</td>", second);
            Assert.DoesNotContain("<td>3.5</td>", second);
        }

        private string Query(string path, string page, string start, string end)
        {
            // Reads the hidden StationSN value of whichever page is given, first the form and then
            // a result.
            string sn = Site.Id(page, "name=\"StationSN\" value=\"([^\"]*)\"");
            return station.Page(path, "StationSN=" + sn + "&StartDateTime=2026-01-15T" + start + "&EndDateTime=2026-01-15T" + end);
        }

        [Fact]
        public void BadPacketsAreRefused()
        {
            // A valid packet with a wrong key is refused before parsing.
            Assert.Equal("此次请求被拒绝。", StationFixture.Post(string.Format(StationFixture.Packet, station.SN), "wrong"));
            Assert.Equal("不能接收空字符串", StationFixture.Post(" "));
            // A parse error is returned as the reply text, starting with the exception message.
            Assert.StartsWith("报文缺少TM部分", StationFixture.Post("STB:1;D:1;"));
            // An earlier year has no rows, so the page shows no chart.
            string empty = station.Page("/CommonPage/StationHistoryData.aspx?StationSN=" + station.SN,
                "StationSN=" + station.SN + "&StartDateTime=2025-01-15T07:00&EndDateTime=2025-01-15T09:00");
            Assert.DoesNotContain("id=\"chartControl\"", empty);
        }

        [Fact]
        public void OverviewListsStationsSensorsAndWeather()
        {
            // Runs the DAL inside the hosted app domain rather than over HTTP. Element 0 is the
            // stations' HTML and element 1 the weather text.
            string[] overview = Site.Domain.Overview();
            string page = overview[0] + overview[1];
            Assert.Contains("<div id='" + station.SN + "'><table class='edit'><caption>站" + station.SN + "</caption>", page);
            Assert.Contains("<tr><th accesskey='A1'>水位:</th><td><span></span> m</td></tr>", page);
            Assert.Contains("北京 12℃~-2℃ 晴 北风转西北风 3级", page);
        }

        [Fact]
        public void DayReportsPlaceReadingsOnTheirIntervals()
        {
            // Sensor IDs in the order A1, P1, A2 become the report columns in that order.
            string queue = "&_QueryQueue=" + station.A1 + "," + station.P1 + "," + station.A2;
            string day = station.Page("/CommonPage/DayReport.aspx", "_StartDate=2026-01-15&_IntervalTime=5" + queue);
            Assert.Contains("<th>站" + station.SN + "<br />水位(m)</th><th>站" + station.SN + "<br />流量(m3)</th>", day);
            // The 08:05 row holds A1 = 3, P1 = 20 and A2 = 10. Rows run in 5-minute steps to
            // 23:55, and slots without readings are left empty.
            Assert.Contains("<tr><td>2026-01-15 08:05</td><td>3.00</td><td>20.00</td><td>10.00</td></tr>", day);
            Assert.Contains("<tr><td>2026-01-15 23:55</td><td></td><td></td><td></td></tr>", day);

            string sums = station.Page("/CommonPage/CumulantDayReport.aspx", "_StartDate=2026-01-15&_IntervalTime=15" + queue);
            // The 08:00 slot of 15 minutes sums 08:00, 08:05 and 08:10: A1 1.5 + 3 + 3.5 = 8, P1
            // 60, A2 20 + 10 + 9.5 = 39.5.
            Assert.Contains("<tr><td>2026-01-15 08:00</td><td>8.00</td><td>60.00</td><td>39.50</td></tr>", sums);

            string averages = station.Page("/CommonPage/AnalogStatisticsByDay.aspx", "_StartDate=2026-01-15&_IntervalTime=15" + queue);
            // The same slot averaged over three readings: 8 / 3 = 2.67, 60 / 3 = 20, 39.5 / 3 =
            // 13.17.
            Assert.Contains("<tr><td>2026-01-15 08:00</td><td>2.67</td><td>20.00</td><td>13.17</td></tr>", averages);

            string month = station.Page("/CommonPage/CumulantMonthReport.aspx?q=1", "_QueryMonth=2026-01&_QueryQueue=" + station.P1 + "," + station.P2);
            Assert.Contains("当月用水量", month);
            // The day's P1 total is 60 and its child P2 total 5 + 5 + 5 = 15. Every day to the
            // month's end gets a row.
            Assert.Contains("<tr><td>2026-01-15</td><td>60.00</td><td>15.00</td></tr>", month);
            Assert.Contains("<tr><td>2026-01-31</td><td></td><td></td></tr>", month);
        }

        [Fact]
        public void ReportsShowOnlyTheFormForBadInput()
        {
            // An interval of 7, an empty queue and a queue with an empty element each leave only
            // the form. Intervals of 5 and 15 are accepted elsewhere.
            string badInterval = station.Page("/CommonPage/DayReport.aspx", "_StartDate=2026-01-15&_IntervalTime=7&_QueryQueue=" + station.A1);
            string noQueue = station.Page("/CommonPage/AnalogStatisticsByDay.aspx", "_StartDate=2026-01-15&_IntervalTime=5&_QueryQueue=");
            string badQueue = station.Page("/CommonPage/CumulantMonthReport.aspx", "_QueryMonth=2026-01&_QueryQueue=1,,2");
            foreach (var page in new[] { badInterval, noQueue, badQueue })
            {
                Assert.Contains("id=\"_QueryQueue\"", page);
                Assert.DoesNotContain("listview", page);
                Assert.DoesNotContain("id=\"downloadify\"", page);
            }
        }

        [Fact]
        public void CurvesAreMillisecondPointsOfThePeriod()
        {
            string curves = station.Page("/CommonPage/Handler/CurveAnalysis.ashx",
                "StartDateTime=2026-01-15T08:00&EndDateTime=2026-01-15T08:05&QueryQueue=" + station.A1);
            // DateTime subtraction ignores the Kind, so this is the wall-clock time counted from
            // 1970 with no time-zone shift.
            double ms = (new DateTime(2026, 1, 15, 8, 0, 0) - new DateTime(1970, 1, 1)).TotalMilliseconds;
            // A whole-number double prints with no fraction in C#, so ".0" is added to match the
            // JSON. Points are 08:00 → 1.5 and 08:05 → 3, and 08:10 falls outside.
            Assert.Equal("[{\"name\":\"站" + station.SN + "水位(m)\",\"data\":[[" + ms + ".0,1.5],[" + (ms + 300000) + ".0,3.0]]}]", curves);
            // An unparsable start time and a queue of -1 each return an empty array rather than an
            // error.
            Assert.Equal("[]", station.Page("/CommonPage/Handler/CurveAnalysis.ashx", "StartDateTime=x&EndDateTime=2026-01-15T08:05&QueryQueue=1"));
            Assert.Equal("[]", station.Page("/CommonPage/Handler/CurveAnalysis.ashx", "StartDateTime=2026-01-15&EndDateTime=2026-01-16&QueryQueue=-1"));
        }

        [Fact]
        public void LeakageAnalysisSumsHoursOfACumulantAndItsChildren()
        {
            // posted as the page's form posts it: to its action, with its hidden SensorID
            string form = station.Page("/CommonPage/LeakageAnalysis.aspx?SensorID=" + station.P1);
            // The form is posted to its own action with its hidden SensorID, just as a browser
            // would post it.
            string page = station.Page("/CommonPage/" + Site.Id(form, "<form id=\"report\" method=\"post\" action=\"([^\"]*)\""),
                "StartDate=2026-01-15&SensorID=" + Site.Id(form, "name=\"SensorID\"[^>]*value=\"([^\"]*)\""));
            Assert.Contains("<caption>站" + station.SN + " 流量 ", page);
            // Hour 8 holds P1's sum 60 and child P2's sum 15. Hour 9 has no readings and stays
            // empty.
            Assert.Contains("<tr><td>8</td><td>60.00</td><td>15.00</td><td></td><td></td></tr>", page);
            Assert.Contains("<tr><td>9</td><td></td><td></td><td></td><td></td></tr>", page);
            // A non-numeric SensorID in the query string yields an error message in the page.
            Assert.Contains("参数SensorID数据类型错误", station.Page("/CommonPage/LeakageAnalysis.aspx?SensorID=abc", "StartDate=2026-01-15"));
        }

        [Fact]
        public void MapRelationsAndRealTimePagesShowTheStation()
        {
            // The map lists each station as number, name, longitude and latitude, taken from
            // SaveStation's coordinates.
            Assert.Contains("[" + station.SN + ",\"站" + station.SN + "\",116.391234,39.907654]", station.Page("/CommonPage/Map.aspx"));
            string relations = station.Page("/CommonPage/SensorRelations.aspx");
            // Removing "\r" lets the match hold for either line ending in the rendered markup.
            Assert.Contains("SensorID=" + station.P1 + "\">流量(P1)</a></td>\n                    <td>站" + station.SN + "-用水(P2)</td>", relations.Replace("\r", ""));
            string realTime = station.Page("/CommonPage/StationRealTimeData.aspx?StationSN=" + station.SN);
            Assert.Contains("accesskey=\"" + station.SN + "\"", realTime);
            // The collect interval 1 and post interval 5 come from SaveStation.
            Assert.Contains("<span id=\"stationMeta\">采集间隔 1分钟 上发间隔 5分钟</span>", realTime);
            Assert.Contains("<th accesskey=\"K01\">泵:</th>", realTime);
        }

        [Fact]
        public void ConcernedStationsBelongToTheTicketsUser()
        {
            // A per-run login, so the new user never meets a user left by another run.
            string login = "cs" + Site.Run;
            Site.Domain.CreateUser("用户", login, "123456", "User");
            using (var client = Site.Client(Site.Domain.Ticket(login)))
            {
                const string handler = "/CommonPage/Handler/ConcernedStation.ashx";
                // Appending succeeds when at least one station is added, even though 999999999 was
                // never created.
                Assert.Equal("操作成功", Site.Post(handler, "data=" + station.SN + ",999999999", client, "Append"));
                // A station already followed adds nothing, so the same append now fails.
                Assert.Equal("操作失败,没有站点被新增到关注站点", Site.Post(handler, "data=" + station.SN, client, "Append"));
                Assert.Equal("data中的每个值都必须是整数", Site.Post(handler, "data=1,x", client, "Append"));
                Assert.Equal("stationSN必须是整数", Site.Post(handler, "stationSN=", client, "Delete"));
                string page = client.GetStringAsync("/CommonPage/ConcernedStation.aspx").Result;
                Assert.Contains("StationSN=" + station.SN + "\">站" + station.SN + "</a> RTU-200", page);
                Assert.Contains("水位(A1) m", page);
                // The admin's list lacks the station, so followed stations belong to the ticket's
                // user.
                Assert.DoesNotContain("站" + station.SN, station.Page("/CommonPage/ConcernedStation.aspx"));
                Assert.Equal("操作成功", Site.Post(handler, "stationSN=" + station.SN, client, "Delete"));
                // Deleting succeeds once. A second delete finds nothing and fails.
                Assert.Equal("操作失败", Site.Post(handler, "stationSN=" + station.SN, client, "Delete"));
            }
        }
    }
}
