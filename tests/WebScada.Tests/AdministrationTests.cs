/*
 * Drives the site's administration handlers and pages over HTTP and checks each handler's reply
 * text exactly, then reads the list and edit pages to see what was stored. Most tests create a
 * record, pull its generated id out of a list page with a regex, then update and delete it by that
 * id. Stations are created, saved and deleted through Site.Domain instead of a handler. Names and
 * station numbers include Site.Run, and all tests share the one running site.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace WebScada.Tests
{
    /// <summary>Administration behind the licence: the Administrator's ticket, or DAL.Station where the licence guards the handler.</summary>
    public class AdministrationTests
    {
        /// <summary>
        /// Thin wrappers that keep test bodies short; each forwards its arguments unchanged to
        /// Site, and AdminGet always sends Site.AdminTicket.
        /// </summary>
        private static string Admin(string path, string form, string action)
        {
            return Site.Admin(path, form, action);
        }

        private static string AdminGet(string path)
        {
            return Site.Get(path, Site.AdminTicket);
        }

        private static string Id(string list, string pattern)
        {
            return Site.Id(list, pattern);
        }

        private static int NewStation(int sn)
        {
            return Site.NewStation(sn);
        }

        [Fact]
        public void ProtectedPagesNeedTheAdministratorRole()
        {
            // The administrator's ticket gets 200 on a protected page, which is the baseline for
            // the refusals below.
            using (var client = Site.Client(Site.AdminTicket))
                Assert.Equal(HttpStatusCode.OK, client.GetAsync("/ProtectedPage/StationList.aspx").Result.StatusCode);
            string login = "user" + Site.Run;
            Site.Domain.CreateUser("用户", login, "123456", "User");
            // Both an ordinary User's ticket and no ticket at all must get a 302 redirect to the
            // login page carrying a ReturnUrl, not an error status.
            foreach (var ticket in new[] { Site.Domain.Ticket(login), null })
            {
                using (var client = Site.Client(ticket))
                {
                    var response = client.GetAsync("/ProtectedPage/StationList.aspx").Result;
                    Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                    Assert.Contains("/default.aspx?ReturnUrl=", response.Headers.Location.ToString());
                }
            }
            // The same User ticket still opens a CommonPage page, so the role check is tied to
            // ProtectedPage paths, as far as these two pages show.
            using (var client = Site.Client(Site.Domain.Ticket(login)))
                Assert.Equal(HttpStatusCode.OK, client.GetAsync("/CommonPage/ChangePassword.aspx").Result.StatusCode);
        }

        [Fact]
        public void HandlersRefuseRequestsWithoutAnAction()
        {
            // Every protected handler returns the same refusal both with no action and with the
            // action "Remove", which no test here uses as a real action; the CommonPage User
            // handler refuses a missing action too.
            foreach (var handler in new[] { "User", "District", "Sensor", "AlarmSetting" })
            {
                Assert.Equal("请求被拒绝", Admin("/ProtectedPage/Handler/" + handler + ".ashx", "", null));
                Assert.Equal("请求被拒绝", Admin("/ProtectedPage/Handler/" + handler + ".ashx", "", "Remove"));
            }
            Assert.Equal("请求被拒绝", Admin("/CommonPage/Handler/User.ashx", "", null));
        }

        [Fact]
        public void UsersAreCreatedUpdatedListedAndDeleted()
        {
            string login = "new" + Site.Run;
            const string handler = "/ProtectedPage/Handler/User.ashx";
            // The order is: the first create succeeds, the same login is then a duplicate, a
            // hyphen in the login fails the format check, and a blank name fails. The Root case
            // uses "x" plus the login, so the rejection comes from the role check rather than the
            // duplicate check.
            Assert.Equal("创建成功", Admin(handler, "Name=张三&LoginName=" + login + "&Password=pass123&Role=User", "Create"));
            Assert.Equal("帐号已经存在", Admin(handler, "Name=张三&LoginName=" + login + "&Password=pass123&Role=User", "Create"));
            Assert.StartsWith("帐号只能是", Admin(handler, "Name=张三&LoginName=a-b&Password=pass123&Role=User", "Create"));
            // "+" decodes to a space in form data, so the name is whitespace only and must count
            // as not filled in.
            Assert.Equal("姓名必须填写", Admin(handler, "Name=+&LoginName=" + login + "&Password=pass123&Role=User", "Create"));
            Assert.Equal("角色不在允许的范围内", Admin(handler, "Name=张三&LoginName=x" + login + "&Password=pass123&Role=Root", "Create"));

            // The new user's id only shows in the list page's link. The regex anchors on the name
            // in the same row as this login and captures the digits.
            string id = Id(AdminGet("/ProtectedPage/UserList.aspx"), "UserID=(\\d+)\">张三</a></td>\\s*<td>" + login + "<");
            // An empty Password on Update keeps the old one, which the next line proves by
            // validating pass123; the role change does take effect.
            Assert.Equal("修改成功", Admin(handler, "UserID=" + id + "&Name=李四&Password=&Role=Administrator", "Update"));
            Assert.True(Site.Domain.ValidateUser(login, "pass123"));
            Assert.Equal("Administrator", Site.Domain.Role(login));

            string page = AdminGet("/ProtectedPage/User.aspx?UserID=" + id);
            Assert.Contains("accesskey=\"Update\"", page);
            Assert.Matches("<option selected=\"selected\" value=\"Administrator\">", page);
            Assert.Contains("value=\"李四\"", page);

            // A second delete of the same id fails because the row is already gone. Role then
            // answers null for the login.
            Assert.Equal("删除成功", Admin(handler, "UserID=" + id, "Delete"));
            Assert.Equal("删除失败", Admin(handler, "UserID=" + id, "Delete"));
            Assert.Null(Site.Domain.Role(login));
        }

        [Fact]
        public void PasswordChangesOnlyWithTheRightOldOne()
        {
            string login = "pw" + Site.Run;
            Site.Domain.CreateUser("用户", login, "old123", "User");
            using (var client = Site.Client(Site.Domain.Ticket(login)))
            {
                // A wrong old password is reported even though the new one is filled in. With the
                // right old password, an empty new one fails the required check. Only after the
                // success does new123 validate and old123 stop validating.
                Assert.Equal("旧密码错误", Site.Post("/CommonPage/Handler/User.ashx", "Password=wrong1&NewPassword=new123", client, "ChangePassword"));
                Assert.Equal("所有项目都必须填写", Site.Post("/CommonPage/Handler/User.ashx", "Password=old123&NewPassword=", client, "ChangePassword"));
                Assert.Equal("修改成功", Site.Post("/CommonPage/Handler/User.ashx", "Password=old123&NewPassword=new123", client, "ChangePassword"));
            }
            Assert.True(Site.Domain.ValidateUser(login, "new123"));
            Assert.False(Site.Domain.ValidateUser(login, "old123"));
        }

        [Fact]
        public void DistrictsFormATree()
        {
            const string handler = "/ProtectedPage/Handler/District.ashx";
            // A successful district Create answers the new id as bare digits, and that id becomes
            // the child's ParentDistrictID.
            string parent = Admin(handler, "DistrictName=区" + Site.Run + "&ParentDistrictID=1", "Create");
            Assert.Matches("^\\d+$", parent);
            string child = Admin(handler, "DistrictName=子" + Site.Run + "&ParentDistrictID=" + parent, "Create");
            Assert.Equal("父分区不是一个整数类型", Admin(handler, "DistrictName=x&ParentDistrictID=", "Create"));
            // Update sends only the id and the new name, with no ParentDistrictID.
            Assert.Equal("更新成功", Admin(handler, "DistrictID=" + child + "&DistrictName=改" + Site.Run, "Update"));
            string page = AdminGet("/ProtectedPage/District.aspx");
            // The page lists each district as "id,parentId,name" followed by the two characters
            // backslash and n, so the renamed child must appear under its parent.
            Assert.Contains(child + "," + parent + ",改" + Site.Run + "\\n", page);
            // A district that still has a child cannot be deleted. The child must go first, and
            // then the parent deletes.
            Assert.Equal("该分区包含站点或嵌套分区不允许被删除", Admin(handler, "DistrictID=" + parent, "Delete"));
            Assert.Equal("删除成功", Admin(handler, "DistrictID=" + child, "Delete"));
            Assert.Equal("删除成功", Admin(handler, "DistrictID=" + parent, "Delete"));
        }

        [Fact]
        public void StationsAreSavedBehindTheLicence()
        {
            // Each test offsets from Site.Run * 10 so station numbers don't collide. With Run 3,
            // this test uses 30, 31 and 32, the sensor test 35, and the alarm test 37.
            int sn = Site.Run * 10;
            int count = Site.Domain.StationCount();
            int first = NewStation(sn);
            int second = NewStation(sn + 1);
            Assert.Equal(count + 2, Site.Domain.StationCount());
            // An existing number is rejected both for a new station (id 0) and when another
            // station's record is saved with it. Renaming the second station to sn + 2 then
            // succeeds.
            Assert.Equal("站号已经存在", Site.Domain.SaveStation(0, sn, "重复", 1));
            Assert.Equal("站号已经存在", Site.Domain.SaveStation(second, sn, "重复", 1));
            Assert.Equal("修改成功", Site.Domain.SaveStation(second, sn + 2, "改&名" + sn, 1));

            string list = AdminGet("/ProtectedPage/StationList.aspx");
            // The "&" in the name must be HTML-encoded as &amp; in both the list and the edit
            // page.
            Assert.Contains("StationID=" + second + "\">改&amp;名" + sn + "</a>", list);
            string page = AdminGet("/ProtectedPage/Station.aspx?StationID=" + second);
            Assert.Contains("value=\"改&amp;名" + sn + "\"", page);
            Assert.Contains("accesskey=\"Update\"", page);
            // None of the district name, the longitude or the RTU-200 model comes from this test's
            // own calls, so these checks depend on how Site.NewStation sets up the station.
            Assert.Contains("id=\"DistrictName\">默认分区</span>", page);
            Assert.Contains("value=\"116.391234\"", page);
            Assert.Contains("<option selected=\"selected\" value=\"RTU-200\">", page);

            Assert.True(Site.Domain.DeleteStation(first));
            Assert.False(Site.Domain.DeleteStation(first));
            Assert.True(Site.Domain.DeleteStation(second));
        }

        [Fact]
        public void SensorsBelongToAStation()
        {
            int sn = Site.Run * 10 + 5;
            int station = NewStation(sn);
            const string handler = "/ProtectedPage/Handler/Sensor.ashx";
            // Two P channels and one A channel are added. A second A1 on the same station is then
            // rejected.
            Assert.Equal("添加传感器成功", Admin(handler, "SensorName=流量&Channel=P1&StationSN=" + sn + "&Unit=m3&Sort=1", "Create"));
            Assert.Equal("添加传感器成功", Admin(handler, "SensorName=时间&Channel=P2&StationSN=" + sn + "&Unit=s&Sort=2", "Create"));
            Assert.Equal("添加传感器成功", Admin(handler, "SensorName=水位&Channel=A1&StationSN=" + sn + "&Unit=m&Sort=3", "Create"));
            Assert.Equal("该站点下已经存在此通道号的传感器", Admin(handler, "SensorName=重复&Channel=A1&StationSN=" + sn + "&Unit=m&Sort=4", "Create"));

            // The station name is passed in the query string and must come back in the page
            // heading.
            string list = AdminGet("/ProtectedPage/SensorList.aspx?StationSN=" + sn + "&StationName=" + Uri.EscapeDataString("站" + sn));
            Assert.Contains("传感器管理(站" + sn + ")", list);
            string flow = Id(list, "SensorID=(\\d+)\">流量<"), time = Id(list, "SensorID=(\\d+)\">时间<"), level = Id(list, "SensorID=(\\d+)\">水位<");

            // Moving the flow sensor onto A1 clashes with the level sensor, and the message names
            // the station number and the channel. Saving the level sensor with its own A1
            // succeeds, so its own row is not counted as a clash. %26 keeps the "&" inside the
            // name instead of splitting the form.
            Assert.Equal("站号" + sn + "的站点已经存在A1通道号", Admin(handler, "SensorID=" + flow + "&SensorName=流量&Channel=A1&StationSN=" + sn + "&Unit=m3&Sort=1", "Update"));
            Assert.Equal("修改成功", Admin(handler, "SensorID=" + level + "&SensorName=液%26位&Channel=A1&StationSN=" + sn + "&Unit=cm&Sort=3", "Update"));
            string page = AdminGet("/ProtectedPage/Sensor.aspx?SensorID=" + level);
            Assert.Contains("value=\"液&amp;位\"", page);
            Assert.Contains("value=\"cm\"", page);
            Assert.Contains("id=\"StationName\">站" + sn + "</span>", page);

            // By these outcomes the P1 and P2 sensors count as cumulative and the A1 sensor does
            // not. A sensor cannot be its own parent, and parent 0 is not found.
            Assert.Equal("操作成功", Admin(handler, "sensorID=" + flow + "&parentSensorID=" + time, "UpdateParentSensorID"));
            Assert.Equal("父传感器不能是自身", Admin(handler, "sensorID=" + flow + "&parentSensorID=" + flow, "UpdateParentSensorID"));
            Assert.Equal("父传感器不是累积量", Admin(handler, "sensorID=" + flow + "&parentSensorID=" + level, "UpdateParentSensorID"));
            Assert.Equal("待修改的传感器不是累积量", Admin(handler, "sensorID=" + level + "&parentSensorID=" + time, "UpdateParentSensorID"));
            Assert.Equal("指定的父传感器不存在", Admin(handler, "sensorID=" + flow + "&parentSensorID=0", "UpdateParentSensorID"));
            // -1 is accepted where 0 is refused, while an empty value fails the type check.
            Assert.Equal("操作成功", Admin(handler, "sensorID=" + flow + "&parentSensorID=-1", "UpdateParentSensorID"));
            Assert.Equal("参数parentSensorID数据类型错误", Admin(handler, "sensorID=" + flow + "&parentSensorID=", "UpdateParentSensorID"));

            Assert.Equal("删除成功", Admin(handler, "SensorID=" + time, "Delete"));
            Assert.Equal("删除失败", Admin(handler, "SensorID=" + time, "Delete"));
            Assert.True(Site.Domain.DeleteStation(station));
        }

        [Fact]
        public void AlarmSettingsLimitASensor()
        {
            int sn = Site.Run * 10 + 7;
            int station = NewStation(sn);
            // Setup only: the create result is not checked, and the sensor's id is read back from
            // the list page.
            Admin("/ProtectedPage/Handler/Sensor.ashx", "SensorName=水位&Channel=A1&StationSN=" + sn + "&Unit=m&Sort=1", "Create");
            string sensor = Id(AdminGet("/ProtectedPage/SensorList.aspx?StationSN=" + sn), "SensorID=(\\d+)\">水位<");
            const string handler = "/ProtectedPage/Handler/AlarmSetting.ashx";
            // Within this data, AlarmType 0 and 1 are accepted and 2 is out of range. Each sensor
            // may hold only one setting per alarm type, and a non-numeric limit is rejected.
            Assert.Equal("添加报警设置成功", Admin(handler, "SensorID=" + sensor + "&AlarmName=高水位&AlarmType=0&LitmitValue=5.5", "Create"));
            Assert.Equal("该传感器已经存在该报警类型", Admin(handler, "SensorID=" + sensor + "&AlarmName=又高&AlarmType=0&LitmitValue=6", "Create"));
            Assert.Equal("报警类型值不在允许的范围内", Admin(handler, "SensorID=" + sensor + "&AlarmName=x&AlarmType=2&LitmitValue=6", "Create"));
            Assert.Equal("报警限值数据类型错误", Admin(handler, "SensorID=" + sensor + "&AlarmName=x&AlarmType=1&LitmitValue=low", "Create"));
            // the database's own error comes back as the SQL error's message
            Assert.Contains("violates foreign key constraint", Admin(handler, "SensorID=0&AlarmName=x&AlarmType=1&LitmitValue=1", "Create"));

            // The list shows the model and sensor name as one cell, plus the limit. The setting's
            // id only appears as ID: 'n' in the page script.
            string list = AdminGet("/ProtectedPage/AlarmSettings.aspx?StationSN=" + sn);
            Assert.Contains("<td>RTU-200 - 水位</td>", list);
            Assert.Contains("<td>5.5</td>", list);
            string id = Id(list, "ID: '(\\d+)'");

            // The new-setting page titles itself with the station and sensor names. For SensorID 0
            // it still renders, but with the submit button disabled.
            Assert.Contains("新增 站" + sn + " 水位 报警设置", AdminGet("/ProtectedPage/AlarmSetting.aspx?SensorID=" + sensor));
            Assert.Contains("type=\"submit\" disabled=\"disabled\"", AdminGet("/ProtectedPage/AlarmSetting.aspx?SensorID=0"));

            // After the delete, the sensor's name no longer appears anywhere in that station's
            // alarm list.
            Assert.Equal("删除成功", Admin(handler, "ID=" + id, "Delete"));
            Assert.DoesNotContain("水位", AdminGet("/ProtectedPage/AlarmSettings.aspx?StationSN=" + sn));
            Assert.True(Site.Domain.DeleteStation(station));
        }
    }
}
