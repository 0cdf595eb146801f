// Stand-in for Microsoft SQL Server (which can't be had on these machines): one client connection.
// PRELOGIN (no encryption), LOGIN7 checked by opening a MariaDB connection as that login,
// SQL batches, RPC (sp_executesql and stored procedures by name, with OUTPUT parameters and
// return status), transaction-manager requests and connection reset; MariaDB errors go back as
// ERROR tokens with SQL Server's numbers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    internal sealed class Session
    {
        private const string ServerName = "SQLSTANDIN";
        private readonly TcpClient m_client;
        private readonly TdsStream m_tds;
        private readonly int m_spid;
        private MySqlConnection m_conn;
        private string m_user, m_loginDb, m_db;
        private bool m_noCount;
        private long m_txId, m_txCounter;

        private sealed class RpcParam
        {
            public string Name;
            public bool Output;
            public TdsType Type;
            public object Value;
        }

        public Session(TcpClient client, int spid)
        {
            m_client = client;
            m_spid = spid;
            m_tds = new TdsStream(client.GetStream());
        }

        public void Run()
        {
            try
            {
                while (m_tds.ReadMessage(out byte type, out byte status, out byte[] data))
                {
                    if (m_conn != null && (status & 0x18) != 0) Reset();
                    switch (type)
                    {
                        case 0x12: PreLogin(); break;
                        case 0x10: if (!Login(data)) return; break;
                        case 0x01: Batch(data); break;
                        case 0x03: Rpc(data); break;
                        case 0x0E: Transaction(data); break;
                        // An attention is answered at once and cancels nothing: each request runs
                        // to its end before the next message is read, whereas SQL Server stops the
                        // running request.
                        case 0x06:
                        {
                            var w = new TdsWriter(m_tds);
                            w.Done(0xFD, TdsWriter.DoneAttn, 0, 0);
                            w.Send();
                            break;
                        }
                        default: return;
                    }
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (Exception ex) { Console.Error.WriteLine("session " + m_spid + ": " + ex); }
            finally
            {
                try { m_conn?.Dispose(); } catch { }
                m_client.Close();
            }
        }

        #region Login
        /// <summary>
        /// ENCRYPTION is answered as not supported, so a client that requires encryption refuses to
        /// go on, where SQL Server would set up TLS.
        /// </summary>
        private void PreLogin()
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS, terminator
            var options = new (byte Token, byte[] Value)[]
            {
                (0, new byte[] { 11, 0, 0, 1, 0, 0 }), (1, new byte[] { 2 }), (2, new byte[] { 0 }),
                (3, BitConverter.GetBytes(m_spid)), (4, new byte[] { 0 })
            };
            var w = new TdsWriter(m_tds);
            int offset = options.Length * 5 + 1;
            foreach (var o in options)
            {
                w.Byte(o.Token); w.Byte(offset >> 8); w.Byte(offset); w.Byte(0); w.Byte(o.Value.Length);
                offset += o.Value.Length;
            }
            w.Byte(0xFF);
            foreach (var o in options) w.Bytes(o.Value);
            w.Send();
        }

        private bool Login(byte[] data)
        {
            var r = new TdsReader(data);
            int packetSize = BitConverter.ToInt32(data, 8);
            string Field(int at, bool password = false)
            {
                int off = BitConverter.ToUInt16(data, at), len = BitConverter.ToUInt16(data, at + 2);
                if (!password) return Encoding.Unicode.GetString(data, off, len * 2);
                var b = new byte[len * 2];
                for (int i = 0; i < b.Length; i++)
                {
                    int x = data[off + i] ^ 0xA5;
                    b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4));
                }
                return Encoding.Unicode.GetString(b);
            }
            m_user = Field(40);
            string password = Field(44, true);
            string database = Field(68);
            int sspiLength = BitConverter.ToUInt16(data, 80);
            // SQL Server opens the login's default database when none is named; here the name
            // master goes to MariaDB, so the login fails with 4060 if MariaDB has no such
            // database.
            if (string.IsNullOrEmpty(database)) database = "master";
            var w = new TdsWriter(m_tds);
            // Integrated (SSPI) logins and logins without a user name are always refused, where
            // SQL Server would go through Windows authentication.
            if (sspiLength > 0 || string.IsNullOrEmpty(m_user))
            {
                w.Error(18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.", ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                w.Send();
                return false;
            }
            var cb = new MySqlConnectionStringBuilder
            {
                Server = Program.MariaDbHost, Port = (uint)Program.MariaDbPort, UserID = m_user, Password = password,
                Database = database, AllowUserVariables = true, GuidFormat = MySqlGuidFormat.Char36, Pooling = false,
                ConvertZeroDateTime = true, DefaultCommandTimeout = 0, SslMode = MySqlSslMode.None,
                AllowPublicKeyRetrieval = true, CharacterSet = "utf8mb4", NoBackslashEscapes = true // MariaDB runs with NO_BACKSLASH_ESCAPES (start.sh)
            };
            try
            {
                m_conn = new MySqlConnection(cb.ConnectionString);
                m_conn.Open();
            }
            catch (MySqlException ex)
            {
                m_conn = null;
                if (ex.Number == 1049 || ex.Number == 1044)
                    w.Error(4060, 11, "Cannot open database \"" + database + "\" requested by the login. The login failed.", ServerName);
                w.Error(18456, 14, "Login failed for user '" + m_user + "'.", ServerName);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
                w.Send();
                return false;
            }
            m_loginDb = m_db = m_conn.Database;
            if (packetSize >= 512 && packetSize <= 32767) m_tds.PacketSize = packetSize;
            w.EnvChange(1, m_db, "master");
            w.EnvChangeBytes(7, TdsWriter.Collation, null);
            w.LoginAck("Microsoft SQL Server");
            w.EnvChange(4, m_tds.PacketSize.ToString(), "4096");
            w.Done(0xFD, 0, 0, 0);
            w.Send();
            return true;
        }

        /// <summary>A pooled connection handed out again: back to the state after login.</summary>
        private void Reset()
        {
            m_conn.ResetConnectionAsync().GetAwaiter().GetResult();
            m_txId = 0;
            m_noCount = false;
            var w = new TdsWriter(m_tds);
            if (!string.Equals(m_db, m_loginDb, StringComparison.OrdinalIgnoreCase)) m_conn.ChangeDatabase(m_loginDb);
            m_db = m_loginDb;
            m_pendingReset = true;
        }

        private bool m_pendingReset;

        private TdsWriter Writer()
        {
            var w = new TdsWriter(m_tds);
            if (m_pendingReset)
            {
                m_pendingReset = false;
                w.EnvChangeBytes(18, null, null);
            }
            return w;
        }
        #endregion

        #region Requests
        private Ctx NewCtx() => new Ctx { User = m_user, Database = m_db };

        private void Batch(byte[] data)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            string sql = Encoding.Unicode.GetString(data, r.Pos, data.Length - r.Pos);
            var w = Writer();
            bool ok = true;
            // GO is split off here, although SQL Server itself rejects it as a syntax error; only
            // client tools such as sqlcmd split on it.
            foreach (var part in Translator.SplitGo(sql))
            {
                ok = Run(() => Translator.TranslateBatch(part, NewCtx()), new List<MySqlParameter>(), false, w);
                if (!ok) break;
            }
            w.Done(0xFD, ok ? 0 : TdsWriter.DoneError, 0, 0);
            w.Send();
        }

        private void Rpc(byte[] data)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            int nameLength = r.UShort();
            string proc = nameLength == 0xFFFF ? (r.UShort() == 10 ? "sp_executesql" : "") : r.Unicode(nameLength);
            r.UShort();
            var ps = new List<RpcParam>();
            while (r.More && r.Data[r.Pos] != 0x80 && r.Data[r.Pos] != 0xFF)
            {
                var p = new RpcParam { Name = r.BVarChar() };
                p.Output = (r.Byte() & 0x01) != 0;
                p.Type = TdsType.ReadInfo(r);
                p.Value = p.Type.ReadValue(r);
                ps.Add(p);
            }
            var w = Writer();
            string bare = proc.Split('.').Last().Trim('[', ']');
            bool ok;
            if (bare.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)) ok = ExecuteSql(ps, w);
            else if (proc.Length == 0) ok = Fail(w, new SqlError(50000, "Only sp_executesql is served among the system procedures by id."), true);
            else ok = ExecuteProcedure(proc, ps, w);
            w.Done(0xFE, ok ? 0 : TdsWriter.DoneError, 0, 0);
            w.Send();
        }

        private static object ToMySql(object v)
        {
            if (v is Guid g) return g.ToString();
            if (v is DateTimeOffset o) return o.DateTime;
            return v;
        }

        private bool ExecuteSql(List<RpcParam> ps, TdsWriter w)
        {
            string sql = ps.Count > 0 ? Convert.ToString(ps[0].Value) : "";
            var ctx = NewCtx();
            var inputs = new List<MySqlParameter>();
            var outputs = new List<(int Ordinal, RpcParam P)>();
            for (int i = 2; i < ps.Count; i++)
            {
                var p = ps[i];
                if (p.Type.IsString) ctx.StringVars.Add(p.Name);
                if (p.Output) outputs.Add((i, p));
                else inputs.Add(new MySqlParameter(p.Name, ToMySql(p.Value)));
            }
            try
            {
                if (outputs.Count > 0)
                    NonQuery("SET " + string.Join(", ", outputs.Select((o, k) => o.P.Name + " = @__v" + k)),
                        outputs.Select((o, k) => new MySqlParameter("@__v" + k, ToMySql(o.P.Value))).ToList());
            }
            catch (Exception ex) { return Fail(w, ex, true); }
            bool ok = Run(() => Translator.TranslateBatch(sql, ctx), inputs, true, w);
            if (!ok) return false;
            w.Byte(0x79); w.Int(0);
            if (outputs.Count > 0)
            {
                var values = Row("SELECT " + string.Join(", ", outputs.Select(o => o.P.Name)));
                for (int k = 0; k < outputs.Count; k++) w.ReturnValue(outputs[k].Ordinal, outputs[k].P.Name, outputs[k].P.Type, values[k]);
            }
            return true;
        }

        private bool ExecuteProcedure(string proc, List<RpcParam> ps, TdsWriter w)
        {
            var parts = proc.Split('.').Select(x => x.Trim('[', ']')).ToArray();
            string name = parts[parts.Length - 1];
            string db = parts.Length >= 3 && parts[0].Length > 0 ? parts[0] : m_db;
            var args = new List<string>();
            var prms = new List<MySqlParameter>();
            var sets = new List<string>();
            var outVars = new Dictionary<RpcParam, string>();
            try
            {
                var found = ProcedureParameters(db, name);
                for (int i = 0; i < found.Count; i++)
                {
                    string pname = Convert.ToString(found[i][0]);
                    string bare = pname.StartsWith("p_", StringComparison.OrdinalIgnoreCase) ? pname.Substring(2) : pname;
                    var rp = ps.FirstOrDefault(x => string.Equals(x.Name.TrimStart('@'), bare, StringComparison.OrdinalIgnoreCase)
                                                   || string.Equals(x.Name.TrimStart('@'), pname, StringComparison.OrdinalIgnoreCase))
                             ?? (i < ps.Count && ps[i].Name.Length == 0 ? ps[i] : null);
                    // An argument that is not given is passed as NULL, whereas SQL Server uses the
                    // parameter's default or fails with error 201 when it has none.
                    object value = rp == null ? DBNull.Value : ToMySql(rp.Value);
                    prms.Add(new MySqlParameter("@__a" + i, value));
                    if (Convert.ToString(found[i][1]) == "IN") { args.Add("@__a" + i); continue; }
                    sets.Add("@__o" + i + " = @__a" + i);
                    args.Add("@__o" + i);
                    if (rp != null && rp.Output) outVars[rp] = "@__o" + i;
                }
                NonQuery("SET @__return = 0" + string.Concat(sets.Select(x => ", " + x)), prms);
            }
            catch (Exception ex) { return Fail(w, ex, true); }
            string call = "CALL `" + db.Replace("`", "``") + "`.`" + name.Replace("`", "``") + "`(" + string.Join(", ", args) + ")";
            if (!Run(() => new List<Stmt> { new Stmt(SK.Sql, call) }, prms, true, w)) return false;
            var outputs = ps.Select((p, i) => (Ordinal: i, P: p)).Where(x => x.P.Output).ToList();
            var values = Row("SELECT @__return" + string.Concat(outputs.Select(o => ", " + (outVars.TryGetValue(o.P, out var v) ? v : "NULL"))));
            w.Byte(0x79); w.Int(values[0] is DBNull ? 0 : (int)Conv.ToLong(values[0]));
            for (int k = 0; k < outputs.Count; k++)
                w.ReturnValue(outputs[k].Ordinal, outputs[k].P.Name, outputs[k].P.Type, outVars.ContainsKey(outputs[k].P) ? values[k + 1] : outputs[k].P.Value);
            return true;
        }

        /// <summary>EXEC proc args at the top of a batch: arguments matched by name or position.</summary>
        private void ExecStatement(Stmt st, List<MySqlParameter> prms, int doneToken, TdsWriter w)
        {
            string db = st.Db ?? m_db;
            var found = ProcedureParameters(db, st.Name);
            var args = new List<string>();
            var sets = new List<string> { "@__return = 0" };
            var after = new List<string>();
            for (int i = 0; i < found.Count; i++)
            {
                string pname = Convert.ToString(found[i][0]);
                string bare = pname.StartsWith("p_", StringComparison.OrdinalIgnoreCase) ? pname.Substring(2) : pname;
                int k = st.Args.FindIndex(a => a.Name.TrimStart('@').Equals(bare, StringComparison.OrdinalIgnoreCase) || a.Name.TrimStart('@').Equals(pname, StringComparison.OrdinalIgnoreCase));
                if (k < 0 && i < st.Args.Count && st.Args[i].Name.Length == 0) k = i;
                // As in ExecuteProcedure, a missing argument becomes NULL rather than the
                // parameter's default or error 201.
                string value = k < 0 ? "NULL" : st.Args[k].Sql;
                if (Convert.ToString(found[i][1]) == "IN") { args.Add(value); continue; }
                sets.Add("@__o" + i + " = " + value);
                args.Add("@__o" + i);
                if (k >= 0 && st.Args[k].Out && value.StartsWith("@")) after.Add(value + " = @__o" + i);
            }
            if (st.Capture != null) after.Add(st.Capture + " = @__return");
            NonQuery("SET " + string.Join(", ", sets), prms);
            Execute(new Stmt(SK.Sql, "CALL `" + db.Replace("`", "``") + "`.`" + st.Name.Replace("`", "``") + "`(" + string.Join(", ", args) + ")", 0), prms, doneToken, w);
            if (after.Count > 0) NonQuery("SET " + string.Join(", ", after), prms);
        }

        private List<object[]> ProcedureParameters(string db, string name)
        {
            var found = Rows("SELECT PARAMETER_NAME, PARAMETER_MODE FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = @db AND SPECIFIC_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE' AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION",
                new MySqlParameter("@db", db), new MySqlParameter("@n", name));
            if (found.Count == 0 && Rows("SELECT 1 FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = @db AND ROUTINE_NAME = @n AND ROUTINE_TYPE = 'PROCEDURE'",
                new MySqlParameter("@db", db), new MySqlParameter("@n", name)).Count == 0)
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            return found;
        }

        private void Transaction(byte[] data)
        {
            var r = new TdsReader(data);
            r.SkipAllHeaders();
            int request = r.UShort();
            var w = Writer();
            try
            {
                switch (request)
                {
                    case 5: // begin
                    {
                        int isolation = r.Byte();
                        // The last level, snapshot in SQL Server, has no MariaDB counterpart and
                        // runs as REPEATABLE READ.
                        string[] levels = { null, "READ UNCOMMITTED", "READ COMMITTED", "REPEATABLE READ", "SERIALIZABLE", "REPEATABLE READ" };
                        if (isolation > 0 && isolation < levels.Length) NonQuery("SET TRANSACTION ISOLATION LEVEL " + levels[isolation]);
                        NonQuery("START TRANSACTION");
                        m_txId = ++m_txCounter;
                        w.EnvChangeBytes(8, BitConverter.GetBytes(m_txId), null);
                        break;
                    }
                    case 7: // commit
                    case 8: // rollback (to a savepoint when named)
                    {
                        string name = r.BVarChar();
                        if (request == 8 && name.Length > 0) { NonQuery("ROLLBACK TO SAVEPOINT `" + name.Replace("`", "``") + "`"); break; }
                        NonQuery(request == 7 ? "COMMIT" : "ROLLBACK");
                        w.EnvChangeBytes(request == 7 ? 9 : 10, null, BitConverter.GetBytes(m_txId));
                        m_txId = 0;
                        break;
                    }
                    case 9: // save
                        NonQuery("SAVEPOINT `" + r.BVarChar().Replace("`", "``") + "`");
                        break;
                    default:
                        throw new SqlError(8509, "Distributed transactions are not supported by this SQL Server stand-in.");
                }
                w.Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                Fail(w, ex, false);
                w.Done(0xFD, TdsWriter.DoneError, 0, 0);
            }
            w.Send();
        }
        #endregion

        #region Running on MariaDB
        private void NonQuery(string sql, IEnumerable<MySqlParameter> prms = null)
        {
            using (var cmd = new MySqlCommand(sql, m_conn))
            {
                if (prms != null) foreach (var p in prms) cmd.Parameters.Add(new MySqlParameter(p.ParameterName, p.Value));
                cmd.ExecuteNonQuery();
            }
        }

        private List<object[]> Rows(string sql, params MySqlParameter[] prms)
        {
            var rows = new List<object[]>();
            using (var cmd = new MySqlCommand(sql, m_conn))
            {
                cmd.Parameters.AddRange(prms);
                using (var rd = cmd.ExecuteReader())
                    while (rd.Read())
                    {
                        var row = new object[rd.FieldCount];
                        rd.GetValues(row);
                        rows.Add(row);
                    }
            }
            return rows;
        }

        private object[] Row(string sql) => Rows(sql)[0];

        /// <summary>Runs translated statements, writing their results; false when one failed.</summary>
        private bool Run(Func<List<Stmt>> translate, List<MySqlParameter> prms, bool inProc, TdsWriter w)
        {
            int doneToken = inProc ? 0xFF : 0xFD;
            List<Stmt> stmts;
            try { stmts = translate(); }
            catch (Exception ex) { return Fail(w, ex, inProc); }
            // The first failing statement ends the whole batch, while SQL Server carries on after
            // statement-level errors such as a duplicate key unless XACT_ABORT is on.
            foreach (var st in stmts)
            {
                try
                {
                    switch (st.Kind)
                    {
                        case SK.Return: return true;
                        case SK.Exec: ExecStatement(st, prms, doneToken, w); continue;
                        case SK.Skip: continue;
                        case SK.NoCount: m_noCount = st.On; continue;
                        case SK.Use:
                        {
                            string old = m_db;
                            try { m_conn.ChangeDatabase(st.Sql); }
                            catch (MySqlException ex) when (ex.Number == 1049)
                            { throw new SqlError(911, "Database '" + st.Sql + "' does not exist. Make sure that the name is entered correctly."); }
                            m_db = m_conn.Database;
                            w.EnvChange(1, m_db, old);
                            w.Error(5701, 0, "Changed database context to '" + m_db + "'.", ServerName, "", 1, true);
                            w.Done(doneToken, TdsWriter.DoneMore, 0, 0);
                            continue;
                        }
                    }
                    Execute(st, prms, doneToken, w);
                }
                catch (Exception ex) { return Fail(w, ex, inProc); }
            }
            return true;
        }

        private static readonly bool Trace = Environment.GetEnvironmentVariable("SQLSERVER_TRACE") == "1";

        private void Execute(Stmt st, List<MySqlParameter> prms, int doneToken, TdsWriter w)
        {
            if (Trace) Console.WriteLine("[" + m_spid + "] " + st.Sql);
            using (var cmd = new MySqlCommand(st.Sql, m_conn))
            {
                foreach (var p in prms) cmd.Parameters.Add(new MySqlParameter(p.ParameterName, p.Value));
                bool results = false;
                using (var rd = cmd.ExecuteReader())
                {
                    do
                    {
                        if (rd.FieldCount == 0) continue;
                        results = true;
                        long rows = WriteResults(rd, w);
                        w.Done(doneToken, TdsWriter.DoneMore | (m_noCount ? 0 : TdsWriter.DoneCount), 0xC1, rows);
                    } while (rd.NextResult());
                    bool counted = st.CurCmd == 0xC3 || st.CurCmd == 0xC4 || st.CurCmd == 0xC5 || (st.CurCmd == Stmt.Compound && rd.RecordsAffected > 0);
                    if (!results || st.CurCmd != 0xC1)
                        w.Done(doneToken, TdsWriter.DoneMore | (counted && !m_noCount && rd.RecordsAffected >= 0 ? TdsWriter.DoneCount : 0),
                            st.CurCmd == Stmt.Compound ? 0 : st.CurCmd, Math.Max(rd.RecordsAffected, 0));
                }
            }
        }

        private long WriteResults(MySqlDataReader rd, TdsWriter w)
        {
            var schema = rd.GetColumnSchema();
            var types = new List<TdsType>();
            var names = new List<string>();
            for (int i = 0; i < rd.FieldCount; i++)
            {
                var type = MapColumn(schema[i], rd.GetFieldType(i));
                types.Add(schema[i].AllowDBNull == false ? type.NotNull() : type);
                names.Add(rd.GetName(i));
            }
            w.ColMetadata(types, names);
            long rows = 0;
            while (rd.Read())
            {
                w.Byte(0xD1);
                for (int i = 0; i < types.Count; i++)
                {
                    object v;
                    try { v = rd.IsDBNull(i) ? DBNull.Value : rd.GetValue(i); }
                    catch (InvalidCastException) { v = DBNull.Value; }
                    catch (FormatException) { v = DBNull.Value; }
                    types[i].WriteValue(w, v);
                }
                rows++;
                w.FlushFull();
            }
            return rows;
        }

        /// <summary>The SQL Server type a MariaDB column is sent as. Computed integers are int, as
        /// COUNT(*) and integer arithmetic are in SQL Server.</summary>
        private static TdsType MapColumn(DbColumn c, Type t)
        {
            bool computed = string.IsNullOrEmpty(c.BaseTableName);
            string dataType = (c.DataTypeName ?? "").ToUpperInvariant();
            if (t == typeof(bool)) return TdsType.Of(TdsType.BitN, 1);
            if (t == typeof(byte)) return TdsType.Of(TdsType.IntN, 1);
            if (t == typeof(sbyte) || t == typeof(short)) return TdsType.Of(TdsType.IntN, 2);
            if (t == typeof(ushort) || t == typeof(int)) return TdsType.Of(TdsType.IntN, 4);
            if (t == typeof(uint) || t == typeof(long) || t == typeof(ulong))
                return computed ? TdsType.Of(TdsType.IntN, 4) : t == typeof(ulong) ? Decimal(20, 0) : TdsType.Of(TdsType.IntN, 8);
            if (t == typeof(decimal))
            {
                int precision = Math.Min(c.NumericPrecision ?? 38, 38), scale = Math.Min(c.NumericScale ?? 0, precision);
                if (computed && scale == 0 && precision >= 30) return TdsType.Of(TdsType.IntN, 4);
                return Decimal(Math.Max(precision, 1), scale);
            }
            if (t == typeof(float)) return TdsType.Of(TdsType.FltN, 4);
            if (t == typeof(double)) return TdsType.Of(TdsType.FltN, 8);
            if (t == typeof(DateTime)) return dataType == "DATE" ? TdsType.Of(TdsType.DateN, 3) : TdsType.Of(TdsType.DateTimeN, 8);
            if (t == typeof(TimeSpan)) return TdsType.Of(TdsType.TimeN, 5, 0, 7);
            if (t == typeof(Guid)) return TdsType.Of(TdsType.Guid, 16);
            int size = c.ColumnSize ?? 0;
            if (t == typeof(byte[])) return TdsType.Of(TdsType.VarBinary, size > 0 && size <= 8000 ? size : 0xFFFF);
            return TdsType.Of(TdsType.NVarChar, size > 0 && size <= 4000 ? size * 2 : size == 0 && !computed ? 2 : 0xFFFF);
        }

        private static TdsType Decimal(int precision, int scale) =>
            TdsType.Of(TdsType.DecimalN, precision <= 9 ? 5 : precision <= 19 ? 9 : precision <= 28 ? 13 : 17, (byte)precision, (byte)scale);

        /// <summary>Writes an error as SQL Server would number it; always false.</summary>
        private bool Fail(TdsWriter w, Exception ex, bool inProc)
        {
            // A MariaDB error without a mapping below goes out as 50000 with MariaDB's text, not
            // with the number SQL Server would use.
            int number = 50000, cls = 16;
            string message = ex.Message;
            if (ex is SqlError se) { number = se.Number; cls = se.Class; }
            else if (ex is MySqlException me)
            {
                switch (me.Number)
                {
                    case 1062: number = 2601; message = "Cannot insert duplicate key row. " + me.Message; cls = 14; break;
                    case 1146: number = 208; message = "Invalid object name. " + me.Message; break;
                    case 1054: number = 207; message = "Invalid column name. " + me.Message; break;
                    case 1064: number = 102; message = "Incorrect syntax. " + me.Message; cls = 15; break;
                    case 1049: number = 911; break;
                    case 1007: number = 1801; break;
                    case 1050: number = 2714; message = "There is already an object named so in the database. " + me.Message; break;
                    case 1304: number = 2714; break;
                    case 1305: number = 2812; message = "Could not find stored procedure. " + me.Message; break;
                    case 1048: case 1364: number = 515; message = "Cannot insert the value NULL into a column. " + me.Message; break;
                    case 1406: number = 8152; message = "String or binary data would be truncated. " + me.Message; break;
                    case 1451: case 1452: number = 547; message = "The statement conflicted with a constraint. " + me.Message; break;
                    case 1213: number = 1205; cls = 13; break;
                    case 1205: number = 1222; break;
                    case 1396: number = 15025; break;
                    case 1044: case 1142: case 1227: case 1370: number = 229; message = "The permission was denied. " + me.Message; cls = 14; break;
                    case 1365: number = 8134; break;
                    case 1644: number = 50000; break;
                }
            }
            else Console.Error.WriteLine("session " + m_spid + ": " + ex);
            w.Error(number, cls, message, ServerName);
            w.Done(inProc ? 0xFF : 0xFD, TdsWriter.DoneError | TdsWriter.DoneMore, 0, 0);
            return false;
        }
        #endregion
    }
}
