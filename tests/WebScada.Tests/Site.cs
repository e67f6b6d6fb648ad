using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Hosting;
using System.Web.Security;

namespace WebScada.Tests
{
    /// <summary>The site as start.sh runs it on http://127.0.0.1:8080/.</summary>
    internal static class Site
    {
        internal const string Url = "http://127.0.0.1:8080";
        internal static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../src/WebScada"));

        internal static HttpClient Client(string ticket = null, int timeout = 60)
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            if (ticket != null) handler.CookieContainer.Add(new Uri(Url), new Cookie(".WEBSCADAAUTH", ticket));
            return new HttpClient(handler) { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromSeconds(timeout) };
        }

        internal static string Get(string path, string ticket = null)
        {
            using (var client = Client(ticket)) return client.GetStringAsync(path).Result;
        }

        internal static string Post(string path, string form, HttpClient client = null, string action = null)
        {
            var content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded");
            if (action != null) content.Headers.Add("action", action);
            if (client != null) return client.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
            using (var own = Client()) return own.PostAsync(path, content).Result.Content.ReadAsStringAsync().Result;
        }

        internal static string Admin(string path, string form, string action)
        {
            using (var client = Client(AdminTicket)) return Post(path, form, client, action);
        }

        internal static string Id(string text, string pattern)
        {
            return System.Text.RegularExpressions.Regex.Match(text, pattern).Groups[1].Value;
        }

        internal static int NewStation(int sn)
        {
            Xunit.Assert.Equal("创建成功", Domain.SaveStation(0, sn, "站" + sn, 1));
            return Domain.StationID(sn);
        }

        private static string adminTicket;

        /// <summary>The Administrator's forms ticket, as the login page would issue it.</summary>
        internal static string AdminTicket
        {
            get { return adminTicket ?? (adminTicket = Domain.Ticket("admin")); }
        }

        /// <summary>A station number, district or login of this run, so runs do not meet.</summary>
        internal static readonly int Run = new Random().Next(10000, 99999);

        private static SiteDomain domain;

        /// <summary>
        /// An ASP.NET-hosted app domain on a copy of the site's folder (its Web.config and bin), so
        /// the first commit's classes run with the site's own settings and machineKey.
        /// </summary>
        internal static SiteDomain Domain
        {
            get
            {
                if (domain == null)
                {
                    string dir = Path.Combine(Path.GetTempPath(), "webscada-tests-" + Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Path.Combine(dir, "bin"));
                    File.Copy(Path.Combine(Folder, "Web.config"), Path.Combine(dir, "Web.config"));
                    foreach (var dll in Directory.GetFiles(Path.Combine(Folder, "bin"), "*.dll"))
                        File.Copy(dll, Path.Combine(dir, "bin", Path.GetFileName(dll)));
                    string self = typeof(SiteDomain).Assembly.Location;
                    File.Copy(self, Path.Combine(dir, "bin", Path.GetFileName(self)));
                    domain = (SiteDomain)ApplicationHost.CreateApplicationHost(typeof(SiteDomain), "/", dir);
                }
                return domain;
            }
        }
    }

    /// <summary>Runs inside the hosted app domain.</summary>
    public class SiteDomain : MarshalByRefObject
    {
        /// <summary>The forms ticket the login page issues: "{UserID}\0{Role}" as its user data.</summary>
        public string Ticket(string loginName)
        {
            var user = webSCADA.DAL.User.GetByLoginName(loginName);
            var ticket = new FormsAuthenticationTicket(2, loginName, DateTime.Now, DateTime.Now.AddHours(1), false, string.Format("{0}\0{1}", user.UserID, user.Role));
            return FormsAuthentication.Encrypt(ticket);
        }

        /// <summary>DAL.User.Create as the start and the user handler call it: its message.</summary>
        public string CreateUser(string name, string loginName, string password, string role)
        {
            return new webSCADA.DAL.User { Name = name, LoginName = loginName, Password = password, Role = role }.Create().Item2;
        }

        /// <summary>DAL.Station.Create or Update as the station handler calls them: its message.</summary>
        public string SaveStation(int stationID, int stationSN, string name, int districtID)
        {
            var station = new webSCADA.DAL.Station
            {
                StationID = stationID, StationSN = stationSN, StationName = name, EquipmentName = "RTU-200", DistrictID = districtID,
                PostInterval = 5, CollectInterval = 1, Longitude = 116.391234m, Latitude = 39.907654m
            };
            return (stationID == 0 ? station.Create() : station.Update()).Item2;
        }

        public int StationID(int stationSN)
        {
            var station = webSCADA.DAL.Station.GetAll().Find(s => s.StationSN == stationSN);
            return station == null ? 0 : station.StationID;
        }

        /// <summary>The licence check's count: the given SQL batch "select count(*) from Station;".</summary>
        public int StationCount()
        {
            return webSCADA.DAL.Station.GetStationCount();
        }

        /// <summary>What the overview shows: the stations with their sensors, and the weatherDefaultCity's weather.</summary>
        public string[] Overview()
        {
            return new[] { webSCADA.DAL.Logic.GetStationNestedSensor(), webSCADA.DAL.Weather.GetWeather(System.Configuration.ConfigurationManager.AppSettings["weatherDefaultCity"]) };
        }

        public bool DeleteStation(int stationID)
        {
            return webSCADA.DAL.Station.Delete(stationID);
        }

        public bool ValidateUser(string loginName, string password)
        {
            return webSCADA.DAL.User.ValidateUser(loginName, password);
        }

        public string Role(string loginName)
        {
            var user = webSCADA.DAL.User.GetByLoginName(loginName);
            return user == null ? null : user.Role;
        }

        /// <summary>The exception type ValidateUser throws, or null.</summary>
        public string ValidateUserError(string loginName, string password)
        {
            try { webSCADA.DAL.User.ValidateUser(loginName, password); return null; }
            catch (Exception ex) { return ex.GetType().Name; }
        }

        /// <summary>system.* values read through Env, the given milliseconds apart.</summary>
        public string[] SystemTags(string tag, int wait)
        {
            Env.Initialize();
            try
            {
                string first = Env.Current.GetChannel(tag).strValue;
                System.Threading.Thread.Sleep(wait);
                return new[] { first, Env.Current.GetChannel(tag).strValue };
            }
            finally { Env.Deinitialize(); }
        }

        public override object InitializeLifetimeService() { return null; }
    }
}
