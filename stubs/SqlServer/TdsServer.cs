// Part of the SQL Server stand-in: the TDS listener and one session per client connection.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Listens on 127.0.0.1 and serves each client connection on its own thread.
    /// </summary>
    public class TdsServer
    {
        private readonly int port;
        private readonly string folder;
        private TcpListener listener;

        public TdsServer(int port, string folder)
        {
            this.port = port;
            this.folder = folder;
        }

        public void Start()
        {
            Directory.CreateDirectory(folder);
            // Listens only on loopback, so other machines cannot connect, unlike SQL Server, which
            // accepts TCP on the addresses it is configured for.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(Accept);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(new Session(client, folder).Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }

    /// <summary>
    /// One client connection: reads TDS messages, runs them on the SQLite file of the current
    /// database and writes the answer tokens.
    /// </summary>
    internal class Session
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly string folder;
        private readonly MemoryStream output = new MemoryStream();
        private int packetSize = 4096;
        private SQLiteConnection db;
        private SQLiteTransaction transaction;
        private long transactionId;

        public Session(TcpClient client, string folder)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.folder = folder;
        }

        public void Run()
        {
            try
            {
                byte type, status;
                byte[] message;
                while ((message = ReadMessage(out type, out status)) != null)
                {
                    // Either reset bit rolls back the open transaction and resets nothing else.
                    // SQL Server keeps the transaction when only the reset-skip-transaction bit
                    // (0x10) is set, and on any reset also clears session state such as temporary
                    // tables.
                    if ((status & 0x18) != 0 && transaction != null)
                    {
                        // The client reuses a pooled connection: what it left open is undone.
                        transaction.Rollback();
                        transaction = null;
                    }
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: Login(message); break;
                        case 0x01: Batch(message); break;
                        case 0x03: Rpc(message); break;
                        case 0x0E: TransactionRequest(message); break;
                        case 0x06: Done(0xFD, 0x20, 0, 0); break;
                        default: Error("Unsupported TDS message " + type); Done(0xFD, 0x02, 0, 0); break;
                    }
                    Flush();
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (db != null)
                {
                    db.Dispose();
                }
                client.Close();
            }
        }

        #region messages
        private byte[] ReadMessage(out byte type, out byte status)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            type = status = 0;
            do
            {
                if (!ReadFully(header, 8))
                {
                    return null;
                }
                type = header[0];
                status = header[1];
                int length = (header[2] << 8) | header[3];
                byte[] payload = new byte[length - 8];
                if (!ReadFully(payload, payload.Length))
                {
                    return null;
                }
                message.Write(payload, 0, payload.Length);
            }
            while ((status & 0x01) == 0);
            return message.ToArray();
        }

        private bool ReadFully(byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return false;
                }
                read += n;
            }
            return true;
        }

        /// <summary>
        /// Sends what the tokens wrote as tabular-result packets of the agreed size.
        /// </summary>
        private void Flush()
        {
            byte[] data = output.ToArray();
            output.SetLength(0);
            int chunk = packetSize - 8;
            int offset = 0;
            byte packetId = 1;
            do
            {
                int n = Math.Min(chunk, data.Length - offset);
                bool last = offset + n >= data.Length;
                byte[] packet = new byte[n + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((n + 8) >> 8);
                packet[3] = (byte)(n + 8);
                packet[6] = packetId++;
                Buffer.BlockCopy(data, offset, packet, 8, n);
                stream.Write(packet, 0, packet.Length);
                offset += n;
            }
            while (offset < data.Length);
        }
        #endregion

        #region login
        private void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported: no TLS), INSTOPT, MARS, then the terminator.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] tokens = { 0x00, 0x01, 0x02, 0x04 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                output.WriteByte(tokens[i]);
                output.WriteByte((byte)(offset >> 8));
                output.WriteByte((byte)offset);
                output.WriteByte(0);
                output.WriteByte((byte)options[i].Length);
                offset += options[i].Length;
            }
            output.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                output.Write(option, 0, option.Length);
            }
        }

        private void Login(byte[] login)
        {
            // Only the packet size and database name are read from LOGIN7. The user name and
            // password are ignored, so any login succeeds, whereas SQL Server authenticates the
            // login and rejects wrong credentials.
            int size = BitConverter.ToInt32(login, 8);
            string database = Encoding.Unicode.GetString(login, BitConverter.ToUInt16(login, 68), BitConverter.ToUInt16(login, 70) * 2);
            if (database.Length == 0)
            {
                // SQL Server opens the login's default database here; this stub always uses
                // master.
                database = "master";
            }
            // A name with no file gets a new empty database, because SQLiteConnection creates
            // missing files; SQL Server instead fails the login because the database cannot be
            // opened.
            OpenDatabase(database);
            EnvChange(1, database, "master");
            EnvChangeBytes(7, Collation, new byte[0]);
            EnvChange(2, "us_english", "");
            MemoryStream ack = new MemoryStream();
            ack.WriteByte(0x01);
            ack.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 }, 0, 4);
            WriteBVarChar(ack, "Microsoft SQL Server");
            ack.Write(new byte[] { 15, 0, 0x07, 0xD0 }, 0, 4);
            output.WriteByte(0xAD);
            WriteUShort(output, (int)ack.Length);
            ack.WriteTo(output);
            if (size > 512)
            {
                EnvChange(4, size.ToString(), packetSize.ToString());
                packetSize = size;
            }
            Done(0xFD, 0, 0, 0);
        }

        private void OpenDatabase(string database)
        {
            db = new SQLiteConnection("Data Source=" + Path.Combine(folder, database + ".db"));
            db.Open();
            // sysobjects lists only tables (U) and stored procedures (P), whereas SQL Server's
            // also holds views, constraints and other object kinds.
            Run("PRAGMA journal_mode=WAL; PRAGMA busy_timeout=10000;"
                + "CREATE TABLE IF NOT EXISTS _procedures(name TEXT PRIMARY KEY COLLATE NOCASE, body TEXT);"
                + "CREATE TEMP VIEW sysobjects AS SELECT name, 'U' AS type, rowid AS id FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite!_%' ESCAPE '!' AND name <> '_procedures'"
                + " UNION ALL SELECT name, 'P', rowid FROM main._procedures;"
                // The catalog the entity builder reads, from the file's own tables: SQL Server's type
                // names and ids (sysname shares nvarchar's), each column's declared type (INTEGER is
                // T-SQL's int), and bits typed BIT for is_nullable and is_identity (the key made from
                // INT IDENTITY).
                + "CREATE TEMP TABLE sys_types(name NVARCHAR(128), system_type_id TINYINT);"
                + "INSERT INTO sys_types VALUES ('image', 34), ('text', 35), ('uniqueidentifier', 36), ('time', 41), ('datetime2', 42), ('tinyint', 48),"
                + " ('smallint', 52), ('int', 56), ('smalldatetime', 58), ('real', 59), ('money', 60), ('datetime', 61), ('float', 62), ('ntext', 99),"
                + " ('bit', 104), ('decimal', 106), ('numeric', 108), ('smallmoney', 122), ('bigint', 127), ('varbinary', 165), ('varchar', 167),"
                + " ('char', 175), ('nvarchar', 231), ('sysname', 231), ('nchar', 239), ('xml', 241);"
                + "CREATE TEMP TABLE sys_bits(value BIT); INSERT INTO sys_bits VALUES (0), (1);"
                + "CREATE TEMP VIEW sys_tables AS SELECT name, id AS object_id FROM sysobjects WHERE type = 'U';"
                + "CREATE TEMP VIEW sys_columns AS SELECT t.object_id, c.name, c.cid + 1 AS column_id, y.system_type_id, n.value AS is_nullable, i.value AS is_identity"
                + " FROM sys_tables t JOIN pragma_table_info(t.name) c"
                + " LEFT JOIN sys_types y ON y.name = replace(lower(rtrim(substr(c.type, 1, instr(c.type || '(', '(') - 1))), 'integer', 'int') AND y.name <> 'sysname'"
                + " JOIN sys_bits n ON n.value = (c.\"notnull\" = 0 AND c.pk = 0)"
                + " JOIN sys_bits i ON i.value = (c.pk = 1 AND (SELECT sql FROM main.sqlite_master WHERE name = t.name) LIKE '%AUTOINCREMENT%');"
                + "CREATE TEMP VIEW INFORMATION_SCHEMA_COLUMNS AS SELECT t.name AS TABLE_NAME, c.name AS COLUMN_NAME FROM sys_tables t JOIN sys_columns c ON c.object_id = t.object_id;"
                + "CREATE TEMP VIEW sp_pkeys AS SELECT '" + database.Replace("'", "''") + "' AS TABLE_QUALIFIER, 'dbo' AS TABLE_OWNER, t.name AS TABLE_NAME,"
                + " c.name AS COLUMN_NAME, c.pk AS KEY_SEQ, 'PK_' || t.name AS PK_NAME FROM sys_tables t JOIN pragma_table_info(t.name) c WHERE c.pk > 0;");
            // Only bare table names match, so 'dbo.Note', a view or a procedure gives NULL. SQL
            // Server's OBJECT_ID resolves schema-qualified names of any schema-scoped object.
            db.BindFunction(new SQLiteFunctionAttribute("OBJECT_ID", 1, FunctionType.Scalar), new CatalogFunction(this, "SELECT object_id FROM sys_tables WHERE name = @p1"));
            // Only IsIdentity is answered; every other property SQL Server knows gives NULL.
            db.BindFunction(new SQLiteFunctionAttribute("COLUMNPROPERTY", 3, FunctionType.Scalar), new CatalogFunction(this, "SELECT is_identity FROM sys_columns WHERE object_id = @p1 AND name = @p2 AND @p3 = 'IsIdentity'"));
        }

        /// <summary>
        /// A catalog function of SQL Server (OBJECT_ID, COLUMNPROPERTY's IsIdentity), answered by a
        /// query on the catalog views with its arguments as @p1, @p2, ...
        /// </summary>
        private class CatalogFunction : SQLiteFunction
        {
            private readonly Session session;
            private readonly string sql;

            public CatalogFunction(Session session, string sql)
            {
                this.session = session;
                this.sql = sql;
            }

            public override object Invoke(object[] args)
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, session.db, session.transaction))
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        cmd.Parameters.AddWithValue("@p" + (i + 1), args[i]);
                    }
                    object value = cmd.ExecuteScalar();
                    return value is bool ? (object)((bool)value ? 1 : 0) : value;
                }
            }
        }

        private void Run(string sql)
        {
            using (SQLiteCommand cmd = new SQLiteCommand(sql, db, transaction))
            {
                cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region requests
        private void Batch(byte[] message)
        {
            int start = BitConverter.ToInt32(message, 0);
            string sql = Encoding.Unicode.GetString(message, start, message.Length - start);
            Execute(sql, null, false);
        }

        private void Rpc(byte[] message)
        {
            int p = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, p);
            p += 2;
            string name;
            if (nameLength == 0xFFFF)
            {
                int procId = BitConverter.ToUInt16(message, p);
                p += 2;
                // Only ProcID 10 is known. Others, such as sp_prepare's 11, become a name like #11
                // that no stored procedure has, so the call ends in an error; SQL Server runs
                // them.
                name = procId == 10 ? "sp_executesql" : "#" + procId;
            }
            else
            {
                name = Encoding.Unicode.GetString(message, p, nameLength * 2);
                p += nameLength * 2;
            }
            p += 2;
            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (p < message.Length && message[p] != 0x80 && message[p] != 0xFF)
            {
                int length = message[p++];
                string parameterName = Encoding.Unicode.GetString(message, p, length * 2);
                // The status byte is skipped, so OUTPUT parameters never come back as RETURNVALUE
                // tokens, unlike SQL Server.
                p += length * 2 + 1;
                parameters.Add(new KeyValuePair<string, object>(parameterName, ReadValue(message, ref p)));
            }
            name = name.Replace("[", "").Replace("]", "");
            if (name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase))
            {
                name = name.Substring(4);
            }
            if (name == "sp_executesql")
            {
                string sql = (string)parameters[0].Value;
                Execute(sql, parameters.GetRange(Math.Min(2, parameters.Count), Math.Max(0, parameters.Count - 2)), true);
            }
            else if (string.Equals(name, "sp_databases", StringComparison.OrdinalIgnoreCase))
            {
                List<object[]> rows = new List<object[]>();
                foreach (string file in Directory.GetFiles(folder, "*.db"))
                {
                    rows.Add(new object[] { Path.GetFileNameWithoutExtension(file), (int)(new FileInfo(file).Length / 1024), null });
                }
                rows.Sort((a, b) => string.Compare((string)a[0], (string)b[0], StringComparison.OrdinalIgnoreCase));
                ResultSet(new string[] { "DATABASE_NAME", "DATABASE_SIZE", "REMARKS" }, new Type[] { typeof(string), typeof(int), typeof(string) }, rows, true);
                ReturnStatus(0);
                Done(0xFE, 0, 0xE0, 0);
            }
            else
            {
                object body;
                using (SQLiteCommand cmd = new SQLiteCommand("SELECT body FROM _procedures WHERE name = @name", db, transaction))
                {
                    cmd.Parameters.AddWithValue("@name", name);
                    body = cmd.ExecuteScalar();
                }
                if (body == null)
                {
                    Error("Could not find stored procedure '" + name + "'.");
                    Done(0xFE, 0x02, 0xE0, 0);
                    return;
                }
                Execute((string)body, parameters, true);
            }
        }

        private void TransactionRequest(byte[] message)
        {
            int p = BitConverter.ToInt32(message, 0);
            int request = BitConverter.ToUInt16(message, p);
            byte[] none = new byte[0];
            if (request == 5)
            {
                transaction = db.BeginTransaction();
                transactionId++;
                EnvChangeBytes(8, BitConverter.GetBytes(transactionId), none);
            }
            else if ((request == 7 || request == 8) && transaction != null)
            {
                if (request == 7)
                {
                    transaction.Commit();
                }
                else
                {
                    transaction.Rollback();
                }
                transaction = null;
                EnvChangeBytes((byte)(request + 2), none, BitConverter.GetBytes(transactionId));
            }
            // Requests other than begin, commit and rollback, such as save, change nothing yet
            // still get this success DONE, where SQL Server carries them out.
            Done(0xFD, 0, 0, 0);
        }

        /// <summary>
        /// Runs T-SQL text on SQLite (after the rewrites in TSql) and writes its result sets.
        /// </summary>
        private void Execute(string sql, List<KeyValuePair<string, object>> parameters, bool inProc)
        {
            long affected = -1;
            try
            {
                string procedureName, procedureBody;
                if (TSql.IsCreateProcedure(sql, out procedureName, out procedureBody))
                {
                    // Stores the body text unchecked and replaces any procedure of that name, and
                    // its parameter list, defaults included, is dropped. SQL Server compiles the
                    // procedure and fails a plain CREATE when it already exists.
                    using (SQLiteCommand cmd = new SQLiteCommand("INSERT OR REPLACE INTO _procedures(name, body) VALUES (@name, @body)", db, transaction))
                    {
                        cmd.Parameters.AddWithValue("@name", procedureName);
                        cmd.Parameters.AddWithValue("@body", procedureBody);
                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(TSql.ToSqlite(sql), db, transaction))
                    {
                        if (parameters != null)
                        {
                            foreach (KeyValuePair<string, object> parameter in parameters)
                            {
                                cmd.Parameters.AddWithValue(parameter.Key, parameter.Value);
                            }
                        }
                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            do
                            {
                                if (reader.FieldCount > 0)
                                {
                                    ResultSet(reader, inProc);
                                }
                            }
                            while (reader.NextResult());
                            affected = reader.RecordsAffected;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex.Message);
                Done(inProc ? (byte)0xFE : (byte)0xFD, 0x02, 0, 0);
                return;
            }
            if (inProc)
            {
                if (affected >= 0)
                {
                    Done(0xFF, 0x11, 0xC3, affected);
                }
                // Always 0, where SQL Server returns the procedure's RETURN value.
                ReturnStatus(0);
                Done(0xFE, 0, 0xE0, 0);
            }
            else
            {
                // Statements without rows share this single DONE carrying SQLite's total count,
                // where SQL Server sends a DONE per statement.
                Done(0xFD, (ushort)(affected >= 0 ? 0x10 : 0), 0xC3, Math.Max(affected, 0));
            }
        }
        #endregion

        #region result sets
        private void ResultSet(SQLiteDataReader reader, bool inProc)
        {
            int count = reader.FieldCount;
            string[] names = new string[count];
            Type[] types = new Type[count];
            for (int i = 0; i < count; i++)
            {
                names[i] = reader.GetName(i);
                types[i] = reader.GetFieldType(i);
            }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[count];
                for (int i = 0; i < count; i++)
                {
                    object value = reader.GetValue(i);
                    row[i] = value is DBNull ? null : value;
                }
                rows.Add(row);
            }
            for (int i = 0; i < count; i++)
            {
                // An expression column has no declared type: its values give it one.
                foreach (object[] row in rows)
                {
                    if (row[i] != null && (types[i] == typeof(object) || !types[i].IsInstanceOfType(row[i])))
                    {
                        types[i] = row[i].GetType();
                        break;
                    }
                }
                if (types[i] == typeof(object))
                {
                    types[i] = typeof(string);
                }
            }
            ResultSet(names, types, rows, inProc);
        }

        private void ResultSet(string[] names, Type[] types, List<object[]> rows, bool inProc)
        {
            Column[] columns = new Column[names.Length];
            output.WriteByte(0x81);
            WriteUShort(output, names.Length);
            for (int i = 0; i < names.Length; i++)
            {
                columns[i] = new Column(types[i], rows, i);
                // Every column goes out nullable with user type 0, whatever the table declares,
                // unlike SQL Server.
                output.Write(new byte[] { 0, 0, 0, 0, 0x01, 0x00 }, 0, 6);
                columns[i].WriteTypeInfo(output);
                WriteBVarChar(output, names[i]);
            }
            foreach (object[] row in rows)
            {
                output.WriteByte(0xD1);
                for (int i = 0; i < names.Length; i++)
                {
                    columns[i].WriteValue(output, row[i]);
                }
            }
            Done(inProc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows.Count);
        }

        /// <summary>
        /// The TDS type of one result column, chosen from its .NET type.
        /// </summary>
        private class Column
        {
            private readonly Type type;
            private readonly byte tds;
            private readonly int length;
            private readonly byte scale;

            public Column(Type type, List<object[]> rows, int index)
            {
                this.type = type;
                // Types come from .NET values, not declarations. Strings are nvarchar(4000), or
                // max when a value exceeds 8000 bytes; decimals always have precision 38; every
                // DateTime is datetime. SQL Server reports each column's declared type and size.
                if (type == typeof(bool)) { tds = 0x68; length = 1; }
                else if (type == typeof(byte)) { tds = 0x26; length = 1; }
                else if (type == typeof(short)) { tds = 0x26; length = 2; }
                else if (type == typeof(int)) { tds = 0x26; length = 4; }
                else if (type == typeof(long)) { tds = 0x26; length = 8; }
                else if (type == typeof(float)) { tds = 0x6D; length = 4; }
                else if (type == typeof(double)) { tds = 0x6D; length = 8; }
                else if (type == typeof(DateTime)) { tds = 0x6F; length = 8; }
                else if (type == typeof(Guid)) { tds = 0x24; length = 16; }
                else if (type == typeof(decimal))
                {
                    tds = 0x6A;
                    length = 17;
                    foreach (object[] row in rows)
                    {
                        if (row[index] != null)
                        {
                            scale = Math.Max(scale, (byte)((decimal.GetBits(Convert.ToDecimal(row[index]))[3] >> 16) & 0xFF));
                        }
                    }
                }
                else
                {
                    tds = type == typeof(byte[]) ? (byte)0xA5 : (byte)0xE7;
                    length = 8000;
                    foreach (object[] row in rows)
                    {
                        if (row[index] != null && Bytes(row[index]).Length > 8000)
                        {
                            length = 0xFFFF;
                        }
                    }
                }
            }

            private byte[] Bytes(object value)
            {
                return tds == 0xA5 ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value));
            }

            public void WriteTypeInfo(Stream s)
            {
                s.WriteByte(tds);
                if (tds == 0xE7 || tds == 0xA5)
                {
                    WriteUShort(s, length);
                    if (tds == 0xE7)
                    {
                        s.Write(Collation, 0, Collation.Length);
                    }
                }
                else if (tds == 0x6A)
                {
                    s.WriteByte((byte)length);
                    s.WriteByte(38);
                    s.WriteByte(scale);
                }
                else
                {
                    s.WriteByte((byte)length);
                }
            }

            public void WriteValue(Stream s, object value)
            {
                if (tds == 0xE7 || tds == 0xA5)
                {
                    if (length == 0xFFFF)
                    {
                        if (value == null)
                        {
                            s.Write(BitConverter.GetBytes(ulong.MaxValue), 0, 8);
                            return;
                        }
                        byte[] plp = Bytes(value);
                        s.Write(BitConverter.GetBytes((ulong)plp.Length), 0, 8);
                        if (plp.Length > 0)
                        {
                            s.Write(BitConverter.GetBytes(plp.Length), 0, 4);
                            s.Write(plp, 0, plp.Length);
                        }
                        s.Write(BitConverter.GetBytes(0), 0, 4);
                        return;
                    }
                    if (value == null)
                    {
                        WriteUShort(s, 0xFFFF);
                        return;
                    }
                    byte[] data = Bytes(value);
                    WriteUShort(s, data.Length);
                    s.Write(data, 0, data.Length);
                    return;
                }
                if (value == null)
                {
                    s.WriteByte(0);
                    return;
                }
                s.WriteByte((byte)length);
                if (type != value.GetType() && !(value is Guid))
                {
                    value = Convert.ChangeType(value, type);
                }
                byte[] bytes;
                switch (tds)
                {
                    case 0x68: bytes = new byte[] { (byte)((bool)value ? 1 : 0) }; break;
                    case 0x26: bytes = BitConverter.GetBytes(Convert.ToInt64(value)); break;
                    case 0x6D: bytes = length == 4 ? BitConverter.GetBytes((float)value) : BitConverter.GetBytes((double)value); break;
                    case 0x24: bytes = ((Guid)value).ToByteArray(); break;
                    case 0x6F:
                        DateTime time = (DateTime)value;
                        bytes = new byte[8];
                        BitConverter.GetBytes((time.Date - SqlEpoch).Days).CopyTo(bytes, 0);
                        BitConverter.GetBytes((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3)).CopyTo(bytes, 4);
                        break;
                    default:
                        decimal number = (decimal)value;
                        int[] bits = decimal.GetBits(Math.Abs(number));
                        BigInteger magnitude = ((BigInteger)(uint)bits[2] << 64) | ((BigInteger)(uint)bits[1] << 32) | (uint)bits[0];
                        magnitude *= BigInteger.Pow(10, scale - ((bits[3] >> 16) & 0xFF));
                        bytes = new byte[17];
                        bytes[0] = (byte)(number < 0 ? 0 : 1);
                        byte[] digits = magnitude.ToByteArray();
                        Buffer.BlockCopy(digits, 0, bytes, 1, Math.Min(16, digits.Length));
                        break;
                }
                s.Write(bytes, 0, length);
            }
        }
        #endregion

        #region parameter values
        /// <summary>
        /// Reads one RPC parameter: its TYPE_INFO and its value.
        /// </summary>
        private static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            switch (type)
            {
                case 0x26:
                case 0x68:
                case 0x6D:
                case 0x6F:
                case 0x24:
                    {
                        p++;
                        int length = m[p++];
                        int at = p;
                        p += length;
                        if (length == 0) return null;
                        if (type == 0x68) return m[at] != 0;
                        if (type == 0x24) { byte[] guid = new byte[16]; Buffer.BlockCopy(m, at, guid, 0, 16); return new Guid(guid); }
                        if (type == 0x6D) return length == 4 ? (object)BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                        if (type == 0x6F)
                        {
                            if (length == 4) return SqlEpoch.AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2));
                            return SqlEpoch.AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) / 0.3));
                        }
                        switch (length)
                        {
                            case 1: return m[at];
                            case 2: return BitConverter.ToInt16(m, at);
                            case 4: return BitConverter.ToInt32(m, at);
                            default: return BitConverter.ToInt64(m, at);
                        }
                    }
                case 0x6A:
                case 0x6C:
                    {
                        p++;
                        p++;
                        int scale = m[p++];
                        int length = m[p++];
                        int at = p;
                        p += length;
                        if (length == 0) return null;
                        byte[] digits = new byte[length];
                        Buffer.BlockCopy(m, at + 1, digits, 0, length - 1);
                        decimal number = (decimal)new BigInteger(digits);
                        for (int i = 0; i < scale; i++) number /= 10m;
                        return m[at] == 1 ? number : -number;
                    }
                case 0x28:
                case 0x29:
                case 0x2A:
                case 0x2B:
                    {
                        int scale = type == 0x28 ? 0 : m[p++];
                        int length = m[p++];
                        int at = p;
                        p += length;
                        if (length == 0) return null;
                        int timeLength = type == 0x28 ? 0 : (scale <= 2 ? 3 : scale <= 4 ? 4 : 5);
                        long units = 0;
                        for (int i = timeLength - 1; i >= 0; i--) units = (units << 8) | m[at + i];
                        TimeSpan timeOfDay = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                        if (type == 0x29) return timeOfDay;
                        int days = m[at + timeLength] | (m[at + timeLength + 1] << 8) | (m[at + timeLength + 2] << 16);
                        // For datetimeoffset (0x2B) the offset bytes are skipped, so the value is
                        // the UTC date and time without its offset.
                        return new DateTime(1, 1, 1).AddDays(days).Add(timeOfDay);
                    }
                case 0xE7:
                case 0xA7:
                case 0xEF:
                case 0xAF:
                case 0xA5:
                case 0xAD:
                    {
                        bool text = type != 0xA5 && type != 0xAD;
                        int max = BitConverter.ToUInt16(m, p);
                        p += 2 + (text ? 5 : 0);
                        byte[] data;
                        if (max == 0xFFFF)
                        {
                            ulong total = BitConverter.ToUInt64(m, p);
                            p += 8;
                            if (total == ulong.MaxValue) return null;
                            MemoryStream chunks = new MemoryStream();
                            int chunk;
                            while ((chunk = BitConverter.ToInt32(m, p)) != 0)
                            {
                                chunks.Write(m, p + 4, chunk);
                                p += 4 + chunk;
                            }
                            p += 4;
                            data = chunks.ToArray();
                        }
                        else
                        {
                            int length = BitConverter.ToUInt16(m, p);
                            p += 2;
                            if (length == 0xFFFF) return null;
                            data = new byte[length];
                            Buffer.BlockCopy(m, p, data, 0, length);
                            p += length;
                        }
                        if (!text) return data;
                        // Varchar and text are decoded with code page 1252 whatever collation they
                        // carry; SQL Server uses the collation's code page.
                        return type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(data) : Encoding.GetEncoding(1252).GetString(data);
                    }
                case 0x63:
                case 0x23:
                case 0x22:
                    {
                        p += 4 + (type == 0x22 ? 0 : 5);
                        int length = BitConverter.ToInt32(m, p);
                        p += 4;
                        if (length == -1) return null;
                        int at = p;
                        p += length;
                        if (type == 0x22) { byte[] image = new byte[length]; Buffer.BlockCopy(m, at, image, 0, length); return image; }
                        return type == 0x63 ? Encoding.Unicode.GetString(m, at, length) : Encoding.GetEncoding(1252).GetString(m, at, length);
                    }
                default:
                    // Types such as money, sql_variant or xml are not read here, whereas SQL
                    // Server accepts them.
                    throw new NotSupportedException("Parameter type 0x" + type.ToString("X2") + " is not supported by the stand-in.");
            }
        }
        #endregion

        #region tokens
        private void Done(byte token, ushort status, ushort command, long rows)
        {
            output.WriteByte(token);
            WriteUShort(output, status);
            WriteUShort(output, command);
            output.Write(BitConverter.GetBytes(rows), 0, 8);
        }

        private void ReturnStatus(int value)
        {
            output.WriteByte(0x79);
            output.Write(BitConverter.GetBytes(value), 0, 4);
        }

        private void Error(string text)
        {
            MemoryStream body = new MemoryStream();
            body.Write(BitConverter.GetBytes(50000), 0, 4);
            body.WriteByte(1);
            body.WriteByte(16);
            byte[] message = Encoding.Unicode.GetBytes(text);
            WriteUShort(body, text.Length);
            body.Write(message, 0, message.Length);
            WriteBVarChar(body, "standin");
            WriteBVarChar(body, "");
            body.Write(BitConverter.GetBytes(1), 0, 4);
            output.WriteByte(0xAA);
            WriteUShort(output, (int)body.Length);
            body.WriteTo(output);
        }

        private void EnvChange(byte type, string newValue, string oldValue)
        {
            MemoryStream body = new MemoryStream();
            body.WriteByte(type);
            WriteBVarChar(body, newValue);
            WriteBVarChar(body, oldValue);
            output.WriteByte(0xE3);
            WriteUShort(output, (int)body.Length);
            body.WriteTo(output);
        }

        private void EnvChangeBytes(byte type, byte[] newValue, byte[] oldValue)
        {
            output.WriteByte(0xE3);
            WriteUShort(output, 3 + newValue.Length + oldValue.Length);
            output.WriteByte(type);
            output.WriteByte((byte)newValue.Length);
            output.Write(newValue, 0, newValue.Length);
            output.WriteByte((byte)oldValue.Length);
            output.Write(oldValue, 0, oldValue.Length);
        }

        private static void WriteUShort(Stream s, int value)
        {
            s.WriteByte((byte)value);
            s.WriteByte((byte)(value >> 8));
        }

        private static void WriteBVarChar(Stream s, string text)
        {
            byte[] data = Encoding.Unicode.GetBytes(text);
            s.WriteByte((byte)text.Length);
            s.Write(data, 0, data.Length);
        }
        #endregion
    }
}
