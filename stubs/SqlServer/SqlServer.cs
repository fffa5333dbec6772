// A stand-in for SQL Server, for RalveBex's tests and example; not a SQL Server. It listens on 127.0.0.1
// (port 1433 unless a second argument names another), speaks as much TDS 7.4 (MS-TDS) as
// System.Data.SqlClient uses for SqlDBb's calls, and hands every statement on to SQLite, through
// Mono.Data.Sqlite, in the database file named by the first argument. There is no TLS (PRELOGIN answers
// encryption NOT_SUP), every login is accepted, and statements are in SQLite's dialect.
// Usage: mono SqlServer.exe DATABASE-FILE [PORT]; it prints "listening" once it accepts connections.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

/// <summary>
/// Answers each accepted client on its own thread with its own instance. Receive reassembles a
/// message from its packets, Serve picks a handler by message type, the handlers write response
/// tokens into the buffer W, and Send flushes W as one reply. Every handler runs under a lock on
/// the one shared SQLite connection, so statements from all clients execute one at a time, unlike
/// SQL Server, which runs sessions concurrently. The FmtOnly and Browse flags are per instance and
/// persist across a connection's batches.
/// </summary>
class SqlServer
{
    static SqliteConnection Db;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // Latin1_General, case-insensitive
    static readonly DateTime Epoch = new DateTime(1900, 1, 1);
    static readonly Type[] Fixed = { typeof(int), typeof(long), typeof(bool), typeof(double), typeof(DateTime), typeof(decimal) };
    // SqlClient wraps schema and key-info queries in these; they set what the answer holds.
    static readonly Regex SetOption = new Regex(@"\s*SET (FMTONLY|NO_BROWSETABLE) (ON|OFF);", RegexOptions.IgnoreCase);

    readonly Stream Net;
    readonly BinaryWriter W = new BinaryWriter(new MemoryStream());
    bool FmtOnly, Browse;

    SqlServer(Stream net) { Net = net; }

    static void Main(string[] args)
    {
        Db = new SqliteConnection("Data Source=" + args[0]);
        Db.Open();
        var listener = new TcpListener(IPAddress.Loopback, args.Length > 1 ? int.Parse(args[1]) : 1433);
        listener.Start();
        Console.WriteLine("listening");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new SqlServer(client.GetStream()).Serve()) { IsBackground = true }.Start();
        }
    }

    void Serve()
    {
        try
        {
            while (true)
            {
                byte type;
                var message = new BinaryReader(new MemoryStream(Receive(out type)));
                lock (Db)
                {
                    if (type == 0x12) // PRELOGIN: VERSION and ENCRYPTION options, encryption NOT_SUP
                        W.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 13, 0, 0, 0, 0, 0, 2 });
                    else if (type == 0x10)
                        Login();
                    else if (type == 0x01)
                        Batch(Encoding.Unicode.GetString(SkipHeaders(message).ReadBytes(int.MaxValue)));
                    else if (type == 0x03)
                        Rpc(SkipHeaders(message));
                    else if (type == 0x06) // attention: acknowledge it
                        Done(0xFD, 0x20, 0);
                    Send();
                }
            }
        }
        catch (IOException) { }
        catch (Exception e) { Console.Error.WriteLine(e); }
        finally { Net.Close(); }
    }

    byte[] Receive(out byte type)
    {
        var message = new MemoryStream();
        byte[] header;
        do
        {
            header = Exactly(8);
            var body = Exactly((header[2] << 8 | header[3]) - 8);
            message.Write(body, 0, body.Length);
        } while ((header[1] & 1) == 0); // until end of message
        type = header[0];
        return message.ToArray();
    }

    byte[] Exactly(int count)
    {
        var buffer = new byte[count];
        for (int at = 0, n; at < count; at += n)
            if ((n = Net.Read(buffer, at, count - at)) == 0) throw new EndOfStreamException();
        return buffer;
    }

    // Sends what W holds as one tabular-result message, in packets of at most 4096 bytes.
    void Send()
    {
        var data = ((MemoryStream)W.BaseStream).ToArray();
        W.BaseStream.SetLength(0);
        for (int at = 0, id = 1; at < data.Length; id++)
        {
            int n = Math.Min(4088, data.Length - at);
            bool last = at + n == data.Length;
            Net.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id, 0 }, 0, 8);
            Net.Write(data, at, n);
            at += n;
        }
    }

    static BinaryReader SkipHeaders(BinaryReader message)
    {
        message.ReadBytes(message.ReadInt32() - 4); // ALL_HEADERS
        return message;
    }

    void Login()
    {
        // The login message's content is never read: ENVCHANGE always reports database master and
        // this fixed collation, where SQL Server reports the database and settings that the login
        // asked for.
        Token(0xE3, () => { W.Write((byte)1); BVarChar("master"); BVarChar("master"); }); // database
        Token(0xE3, () => { W.Write((byte)7); W.Write((byte)5); W.Write(Collation); W.Write((byte)0); });
        Token(0xAD, () => // LOGINACK: SQL interface, TDS 7.4, program name and version
        {
            W.Write(new byte[] { 1, 0x74, 0, 0, 4 });
            BVarChar("SqlServer stand-in");
            W.Write(new byte[] { 13, 0, 0, 0 });
        });
        Done(0xFD, 0, 0);
    }

    void Batch(string text)
    {
        var parts = SetOption.Split(text); // statement, option, ON/OFF, statement, ...
        for (int i = 0; i < parts.Length; i += 3)
        {
            if (i > 0)
            {
                bool on = parts[i - 1].ToUpperInvariant() == "ON";
                if (parts[i - 2].ToUpperInvariant() == "FMTONLY") FmtOnly = on; else Browse = on;
            }
            if (parts[i].Trim().Length > 0 && !Execute(parts[i], new SqliteParameter[0], 0xFD)) break;
        }
        Done(0xFD, 0, 0);
    }

    // sp_executesql (ProcID 10) is the only procedure that SqlClient asks for here: the statement, the
    // declaration of its parameters, then the parameters by name.
    void Rpc(BinaryReader r)
    {
        // The procedure's name or ID is read and dropped, so every RPC runs as sp_executesql: the
        // first parameter is the statement and the second, the declaration, is skipped. SQL Server
        // would run the named procedure.
        ushort nameLength = r.ReadUInt16();
        r.ReadBytes(nameLength == 0xFFFF ? 2 : nameLength * 2);
        r.ReadUInt16(); // option flags
        var values = new List<SqliteParameter>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte(); // status flags
            values.Add(new SqliteParameter(name, Value(r)));
        }
        bool ok = Execute((string)values[0].Value, values.Skip(2), 0xFF);
        Done(0xFE, ok ? 0 : 2, 0);
    }

    bool Execute(string sql, IEnumerable<SqliteParameter> values, byte done)
    {
        try
        {
            using (var command = new SqliteCommand(sql, Db))
            {
                foreach (var v in values) command.Parameters.Add(v);
                using (var r = command.ExecuteReader(Browse ? CommandBehavior.KeyInfo : CommandBehavior.Default))
                {
                    if (r.FieldCount == 0)
                    {
                        Done(done, 0x11, r.RecordsAffected); // more, count
                        return true;
                    }
                    var columns = r.GetSchemaTable().Rows.Cast<DataRow>().ToArray();
                    ColumnMetadata(r, columns);
                    long rows = 0;
                    for (; !FmtOnly && r.Read(); rows++)
                    {
                        W.Write((byte)0xD1);
                        for (int i = 0; i < r.FieldCount; i++) Write(r.GetFieldType(i), columns[i], r.GetValue(i));
                    }
                    Done(done, FmtOnly ? 0x01 : 0x11, rows);
                }
            }
            return true;
        }
        catch (SqliteException e)
        {
            Token(0xAA, () =>
            {
                // A duplicate key is SQL Server's error 2627; any other error keeps SQLite's code.
                W.Write(e.Message.Contains("UNIQUE constraint") ? 2627 : (int)e.ErrorCode);
                W.Write(new byte[] { 1, 16 }); // state, class
                string text = e.Message.Replace("\r", "").Replace('\n', ' ');
                UsVarChar(text);
                BVarChar("SqlServer stand-in");
                BVarChar("");
                W.Write(1); // line
            });
            Done(done, 0x03, 0); // more, error
            return false;
        }
    }

    void ColumnMetadata(SqliteDataReader r, DataRow[] columns)
    {
        W.Write((byte)0x81);
        W.Write((ushort)r.FieldCount);
        for (int i = 0; i < r.FieldCount; i++)
        {
            W.Write(0); // user type
            W.Write((ushort)(0x0009 | ((bool)columns[i]["IsKey"] ? 0x4000 : 0))); // nullable, read/write
            TypeInfo(r.GetFieldType(i), columns[i]);
            BVarChar(r.GetName(i));
        }
        if (!Browse) return;
        // TABNAME and COLINFO, so that SqlCommandBuilder learns each column's base table and the key.
        var tables = columns.Select(c => c["BaseTableName"] as string).Where(t => !string.IsNullOrEmpty(t)).Distinct().ToList();
        Token(0xA4, () => tables.ForEach(t => { W.Write((byte)1); UsVarChar(t); }));
        Token(0xA5, () =>
        {
            for (int i = 0; i < columns.Length; i++)
            {
                var c = columns[i];
                string table = c["BaseTableName"] as string, name = c["BaseColumnName"] as string;
                int status = string.IsNullOrEmpty(table) ? 0x04 : ((bool)c["IsKey"] ? 0x08 : 0) | ((bool)c["IsHidden"] ? 0x10 : 0);
                bool renamed = !string.IsNullOrEmpty(name) && name != (string)c["ColumnName"];
                W.Write(new byte[] { (byte)(i + 1), (byte)(tables.IndexOf(table) + 1), (byte)(status | (renamed ? 0x20 : 0)) });
                if (renamed) BVarChar(name);
            }
        });
    }

    static int Size(DataRow column) { return (int)column["ColumnSize"]; }

    // Long strings and binaries go as PLP (the max form): past 4000 characters or 8000 bytes.
    static bool IsPlp(Type t, DataRow column) { return Size(column) > (t == typeof(byte[]) ? 8000 : 4000); }

    // Precision and scale of a decimal column as declared; SQL Server's default (18,0) otherwise.
    static byte[] Precision(DataRow column)
    {
        return column["NumericScale"] is DBNull ? new byte[] { 18, 0 } : new[] { Convert.ToByte(column["NumericPrecision"]), Convert.ToByte(column["NumericScale"]) };
    }

    void TypeInfo(Type t, DataRow column)
    {
        if (t == typeof(int) || t == typeof(long)) W.Write(new byte[] { 0x26, (byte)(t == typeof(int) ? 4 : 8) });
        else if (t == typeof(bool)) W.Write(new byte[] { 0x68, 1 });
        else if (t == typeof(double)) W.Write(new byte[] { 0x6D, 8 });
        else if (t == typeof(DateTime)) W.Write(new byte[] { 0x6F, 8 });
        else if (t == typeof(decimal)) { W.Write(new byte[] { 0x6A, 17 }); W.Write(Precision(column)); }
        else if (t == typeof(byte[])) { W.Write((byte)0xA5); W.Write((ushort)(IsPlp(t, column) ? 0xFFFF : Size(column))); }
        else { W.Write((byte)0xE7); W.Write((ushort)(IsPlp(t, column) ? 0xFFFF : 2 * Size(column))); W.Write(Collation); }
    }

    void Write(Type t, DataRow column, object value)
    {
        bool isNull = value is DBNull;
        if (isNull && Fixed.Contains(t)) W.Write((byte)0);
        else if (t == typeof(int)) { W.Write((byte)4); W.Write(Convert.ToInt32(value)); }
        else if (t == typeof(long)) { W.Write((byte)8); W.Write(Convert.ToInt64(value)); }
        else if (t == typeof(bool)) W.Write(new byte[] { 1, (byte)(Convert.ToBoolean(value) ? 1 : 0) });
        else if (t == typeof(double)) { W.Write((byte)8); W.Write(Convert.ToDouble(value)); }
        else if (t == typeof(DateTime))
        {
            var d = Convert.ToDateTime(value);
            W.Write((byte)8);
            W.Write((d.Date - Epoch).Days);
            W.Write((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)); // 1/300 s
        }
        else if (t == typeof(decimal))
        {
            byte scale = Precision(column)[1];
            decimal d = Math.Round(Convert.ToDecimal(value), scale), whole = Math.Abs(d);
            for (int i = 0; i < scale; i++) whole *= 10;
            var bits = decimal.GetBits(decimal.Truncate(whole));
            W.Write(new byte[] { 17, (byte)(d < 0 ? 0 : 1) });
            W.Write(bits[0]); W.Write(bits[1]); W.Write(bits[2]); W.Write(0);
        }
        else
        {
            var bytes = isNull ? null : t == typeof(byte[]) ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value));
            if (IsPlp(t, column)) // PLP: total length, one chunk, terminator
            {
                if (bytes == null) { W.Write(ulong.MaxValue); return; }
                W.Write((ulong)bytes.Length);
                if (bytes.Length > 0) { W.Write(bytes.Length); W.Write(bytes); }
                W.Write(0);
            }
            else if (bytes == null) W.Write((ushort)0xFFFF);
            else { W.Write((ushort)bytes.Length); W.Write(bytes); }
        }
    }

    // A parameter's TYPE_INFO and value, as SqlClient sends them.
    static object Value(BinaryReader r)
    {
        byte type = r.ReadByte();
        if (type == 0xE7 || type == 0xA5) // nvarchar, varbinary
        {
            ushort max = r.ReadUInt16();
            if (type == 0xE7) r.ReadBytes(5); // collation
            byte[] bytes;
            if (max == 0xFFFF) // PLP
            {
                if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
                var all = new MemoryStream();
                for (int n; (n = r.ReadInt32()) > 0;) all.Write(r.ReadBytes(n), 0, n);
                bytes = all.ToArray();
            }
            else
            {
                ushort n = r.ReadUInt16();
                if (n == 0xFFFF) return DBNull.Value;
                bytes = r.ReadBytes(n);
            }
            return type == 0xE7 ? Encoding.Unicode.GetString(bytes) : (object)bytes;
        }
        r.ReadByte(); // maximum length
        byte scale = 0;
        if (type == 0x6A || type == 0x6C) { r.ReadByte(); scale = r.ReadByte(); } // decimal, numeric
        int length = r.ReadByte();
        if (length == 0) return DBNull.Value;
        switch (type)
        {
            case 0x68: return r.ReadByte() != 0;
            case 0x6D: return length == 4 ? r.ReadSingle() : r.ReadDouble();
            case 0x6F: return Epoch.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
            case 0x6A: case 0x6C:
                bool positive = r.ReadByte() == 1;
                var m = r.ReadBytes(length - 1);
                Array.Resize(ref m, 16);
                return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), !positive, scale);
            case 0x26: return length == 1 ? r.ReadByte() : length == 2 ? r.ReadInt16() : length == 4 ? r.ReadInt32() : (object)r.ReadInt64();
        }
        // Parameter types that SQL Server accepts but this code does not handle throw here; Serve
        // logs the exception and closes the connection.
        throw new NotSupportedException("TDS type 0x" + type.ToString("X2"));
    }

    void Token(byte token, Action body)
    {
        W.Write(token);
        long at = W.BaseStream.Position;
        W.Write((ushort)0);
        body();
        long end = W.BaseStream.Position;
        W.BaseStream.Position = at;
        W.Write((ushort)(end - at - 2));
        W.BaseStream.Position = end;
    }

    void BVarChar(string s)
    {
        W.Write((byte)s.Length);
        W.Write(Encoding.Unicode.GetBytes(s));
    }

    void UsVarChar(string s)
    {
        W.Write((ushort)s.Length);
        W.Write(Encoding.Unicode.GetBytes(s));
    }

    void Done(byte token, int status, long count)
    {
        W.Write(token);
        W.Write((ushort)status);
        W.Write((ushort)0);
        W.Write(count);
    }
}
