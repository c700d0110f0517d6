// Stand-in for Microsoft SQL Server, which cannot run on these machines: it listens on 127.0.0.1,
// speaks the part of TDS 7.4 that System.Data.SqlClient uses (PRELOGIN without encryption, LOGIN7
// with any login, SQL batches) and hands each batch to PostgreSQL. A line starting with PRINT is
// evaluated by PostgreSQL as a SELECT and answered as an info message.
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Npgsql;

namespace SqlServerStandIn
{
    class Program
    {
        static void Main()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["Port"]));
            listener.Start();
            Console.WriteLine("Listening on {0}", listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client.GetStream()).Run()) { IsBackground = true }.Start();
            }
        }
    }

    /// <summary>
    /// One client connection, with a PostgreSQL connection of its own.
    /// </summary>
    class Session
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01;
        const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;

        readonly Stream stream;
        readonly MemoryStream reply = new MemoryStream();
        readonly BinaryWriter writer;
        NpgsqlConnection postgres;

        public Session(Stream stream)
        {
            this.stream = stream;
            writer = new BinaryWriter(reply, Encoding.Unicode);
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] message;
                while (ReadMessage(out type, out message))
                {
                    if (type == PreLogin)
                    {
                        // One option, ENCRYPTION, at offset 6: not supported.
                        writer.Write(new byte[] { 0x01, 0x00, 0x06, 0x00, 0x01, 0xFF, 0x02 });
                    }
                    else if (type == Login7)
                    {
                        postgres = new NpgsqlConnection(ConfigurationManager.AppSettings["PostgreSql"]);
                        postgres.Open();
                        // The reply holds only LOGINACK and DONE, without the ENVCHANGE tokens for
                        // database, collation and packet size that SQL Server sends after a login.
                        WriteLoginAck();
                        WriteDone(0, 0);
                    }
                    else if (type == SqlBatch)
                    {
                        // The ALL_HEADERS block leads with its own length.
                        int headers = BitConverter.ToInt32(message, 0);
                        RunBatch(Encoding.Unicode.GetString(message, headers, message.Length - headers));
                    }
                    else
                    {
                        WriteDone(0, 0);
                    }
                    SendReply();
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                stream.Dispose();
                if (postgres != null)
                {
                    postgres.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one that ends the message; false when the client has gone.
        /// </summary>
        bool ReadMessage(out byte type, out byte[] message)
        {
            MemoryStream data = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            do
            {
                if (!ReadFully(header))
                {
                    message = null;
                    return false;
                }
                type = header[0];
                byte[] body = new byte[(header[2] << 8 | header[3]) - 8];
                ReadFully(body);
                data.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);
            message = data.ToArray();
            return true;
        }

        bool ReadFully(byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends what the reply holds in packets of at most 4096 bytes.
        /// </summary>
        void SendReply()
        {
            byte[] data = reply.ToArray();
            reply.SetLength(0);
            byte packetId = 1;
            int offset = 0;
            do
            {
                int length = Math.Min(4088, data.Length - offset);
                bool last = offset + length == data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// Runs the SQL between PRINT lines as it comes, and each PRINT in its place.
        /// </summary>
        void RunBatch(string batch)
        {
            StringBuilder sql = new StringBuilder();
            try
            {
                foreach (string line in batch.Split('\n'))
                {
                    string trimmed = line.Trim();
                    // The SQL on either side of each PRINT goes to PostgreSQL as separate
                    // commands, unlike SQL Server, which compiles the whole batch as one unit.
                    if (trimmed.StartsWith("PRINT ", StringComparison.OrdinalIgnoreCase))
                    {
                        RunSql(sql.ToString());
                        sql.Length = 0;
                        WriteMessage(0xAB, 0, 0, Convert.ToString(Query("SELECT " + trimmed.Substring(6)).ExecuteScalar(), CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        sql.AppendLine(line);
                    }
                }
                RunSql(sql.ToString());
                WriteDone(0, 0);
            }
            catch (PostgresException ex)
            {
                // Every PostgreSQL error gets the same number and severity, unlike SQL Server,
                // which gives each error its own number and severity.
                WriteMessage(0xAA, 50000, 16, ex.MessageText);
                WriteDone(DoneError, 0);
            }
        }

        NpgsqlCommand Query(string sql)
        {
            return new NpgsqlCommand(sql, postgres) { CommandTimeout = 0 };
        }

        /// <summary>
        /// Sends each result set as columns and rows: bytea as VARBINARY(MAX), everything else as
        /// NVARCHAR(MAX) text.
        /// </summary>
        void RunSql(string sql)
        {
            if (sql.Trim().Length == 0)
            {
                return;
            }
            using (NpgsqlDataReader reader = Query(sql).ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0)
                    {
                        continue;
                    }
                    writer.Write((byte)0x81);
                    writer.Write((ushort)reader.FieldCount);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        writer.Write(0);
                        writer.Write((ushort)0x0001);
                        // Unlike SQL Server, which sends each column in its own type, clients here
                        // read numbers and dates as strings.
                        writer.Write(reader.GetFieldType(i) == typeof(byte[])
                            ? new byte[] { 0xA5, 0xFF, 0xFF }
                            : new byte[] { 0xE7, 0xFF, 0xFF, 0x09, 0x04, 0xD0, 0x00, 0x34 });
                        WriteName(reader.GetName(i));
                    }
                    long rows = 0;
                    for (; reader.Read(); rows++)
                    {
                        writer.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            if (value is DBNull)
                            {
                                writer.Write(ulong.MaxValue);
                                continue;
                            }
                            byte[] bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                            // PLP: the total length, one chunk, then the terminator.
                            writer.Write((ulong)bytes.Length);
                            if (bytes.Length > 0)
                            {
                                writer.Write(bytes.Length);
                                writer.Write(bytes);
                            }
                            writer.Write(0);
                        }
                    }
                    WriteDone(DoneMore | DoneCount, rows);
                }
                while (reader.NextResult());
            }
        }

        void WriteLoginAck()
        {
            // The LOGINACK names this program, not Microsoft SQL Server.
            const string program = "SQL Server stand-in";
            writer.Write((byte)0xAD);
            writer.Write((ushort)(10 + 2 * program.Length));
            writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteName(program);
            writer.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
        }

        void WriteDone(ushort status, long rows)
        {
            writer.Write((byte)0xFD);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rows);
        }

        /// <summary>
        /// An INFO (0xAB) or ERROR (0xAA) token.
        /// </summary>
        void WriteMessage(byte token, int number, byte severity, string text)
        {
            string server = Environment.MachineName;
            writer.Write(token);
            writer.Write((ushort)(4 + 1 + 1 + 2 + 2 * text.Length + 1 + 2 * server.Length + 1 + 4));
            writer.Write(number);
            writer.Write((byte)1);
            writer.Write(severity);
            writer.Write((ushort)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
            WriteName(server);
            WriteName("");
            writer.Write(0);
        }

        void WriteName(string name)
        {
            writer.Write((byte)name.Length);
            writer.Write(Encoding.Unicode.GetBytes(name));
        }
    }
}
