/*
 * Stand-in for SQL Server: a small TDS 7.4 server on a loopback port, for System.Data.SqlClient.
 * It answers PRELOGIN without encryption, checks a LOGIN7 against the one SQL login it is given, and
 * runs the statements that the program sends against the state its caller builds: the user database
 * list, USE, the Query Store scripts, ALTER DATABASE ... SET QUERY_STORE, sp_query_store_flush_db,
 * sp_query_store_remove_query and SERVERPROPERTY('productmajorversion'). Anything else, or a database
 * it does not have, answers with an error as SQL Server would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public class TdsServer : IDisposable
    {
        private const byte PacketSqlBatch = 0x01, PacketReply = 0x04, PacketLogin7 = 0x10, PacketPrelogin = 0x12;
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly TcpListener _listener;
        private readonly object _sync = new object();

        public string Login;
        public string Password;
        /// <summary>
        /// This is sent as the major version in PRELOGIN, LOGINACK and SERVERPROPERTY. The minor
        /// and build numbers are always sent as zero here, whereas SQL Server sends its real ones.
        /// </summary>
        public int MajorVersion = 13;
        public List<StandInDatabase> Databases = new List<StandInDatabase>();

        /// <summary>
        /// Listens on 127.0.0.1 at port, or at a free port when port is 0
        /// </summary>
        public TdsServer(string login, string password, int port = 0)
        {
            Login = login;
            Password = password;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        /// <summary>
        /// Data source for a connection string
        /// </summary>
        public string DataSource => "127.0.0.1," + Port;

        public StandInDatabase this[string name] => Databases.Single(d => d.Name == name);

        public void Dispose()
        {
            _listener.Stop();
        }

        private void Accept()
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
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    string database = "master";
                    bool loggedIn = false;
                    byte type;
                    byte[] message;
                    while (ReadMessage(stream, out type, out message))
                    {
                        var reply = new TokenWriter();
                        if (type == PacketPrelogin)
                            WritePrelogin(reply);
                        else if (type == PacketLogin7)
                            loggedIn = CheckLogin(message, reply);
                        else if (type == PacketSqlBatch && loggedIn)
                            lock (_sync)
                                RunBatch(ReadBatchText(message), ref database, reply);
                        else
                            return;
                        WriteMessage(stream, reply.ToArray());
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            var body = new MemoryStream();
            type = 0;
            message = null;
            var header = new byte[8];
            do
            {
                if (!ReadExactly(stream, header))
                    return false;
                type = header[0];
                var data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, data))
                    return false;
                body.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            message = body.ToArray();
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, n; read < buffer.Length; read += n)
            {
                n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
            }
            return true;
        }

        private static void WriteMessage(Stream stream, byte[] message)
        {
            const int MaxData = 4096 - 8;
            byte packetId = 1;
            for (int offset = 0; offset < message.Length || offset == 0; offset += MaxData)
            {
                int length = Math.Min(MaxData, message.Length - offset);
                bool last = offset + length >= message.Length;
                var packet = new byte[length + 8];
                packet[0] = PacketReply;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((length + 8) >> 8);
                packet[3] = (byte)(length + 8);
                // Bytes 4 and 5, the session id, stay zero here, whereas SQL Server fills in the
                // SPID of the connection.
                packet[6] = packetId++;
                Buffer.BlockCopy(message, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
                if (last)
                    break;
            }
        }

        /// <summary>
        /// VERSION, ENCRYPTION (not supported), INSTOPT and MARS options, then the terminator
        /// </summary>
        private void WritePrelogin(TokenWriter reply)
        {
            byte[][] options = { new byte[] { (byte)MajorVersion, 0, 0, 0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                reply.Byte(tokens[i]).BigEndianUShort(offset).BigEndianUShort(options[i].Length);
                offset += options[i].Length;
            }
            reply.Byte(0xFF);
            foreach (byte[] option in options)
                reply.Bytes(option);
        }

        /// <summary>
        /// Reads user name and password of a LOGIN7 and answers LOGINACK, or error 18456
        /// </summary>
        private bool CheckLogin(byte[] login, TokenWriter reply)
        {
            string user = LoginString(login, 40, false);
            string password = LoginString(login, 44, true);
            // The user name is compared case-sensitively here. SQL Server compares login names by
            // the server collation, which is case-insensitive by default.
            if (user != Login || password != Password)
            {
                reply.Error(18456, 14, $"Login failed for user '{user}'.");
                reply.Done(0x02, 0, 0);
                return false;
            }
            // ENVCHANGE type 4 always reports 4096, and replies are always cut into 4096-byte
            // packets, whatever packet size the LOGIN7 asked for. SQL Server uses the negotiated
            // size.
            reply.EnvChange(1, "master", "master").EnvChange(2, "us_english", "").EnvChange(4, "4096", "4096");
            reply.Byte(0xE3).UShort(8).Byte(7).Byte(5).Bytes(Collation).Byte(0);
            byte[] name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
            reply.Byte(0xAD).UShort(1 + 4 + 1 + name.Length + 4).Byte(1).Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 })
                .Byte((byte)(name.Length / 2)).Bytes(name).Bytes(new byte[] { (byte)MajorVersion, 0, 0, 0 });
            reply.Done(0, 0, 0);
            return true;
        }

        private static string LoginString(byte[] login, int position, bool isPassword)
        {
            int offset = BitConverter.ToUInt16(login, position), length = BitConverter.ToUInt16(login, position + 2) * 2;
            var bytes = new byte[length];
            for (int i = 0; i < length; i++)
            {
                int b = isPassword ? login[offset + i] ^ 0xA5 : login[offset + i];
                bytes[i] = isPassword ? (byte)(((b << 4) & 0xF0) | (b >> 4)) : (byte)b;
            }
            return Encoding.Unicode.GetString(bytes);
        }

        /// <summary>
        /// The text of a SQL batch, after its ALL_HEADERS
        /// </summary>
        private static string ReadBatchText(byte[] message)
        {
            int headers = BitConverter.ToInt32(message, 0);
            return Encoding.Unicode.GetString(message, headers, message.Length - headers);
        }

        private static readonly Regex UseStatement = new Regex(@"^\s*use\s+\[((?:[^\]]|\]\])+)\]\s*;?", RegexOptions.IgnoreCase);
        /// <summary>
        /// Only SET QUERY_STORE = OFF, CLEAR or an option list is matched. SET QUERY_STORE = ON,
        /// which SQL Server accepts, fails here with error 102.
        /// </summary>
        private static readonly Regex AlterStatement = new Regex(@"^\s*alter\s+database\s+\[((?:[^\]]|\]\])+)\]\s*set\s+query_store\s*(?:=\s*(?<state>off)|(?<clear>clear)|\((?<options>.*)\))\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AlterOption = new Regex(@"\G\s*,?\s*(?<name>\w+)\s*=\s*(?:\(\s*stale_query_threshold_days\s*=\s*(?<value>\d+)\s*\)|(?<value>\w+))", RegexOptions.IgnoreCase);

        /// <summary>
        /// Runs one batch; an error ends it, as a batch-ending error does in SQL Server
        /// </summary>
        private void RunBatch(string text, ref string database, TokenWriter reply)
        {
            try
            {
                Match use = UseStatement.Match(text);
                if (use.Success)
                {
                    string name = use.Groups[1].Value.Replace("]]", "]");
                    if (FindDatabase(name) == null)
                        throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
                    reply.EnvChange(1, name, database);
                    database = name;
                    text = text.Substring(use.Length);
                    reply.Done(0x01, 0, 0);
                }
                RunStatements(text, FindDatabase(database), reply);
                reply.Done(0, 0, 0);
            }
            catch (SqlError error)
            {
                reply.Error(error.Number, 16, error.Message);
                reply.Done(0x02, 0, 0);
            }
        }

        private StandInDatabase FindDatabase(string name)
        {
            // Here master is a new object on every lookup, so nothing set on it is kept, and names
            // are matched ignoring case. An offline database counts as missing, so USE gives error
            // 911, where SQL Server reports that the database is offline with error 942.
            return name == "master" ? new StandInDatabase { Name = "master" } : Databases.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && d.Online);
        }

        private void RunStatements(string text, StandInDatabase current, TokenWriter reply)
        {
            string script = text.Trim();
            if (Regex.IsMatch(script, @"^select \* from sys\.databases where name not in \('master','tempdb','model','msdb'\) and\s+state_desc in\('ONLINE' ,'EMERGENCY'\) and collation_name IS NOT NULL$", RegexOptions.IgnoreCase))
            {
                // The list query must match this text exactly, and only ONLINE rows come back,
                // because these databases have no EMERGENCY state.
                reply.Table(new[] { "name", "state_desc" }, Databases.Select(d => new object[] { d.Name, d.Online ? "ONLINE" : "OFFLINE" }).Where(r => (string)r[1] == "ONLINE"));
            }
            else if (Regex.IsMatch(script, @"^select\s+substring\(convert\(varchar\(50\),\s*serverproperty\('productmajorversion'\)\),\s*1,\s*2\)$", RegexOptions.IgnoreCase))
            {
                reply.Table(new[] { "" }, new[] { new object[] { MajorVersion.ToString() } });
            }
            else if (script.IndexOf("sp_query_store_remove_query", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Here every query the HAVING filter picks is removed, regardless of the ids the
                // script passes, whereas SQL Server removes only the query id given to the
                // procedure.
                current.Queries.RemoveAll(AdhocFilter(script));
            }
            else if (script.IndexOf("from sys.query_store_query", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                List<StandInQuery> adhoc = current.Queries.FindAll(AdhocFilter(script));
                reply.Table(new[] { "query_id" }, adhoc.Select(q => new object[] { q.Id }));
                reply.Table(new[] { "plan_id", "query_id" }, adhoc.SelectMany(q => q.PlanIds.Select(p => new object[] { p, q.Id })));
            }
            else if (script.IndexOf("from sys.database_query_store_options", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var d = current;
                // desired_state and actual_state go out as BIGINT here, whereas
                // sys.database_query_store_options in SQL Server reports them as smallint.
                reply.Table(
                    new[] { "DbName", "desired_state", "actual_state", "current_storage_size_mb", "flush_interval_seconds", "max_plans_per_query", "max_storage_size_mb", "query_capture_mode_desc", "stale_query_threshold_days", "readonly_reason", "size_based_cleanup_mode_desc", "interval_length_minutes" },
                    new[] { new object[] { d.Name, (long)d.DesiredState, (long)d.ActualState, d.CurrentStorageSizeMb, d.FlushIntervalSeconds, d.MaxPlansPerQuery, d.MaxStorageSizeMb, d.QueryCaptureMode, d.StaleQueryThresholdDays, d.ReadonlyReason, d.SizeBasedCleanupMode, d.IntervalLengthMinutes } });
            }
            else if (Regex.IsMatch(script, @"^exec\s+sp_query_store_flush_db;?$", RegexOptions.IgnoreCase))
            {
                if (current.Name == "master" || current.DesiredState == 0)
                    throw new SqlError(12420, "Cannot perform action because Query Store is not started up on database " + current.Name + ".");
                // Nothing is written here; the flush only checks that Query Store is on for the
                // current database.
                reply.Done(0x01, 0, 0);
            }
            else
            {
                // Any statement the patterns above do not match ends up here. It gets error 102
                // near its first word, whatever error SQL Server would give for it.
                foreach (string statement in script.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Where(s => s.Trim().Length > 0))
                {
                    Alter(statement);
                    reply.Done(0x01, 0, 0);
                }
            }
        }

        /// <summary>
        /// The queries that the script's HAVING clause keeps: run the given number of times, last
        /// before the given number of hours ago
        /// </summary>
        private static Predicate<StandInQuery> AdhocFilter(string script)
        {
            long executions = long.Parse(Regex.Match(script, @"sum\(rs\.count_executions\)\s*=\s*(\d+)", RegexOptions.IgnoreCase).Groups[1].Value);
            int hours = int.Parse(Regex.Match(script, @"dateadd\(hour,\s*-(\d+),", RegexOptions.IgnoreCase).Groups[1].Value);
            DateTimeOffset before = DateTimeOffset.UtcNow.AddHours(-hours);
            return q => q.Executions == executions && q.LastExecution < before;
        }

        private void Alter(string statement)
        {
            Match alter = AlterStatement.Match(statement);
            if (!alter.Success)
                throw new SqlError(102, $"Incorrect syntax near '{statement.Trim().Split(' ')[0]}'.");
            string name = alter.Groups[1].Value.Replace("]]", "]");
            StandInDatabase d = FindDatabase(name);
            if (d == null || d.Name == "master")
                throw new SqlError(5011, $"User does not have permission to alter database '{name}', the database does not exist, or the database is not in a state that allows access checks.");
            if (alter.Groups["state"].Success)
            {
                d.DesiredState = d.ActualState = 0;
                return;
            }
            if (alter.Groups["clear"].Success)
            {
                d.Queries.Clear();
                d.CurrentStorageSizeMb = 0;
                return;
            }
            string options = alter.Groups["options"].Value;
            int end = 0;
            for (Match option = AlterOption.Match(options); option.Success; option = option.NextMatch())
            {
                SetOption(d, option.Groups["name"].Value.ToUpperInvariant(), option.Groups["value"].Value.ToUpperInvariant());
                end = option.Index + option.Length;
            }
            if (options.Substring(end).Trim().Length > 0 || end == 0)
                throw new SqlError(102, $"Incorrect syntax near '{options.Substring(end).Trim()}'.");
        }

        private static void SetOption(StandInDatabase d, string name, string value)
        {
            switch (name)
            {
                case "OPERATION_MODE":
                    d.DesiredState = d.ActualState = Array.IndexOf(new[] { "OFF", "READ_ONLY", "READ_WRITE" }, value);
                    if (d.DesiredState < 1)
                        throw new SqlError(102, $"Incorrect syntax near '{value}'.");
                    if (d.ActualState == 2)
                        d.ReadonlyReason = 0;
                    break;
                case "MAX_STORAGE_SIZE_MB":
                    d.MaxStorageSizeMb = Number(value);
                    break;
                case "DATA_FLUSH_INTERVAL_SECONDS":
                    d.FlushIntervalSeconds = Number(value);
                    break;
                case "INTERVAL_LENGTH_MINUTES":
                    d.IntervalLengthMinutes = Number(value);
                    if (!new long[] { 1, 5, 10, 15, 30, 60, 1440 }.Contains(d.IntervalLengthMinutes))
                        throw new SqlError(12414, "Failed to initialize Query Store for use, so user request cannot be executed.");
                    break;
                case "MAX_PLANS_PER_QUERY":
                    d.MaxPlansPerQuery = Number(value);
                    break;
                case "CLEANUP_POLICY":
                    d.StaleQueryThresholdDays = Number(value);
                    break;
                case "QUERY_CAPTURE_MODE":
                    // CUSTOM, which SQL Server accepts from SQL Server 2019 on, is rejected here
                    // with error 102 whatever MajorVersion is set to.
                    d.QueryCaptureMode = OneOf(value, "ALL", "AUTO", "NONE");
                    break;
                case "SIZE_BASED_CLEANUP_MODE":
                    d.SizeBasedCleanupMode = OneOf(value, "AUTO", "OFF");
                    break;
                default:
                    throw new SqlError(102, $"Incorrect syntax near '{name}'.");
            }
        }

        private static long Number(string value)
        {
            long number;
            if (!long.TryParse(value, out number))
                throw new SqlError(102, $"Incorrect syntax near '{value}'.");
            return number;
        }

        private static string OneOf(string value, params string[] allowed)
        {
            if (!allowed.Contains(value))
                throw new SqlError(102, $"Incorrect syntax near '{value}'.");
            return value;
        }

        private class SqlError : Exception
        {
            public readonly int Number;

            public SqlError(int number, string message) : base(message)
            {
                Number = number;
            }
        }

        /// <summary>
        /// Builds the tokens of a reply message
        /// </summary>
        private class TokenWriter
        {
            private readonly MemoryStream _buffer = new MemoryStream();

            public byte[] ToArray() => _buffer.ToArray();

            public TokenWriter Byte(byte value)
            {
                _buffer.WriteByte(value);
                return this;
            }

            public TokenWriter Bytes(byte[] value)
            {
                _buffer.Write(value, 0, value.Length);
                return this;
            }

            public TokenWriter UShort(int value) => Bytes(BitConverter.GetBytes((ushort)value));

            public TokenWriter BigEndianUShort(int value) => Byte((byte)(value >> 8)).Byte((byte)value);

            /// <summary>
            /// B_VARCHAR: length in characters, then UCS-2
            /// </summary>
            public TokenWriter ShortText(string value) => Byte((byte)value.Length).Bytes(Encoding.Unicode.GetBytes(value));

            public TokenWriter EnvChange(byte type, string newValue, string oldValue)
            {
                return Byte(0xE3).UShort(3 + 2 * (newValue.Length + oldValue.Length)).Byte(type).ShortText(newValue).ShortText(oldValue);
            }

            public TokenWriter Error(int number, byte severity, string message)
            {
                byte[] text = Encoding.Unicode.GetBytes(message);
                // The server name is always STANDIN and the line number always 1, whereas SQL
                // Server sends its instance name and the line of the batch that failed.
                byte[] server = Encoding.Unicode.GetBytes("STANDIN");
                Byte(0xAA).UShort(4 + 1 + 1 + 2 + text.Length + 1 + server.Length + 1 + 4);
                Bytes(BitConverter.GetBytes(number)).Byte(1).Byte(severity);
                UShort(message.Length).Bytes(text).ShortText("STANDIN").Byte(0);
                return Bytes(BitConverter.GetBytes(1));
            }

            public TokenWriter Done(int status, int command, long rowCount)
            {
                return Byte(0xFD).UShort(status).UShort(command).Bytes(BitConverter.GetBytes(rowCount));
            }

            /// <summary>
            /// One result set: text columns are NVARCHAR(4000), whole numbers BIGINT; the columns'
            /// types are taken from the first row, text when there is none
            /// </summary>
            public TokenWriter Table(string[] columns, IEnumerable<object[]> rows)
            {
                List<object[]> all = rows.ToList();
                bool[] isNumber = columns.Select((c, i) => all.Count > 0 && all[0][i] is long).ToArray();
                Byte(0x81).UShort(columns.Length);
                for (int i = 0; i < columns.Length; i++)
                {
                    Bytes(new byte[4]).UShort(0x01);
                    if (isNumber[i])
                        Byte(0x26).Byte(8);
                    else
                        Byte(0xE7).UShort(8000).Bytes(Collation);
                    ShortText(columns[i]);
                }
                foreach (object[] row in all)
                {
                    Byte(0xD1);
                    for (int i = 0; i < columns.Length; i++)
                    {
                        if (isNumber[i])
                            Byte(8).Bytes(BitConverter.GetBytes((long)row[i]));
                        else
                        {
                            byte[] text = Encoding.Unicode.GetBytes((string)row[i]);
                            UShort(text.Length).Bytes(text);
                        }
                    }
                }
                return Done(0x10 | 0x01, 0xC1, all.Count);
            }
        }
    }
}
