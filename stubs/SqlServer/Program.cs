// Stand-in for SQL Server, which cannot run here: a small TDS 7.4 endpoint that the unchanged
// System.Data.SqlClient code connects to, handing every call on to PostgreSQL.
//
// How a call becomes PostgreSQL, and how its answer comes back:
// - Login: the login's user, password and database become the PostgreSQL user, password and
//   database (lower case) on the host and port given as arguments. No encryption.
// - RPC "[dbo].[usp_X]" or "usp_X": SELECT * FROM usp_x(name => $1, ...), each "@Name" parameter
//   passed by name in lower case, inside one transaction. Int, TinyInt, NVarChar, NChar, DateTime,
//   Decimal, Float and Bit travel as typed parameters; a table-valued parameter arrives as a jsonb
//   array of row arrays, e.g. [[1,"a"],[2,"b"]].
//   The function's answer: a set of refcursors gives one result set per cursor; a single column
//   named "rowcount" gives no result set but that many affected rows (what ExecuteNonQuery
//   returns); void gives nothing; anything else is one result set.
// - SQL batch: sent as it is; SET ... ON/OFF statements are kept here (FMTONLY ON answers
//   metadata only). SqlBulkCopy's first batch ("select @@trancount; ... select * from T ...
//   sp_tablecollations_100") is answered with 0, T's columns and no collations; "insert bulk T (...)"
//   followed by a bulk-load message inserts its rows into T.
// - Result columns: int2 as tinyint, int4 and int8 as int, bool as bit, float4/float8 as
//   real/float, numeric as decimal, timestamp and date as datetime, the rest as nvarchar(max).
// - A PostgreSQL error becomes a SQL error carrying its message.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

static class Program
{
    static void Main(string[] args)
    {
        // args: listen port, PostgreSQL host, PostgreSQL port
        int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
        string pgHost = args.Length > 1 ? args[1] : "127.0.0.1";
        string pgPort = args.Length > 2 ? args[2] : "5432";
        // Only loopback connections are accepted, where SQL Server listens on the addresses it is
        // configured for.
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client, pgHost, pgPort).Run()) { IsBackground = true }.Start();
        }
    }
}

class Session
{
    const byte DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    const ushort CmdSelect = 0xC1, CmdNone = 0;
    readonly TcpClient client;
    readonly NetworkStream net;
    readonly string pgHost, pgPort;
    NpgsqlConnection pg;
    bool fmtOnly;
    string bulkTable;
    string[] bulkColumns;
    readonly Writer output;

    public Session(TcpClient client, string pgHost, string pgPort)
    {
        this.client = client;
        net = client.GetStream();
        this.pgHost = pgHost;
        this.pgPort = pgPort;
        output = new Writer(net);
    }

    public void Run()
    {
        try
        {
            while (true)
            {
                var (type, body) = ReadMessage();
                if (type == 0) break;
                var w = new Writer(null);
                try
                {
                    switch (type)
                    {
                        case 0x12: PreLogin(w); break;
                        case 0x10: Login(body, w); break;
                        case 0x01: Batch(Encoding.Unicode.GetString(body, HeadersLength(body), body.Length - HeadersLength(body)), w); break;
                        case 0x03: Rpc(new Reader(body, HeadersLength(body)), w); break;
                        case 0x07: BulkLoad(new Reader(body, 0), w); break;
                        // Nothing is cancelled: a message is read only after the answer to the one
                        // before it has been sent, so an attention arrives after its request has
                        // finished, where SQL Server stops the running request.
                        case 0x06: w.Done(0xFD, DoneAttn, 0, 0); break;
                        // Other message types, such as the transaction manager requests that
                        // SqlConnection.BeginTransaction sends, get an error here, where SQL
                        // Server carries them out; only the per-call transactions below exist.
                        default: throw new NotSupportedException("TDS message type " + type);
                    }
                }
                catch (Exception ex) when (ex is PostgresException || ex is NpgsqlException || ex is NotSupportedException || ex is InvalidOperationException || ex is FormatException)
                {
                    w = new Writer(null);
                    w.Error(ex is PostgresException pe ? pe.MessageText : ex.Message);
                    w.Done(0xFD, DoneError, 0, 0);
                }
                output.Send(w.ToArray());
            }
        }
        catch (IOException) { }
        finally
        {
            pg?.Dispose();
            client.Dispose();
        }
    }

    (byte, byte[]) ReadMessage()
    {
        var body = new MemoryStream();
        byte type = 0;
        var header = new byte[8];
        while (true)
        {
            if (!ReadFull(header)) return (0, null);
            type = header[0];
            int length = (header[2] << 8) | header[3];
            var data = new byte[length - 8];
            if (!ReadFull(data)) return (0, null);
            body.Write(data);
            if ((header[1] & 0x01) != 0) return (type, body.ToArray());
        }
    }

    bool ReadFull(byte[] buffer)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int n = net.Read(buffer, read, buffer.Length - read);
            if (n == 0) return false;
            read += n;
        }
        return true;
    }

    static int HeadersLength(byte[] body) => body.Length >= 4 ? BitConverter.ToInt32(body, 0) : 0;

    void PreLogin(Writer w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS; then the data they point at.
        byte[] options = { 0x00, 0, 21, 0, 6, 0x01, 0, 27, 0, 1, 0x02, 0, 28, 0, 1, 0x04, 0, 29, 0, 1, 0xFF };
        w.Bytes(options);
        w.Bytes(new byte[] { 16, 0, 0, 0, 0, 0, 2, 0, 0 });
    }

    void Login(byte[] body, Writer w)
    {
        string Field(int offsetPos)
        {
            int offset = BitConverter.ToUInt16(body, offsetPos), length = BitConverter.ToUInt16(body, offsetPos + 2);
            return Encoding.Unicode.GetString(body, offset, length * 2);
        }
        string user = Field(40);
        int pwOffset = BitConverter.ToUInt16(body, 44), pwLength = BitConverter.ToUInt16(body, 46);
        var pw = new byte[pwLength * 2];
        for (int i = 0; i < pw.Length; i++)
        {
            // The login password is sent with each byte xor 0xA5 and its nibbles swapped.
            byte b = (byte)(body[pwOffset + i] ^ 0xA5);
            pw[i] = (byte)((b << 4) | (b >> 4));
        }
        string database = Field(68);
        var builder = new NpgsqlConnectionStringBuilder
        {
            Host = pgHost,
            Port = int.Parse(pgPort),
            Username = user,
            Password = Encoding.Unicode.GetString(pw),
            Database = database.ToLowerInvariant(),
            Pooling = true
        };
        pg = new NpgsqlConnection(builder.ConnectionString);
        pg.Open();
        w.EnvChange(1, database, "master");
        // The packet size the client asked for is not taken: 4096 is always reported, and
        // Writer.Send cuts every packet at that size, where SQL Server agrees to the size
        // requested.
        w.EnvChange(4, "4096", "4096");
        // SQL collation: Latin1_General, case-insensitive.
        w.Byte(0xE3); w.UShort(8); w.Byte(7); w.Byte(5); w.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); w.Byte(0);
        var prog = Encoding.Unicode.GetBytes("SqlServer stand-in");
        w.Byte(0xAD); w.UShort((ushort)(1 + 4 + 1 + prog.Length + 4));
        w.Byte(1); w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Byte((byte)(prog.Length / 2)); w.Bytes(prog);
        w.Bytes(new byte[] { 16, 0, 0, 0 });
        w.Done(0xFD, 0, 0, 0);
    }

    static readonly Regex SetStatement = new Regex(@"^\s*(SET\s+(\w+)\s+(ON|OFF)\s*;?\s*)+$", RegexOptions.IgnoreCase);
    static readonly Regex BulkColumns = new Regex(@"select \* from (\S+)\s+SET FMTONLY OFF.*sp_tablecollations", RegexOptions.IgnoreCase | RegexOptions.Singleline);
    static readonly Regex InsertBulk = new Regex(@"^\s*insert\s+bulk\s+(\S+)\s*\((.*)\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    void Batch(string sql, Writer w)
    {
        if (SetStatement.IsMatch(sql))
        {
            // Only FMTONLY has an effect; NOCOUNT and every other option are accepted and ignored,
            // so row counts are still sent after SET NOCOUNT ON, unlike SQL Server.
            foreach (Match m in Regex.Matches(sql, @"SET\s+(\w+)\s+(ON|OFF)", RegexOptions.IgnoreCase))
                if (m.Groups[1].Value.Equals("FMTONLY", StringComparison.OrdinalIgnoreCase))
                    fmtOnly = m.Groups[2].Value.Equals("ON", StringComparison.OrdinalIgnoreCase);
            w.Done(0xFD, 0, 0, 0);
            return;
        }
        var columns = BulkColumns.Match(sql);
        if (columns.Success)
        {
            BulkColumnsQuery(PgName(columns.Groups[1].Value), w);
            return;
        }
        var bulk = InsertBulk.Match(sql);
        if (bulk.Success)
        {
            bulkTable = PgName(bulk.Groups[1].Value);
            bulkColumns = Regex.Matches(bulk.Groups[2].Value, @"\[([^\]]+)\]\s+\w+").Select(m => m.Groups[1].Value.ToLowerInvariant()).ToArray();
            w.Done(0xFD, 0, 0, 0);
            return;
        }
        // One transaction holds the whole batch and is rolled back when any statement fails, where
        // SQL Server, outside an explicit transaction and with XACT_ABORT off, keeps the
        // statements that ran before the error.
        using var tx = pg.BeginTransaction();
        using (var cmd = new NpgsqlCommand(sql, pg, tx))
        using (var reader = cmd.ExecuteReader())
        {
            do
            {
                if (reader.FieldCount > 0) WriteResult(reader, w);
            } while (reader.NextResult());
            w.Done(0xFD, reader.RecordsAffected > 0 ? DoneCount : (byte)0, CmdNone, Math.Max(reader.RecordsAffected, 0));
        }
        tx.Commit();
    }

    /// <summary>A procedure or table name as PostgreSQL has it: no brackets, no dbo schema, lower case.</summary>
    static string PgName(string name)
    {
        string pgName = name.Replace("[", "").Replace("]", "").Replace("dbo.", "").ToLowerInvariant();
        // A schema other than dbo, as in [sales].[usp_X], leaves a dot and the call is refused,
        // where SQL Server looks the object up in that schema.
        if (!Regex.IsMatch(pgName, @"^\w+$")) throw new NotSupportedException("name " + name);
        return pgName;
    }

    void BulkColumnsQuery(string table, Writer w)
    {
        using var tx = pg.BeginTransaction();
        using (var cmd = new NpgsqlCommand("SELECT 0", pg, tx))
        using (var reader = cmd.ExecuteReader()) WriteResult(reader, w);
        var names = new List<string>();
        using (var cmd = new NpgsqlCommand("SELECT * FROM " + table + " WHERE false", pg, tx))
        using (var reader = cmd.ExecuteReader())
        {
            for (int i = 0; i < reader.FieldCount; i++) names.Add(reader.GetName(i));
            WriteResult(reader, w);
        }
        using (var cmd = new NpgsqlCommand("SELECT c.colid::int, c.name, NULL::text AS tds_collation_28, NULL::text AS tds_collation_90, " +
            "NULL::text AS tds_collation_100, NULL::text AS collation_name FROM unnest($1::text[]) WITH ORDINALITY AS c(name, colid)", pg, tx))
        {
            cmd.Parameters.Add(new NpgsqlParameter { Value = names.ToArray() });
            using var reader = cmd.ExecuteReader();
            WriteResult(reader, w);
        }
        tx.Commit();
        w.Done(0xFD, 0, 0, 0);
    }

    void Rpc(Reader r, Writer w)
    {
        int nameLength = r.UShort();
        // SqlClient calls sp_executesql by procedure id, so text commands with parameters end here
        // with an error, while SQL Server runs them.
        if (nameLength == 0xFFFF) throw new NotSupportedException("RPC by procedure id " + r.UShort());
        string proc = PgName(r.Text(nameLength));
        r.UShort(); // option flags
        var names = new List<string>();
        var values = new List<NpgsqlParameter>();
        while (!r.AtEnd)
        {
            string name = r.Text(r.Byte()).TrimStart('@').ToLowerInvariant();
            r.Byte(); // status flags
            names.Add(name + " => $" + (names.Count + 1));
            values.Add(r.Parameter());
        }
        string sql = "SELECT * FROM " + proc + "(" + string.Join(", ", names) + ")";
        using var tx = pg.BeginTransaction();
        var cursors = new List<string>();
        long rowCount = 0;
        using (var cmd = new NpgsqlCommand(sql, pg, tx))
        {
            cmd.Parameters.AddRange(values.ToArray());
            using var reader = cmd.ExecuteReader();
            if (reader.FieldCount == 1 && reader.GetDataTypeName(0) == "refcursor")
            {
                while (reader.Read()) cursors.Add(reader.GetString(0));
            }
            else if (reader.FieldCount == 1 && reader.GetName(0) == "rowcount")
            {
                if (reader.Read() && !reader.IsDBNull(0)) rowCount = Convert.ToInt64(reader.GetValue(0));
            }
            else if (!(reader.FieldCount == 1 && reader.GetDataTypeName(0) == "void"))
            {
                WriteResult(reader, w);
            }
        }
        foreach (var cursor in cursors)
        {
            using var fetch = new NpgsqlCommand("FETCH ALL FROM \"" + cursor.Replace("\"", "\"\"") + "\"", pg, tx);
            using var reader = fetch.ExecuteReader();
            WriteResult(reader, w);
        }
        tx.Commit();
        // The return status is always 0 and no output parameter values come back, where SQL Server
        // returns the procedure's own status and each output parameter's value.
        w.Byte(0x79); w.Int(0); // return status
        w.Done(0xFE, rowCount > 0 ? DoneCount : (byte)0, CmdNone, rowCount);
    }

    void WriteResult(NpgsqlDataReader reader, Writer w)
    {
        int n = reader.FieldCount;
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[n];
            for (int i = 0; i < n; i++) row[i] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            rows.Add(row);
        }
        if (fmtOnly) rows.Clear();
        var kinds = new char[n];
        var scales = new byte[n];
        w.Byte(0x81); w.UShort((ushort)n);
        for (int i = 0; i < n; i++)
        {
            w.Int(0); w.UShort(0x0009); // user type; nullable, updatable unknown
            Type t = reader.GetFieldType(i);
            switch (reader.GetDataTypeName(i))
            {
                case "smallint": kinds[i] = 'b'; w.Byte(0x26); w.Byte(1); break;
                case "integer": case "bigint": kinds[i] = 'i'; w.Byte(0x26); w.Byte(4); break;
                case "boolean": kinds[i] = 'x'; w.Byte(0x68); w.Byte(1); break;
                case "real": kinds[i] = 'r'; w.Byte(0x6D); w.Byte(4); break;
                case "double precision": kinds[i] = 'f'; w.Byte(0x6D); w.Byte(8); break;
                default:
                    if (t == typeof(decimal))
                    {
                        kinds[i] = 'd';
                        // The scale sent is the largest among the column's values: values of scale
                        // 1 and 2, such as 1.5 and 2.25, give 2, so 1.5 goes out as 150; with no
                        // rows, or under FMTONLY, it is 0. SQL Server sends the column's declared
                        // precision and scale instead.
                        scales[i] = (byte)rows.Where(row => row[i] != null).Select(row => (int)((decimal)row[i]).Scale).DefaultIfEmpty(0).Max();
                        w.Byte(0x6A); w.Byte(17); w.Byte(38); w.Byte(scales[i]);
                    }
                    else if (t == typeof(DateTime))
                    {
                        kinds[i] = 't'; w.Byte(0x6F); w.Byte(8);
                    }
                    else
                    {
                        kinds[i] = 's'; w.Byte(0xE7); w.UShort(0xFFFF); w.Bytes(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 });
                    }
                    break;
            }
            w.BText(reader.GetName(i));
        }
        foreach (var row in rows)
        {
            w.Byte(0xD1);
            for (int i = 0; i < n; i++) w.Value(kinds[i], scales[i], row[i]);
        }
        w.Done(0xFF, DoneCount | DoneMore, CmdSelect, rows.Count);
    }

    void BulkLoad(Reader r, Writer w)
    {
        if (bulkTable == null) throw new InvalidOperationException("bulk load without insert bulk");
        var columns = r.ColumnMetadata();
        int count = 0;
        using var tx = pg.BeginTransaction();
        while (!r.AtEnd)
        {
            byte token = r.Byte();
            if (token != 0xD1) break;
            var cmd = new NpgsqlCommand("", pg, tx);
            for (int i = 0; i < columns.Count; i++)
                cmd.Parameters.Add(r.Value(columns[i]));
            // One INSERT per row means PostgreSQL checks constraints and fires triggers for each,
            // where SQL Server's bulk load skips both unless the insert bulk statement asks for
            // them; options such as TABLOCK or FIRE_TRIGGERS are not read.
            cmd.CommandText = "INSERT INTO " + bulkTable + " (" + string.Join(", ", bulkColumns.Take(columns.Count)) + ") VALUES (" +
                string.Join(", ", Enumerable.Range(1, columns.Count).Select(i => "$" + i)) + ")";
            count += cmd.ExecuteNonQuery();
        }
        tx.Commit();
        bulkTable = null;
        w.Done(0xFD, DoneCount, 0x00C3, count);
    }
}

/// <summary>Reads the values of an RPC or bulk-load message.</summary>
class Reader
{
    readonly byte[] data;
    int pos;
    public Reader(byte[] data, int pos) { this.data = data; this.pos = pos; }
    public bool AtEnd => pos >= data.Length;
    public byte Byte() => data[pos++];
    public ushort UShort() { var v = BitConverter.ToUInt16(data, pos); pos += 2; return v; }
    public int Int() { var v = BitConverter.ToInt32(data, pos); pos += 4; return v; }
    public long Long() { var v = BitConverter.ToInt64(data, pos); pos += 8; return v; }
    public byte[] Bytes(int n) { var v = new byte[n]; Array.Copy(data, pos, v, 0, n); pos += n; return v; }
    public string Text(int chars) => Encoding.Unicode.GetString(Bytes(chars * 2));

    /// <summary>A type as TYPE_INFO gives it: its token, its length or size, and decimal scale.</summary>
    public record TypeInfo(byte Token, int Length, byte Scale);

    public TypeInfo ReadType()
    {
        byte token = Byte();
        switch (token)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: return new TypeInfo(token, Byte(), 0);
            case 0x6A: case 0x6C: { int len = Byte(); Byte(); return new TypeInfo(token, len, Byte()); }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: { int len = UShort(); Bytes(5); return new TypeInfo(token, len, 0); }
            case 0xF3: return new TypeInfo(token, 0, 0);
            // Any other parameter type, such as uniqueidentifier, varbinary or datetime2, ends the
            // call with an error, where SQL Server accepts it.
            default: throw new NotSupportedException("TDS type 0x" + token.ToString("X2"));
        }
    }

    public NpgsqlParameter Parameter() => Value(ReadType());

    public NpgsqlParameter Value(TypeInfo type)
    {
        switch (type.Token)
        {
            case 0x26:
                {
                    int len = Byte();
                    if (len == 0) return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = type.Length == 1 ? NpgsqlDbType.Smallint : type.Length == 8 ? NpgsqlDbType.Bigint : NpgsqlDbType.Integer };
                    if (len == 1) return new NpgsqlParameter { Value = (short)Byte(), NpgsqlDbType = NpgsqlDbType.Smallint };
                    if (len == 2) return new NpgsqlParameter { Value = (short)UShort(), NpgsqlDbType = NpgsqlDbType.Smallint };
                    if (len == 8) return new NpgsqlParameter { Value = Long(), NpgsqlDbType = NpgsqlDbType.Bigint };
                    return new NpgsqlParameter { Value = Int(), NpgsqlDbType = NpgsqlDbType.Integer };
                }
            case 0x68:
                {
                    int len = Byte();
                    return new NpgsqlParameter { Value = len == 0 ? DBNull.Value : Byte() != 0, NpgsqlDbType = NpgsqlDbType.Boolean };
                }
            case 0x6D:
                {
                    int len = Byte();
                    if (len == 0) return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Double };
                    if (len == 4) return new NpgsqlParameter { Value = BitConverter.ToSingle(Bytes(4)), NpgsqlDbType = NpgsqlDbType.Real };
                    return new NpgsqlParameter { Value = BitConverter.ToDouble(Bytes(8)), NpgsqlDbType = NpgsqlDbType.Double };
                }
            case 0x6F:
                {
                    int len = Byte();
                    if (len == 0) return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Timestamp };
                    return new NpgsqlParameter { Value = ReadDateTime(len), NpgsqlDbType = NpgsqlDbType.Timestamp };
                }
            case 0x6A: case 0x6C:
                {
                    int len = Byte();
                    if (len == 0) return new NpgsqlParameter { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Numeric };
                    return new NpgsqlParameter { Value = ReadDecimal(len, type.Scale), NpgsqlDbType = NpgsqlDbType.Numeric };
                }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF:
                {
                    byte[] bytes = type.Length == 0xFFFF ? ReadPlp() : ReadShortLength();
                    object value = bytes == null ? DBNull.Value : type.Token >= 0xE7 ? Encoding.Unicode.GetString(bytes) : Encoding.Latin1.GetString(bytes);
                    return new NpgsqlParameter { Value = value, NpgsqlDbType = NpgsqlDbType.Text };
                }
            case 0xF3:
                return new NpgsqlParameter { Value = ReadTable(), NpgsqlDbType = NpgsqlDbType.Jsonb };
        }
        throw new NotSupportedException("TDS type 0x" + type.Token.ToString("X2"));
    }

    byte[] ReadShortLength()
    {
        int len = UShort();
        return len == 0xFFFF ? null : Bytes(len);
    }

    byte[] ReadPlp()
    {
        long total = Long();
        if (total == -1) return null;
        var ms = new MemoryStream();
        for (int chunk = Int(); chunk != 0; chunk = Int()) ms.Write(Bytes(chunk));
        return ms.ToArray();
    }

    DateTime ReadDateTime(int len)
    {
        if (len == 4) return new DateTime(1900, 1, 1).AddDays(UShort()).AddMinutes(UShort());
        int days = Int();
        uint ticks = (uint)Int();
        return new DateTime(1900, 1, 1).AddDays(days).AddTicks((long)Math.Round(ticks * 10000000m / 300m));
    }

    decimal ReadDecimal(int len, byte scale)
    {
        bool positive = Byte() == 1;
        var magnitude = new System.Numerics.BigInteger(Bytes(len - 1), isUnsigned: true);
        decimal value = (decimal)magnitude / (decimal)Math.Pow(10, scale);
        return positive ? value : -value;
    }

    /// <summary>Column metadata of a bulk load: count, then user type, flags, TYPE_INFO and name.</summary>
    public List<TypeInfo> ColumnMetadata()
    {
        if (Byte() != 0x81) throw new NotSupportedException("bulk load without column metadata");
        int count = UShort();
        var columns = new List<TypeInfo>();
        for (int i = 0; i < count; i++)
        {
            Int(); UShort();
            columns.Add(ReadType());
            Text(Byte());
        }
        return columns;
    }

    /// <summary>A table-valued parameter as a JSON array of row arrays.</summary>
    string ReadTable()
    {
        Text(Byte()); Text(Byte()); Text(Byte()); // database, schema, type name
        var columns = new List<TypeInfo>();
        int count = UShort();
        if (count != 0xFFFF)
        {
            for (int i = 0; i < count; i++)
            {
                Int(); UShort();
                columns.Add(ReadType());
                Text(Byte());
            }
        }
        while (true)
        {
            // optional metadata tokens end with 0
            byte token = Byte();
            if (token == 0) break;
            if (token == 0x10) Bytes(UShort() * 2);
            else if (token == 0x11) Bytes(UShort() * 3);
        }
        var json = new StringBuilder("[");
        while (Byte() == 0x01)
        {
            if (json.Length > 1) json.Append(',');
            json.Append('[');
            for (int i = 0; i < columns.Count; i++)
            {
                if (i > 0) json.Append(',');
                object v = Value(columns[i]).Value;
                json.Append(JsonSerializer.Serialize(v is DBNull ? null : v));
            }
            json.Append(']');
        }
        return json.Append(']').ToString();
    }
}

/// <summary>Builds the tokens of one answer and sends them as TDS packets.</summary>
class Writer
{
    readonly MemoryStream ms = new MemoryStream();
    readonly Stream net;
    public Writer(Stream net) { this.net = net; }
    public void Byte(byte b) => ms.WriteByte(b);
    public void Bytes(byte[] b) => ms.Write(b);
    public void UShort(ushort v) => ms.Write(BitConverter.GetBytes(v));
    public void Int(int v) => ms.Write(BitConverter.GetBytes(v));
    public void Long(long v) => ms.Write(BitConverter.GetBytes(v));
    public void BText(string s) { Byte((byte)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public void UsText(string s) { UShort((ushort)s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
    public byte[] ToArray() => ms.ToArray();

    public void Done(byte token, byte status, ushort cmd, long count)
    {
        Byte(token); UShort(status); UShort(cmd); Long(count);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        Byte(0xE3); UShort((ushort)(1 + 1 + newValue.Length * 2 + 1 + oldValue.Length * 2));
        Byte(type); BText(newValue); BText(oldValue);
    }

    public void Error(string message)
    {
        var body = new Writer(null);
        // Every error carries number 50000, state 1 and class 16, even a refused login, so
        // SqlException.Number is always 50000 here, where SQL Server gives each error its own
        // number and severity.
        body.Int(50000); body.Byte(1); body.Byte(16); body.UsText(message); body.BText("postgres"); body.BText(""); body.Int(1);
        var bytes = body.ToArray();
        Byte(0xAA); UShort((ushort)bytes.Length); Bytes(bytes);
    }

    public void Value(char kind, byte scale, object v)
    {
        switch (kind)
        {
            case 'b': if (v == null) Byte(0); else { Byte(1); Byte((byte)Convert.ToInt16(v)); } break;
            case 'i': if (v == null) Byte(0); else { Byte(4); Int(Convert.ToInt32(v)); } break;
            case 'x': if (v == null) Byte(0); else { Byte(1); Byte((bool)v ? (byte)1 : (byte)0); } break;
            case 'r': if (v == null) Byte(0); else { Byte(4); Bytes(BitConverter.GetBytes(Convert.ToSingle(v))); } break;
            case 'f': if (v == null) Byte(0); else { Byte(8); Bytes(BitConverter.GetBytes(Convert.ToDouble(v))); } break;
            case 'd':
                if (v == null) { Byte(0); break; }
                {
                    decimal d = (decimal)v;
                    var magnitude = new System.Numerics.BigInteger(Math.Abs(decimal.Round(d * (decimal)Math.Pow(10, scale))));
                    var bytes = new byte[16];
                    magnitude.ToByteArray(isUnsigned: true).CopyTo(bytes, 0);
                    Byte(17); Byte(d < 0 ? (byte)0 : (byte)1); Bytes(bytes);
                }
                break;
            case 't':
                if (v == null) { Byte(0); break; }
                {
                    DateTime t = (DateTime)v;
                    var since = t - new DateTime(1900, 1, 1);
                    Byte(8); Int(since.Days);
                    Int((int)Math.Round((since - TimeSpan.FromDays(since.Days)).Ticks * 300m / 10000000m));
                }
                break;
            default:
                if (v == null) { Long(-1); break; }
                {
                    var bytes = Encoding.Unicode.GetBytes(v is DateTime dt ? dt.ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                    Long(bytes.Length);
                    if (bytes.Length > 0) { Int(bytes.Length); Bytes(bytes); }
                    Int(0);
                }
                break;
        }
    }

    /// <summary>Sends the answer as tabular-result packets of at most 4096 bytes.</summary>
    public void Send(byte[] body)
    {
        const int size = 4096 - 8;
        int offset = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(size, body.Length - offset);
            bool last = offset + n >= body.Length;
            var packet = new byte[n + 8];
            packet[0] = 0x04; packet[1] = (byte)(last ? 1 : 0);
            packet[2] = (byte)((n + 8) >> 8); packet[3] = (byte)(n + 8);
            packet[6] = id++;
            Array.Copy(body, offset, packet, 8, n);
            net.Write(packet);
            offset += n;
        } while (offset < body.Length);
        net.Flush();
    }
}
