/*
 * Parses semicolon-separated station packets into a station number, reading times and per-channel
 * value arrays. Malformed packets throw an ArgumentException whose message names the fault.
 */
using System;
using webSCADA.BLL;
using Xunit;

namespace WebScada.Tests
{
    /// <summary>The parsing rules of the station packets that Data.ashx rests on.</summary>
    public class PacketsProtocolTests
    {
        [Fact]
        public void PackedValuesAreSpacedByTheirInterval()
        {
            // D:2 with T:2 gives two readings 15 minutes apart from TM, so A1's "1.5|2" becomes
            // 1.5 at 08:00 and 2 at 08:15. V has no "|" and keeps a single value.
            var packet = new PacketsProtocol("STB:7;TM:15/01/2026,08:00:00;D:2;T:2;A1:1.5|2;K:10|01;V:12.5;");
            Assert.Equal(7u, packet.StationSN);
            Assert.Equal(new[] { new DateTime(2026, 1, 15, 8, 0, 0), new DateTime(2026, 1, 15, 8, 15, 0) }, packet.Interval);
            Assert.Equal(new[] { 1.5f, 2f }, packet.Data["A1"]);
            // K bits are read per building across the packed values
            Assert.Equal(new[] { 1f, 0f }, packet.Data["K01"]);
            // K01 takes the first digit of each K value and K02 the second: "10" and "01" give K01
            // = 1, 0 and K02 = 0, 1.
            Assert.Equal(new[] { 0f, 1f }, packet.Data["K02"]);
            Assert.Equal(new[] { 12.5f }, packet.Data["V"]);
        }

        [Fact]
        public void RealTimePacketsTakeTheTimeOfArrival()
        {
            var before = DateTime.Now;
            // An STA packet ignores its TM time and takes the time of parsing instead.
            var packet = new PacketsProtocol("TM:15/01/2026,08:00:00;STA:3;A1:4;");
            Assert.True(packet.Interval[0] >= before);
            // With D:0 both packed readings get that same arrival time.
            var single = new PacketsProtocol("TM:15/01/2026,08:00:00;STA:3;D:0;T:2;A1:4|5;");
            Assert.True(single.Interval[1] >= before);
            Assert.Equal(single.Interval[0], single.Interval[1]);
        }

        [Theory]
        [InlineData("STB:1;D:1;", "报文缺少TM部分")]
        [InlineData("STB:1;TM:45/01/2026,08:00:00;", "TM部分格式错误")]
        [InlineData("STB:-1;TM:15/01/2026,08:00:00;", "必须是一个32位无符号整数")]
        [InlineData("STB:1;TM:15/01/2026,08:00:00;D:6;", "参数值不在允许的范围内")]
        [InlineData("STB:1;TM:15/01/2026,08:00:00;T:2;A1:1|2;", "报文缺少D部分")]
        [InlineData("STB:1;TM:15/01/2026,08:00:00;D:1;T:3;A1:1|2;", "该通道应该有3个打包数据,但实际有2个数据")]
        [InlineData("STB:1;TM:15/01/2026,08:00:00;D:1;T:2;P1:1|x;", "该通道的索引位置为1的值无法转换为浮点数")]
        [InlineData("STB:1;TM:15/01/2026,08:00:00;V:high;", "必须是浮点值")]
        public void MalformedPacketsSayWhatIsWrong(string data, string message)
        {
            // ThrowsAny also accepts subclasses of ArgumentException. StartsWith lets the message
            // carry more text after the tested prefix, such as a parameter name.
            var error = Assert.ThrowsAny<ArgumentException>(() => new PacketsProtocol(data));
            Assert.StartsWith(message, error.Message);
        }
    }
}
