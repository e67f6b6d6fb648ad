// Stand-in for the IO server (a server that commands devices, which cannot be had here).
// It serves the tags, users, trend groups and alarm limits of ioserver.xml on the host and ports
// that the site's Web.config names (ioserverhost, ioserverport, CommunctionPort):
// - the IO port: a JSON "login" pack (user, MD5 of the password) answered by one byte, 1 or 0;
//   then frames of 0xFF, length, length, 0xFF and a gzip body: first the <channels> list, then
//   <tagvalues> whenever values change. "write" packs (write, add, toogle) change the tags.
// - the query port: length-prefixed JSON requests answered by length-prefixed bodies: users,
//   realtrends, histrends (XML), realalarms (JSON), ackalarm (no answer), his_query (gzip of an
//   XML-serialized DataTable of the tag's recorded changes in the period).
// Values change only through the writes it receives; each change is recorded with its time. A
// value past its tag's high or low limit raises an alarm that stays until it is back and acknowledged.
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using System.Xml.Serialization;

static class Program
{
    static void Main(string[] args)
    {
        // args: the site's Web.config, the data file
        var settings = XDocument.Load(args[0]).Descendants("setting").ToDictionary(s => (string)s.Attribute("name"), s => s.Element("value").Value);
        var server = new IOServer(XDocument.Load(args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "ioserver.xml")));
        var host = IPAddress.Parse(settings["ioserverhost"]);
        Listen(new TcpListener(host, int.Parse(settings["ioserverport"])), server.ServeIO);
        Listen(new TcpListener(host, int.Parse(settings["CommunctionPort"])), server.ServeQuery);
        Console.WriteLine("IO server stand-in on " + host + ":" + settings["ioserverport"] + " and " + settings["CommunctionPort"]);
        Thread.Sleep(Timeout.Infinite);
    }

    static void Listen(TcpListener listener, Action<TcpClient> serve)
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => { try { serve(client); } catch (Exception) { } finally { client.Dispose(); } }) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }
}

class Tag
{
    public XElement Definition;
    public string FullId;
    public Type Type;
    public object Value;
    public DateTime Time = DateTime.Now;
    public double? High, Low;
    public int Area;
    public readonly List<(DateTime Time, double Value)> History = new List<(DateTime, double)>();

    public double Number => Type == typeof(bool) ? ((bool)Value ? 1 : 0) : Type == typeof(string) ? double.NaN : Convert.ToDouble(Value, CultureInfo.InvariantCulture);
}

class Alarm
{
    public string name { get; set; }
    public string desc { get; set; }
    public string stime { get; set; }
    public string etime { get; set; }
    public string value { get; set; }
    public string state { get; set; }
    public int ack { get; set; }
    public int area { get; set; }
    public int id { get; set; }
}

class IOServer
{
    readonly XDocument data;
    readonly List<Tag> tags = new List<Tag>();
    readonly List<Alarm> alarms = new List<Alarm>();
    readonly List<NetworkStream> clients = new List<NetworkStream>();
    readonly object sync = new object();
    int lastAlarmId;

    public IOServer(XDocument data)
    {
        this.data = data;
        foreach (var c in data.Root.Element("channels").Elements("channel"))
        {
            var tag = new Tag
            {
                Definition = c,
                FullId = (string)c.Attribute("pluginid") + "." + (string)c.Attribute("name"),
                Type = Type.GetType((string)c.Attribute("type")),
                High = (double?)c.Attribute("high"),
                Low = (double?)c.Attribute("low"),
                Area = (int?)c.Attribute("area") ?? 0
            };
            tag.Value = Parse(tag.Type, (string)c.Attribute("value"));
            tags.Add(tag);
        }
    }

    static object Parse(Type type, string text) =>
        type == typeof(bool) ? (object)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase)) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

    Tag Find(string name) =>
        tags.FirstOrDefault(t => t.FullId.Equals(name, StringComparison.OrdinalIgnoreCase)) ??
        tags.FirstOrDefault(t => ((string)t.Definition.Attribute("name")).Equals(name, StringComparison.OrdinalIgnoreCase));

    static string Md5(string text) => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));

    XElement User(string name) =>
        data.Root.Element("users").Elements("users").FirstOrDefault(u => ((string)u.Attribute("username")).Equals(name, StringComparison.OrdinalIgnoreCase));

    // ---- IO port ----

    public void ServeIO(TcpClient client)
    {
        var stream = client.GetStream();
        var packs = ReadPacks(stream).GetEnumerator();
        if (!packs.MoveNext()) return;
        var login = packs.Current;
        var user = User(login.GetProperty("param1").GetString() ?? "");
        bool accepted = login.GetProperty("packtype").GetString() == "login" && user != null &&
                        Md5((string)user.Attribute("password")) == login.GetProperty("param2").GetString();
        stream.Write(new[] { accepted ? (byte)1 : (byte)0 });
        if (!accepted) return;
        lock (sync)
        {
            var channels = new XElement("channels", tags.Select(t => new XElement("channel",
                t.Definition.Attributes().Where(a => a.Name != "value" && a.Name != "high" && a.Name != "low" && a.Name != "area"))));
            Send(stream, channels);
            Send(stream, Values(tags));
            clients.Add(stream);
        }
        try
        {
            while (packs.MoveNext())
            {
                if (packs.Current.GetProperty("packtype").GetString() != "write") continue;
                var writes = JsonSerializer.Deserialize<JsonElement[]>(packs.Current.GetProperty("param1").GetString());
                lock (sync)
                {
                    var changed = new List<Tag>();
                    foreach (var w in writes)
                    {
                        var tag = Find(w.GetProperty("tagname").GetString());
                        if (tag == null || !Apply(tag, w.GetProperty("command").GetString(), w.GetProperty("strvalue").GetString())) continue;
                        changed.Add(tag);
                    }
                    if (changed.Count > 0)
                        foreach (var other in clients.ToArray()) Send(other, Values(changed));
                }
            }
        }
        finally
        {
            lock (sync) clients.Remove(stream);
        }
    }

    /// <summary>Applies one write; false when the value cannot be taken.</summary>
    bool Apply(Tag tag, string command, string text)
    {
        try
        {
            switch (command)
            {
                case "write": tag.Value = Parse(tag.Type, text); break;
                case "add": tag.Value = Convert.ChangeType(tag.Number + double.Parse(text, CultureInfo.InvariantCulture), tag.Type, CultureInfo.InvariantCulture); break;
                case "toogle": tag.Value = tag.Type == typeof(bool) ? !(bool)tag.Value : Convert.ChangeType(tag.Number == 0 ? 1 : 0, tag.Type); break;
                default: return false;
            }
        }
        catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentNullException)
        {
            return false;
        }
        tag.Time = DateTime.Now;
        if (!double.IsNaN(tag.Number)) tag.History.Add((tag.Time, tag.Number));
        CheckAlarm(tag);
        return true;
    }

    void CheckAlarm(Tag tag)
    {
        if (tag.High == null && tag.Low == null) return;
        string now = tag.Time.ToString("yyyy-MM-dd HH:mm:ss");
        string state = tag.Number > tag.High ? "High" : tag.Number < tag.Low ? "Low" : "Normal";
        var active = alarms.FirstOrDefault(a => a.name == tag.FullId && a.state != "Normal");
        if (state != "Normal" && active == null)
        {
            alarms.Add(new Alarm
            {
                id = ++lastAlarmId, name = tag.FullId, desc = (string)tag.Definition.Attribute("desc"), stime = now, etime = "",
                value = Convert.ToString(tag.Value, CultureInfo.InvariantCulture), state = state, area = tag.Area
            });
        }
        else if (active != null)
        {
            active.value = Convert.ToString(tag.Value, CultureInfo.InvariantCulture);
            active.state = state;
            if (state == "Normal")
            {
                active.etime = now;
                if (active.ack == 1) alarms.Remove(active);
            }
        }
    }

    int AlarmState(Tag tag) => alarms.Any(a => a.name == tag.FullId && a.state != "Normal") ? 1 : 0;

    XElement Values(IEnumerable<Tag> list) =>
        new XElement("tagvalues", list.Select(t => new XElement("tagvalue",
            new XAttribute("id", t.FullId), new XAttribute("v", Convert.ToString(t.Value, CultureInfo.InvariantCulture)),
            new XAttribute("s", 1), new XAttribute("a", AlarmState(t)), new XAttribute("t", t.Time.ToString("yyyy-MM-dd HH:mm:ss")))));

    static void Send(NetworkStream stream, XElement xml)
    {
        byte[] body = Gzip(Encoding.UTF8.GetBytes(xml.ToString(SaveOptions.DisableFormatting)));
        var frame = new byte[10 + body.Length];
        frame[0] = frame[9] = 0xFF;
        BitConverter.GetBytes(body.Length).CopyTo(frame, 1);
        BitConverter.GetBytes(body.Length).CopyTo(frame, 5);
        body.CopyTo(frame, 10);
        try { stream.Write(frame); } catch (IOException) { }
    }

    static byte[] Gzip(byte[] bytes)
    {
        var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionLevel.Fastest)) gz.Write(bytes);
        return ms.ToArray();
    }

    /// <summary>The JSON packs the client writes one after another, with nothing between them.</summary>
    static IEnumerable<JsonElement> ReadPacks(NetworkStream stream)
    {
        var pending = new List<byte>();
        var buffer = new byte[8192];
        int n;
        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            pending.AddRange(buffer.Take(n));
            int end;
            while ((end = ObjectEnd(pending)) > 0)
            {
                var text = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                pending.RemoveRange(0, end);
                yield return JsonDocument.Parse(text).RootElement;
            }
        }
    }

    /// <summary>The length of the first whole JSON object in the bytes, or 0.</summary>
    static int ObjectEnd(List<byte> bytes)
    {
        int depth = 0;
        bool inString = false, escaped = false;
        for (int i = 0; i < bytes.Count; i++)
        {
            char c = (char)bytes[i];
            if (inString)
            {
                if (escaped) escaped = false;
                else if (c == '\\') escaped = true;
                else if (c == '"') inString = false;
            }
            else if (c == '"') inString = true;
            else if (c == '{') depth++;
            else if (c == '}' && --depth == 0) return i + 1;
        }
        return 0;
    }

    // ---- query port ----

    public void ServeQuery(TcpClient client)
    {
        var stream = client.GetStream();
        var length = new byte[4];
        while (ReadFull(stream, length))
        {
            var body = new byte[BitConverter.ToInt32(length)];
            if (!ReadFull(stream, body)) return;
            var request = JsonDocument.Parse(body).RootElement;
            byte[] answer;
            lock (sync) answer = Answer(request.GetProperty("command").GetString(), request);
            if (answer == null) continue;
            var reply = new byte[4 + answer.Length];
            BitConverter.GetBytes(answer.Length).CopyTo(reply, 0);
            answer.CopyTo(reply, 4);
            stream.Write(reply);
        }
    }

    byte[] Answer(string command, JsonElement request)
    {
        switch (command)
        {
            case "users": case "realtrends": case "histrends":
                return Encoding.UTF8.GetBytes(new XElement("root", data.Root.Element(command).Elements()).ToString());
            case "realalarms":
                return Encoding.UTF8.GetBytes(JsonSerializer.Serialize(alarms));
            case "ackalarm":
                foreach (var id in request.GetProperty("param1").GetString().Split(';', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse))
                {
                    foreach (var alarm in alarms.Where(a => id == 0 || a.id == id).ToList())
                    {
                        alarm.ack = 1;
                        if (alarm.state == "Normal") alarms.Remove(alarm);
                    }
                }
                return null;
            case "his_query":
                {
                    var tag = Find(request.GetProperty("param1").GetString());
                    var start = DateTime.Parse(request.GetProperty("param2").GetString(), CultureInfo.InvariantCulture);
                    var end = DateTime.Parse(request.GetProperty("param3").GetString(), CultureInfo.InvariantCulture);
                    var table = new DataTable("history");
                    table.Columns.Add("time", typeof(DateTime));
                    table.Columns.Add("value", typeof(double));
                    if (tag != null)
                        foreach (var (time, value) in tag.History.Where(h => h.Time >= start && h.Time <= end))
                            table.Rows.Add(time, value);
                    var ms = new MemoryStream();
                    new XmlSerializer(typeof(DataTable)).Serialize(ms, table);
                    return Gzip(ms.ToArray());
                }
            default:
                return Encoding.UTF8.GetBytes("");
        }
    }

    static bool ReadFull(NetworkStream stream, byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }
}
