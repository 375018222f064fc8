// Stand-in for SQL Server, which cannot be had here: a small TDS server on a loopback port that hands
// every statement on to MariaDB through MySqlConnector, logging in with the user, password and database
// of the client's login. It speaks what MDBData's calls need of TDS 7.4: PRELOGIN (no encryption),
// LOGIN7, SQL batches, RPC (sp_executesql and procedures by name, with output parameters), transaction
// manager requests, the browse metadata that SqlCommandBuilder asks for, and ERROR tokens. Whole
// numbers go out as int, true/false as bit, bytes as varbinary(max), everything else as nvarchar(max).
// Usage: SqlServer [port=1433] [MariaDB connection string without user, password and database]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MySqlConnector;

int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
string mariadb = args.Length > 1 ? args[1] : "Server=/run/mysqld/mysqld.sock";
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
while (true)
{
    var client = listener.AcceptTcpClient();
    new Thread(() => new Session(client, mariadb).Run()).Start();
}

class Session(TcpClient client, string mariadb)
{
    const byte SQLBatch = 1, RPC = 3, Login7 = 16, TransactionManager = 14, PreLogin = 18;
    const byte ColMetadata = 0x81, Row = 0xD1, Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF, EnvChange = 0xE3;
    const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10;
    static readonly byte[] collation = [0x09, 0x04, 0xD0, 0x00, 0x34];

    readonly NetworkStream net = client.GetStream();
    MySqlConnection db;
    int packetSize = 4096;
    long transaction;
    BinaryWriter w;

    public void Run()
    {
        try
        {
            for (var (type, msg) = Receive(); msg != null; (type, msg) = Receive())
            {
                var reply = new MemoryStream();
                w = new BinaryWriter(reply, Encoding.Unicode);
                var r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
                if (type != PreLogin && type != Login7) r.ReadBytes(r.ReadInt32() - 4);   // ALL_HEADERS
                bool loggedIn = true;
                try
                {
                    switch (type)
                    {
                        case PreLogin: Prelogin(); break;
                        case Login7: loggedIn = Login(msg); break;
                        case SQLBatch: Execute(Encoding.Unicode.GetString(msg, (int)r.BaseStream.Position, msg.Length - (int)r.BaseStream.Position), [], Done); break;
                        case RPC: Rpc(r); break;
                        case TransactionManager: Transaction(r.ReadUInt16()); break;
                        default: throw new NotSupportedException("TDS message type " + type);
                    }
                }
                catch (Exception e) when (e is MySqlException || e is NotSupportedException)
                {
                    // Error numbers are MariaDB's own codes, or 50000 for unsupported requests,
                    // where SQL Server would send its own numbers for the same failure.
                    Error(e is MySqlException m ? (int)m.Number : 50000, e.Message, 16);
                    DoneToken(type == RPC ? DoneProc : Done, DoneError, 0, 0);
                }
                Send(reply.ToArray());
                if (!loggedIn) break;
            }
        }
        catch (Exception e) when (e is IOException || e is EndOfStreamException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { client.Close(); db?.Dispose(); }
    }

    (byte, byte[]) Receive()
    {
        var msg = new MemoryStream();
        var header = new byte[8];
        byte type = 0;
        do
        {
            if (!ReadFull(header)) return (0, null);
            type = header[0];
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadFull(body)) return (0, null);
            msg.Write(body);
        } while ((header[1] & 1) == 0);
        return (type, msg.ToArray());
    }

    bool ReadFull(byte[] buffer)
    {
        for (int n = 0, got; n < buffer.Length; n += got)
            if ((got = net.Read(buffer, n, buffer.Length - n)) == 0) return false;
        return true;
    }

    void Send(byte[] data)
    {
        int chunk = packetSize - 8, id = 1;
        for (int at = 0; at == 0 || at < data.Length; at += chunk)
        {
            int n = Math.Min(chunk, data.Length - at);
            // Every packet goes out as type 4 with SPID bytes 0, where SQL Server puts the
            // session's SPID in those header bytes.
            net.Write([4, (byte)(at + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0]);
            net.Write(data, at, n);
        }
    }

    void Prelogin()
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT (instance matches), MARS (off)
        byte[][] data = [[12, 0, 0, 0, 0, 0], [2], [0], [0]];
        byte[] tokens = [0, 1, 2, 4];
        int offset = tokens.Length * 5 + 1;
        for (int i = 0; i < tokens.Length; offset += data[i].Length, i++)
            w.Write([tokens[i], (byte)(offset >> 8), (byte)offset, 0, (byte)data[i].Length]);
        w.Write((byte)0xFF);
        foreach (var d in data) w.Write(d);
    }

    bool Login(byte[] msg)
    {
        string Field(int at, bool password = false)
        {
            int offset = BitConverter.ToUInt16(msg, at), length = BitConverter.ToUInt16(msg, at + 2) * 2;
            var bytes = msg.AsSpan(offset, length).ToArray();
            if (password)
                for (int i = 0; i < bytes.Length; i++)
                {
                    int b = bytes[i] ^ 0xA5;
                    bytes[i] = (byte)((b >> 4) | (b << 4));
                }
            return Encoding.Unicode.GetString(bytes);
        }
        packetSize = BitConverter.ToInt32(msg, 8);
        string user = Field(40), database = Field(68);
        try
        {
            db = new MySqlConnection(new MySqlConnectionStringBuilder(mariadb)
            {
                UserID = user, Password = Field(44, true), Database = database, AllowUserVariables = true
            }.ConnectionString);
            db.Open();
            new MySqlCommand("SET sql_mode='MSSQL,STRICT_ALL_TABLES'", db).ExecuteNonQuery();
        }
        catch (MySqlException)
        {
            Error(18456, "Login failed for user '" + user + "'.", 14);
            DoneToken(Done, DoneError, 0, 0);
            return false;
        }
        Env(1, Text(database), Text("master"));
        // The collation sent is one fixed value for every database, where SQL Server sends the
        // database's own.
        Env(7, [(byte)collation.Length, .. collation], [0]);
        Env(4, Text(packetSize.ToString()), Text("4096"));
        var name = Text("Microsoft SQL Server");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write([1, 0x74, 0, 0, 4]);
        w.Write(name);
        w.Write([12, 0, 0, 0]);
        DoneToken(Done, 0, 0, 0);
        return true;
    }

    static byte[] Text(string s) => [(byte)s.Length, .. Encoding.Unicode.GetBytes(s)];

    void Env(byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write(EnvChange);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    void Transaction(ushort request)
    {
        // 5 begin, 7 commit, 8 rollback; the descriptor goes out as new value on begin, old value after
        var descriptor = BitConverter.GetBytes(request == 5 ? ++transaction : transaction);
        new MySqlCommand(request == 5 ? "START TRANSACTION" : request == 7 ? "COMMIT" : "ROLLBACK", db).ExecuteNonQuery();
        if (request == 5) Env(8, [8, .. descriptor], [0]);
        else Env((byte)(request == 7 ? 9 : 10), [0], [8, .. descriptor]);
        DoneToken(Done, 0, 0, 0);
    }

    void Rpc(BinaryReader r)
    {
        int nameLength = r.ReadUInt16();
        string proc = nameLength == 0xFFFF ? "sp_" + r.ReadUInt16() : new string(r.ReadChars(nameLength));
        r.ReadUInt16();
        var prms = new List<(string name, bool output, object value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = new string(r.ReadChars(r.ReadByte()));
            bool output = (r.ReadByte() & 1) != 0;
            prms.Add((name, output, ReadValue(r)));
        }
        var outputs = prms.Where(p => p.output).ToList();
        // Only procedure ID 10, the ID TDS gives sp_executesql, is understood; any other ID
        // becomes a name sp_N and runs as CALL, where SQL Server runs its built-in procedure for
        // that ID.
        if (proc == "sp_10" || proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            Execute((string)prms[0].value, prms.Skip(2).Select(p => new MySqlParameter(p.name, p.value)), DoneInProc);
        else
        {
            // A procedure by name: inputs bind in order, outputs come back through user variables.
            var list = prms.Select((p, i) => p.output ? "@out" + i : "@in" + i);
            Execute("CALL [" + proc + "](" + string.Join(",", list) + ")",
                prms.Select((p, i) => new MySqlParameter("@in" + i, p.value)).Where((p, i) => !prms[i].output), DoneInProc);
            if (outputs.Count > 0)
            {
                using var reader = new MySqlCommand("SELECT " + string.Join(",", list.Where(n => n.StartsWith("@out"))), db).ExecuteReader();
                reader.Read();
                for (int i = 0; i < outputs.Count; i++) outputs[i] = (outputs[i].name, true, reader.GetValue(i));
            }
        }
        w.Write((byte)0x79);
        w.Write(0);
        for (int i = 0; i < outputs.Count; i++)
        {
            var value = outputs[i].value;
            w.Write((byte)0xAC);
            w.Write((ushort)prms.FindIndex(p => p.name == outputs[i].name));
            w.Write(Text(outputs[i].name));
            w.Write((byte)1);
            w.Write(0);
            w.Write((ushort)0);
            TypeInfo(value.GetType());
            WriteValue(value);
        }
        DoneToken(DoneProc, 0, 0, 0);
    }

    static object ReadValue(BinaryReader r)
    {
        // Only INTN, BITN, NVARCHAR, BIGVARBINARY and IMAGE parameters are read; any other type,
        // such as datetime or decimal, is refused with error 50000, though SQL Server accepts it.
        byte type = r.ReadByte();
        switch (type)
        {
            case 0x26: case 0x68:   // INTN, BITN
                r.ReadByte();
                int length = r.ReadByte();
                object n = length switch { 0 => DBNull.Value, 1 => r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
                return type == 0x68 && n is byte b ? b != 0 : n;
            case 0xE7: case 0xA5:   // NVARCHAR, BIGVARBINARY
                int max = r.ReadUInt16();
                if (type == 0xE7) r.ReadBytes(5);
                byte[] bytes;
                if (max == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                    var plp = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32()) plp.Write(r.ReadBytes(chunk));
                    bytes = plp.ToArray();
                }
                else
                {
                    int size = r.ReadUInt16();
                    if (size == 0xFFFF) return DBNull.Value;
                    bytes = r.ReadBytes(size);
                }
                return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : bytes;
            case 0x22:   // IMAGE
                r.ReadInt32();
                int count = r.ReadInt32();
                return count == -1 ? DBNull.Value : r.ReadBytes(count);
            default:
                throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
        }
    }

    void Execute(string sql, IEnumerable<MySqlParameter> prms, byte done)
    {
        bool browse = Regex.IsMatch(sql, @"SET\s+NO_BROWSETABLE\s+ON", RegexOptions.IgnoreCase);
        bool fmtOnly = Regex.IsMatch(sql, @"SET\s+FMTONLY\s+ON", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"SET\s+(FMTONLY|NO_BROWSETABLE)\s+(ON|OFF)\s*;?", "", RegexOptions.IgnoreCase);
        sql = Regex.Replace(sql, @"select\s+(\w+)\s*=\s*@@IDENTITY", "select @@IDENTITY as $1", RegexOptions.IgnoreCase);
        using var command = new MySqlCommand(sql, db);
        command.Parameters.AddRange(prms.ToArray());
        using var reader = command.ExecuteReader();
        do
        {
            if (reader.FieldCount == 0) continue;
            var schema = reader.GetColumnSchema();
            w.Write(ColMetadata);
            w.Write((ushort)schema.Count);
            foreach (var column in schema)
            {
                w.Write(0);
                w.Write((ushort)(column.IsAutoIncrement == true ? 0x11 : 0x09));   // nullable (SqlClient reads a not-null int as fixed-length), identity or updatable
                TypeInfo(column.DataType);
                w.Write(Text(column.ColumnName));
            }
            if (browse) Browse(schema);
            int rows = 0;
            while (!fmtOnly && reader.Read())
            {
                w.Write(Row);
                for (int i = 0; i < schema.Count; i++) WriteValue(reader.GetValue(i), schema[i].DataType);
                rows++;
            }
            // Each result set's DONE names command 0xC1, SELECT, whatever the statement was.
            DoneToken(done, DoneMore | DoneCount, 0xC1, rows);
        } while (reader.NextResult());
        reader.Close();
        DoneToken(done, (ushort)(done == Done ? DoneCount : DoneMore | DoneCount), 0, Math.Max(reader.RecordsAffected, 0));
    }

    // TABNAME and COLINFO: the base table and key of each column, for SqlCommandBuilder.
    void Browse(System.Collections.ObjectModel.ReadOnlyCollection<System.Data.Common.DbColumn> schema)
    {
        var tables = schema.Select(c => c.BaseTableName).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
        var names = new MemoryStream();
        foreach (var t in tables)
        {
            names.WriteByte(1);
            names.Write(BitConverter.GetBytes((ushort)t.Length));
            names.Write(Encoding.Unicode.GetBytes(t));
        }
        w.Write((byte)0xA4);
        w.Write((ushort)names.Length);
        w.Write(names.ToArray());
        var info = new MemoryStream();
        for (int i = 0; i < schema.Count; i++)
        {
            var c = schema[i];
            bool renamed = c.BaseColumnName != null && c.BaseColumnName != c.ColumnName;
            info.Write([(byte)(i + 1), (byte)(tables.IndexOf(c.BaseTableName) + 1),
                (byte)((c.IsKey == true ? 0x08 : 0) | (c.BaseTableName == "" ? 0x04 : 0) | (renamed ? 0x20 : 0))]);
            if (renamed) info.Write(Text(c.BaseColumnName));
        }
        w.Write((byte)0xA5);
        w.Write((ushort)info.Length);
        w.Write(info.ToArray());
    }

    static bool IsWhole(Type t) => t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(sbyte)
        || t == typeof(byte) || t == typeof(uint) || t == typeof(ulong) || t == typeof(ushort);

    void TypeInfo(Type t)
    {
        if (IsWhole(t)) w.Write([0x26, 4]);
        else if (t == typeof(bool)) w.Write([0x68, 1]);
        else if (t == typeof(byte[])) w.Write([0xA5, 0xFF, 0xFF]);
        else
        {
            w.Write([0xE7, 0xFF, 0xFF]);
            w.Write(collation);
        }
    }

    void WriteValue(object value, Type t = null)
    {
        t ??= value.GetType();
        bool isNull = value is DBNull;
        if (IsWhole(t) || t == typeof(bool))
        {
            w.Write((byte)(isNull ? 0 : t == typeof(bool) ? 1 : 4));
            if (!isNull && t == typeof(bool)) w.Write((bool)value);
            else if (!isNull) w.Write(Convert.ToInt32(value));
            return;
        }
        if (isNull)
        {
            w.Write(ulong.MaxValue);
            return;
        }
        var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        w.Write((ulong)bytes.Length);
        if (bytes.Length > 0)
        {
            w.Write(bytes.Length);
            w.Write(bytes);
        }
        w.Write(0);
    }

    void Error(int number, string message, byte severity)
    {
        var server = Text("cdview");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
        w.Write(number);
        w.Write([1, severity]);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write(server);
        w.Write([0, 1, 0, 0, 0]);
    }

    void DoneToken(byte token, ushort status, ushort command, long count)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(count);
    }
}
