// Stand-in for Microsoft SQL Server, for running and testing this library where no SQL Server can be had.
// It speaks the small part of SQL Server's wire protocol (TDS 7.4, no encryption) that System.Data.SqlClient
// uses for this library's calls, and hands every statement to one in-memory SQLite database, rewriting only
// the T-SQL forms this library sends that SQLite lacks.
// Usage: SqlServerStandIn PORT [SQL-FILE ...]   (listens on 127.0.0.1:PORT, runs the SQL files at start)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public static class Program
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static SqliteConnection Db;
        private static long TranId;

        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args.Skip(1).ToArray());
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Runs the SQL files, then listens on 127.0.0.1 (port 0: a free one); returns the port.</summary>
        public static int Start(int pPort, params string[] pSqlFiles)
        {
            Db = new SqliteConnection("Data Source=:memory:");
            Db.Open();
            foreach (string file in pSqlFiles)
            {
                Execute(File.ReadAllText(file));
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, pPort);
            listener.Start();
            // Every connection gets its own thread, but all of them take the lock on Db and share
            // one in-memory SQLite connection. Data and open transactions are therefore common to
            // all clients, unlike SQL Server, where each connection has its own session.
            new Thread(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => Serve(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Execute(string pSQL)
        {
            using (SqliteCommand cmd = Db.CreateCommand())
            {
                cmd.CommandText = pSQL;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>The T-SQL forms this library sends that SQLite lacks, in SQLite's words.</summary>
        private static string Rewrite(string pSQL)
        {
            // Any SQL outside these rewrites runs in SQLite's dialect, so T-SQL that SQLite does
            // not understand fails here even though SQL Server would accept it.
            string s = Regex.Replace(pSQL, @"\bTOP\s+100\s+PERCENT\b", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bDELETE\s+(\w+)\s+FROM\s+(\w+)\s+\1\b", "DELETE FROM $2 AS $1", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bUPDATE\s+(\w+)\s+SET\b([\s\S]*?)\bFROM\s+(\w+)\s+\1\b", "UPDATE $3 AS $1 SET$2", RegexOptions.IgnoreCase);
            return Regex.Replace(s, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        }

        #region -- messages --

        private static void Serve(TcpClient pClient)
        {
            using (pClient)
            {
                NetworkStream stream = pClient.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        byte[] msg = ReadMessage(stream, out type);
                        if (msg == null) return;
                        MemoryStream reply = new MemoryStream();
                        lock (Db)
                        {
                            if (type == 0x12) PreLogin(reply);
                            else if (type == 0x10) Login(reply);
                            else Request(type, new BinaryReader(new MemoryStream(msg), Encoding.Unicode), reply);
                        }
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException) { }
            }
        }

        private static byte[] ReadMessage(Stream pStream, out byte pType)
        {
            MemoryStream msg = new MemoryStream();
            byte[] head = new byte[8];
            pType = 0;
            do
            {
                if (!ReadFull(pStream, head)) return null;
                pType = head[0];
                byte[] body = new byte[(head[2] << 8 | head[3]) - 8];
                if (!ReadFull(pStream, body)) return null;
                msg.Write(body, 0, body.Length);
            } while ((head[1] & 0x01) == 0);
            return msg.ToArray();
        }

        private static bool ReadFull(Stream pStream, byte[] pBuffer)
        {
            for (int n = 0, r; n < pBuffer.Length; n += r)
            {
                if ((r = pStream.Read(pBuffer, n, pBuffer.Length - n)) == 0) return false;
            }
            return true;
        }

        private static void WriteMessage(Stream pStream, byte[] pData)
        {
            int offset = 0;
            do
            {
                int n = Math.Min(4096 - 8, pData.Length - offset);
                bool last = offset + n == pData.Length;
                pStream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, 1, 0 }, 0, 8);
                pStream.Write(pData, offset, n);
                offset += n;
            } while (offset < pData.Length);
        }

        private static void PreLogin(MemoryStream pReply)
        {
            // VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17 (1 byte: 0x02 not supported), terminator
            pReply.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 0x02 });
        }

        /// <summary>
        /// The login message is never read, so any user name and password are accepted, unlike SQL
        /// Server, which authenticates the login and rejects bad credentials.
        /// </summary>
        private static void Login(MemoryStream pReply)
        {
            BinaryWriter w = new BinaryWriter(pReply, Encoding.Unicode);
            w.Write((byte)0xE3); w.Write((short)8); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
            byte[] name = Encoding.Unicode.GetBytes("SqlServerStandIn");
            w.Write((byte)0xAD); w.Write((short)(1 + 4 + 1 + name.Length + 4)); w.Write((byte)1);
            w.Write(new byte[] { 0x74, 0, 0, 0x04 }); w.Write((byte)(name.Length / 2)); w.Write(name); w.Write(new byte[] { 16, 0, 0, 0 });
            Done(w, 0xFD, 0, 0, 0);
        }

        private static void Request(byte pType, BinaryReader r, MemoryStream pReply)
        {
            BinaryWriter w = new BinaryWriter(pReply, Encoding.Unicode);
            r.ReadBytes(r.ReadInt32() - 4);   // ALL_HEADERS
            byte done = pType == 0x03 ? (byte)0xFE : (byte)0xFD;
            try
            {
                if (pType == 0x01) Query(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))), new SqliteCommand(), w, done);
                else if (pType == 0x03) Rpc(r, w, done);
                else if (pType == 0x0E) Transaction(r.ReadInt16(), w);
            }
            catch (Exception e) when (e is SqliteException || e is InvalidOperationException)
            {
                byte[] msg = Encoding.Unicode.GetBytes(e.Message), server = Encoding.Unicode.GetBytes("StandIn");
                // Every failure is reported with SQLite's message text and one fixed error number.
                // SQL Server instead reports its own number and text for each kind of error.
                w.Write((byte)0xAA); w.Write((short)(4 + 1 + 1 + 2 + msg.Length + 1 + server.Length + 1 + 4));
                w.Write(50000); w.Write((byte)1); w.Write((byte)16);
                w.Write((short)(msg.Length / 2)); w.Write(msg); w.Write((byte)(server.Length / 2)); w.Write(server); w.Write((byte)0); w.Write(1);
                Done(w, done, 0x02, 0, 0);
            }
        }

        #endregion -- messages --

        #region -- requests --

        private static void Transaction(short pRequest, BinaryWriter w)
        {
            if (pRequest == 5)
            {
                Execute("BEGIN");
                TranId++;
                w.Write((byte)0xE3); w.Write((short)11); w.Write((byte)8); w.Write((byte)8); w.Write(TranId); w.Write((byte)0);
            }
            else
            {
                Execute(pRequest == 7 ? "COMMIT" : "ROLLBACK");
                w.Write((byte)0xE3); w.Write((short)11); w.Write((byte)(pRequest == 7 ? 9 : 10)); w.Write((byte)0); w.Write((byte)8); w.Write(TranId);
            }
            Done(w, 0xFD, 0, 0, 0);
        }

        /// <summary>sp_executesql: @stmt, @params, then the parameters by name.</summary>
        private static void Rpc(BinaryReader r, BinaryWriter w, byte pDone)
        {
            // Only sp_executesql calls are understood; SQL Server can also run other stored
            // procedures by RPC.
            if (r.ReadUInt16() == 0xFFFF) r.ReadUInt16(); else throw new InvalidOperationException("only sp_executesql is supported");
            r.ReadUInt16();
            SqliteCommand cmd = new SqliteCommand();
            string stmt = null;
            for (int i = 0; r.BaseStream.Position < r.BaseStream.Length; i++)
            {
                string name = new string(r.ReadChars(r.ReadByte()));
                r.ReadByte();
                object value = ReadValue(r);
                if (i == 0) stmt = (string)value;
                else if (i > 1) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            Query(stmt, cmd, w, pDone);
        }

        private static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            if (type == 0xE7)
            {
                ushort max = r.ReadUInt16();
                r.ReadBytes(5);
                if (max != 0xFFFF)
                {
                    ushort len = r.ReadUInt16();
                    return len == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(len));
                }
                if (r.ReadUInt64() == ulong.MaxValue) return null;
                MemoryStream text = new MemoryStream();
                for (int chunk; (chunk = r.ReadInt32()) != 0;) text.Write(r.ReadBytes(chunk));
                return Encoding.Unicode.GetString(text.ToArray());
            }
            r.ReadByte();
            byte size = r.ReadByte();
            if (size == 0) return null;
            if (type == 0x6F) return new DateTime(1900, 1, 1).AddDays(r.ReadInt32()).AddMilliseconds(r.ReadUInt32() * 10 / 3.0);
            if (type == 0x26) return size == 8 ? r.ReadInt64() : size == 4 ? r.ReadInt32() : size == 2 ? r.ReadInt16() : (object)r.ReadByte();
            // Only the parameter types handled above are read; any other type SqlClient sends is
            // rejected here, though SQL Server would accept it.
            throw new InvalidOperationException("parameter type 0x" + type.ToString("X2") + " is not supported");
        }

        private static void Query(string pSQL, SqliteCommand cmd, BinaryWriter w, byte pDone)
        {
            cmd.Connection = Db;
            cmd.CommandText = Rewrite(pSQL);
            using (cmd)
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.FieldCount == 0)
                {
                    Done(w, pDone, 0x10, 0xC3, reader.RecordsAffected);
                    return;
                }
                List<object[]> rows = new List<object[]>();
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                w.Write((byte)0x81); w.Write((short)reader.FieldCount);
                char[] kinds = new char[reader.FieldCount];
                for (int i = 0; i < kinds.Length; i++)
                {
                    string decl = reader.GetDataTypeName(i).ToUpperInvariant();
                    List<object> values = rows.Select(x => x[i]).Where(x => !(x is DBNull)).ToList();
                    // Column types come from SQLite's declared type and the values actually
                    // returned, not from a SQL Server schema. A column of whole numbers that all
                    // fit in 32 bits is sent as a 4-byte int, and any other undated, non-integer
                    // column is sent as text.
                    kinds[i] = decl.Contains("DATE") ? 'D' : decl.Contains("INT") || values.Count > 0 && values.All(x => x is long)
                        ? (values.Any(x => (long)x != (int)(long)x) ? 'L' : 'I') : 'S';
                    w.Write(0); w.Write((short)1);
                    if (kinds[i] == 'S') { w.Write((byte)0xE7); w.Write((short)8000); w.Write(Collation); }
                    else { w.Write(kinds[i] == 'D' ? (byte)0x6F : (byte)0x26); w.Write((byte)(kinds[i] == 'I' ? 4 : 8)); }
                    w.Write((byte)reader.GetName(i).Length); w.Write(reader.GetName(i).ToCharArray());
                }
                foreach (object[] row in rows)
                {
                    w.Write((byte)0xD1);
                    for (int i = 0; i < kinds.Length; i++) WriteValue(w, kinds[i], row[i]);
                }
                Done(w, pDone, 0x10, 0xC1, rows.Count);
            }
        }

        private static void WriteValue(BinaryWriter w, char pKind, object pValue)
        {
            if (pValue is DBNull)
            {
                if (pKind == 'S') w.Write((ushort)0xFFFF); else w.Write((byte)0);
            }
            else if (pKind == 'S')
            {
                byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(pValue, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((ushort)text.Length); w.Write(text);
            }
            else if (pKind == 'D')
            {
                TimeSpan t = DateTime.Parse((string)pValue, System.Globalization.CultureInfo.InvariantCulture) - new DateTime(1900, 1, 1);
                w.Write((byte)8); w.Write((int)Math.Floor(t.TotalDays)); w.Write((uint)Math.Round((t.TotalMilliseconds - Math.Floor(t.TotalDays) * 86400000) * 3 / 10));
            }
            else if (pKind == 'I') { w.Write((byte)4); w.Write((int)(long)pValue); }
            else { w.Write((byte)8); w.Write((long)pValue); }
        }

        private static void Done(BinaryWriter w, byte pToken, short pStatus, short pCommand, long pCount)
        {
            w.Write(pToken); w.Write(pStatus); w.Write(pCommand); w.Write(pCount);
        }

        #endregion -- requests --
    }
}
