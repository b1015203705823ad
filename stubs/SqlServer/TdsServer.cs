// Stand-in for SQL Server, not a database engine: a small TDS 7.4 server for System.Data.SqlClient.
// It accepts any SQL login without encryption, answers "select @@VERSION", parses every batch with
// ScriptDom and returns its syntax errors as SQL Server error 102, holds the batches of an open
// transaction until COMMIT (ROLLBACK drops them), and appends every batch that took effect to the
// journal <data folder>/<database>.sql, each batch followed by a GO line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace SqlServerStub
{
    public class TdsServer
    {
        const byte PacketReply = 4, PacketBatch = 1, PacketPrelogin = 0x12, PacketLogin = 0x10, PacketTransaction = 0x0E, PacketAttention = 6;

        readonly TcpListener _listener;
        readonly object _journalLock = new object();
        long _transactionIds;

        public string DataFolder { get; private set; }
        public string Version { get; set; }
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// Port 0 takes a free port.
        /// </summary>
        public TdsServer(string dataFolder, int port = 0)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Version = "Microsoft SQL Server 2014 - 12.0.2000.8 (X64) SQL Server stand-in";
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            Directory.CreateDirectory(DataFolder);
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        new Thread(() => Serve(client)) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException)
                {
                    // stopped
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
        }

        public string JournalPath(string database)
        {
            return Path.Combine(DataFolder, database + ".sql");
        }

        class Session
        {
            public string Database = "master";
            public List<string> Held;
            public long TransactionId;
        }

        void Serve(TcpClient client)
        {
            var session = new Session();
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte type, status;
                    byte[] message;
                    while ((message = ReadMessage(stream, out type, out status)) != null)
                    {
                        // RESETCONNECTION: a pooled connection starts again without a transaction.
                        if ((status & 0x08) != 0)
                        {
                            session.Held = null;
                        }
                        byte[] reply = Answer(session, type, message);
                        WriteMessage(stream, reply);
                    }
                }
                catch (IOException)
                {
                    // the client went away
                }
            }
        }

        byte[] Answer(Session session, byte type, byte[] message)
        {
            var tokens = new MemoryStream();
            var w = new BinaryWriter(tokens, Encoding.Unicode);
            switch (type)
            {
                case PacketPrelogin:
                    return Prelogin();
                case PacketLogin:
                    int offset = BitConverter.ToUInt16(message, 68), length = BitConverter.ToUInt16(message, 70);
                    if (length > 0)
                    {
                        session.Database = Encoding.Unicode.GetString(message, offset, length * 2);
                    }
                    EnvChange(w, 1, session.Database, "master");
                    byte[] ack;
                    using (var a = new MemoryStream())
                    {
                        var aw = new BinaryWriter(a, Encoding.Unicode);
                        aw.Write((byte)1);
                        aw.Write(new byte[] { 0x74, 0, 0, 4 });
                        BVarChar(aw, "SQL Server stand-in");
                        aw.Write(new byte[] { 12, 0, 0x07, 0xD0 });
                        ack = a.ToArray();
                    }
                    w.Write((byte)0xAD);
                    w.Write((ushort)ack.Length);
                    w.Write(ack);
                    EnvChange(w, 4, "4096", "4096");
                    Done(w, 0, 0);
                    break;
                case PacketBatch:
                    int headers = BitConverter.ToInt32(message, 0);
                    Batch(session, Encoding.Unicode.GetString(message, headers, message.Length - headers), w);
                    break;
                case PacketTransaction:
                    Transaction(session, BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0)), w);
                    break;
                case PacketAttention:
                    Done(w, 0x20, 0);
                    break;
                default:
                    Done(w, 0, 0);
                    break;
            }
            return tokens.ToArray();
        }

        void Batch(Session session, string sql, BinaryWriter w)
        {
            if (sql.Trim().Equals("select @@VERSION", StringComparison.OrdinalIgnoreCase))
            {
                w.Write((byte)0x81);
                w.Write((ushort)1);
                w.Write(0);
                w.Write((ushort)0);
                w.Write((byte)0xE7);
                w.Write((ushort)8000);
                w.Write(new byte[] { 9, 4, 0xD0, 0, 0x34 });
                BVarChar(w, "");
                w.Write((byte)0xD1);
                w.Write((ushort)(Version.Length * 2));
                w.Write(Encoding.Unicode.GetBytes(Version));
                Done(w, 0x10, 1);
                return;
            }

            IList<ParseError> errors;
            new TSql120Parser(true).Parse(new StringReader(sql), out errors);
            if (errors.Count > 0)
            {
                byte[] error;
                using (var e = new MemoryStream())
                {
                    var ew = new BinaryWriter(e, Encoding.Unicode);
                    ew.Write(102);
                    ew.Write((byte)1);
                    ew.Write((byte)15);
                    ew.Write((ushort)errors[0].Message.Length);
                    ew.Write(Encoding.Unicode.GetBytes(errors[0].Message));
                    BVarChar(ew, "SQL Server stand-in");
                    BVarChar(ew, "");
                    ew.Write(errors[0].Line);
                    error = e.ToArray();
                }
                w.Write((byte)0xAA);
                w.Write((ushort)error.Length);
                w.Write(error);
                Done(w, 0x02, 0);
                return;
            }

            if (session.Held != null)
            {
                session.Held.Add(sql);
            }
            else
            {
                Journal(session.Database, new[] { sql });
            }
            Done(w, 0, 0);
        }

        void Transaction(Session session, ushort request, BinaryWriter w)
        {
            var descriptor = BitConverter.GetBytes(session.TransactionId);
            switch (request)
            {
                case 5: // begin
                    session.TransactionId = Interlocked.Increment(ref _transactionIds);
                    session.Held = new List<string>();
                    w.Write((byte)0xE3);
                    w.Write((ushort)11);
                    w.Write((byte)8);
                    w.Write((byte)8);
                    w.Write(BitConverter.GetBytes(session.TransactionId));
                    w.Write((byte)0);
                    break;
                case 7: // commit
                case 8: // rollback
                    if (request == 7 && session.Held != null)
                    {
                        Journal(session.Database, session.Held);
                    }
                    session.Held = null;
                    w.Write((byte)0xE3);
                    w.Write((ushort)11);
                    w.Write((byte)(request == 7 ? 9 : 10));
                    w.Write((byte)0);
                    w.Write((byte)8);
                    w.Write(descriptor);
                    break;
            }
            Done(w, 0, 0);
        }

        void Journal(string database, IEnumerable<string> batches)
        {
            lock (_journalLock)
            {
                File.AppendAllText(JournalPath(database), string.Concat(batches.Select(b => b.TrimEnd() + Environment.NewLine + "GO" + Environment.NewLine)));
            }
        }

        static byte[] Prelogin()
        {
            // VERSION, ENCRYPTION = 2 (not supported), INSTOPT, THREADID, MARS = 0
            byte[][] values = { new byte[] { 12, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            var result = new MemoryStream();
            int dataOffset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                result.WriteByte((byte)i);
                result.WriteByte((byte)(dataOffset >> 8));
                result.WriteByte((byte)dataOffset);
                result.WriteByte(0);
                result.WriteByte((byte)values[i].Length);
                dataOffset += values[i].Length;
            }
            result.WriteByte(0xFF);
            foreach (byte[] value in values)
            {
                result.Write(value, 0, value.Length);
            }
            return result.ToArray();
        }

        static void EnvChange(BinaryWriter w, byte type, string newValue, string oldValue)
        {
            w.Write((byte)0xE3);
            w.Write((ushort)(3 + 2 * (newValue.Length + oldValue.Length)));
            w.Write(type);
            BVarChar(w, newValue);
            BVarChar(w, oldValue);
        }

        static void BVarChar(BinaryWriter w, string value)
        {
            w.Write((byte)value.Length);
            w.Write(Encoding.Unicode.GetBytes(value));
        }

        static void Done(BinaryWriter w, ushort status, long count)
        {
            w.Write((byte)0xFD);
            w.Write(status);
            w.Write((ushort)0xC1);
            w.Write(count);
        }

        static byte[] ReadMessage(Stream stream, out byte type, out byte status)
        {
            var message = new MemoryStream();
            type = status = 0;
            byte[] header = new byte[8];
            do
            {
                if (!ReadFully(stream, header))
                {
                    return null;
                }
                if (message.Length == 0)
                {
                    type = header[0];
                    status = header[1];
                }
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(stream, body))
                {
                    return null;
                }
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 1) == 0);
            return message.ToArray();
        }

        static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        static void WriteMessage(Stream stream, byte[] payload)
        {
            const int maxBody = 4096 - 8;
            int packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(maxBody, payload.Length - offset);
                bool last = offset + length >= payload.Length;
                stream.Write(new byte[] { PacketReply, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, (byte)packetId++, 0 }, 0, 8);
                stream.Write(payload, offset, length);
                offset += length;
            }
            while (offset < payload.Length);
        }
    }
}
