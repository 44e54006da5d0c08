// Stand-in for the Azure SQL database: a TDS server on 127.0.0.1 for the real System.Data.SqlClient. It answers
// PRELOGIN (no encryption), LOGIN7, SQL batches and sp_executesql RPCs, and runs the app's T-SQL on SQLite:
// [quoted] names work as they are, DATEDIFF(day, a, b) and sys.tables are translated, and each result column goes
// out typed by its declared type (INT, DATETIME, VARBINARY, NVARCHAR). A failing statement returns an ERROR token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class TdsServer
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly string _connectionString;
        readonly SqliteConnection _keepAlive;

        /// <summary>Serves FILE: a SQLite script (.sql) loaded into a fresh database, or a SQLite database file.</summary>
        public TdsServer(string file)
        {
            if (Path.GetExtension(file) == ".sql")
            {
                _connectionString = "Data Source=file:" + Guid.NewGuid().ToString("N") + "?mode=memory&cache=shared";
                _keepAlive = new SqliteConnection(_connectionString);
                _keepAlive.Open();
                using (var command = new SqliteCommand(File.ReadAllText(file), _keepAlive))
                    command.ExecuteNonQuery();
            }
            else
                _connectionString = "Data Source=" + file;
            _listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public void Stop()
        {
            _listener.Stop();
            _keepAlive?.Dispose();
        }

        async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Serve(client));
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        if (message == null)
                            return;
                        var response = new MemoryStream();
                        var w = new BinaryWriter(response, Encoding.Unicode);
                        switch (type)
                        {
                            case 0x12: PreLogin(w); break;
                            case 0x10: Login(message, w); break;
                            case 0x01: Batch(message, w); break;
                            case 0x03: Rpc(message, w); break;
                            case 0x06: Done(w, 0xFD, 0x20, 0); break;
                            default: return;
                        }
                        WriteMessage(stream, response.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // A message is one or more packets: type, status (1: last), length (big-endian), spid, packet id, window.
        static byte[] ReadMessage(Stream stream, out byte type)
        {
            type = 0;
            var message = new MemoryStream();
            var header = new byte[8];
            while (true)
            {
                if (!ReadExactly(stream, header))
                    return null;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, data))
                    return null;
                message.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                    return message.ToArray();
            }
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length;)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        static void WriteMessage(Stream stream, byte[] data)
        {
            // Replies always go out in 4096-byte packets, whatever packet size the client asked
            // for in LOGIN7, and Login announces no packet-size change as SQL Server does.
            const int size = 4096 - 8;
            byte id = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += size)
            {
                int length = Math.Min(size, data.Length - offset);
                bool last = offset + length >= data.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, id++, 0 }, 0, 8);
                stream.Write(data, offset, length);
            }
        }

        static void PreLogin(BinaryWriter w)
        {
            // options: VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, then their data
            byte[] options = { 0x00, 0x01, 0x02, 0x03, 0x04 };
            byte[][] data = { new byte[] { 13, 0, 0, 0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[4], new byte[] { 0x00 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(options[i]);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)(data[i].Length >> 8), (byte)data[i].Length });
                offset += data[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] d in data)
                w.Write(d);
        }

        static void Login(byte[] login, BinaryWriter w)
        {
            // Only the database name is read from LOGIN7; the user name and password are never
            // looked at, so any login succeeds, where SQL Server checks them.
            int ibDatabase = BitConverter.ToUInt16(login, 68), cchDatabase = BitConverter.ToUInt16(login, 70);
            string database = Encoding.Unicode.GetString(login, ibDatabase, cchDatabase * 2);
            EnvChange(w, 1, BVarChar(database), BVarChar("master"));
            EnvChange(w, 7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });

            byte[] name = BVarChar("Microsoft SQL Server");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + name.Length + 4));
            w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            w.Write(name);
            w.Write(new byte[] { 13, 0, 0, 0 });
            Done(w, 0xFD, 0, 0);
        }

        static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(1 + newValue.Length + oldValue.Length));
            w.Write(type);
            w.Write(newValue);
            w.Write(oldValue);
        }

        static byte[] BVarChar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

        static void Done(BinaryWriter w, byte token, ushort status, long rows)
        {
            w.Write(token);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(rows);
        }

        void Batch(byte[] message, BinaryWriter w)
        {
            int headers = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, headers, message.Length - headers);
            if (Execute(sql, new Dictionary<string, object>(), w, out long rows))
                Done(w, 0xFD, 0x10, rows);
            else
                Done(w, 0xFD, 0x02, 0);
        }

        // sp_executesql: @stmt, @params, then the parameters' values
        void Rpc(byte[] message, BinaryWriter w)
        {
            var r = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
            r.BaseStream.Position = r.ReadInt32();
            // The procedure's name or id is skipped unread and the call always runs as
            // sp_executesql, where SQL Server runs whichever procedure the RPC names.
            ushort nameLength = r.ReadUInt16();
            if (nameLength == 0xFFFF)
                r.ReadUInt16();
            else
                r.ReadBytes(nameLength * 2);
            r.ReadUInt16();
            var values = new List<(string Name, object Value)>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                r.ReadByte();
                values.Add((name, ReadValue(r)));
            }
            var parameters = values.Skip(2).ToDictionary(v => v.Name, v => v.Value);
            if (Execute((string)values[0].Value, parameters, w, out long rows))
            {
                Done(w, 0xFF, 0x11, rows);
                w.Write((byte)0x79);
                w.Write(0);
                Done(w, 0xFE, 0, 0);
            }
            else
                Done(w, 0xFE, 0x02, 0);
        }

        static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0xE7: // NVARCHAR
                case 0xA7: // VARCHAR
                    ushort max = r.ReadUInt16();
                    r.ReadBytes(5);
                    byte[] text = max == 0xFFFF ? ReadPlp(r) : ReadShortData(r);
                    return text == null ? null : type == 0xE7 ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                case 0x6F: // DATETIMN
                    r.ReadByte();
                    return r.ReadByte() == 0 ? null : (object)FromDateTime(r.ReadInt32(), r.ReadUInt32());
                case 0x26: // INTN
                    r.ReadByte();
                    switch (r.ReadByte())
                    {
                        case 0: return null;
                        case 1: return (long)r.ReadByte();
                        case 2: return (long)r.ReadInt16();
                        case 4: return (long)r.ReadInt32();
                        default: return r.ReadInt64();
                    }
                default:
                    // Other parameter types throw, and since Serve catches only IOException, this
                    // ends that client's connection, where SQL Server accepts every TDS parameter
                    // type.
                    throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
            }
        }

        static byte[] ReadShortData(BinaryReader r)
        {
            ushort length = r.ReadUInt16();
            return length == 0xFFFF ? null : r.ReadBytes(length);
        }

        static byte[] ReadPlp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue)
                return null;
            var data = new MemoryStream();
            for (int chunk = r.ReadInt32(); chunk != 0; chunk = r.ReadInt32())
                data.Write(r.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }

        static DateTime FromDateTime(int days, uint ticks) => Epoch.AddDays(days).AddMilliseconds(Math.Round(ticks / 0.3));

        /// <summary>T-SQL the app sends, as SQLite runs it.</summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bsys\.tables\b", "(SELECT name FROM sqlite_master WHERE type = 'table')", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bDATEDIFF\s*\(\s*day\s*,\s*([^,()]+?)\s*,\s*([^,()]+?)\s*\)",
                "CAST(julianday(date($2)) - julianday(date($1)) AS INTEGER)", RegexOptions.IgnoreCase);
        }

        bool Execute(string sql, Dictionary<string, object> parameters, BinaryWriter w, out long count)
        {
            count = 0;
            var types = new List<string>();
            var names = new List<string>();
            var rows = new List<object[]>();
            try
            {
                // Each batch or RPC opens its own SQLite connection, so session state such as an
                // open transaction or a temporary table does not last to the next request as it
                // does on one SQL Server connection.
                using (var connection = new SqliteConnection(_connectionString))
                using (var command = new SqliteCommand(Translate(sql), connection))
                {
                    connection.Open();
                    foreach (var parameter in parameters)
                        command.Parameters.AddWithValue(parameter.Key, parameter.Value is DateTime time
                            ? time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                            : parameter.Value ?? DBNull.Value);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            names.Add(reader.GetName(i));
                            types.Add(ColumnType(reader.GetDataTypeName(i).ToUpperInvariant()));
                        }
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row);
                        }
                        count = reader.FieldCount == 0 ? Math.Max(0, reader.RecordsAffected) : rows.Count;
                    }
                }
            }
            catch (SqliteException e)
            {
                Error(w, e.Message);
                return false;
            }
            if (names.Count > 0)
            {
                ColumnMetadata(w, names, types);
                foreach (object[] row in rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < row.Length; i++)
                        WriteValue(w, types[i], row[i]);
                }
            }
            return true;
        }

        // the column's declared type or, for an expression such as COUNT(*), the type of its first value
        static string ColumnType(string declared)
        {
            if (declared.Contains("INT"))
                return "INT";
            if (declared.Contains("DATE") || declared.Contains("TIME"))
                return "DATETIME";
            if (declared.Contains("BINARY") || declared.Contains("BLOB"))
                return "VARBINARY";
            if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB"))
                return "FLOAT";
            return "NVARCHAR";
        }

        static void ColumnMetadata(BinaryWriter w, List<string> names, List<string> types)
        {
            w.Write((byte)0x81);
            w.Write((ushort)names.Count);
            for (int i = 0; i < names.Count; i++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                switch (types[i])
                {
                    case "INT": w.Write((byte)0x26); w.Write((byte)4); break;
                    case "DATETIME": w.Write((byte)0x6F); w.Write((byte)8); break;
                    case "FLOAT": w.Write((byte)0x6D); w.Write((byte)8); break;
                    case "VARBINARY": w.Write((byte)0xA5); w.Write((ushort)8000); break;
                    default: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
                }
                w.Write(BVarChar(names[i]));
            }
        }

        static void WriteValue(BinaryWriter w, string type, object value)
        {
            bool isNull = value is DBNull;
            switch (type)
            {
                case "INT":
                    w.Write((byte)(isNull ? 0 : 4));
                    if (!isNull)
                        w.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
                    break;
                case "FLOAT":
                    w.Write((byte)(isNull ? 0 : 8));
                    if (!isNull)
                        w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    break;
                case "DATETIME":
                    w.Write((byte)(isNull ? 0 : 8));
                    if (!isNull)
                    {
                        DateTime time = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                        w.Write((int)(time.Date - Epoch).TotalDays);
                        w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                    }
                    break;
                default:
                    byte[] data = isNull ? null : value as byte[] ?? (type == "VARBINARY" ? Encoding.UTF8 : Encoding.Unicode).GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                    w.Write((ushort)(data == null ? 0xFFFF : data.Length));
                    if (data != null)
                        w.Write(data);
                    break;
            }
        }

        static void Error(BinaryWriter w, string message)
        {
            byte[] server = BVarChar("tds"), procedure = BVarChar("");
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + procedure.Length + 4));
            w.Write(50000);
            w.Write((byte)1);
            w.Write((byte)16);
            w.Write((ushort)message.Length);
            w.Write(Encoding.Unicode.GetBytes(message));
            w.Write(server);
            w.Write(procedure);
            w.Write(1);
        }
    }
}
