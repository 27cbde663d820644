// A stand-in for Microsoft SQL Server, which these machines lack: it speaks as much TDS 7.4 as
// System.Data.SqlClient needs and runs each SQL batch as SQLite SQL on one SQLite file.
// Start: dotnet run --project stubs/SqlServer -- <port> <sqlite-file>. It listens on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServer
{
    public class SqlServerStandIn
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TabularResult = 0x04;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;
        // SQL_Latin1_General_CP1_CI_AS (sort id 52); with sort id 0 the client fails under invariant globalization.
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        readonly TcpListener _listener;
        readonly string _sqliteFile;

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>Listens on 127.0.0.1 at the port (0 takes a free one) and serves each client on its own thread.</summary>
        public SqlServerStandIn(int port, string sqliteFile)
        {
            _sqliteFile = sqliteFile;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            var server = new SqlServerStandIn(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port + " over " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        void AcceptClients()
        {
            while (true)
            {
                TcpClient client = _listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var db = new SQLiteConnection("Data Source=" + _sqliteFile))
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                db.Open();
                try
                {
                    while (ReadMessage(stream, out byte type, out byte[] message))
                    {
                        // Unlike SQL Server, a login is accepted without checking the user or
                        // password, and each batch runs as SQLite SQL on one connection per
                        // client, so T-SQL that SQLite does not parse comes back as a SQLite error
                        // message.
                        byte[] reply = type switch
                        {
                            PreLogin => PreLoginReply(),
                            Login7 => LoginReply(),
                            SqlBatch => RunBatch(db, Encoding.Unicode.GetString(message, AllHeadersLength(message), message.Length - AllHeadersLength(message))),
                            Rpc => RpcReply(message),
                            _ => Error("Unsupported TDS message type " + type),
                        };
                        WriteMessage(stream, reply);
                    }
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        /// <summary>Joins the packets of one message, up to the one whose status has the end-of-message bit.</summary>
        static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            type = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadExactly(stream, header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] payload = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, payload))
                {
                    message = null;
                    return false;
                }
                body.Write(payload);
            } while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        static bool ReadExactly(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) { return false; }
                read += n;
            }
            return true;
        }

        static void WriteMessage(Stream stream, byte[] message)
        {
            const int chunk = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset == 0 || offset < message.Length; offset += chunk)
            {
                int length = Math.Min(chunk, message.Length - offset);
                bool last = offset + length >= message.Length;
                stream.Write(new byte[] { TabularResult, (byte)(last ? 0x01 : 0x00), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0 });
                stream.Write(message, offset, length);
            }
            stream.Flush();
        }

        static int AllHeadersLength(byte[] message) => BitConverter.ToInt32(message, 0);

        static byte[] PreLoginReply()
        {
            // Options VERSION, ENCRYPTION (not supported), INSTOPT, THREADID and MARS, then their data.
            byte[][] data = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            var w = new BinaryWriter(new MemoryStream());
            int offset = data.Length * 5 + 1;
            for (int option = 0; option < data.Length; option++)
            {
                w.Write((byte)option);
                w.Write(new[] { (byte)(offset >> 8), (byte)offset, (byte)0, (byte)data[option].Length });
                offset += data[option].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] item in data) { w.Write(item); }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static byte[] LoginReply()
        {
            var w = new BinaryWriter(new MemoryStream());
            // ENVCHANGE: the SQL collation.
            w.Write((byte)0xE3);
            w.Write((ushort)8);
            w.Write(new byte[] { 7, 5 });
            w.Write(Collation);
            w.Write((byte)0);
            // LOGINACK: T-SQL interface, TDS 7.4, program name and version.
            byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length + 4));
            w.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04, (byte)(name.Length / 2) });
            w.Write(name);
            w.Write(new byte[] { 16, 0, 0x07, 0xD0 });
            WriteDone(w, 0, 0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Every RPC gets "Could not find stored procedure", including sp_executesql, which
        /// SqlClient sends for parameterized commands (name length 0xFFFF and a procedure id). SQL
        /// Server runs these, but here parameterized commands always fail.
        /// </summary>
        static byte[] RpcReply(byte[] message)
        {
            int at = AllHeadersLength(message);
            int nameLength = BitConverter.ToUInt16(message, at);
            string name = nameLength == 0xFFFF ? "#" + BitConverter.ToUInt16(message, at + 2) : Encoding.Unicode.GetString(message, at + 2, nameLength * 2);
            return Error("Could not find stored procedure '" + name + "'.");
        }

        static byte[] Error(string text)
        {
            var w = new BinaryWriter(new MemoryStream());
            byte[] msg = Encoding.Unicode.GetBytes(text);
            w.Write((byte)0xAA);
            w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length + 1 + 1 + 4));
            w.Write(50000);
            w.Write(new byte[] { 1, 16 });
            w.Write((ushort)(msg.Length / 2));
            w.Write(msg);
            w.Write(new byte[] { 0, 0 });
            w.Write(1);
            WriteDone(w, DoneError, 0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static void WriteDone(BinaryWriter w, ushort status, long rowCount)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0);
            w.Write(rowCount);
        }

        /// <summary>Runs the batch on SQLite: each result comes back as COLMETADATA, ROWs and DONE.</summary>
        static byte[] RunBatch(SQLiteConnection db, string sql)
        {
            var results = new List<(string[] Names, List<object[]> Rows)>();
            int changes;
            try
            {
                using (var command = new SQLiteCommand(sql, db))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount == 0) { continue; }
                        var rows = new List<object[]>();
                        while (reader.Read())
                        {
                            rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => ReadValue(reader, i)).ToArray());
                        }
                        results.Add((Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray(), rows));
                    } while (reader.NextResult());
                    changes = reader.RecordsAffected;
                }
            }
            catch (SQLiteException ex)
            {
                return Error(ex.Message);
            }

            var w = new BinaryWriter(new MemoryStream());
            if (results.Count == 0)
            {
                // A change counts its rows; DDL has no count.
                bool ddl = Regex.IsMatch(sql, @"^\s*(CREATE|ALTER|DROP)\b", RegexOptions.IgnoreCase);
                WriteDone(w, ddl ? (ushort)0 : DoneCount, ddl ? 0 : Math.Max(changes, 0));
            }
            for (int r = 0; r < results.Count; r++)
            {
                WriteResult(w, results[r].Names, results[r].Rows);
                WriteDone(w, (ushort)(DoneCount | (r < results.Count - 1 ? DoneMore : 0)), results[r].Rows.Count);
            }
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        static object ReadValue(SQLiteDataReader reader, int i)
        {
            switch (reader.GetFieldAffinity(i))
            {
                case TypeAffinity.Null: return null;
                case TypeAffinity.Int64: return reader.GetInt64(i);
                case TypeAffinity.Double: return reader.GetDouble(i);
                default: return reader.GetString(i);
            }
        }

        /// <summary>
        /// SQL Server reports each column's declared type, but here the type comes from the
        /// returned values. For example, 1 and 3000000000 make bigint, 1 and 2.5 make float, and a
        /// column that is all null or has any text becomes nvarchar(4000), so a query with no rows
        /// gives nvarchar for every column.
        /// </summary>
        static void WriteResult(BinaryWriter w, string[] names, List<object[]> rows)
        {
            // SQLite's columns have no fixed type, so each column's type is chosen from all its values.
            var types = new byte[names.Length];
            for (int c = 0; c < names.Length; c++)
            {
                var values = rows.Select(row => row[c]).Where(v => v != null).ToList();
                bool whole = values.Count > 0 && values.All(v => v is long);
                if (whole) { types[c] = values.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? (byte)4 : (byte)8; }
                else if (values.Count > 0 && values.All(v => v is long || v is double)) { types[c] = 0x6D; }
                else { types[c] = 0xE7; }
            }

            w.Write((byte)0x81);
            w.Write((ushort)names.Length);
            for (int c = 0; c < names.Length; c++)
            {
                w.Write(0);
                w.Write((ushort)0x0001);
                if (types[c] == 0xE7) { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); }
                else if (types[c] == 0x6D) { w.Write(new byte[] { 0x6D, 8 }); }
                else { w.Write(new byte[] { 0x26, types[c] }); }
                byte[] name = Encoding.Unicode.GetBytes(names[c]);
                w.Write((byte)(name.Length / 2));
                w.Write(name);
            }

            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < names.Length; c++)
                {
                    object value = row[c];
                    if (types[c] == 0xE7)
                    {
                        if (value == null) { w.Write((ushort)0xFFFF); continue; }
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                        w.Write((ushort)text.Length);
                        w.Write(text);
                    }
                    else if (value == null) { w.Write((byte)0); }
                    else if (types[c] == 0x6D) { w.Write((byte)8); w.Write(Convert.ToDouble(value)); }
                    else if (types[c] == 4) { w.Write((byte)4); w.Write((int)(long)value); }
                    else { w.Write((byte)8); w.Write((long)value); }
                }
            }
        }
    }
}
