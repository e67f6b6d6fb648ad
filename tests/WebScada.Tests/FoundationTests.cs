/*
 * Checks what the running site has from its start and the checks outside the administration
 * handlers: the seeded admin login, login argument checks, a system clock tag, licence refusal on
 * public paths, and the status page.
 */
using Xunit;

namespace WebScada.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void StartSeedsAdminAndDefaultDistrict()
        {
            // The admin account with password 123456 exists as Administrator without any test
            // creating it.
            Assert.True(Site.Domain.ValidateUser("admin", "123456"));
            Assert.Equal("Administrator", Site.Domain.Role("admin"));
            // what every later start does: the account exists, and Create says so
            Assert.Equal("帐号已经存在", Site.Domain.CreateUser("管理员", "admin", "123456", "Administrator"));
        }

        [Fact]
        public void LoginRejectsWrongPassword()
        {
            Assert.False(Site.Domain.ValidateUser("admin", "wrong1"));
            Assert.Null(Site.Domain.Role("nobody"));
        }

        [Fact]
        public void LoginNameIsCheckedBeforeAnyLookup()
        {
            // A blank login, a login with a space, and a two-character password each yield the
            // expected exception type name.
            Assert.Equal("ArgumentNullException", Site.Domain.ValidateUserError(" ", "123456"));
            Assert.Equal("ArgumentException", Site.Domain.ValidateUserError("a b", "123456"));
            Assert.Equal("ArgumentException", Site.Domain.ValidateUserError("admin", "12"));
        }

        [Fact]
        public void SystemClockTagsChange()
        {
            // Two samples of the seconds tag must differ, so the tag has to advance between the
            // reads.
            string[] seconds = Site.Domain.SystemTags("system.second", 1500);
            Assert.NotEqual(seconds[0], seconds[1]);
        }

        [Theory]
        [InlineData("/")]
        [InlineData("/default.aspx")]
        [InlineData("/CommonPage/default.aspx")]
        [InlineData("/ProtectedPage/Handler/Station.ashx")]
        public void LicenceCheckAnswersUnlicensed(string path)
        {
            // Without a licence these paths all answer the same text, including the Station
            // handler, which is why stations are saved through Site.Domain.
            Assert.Equal("未取得授权", Site.Get(path));
        }

        [Fact]
        public void StatusPageShowsPortsAndScadaState()
        {
            // The status page is served despite the licence check and shows both ports and the
            // SCADA state.
            string page = Site.Get("/_default.aspx");
            Assert.Contains("id=\"ioserverport\">8020<", page);
            Assert.Contains("id=\"tcpqueryport\">8125<", page);
            Assert.Contains("id=\"startscada\">Enable<", page);
            Assert.Contains("更新时间:", page);
        }
    }
}
