// Stands in for the plant SQL Server (TDS on 127.0.0.1:14330): logs a client in without encryption, prints each batch and runs the statement shapes CommWithDataBase sends over its own in-memory tables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GalraRio.Stubs
{
    public static class SqlServerStandIn
    {
        private const int Port = 14330;
        private static readonly object Gate = new object();
        private static readonly Dictionary<string, List<Dictionary<string, object>>> Tables = new Dictionary<string, List<Dictionary<string, object>>>(StringComparer.OrdinalIgnoreCase);
        private static long mLastTranId = 0;

        /// <summary>One client session: TDS version, packet size and the undo log of its open transaction.</summary>
        private class Session
        {
            public uint Version = 0x74000004;
            public int PacketSize = 4096;
            public byte PacketId = 1;
            public long TranId;
            public List<Action> Undo;
            public bool Tds72 { get { return Version >= 0x72000000; } }
        }

        private class ResultSet
        {
            public List<string> Columns = new List<string>();
            public List<object[]> Rows = new List<object[]>();
        }

        public static void Start()
        {
            Program.Listen(Port, Serve);
            Console.WriteLine("[SQL Server] 127.0.0.1:" + Port);
        }

        #region TDS
        private static void Serve(TcpClient client)
        {
            Session s = new Session();
            try
            {
                using (client)
                using (NetworkStream ns = client.GetStream())
                {
                    byte type;
                    byte[] msg;
                    while ((msg = ReadMessage(ns, out type)) != null)
                    {
                        MemoryStream o = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(o);
                        if (type == 0x12) { WritePreLogin(w); Send(ns, s, 0x04, o.ToArray()); continue; }
                        if (type == 0x10) Login(s, msg, w);
                        else if (type == 0x01) RunBatch(s, msg, w);
                        else if (type == 0x0E) Transaction(s, msg, w);
                        else if (type == 0x06) Done(s, w, 0x0020, 0, 0);
                        else { Console.WriteLine("[SQL Server] 未处理的请求类型 0x" + type.ToString("X2") + ", " + msg.Length + " 字节"); Done(s, w, 0, 0, 0); }
                        Send(ns, s, 0x04, o.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[SQL Server] 连接结束: " + ex.Message);
            }
            finally
            {
                if (s.Undo != null) lock (Gate) { for (int i = s.Undo.Count - 1; i >= 0; i--) s.Undo[i](); }
            }
        }

        /// <summary>Joins the packets of one message; null when the client closed the connection.</summary>
        private static byte[] ReadMessage(Stream ns, out byte type)
        {
            MemoryStream m = new MemoryStream();
            type = 0;
            byte[] h = new byte[8];
            while (true)
            {
                if (!ReadAll(ns, h, 8)) return null;
                type = h[0];
                int len = (h[2] << 8) | h[3];
                byte[] body = new byte[len - 8];
                if (!ReadAll(ns, body, body.Length)) return null;
                m.Write(body, 0, body.Length);
                if ((h[1] & 0x01) != 0) return m.ToArray();
            }
        }

        private static bool ReadAll(Stream ns, byte[] buf, int count)
        {
            for (int n = 0, r; n < count; n += r)
                if ((r = ns.Read(buf, n, count - n)) <= 0) return false;
            return true;
        }

        private static void Send(Stream ns, Session s, byte type, byte[] data)
        {
            int max = s.PacketSize - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                byte[] p = new byte[n + 8];
                p[0] = type;
                p[1] = (byte)(pos + n >= data.Length ? 1 : 0);
                p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8);
                p[5] = 0x33;
                p[6] = s.PacketId++;
                Array.Copy(data, pos, p, 8, n);
                ns.Write(p, 0, p.Length);
                pos += n;
            } while (pos < data.Length);
        }

        /// <summary>Answers VERSION, ENCRYPTION = NOT_SUP (so the client stays in clear), INSTOPT and MARS.</summary>
        private static void WritePreLogin(BinaryWriter w)
        {
            byte[][] opts = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] ids = { 0x00, 0x01, 0x02, 0x04 };
            int offset = opts.Length * 5 + 1;
            for (int i = 0; i < opts.Length; i++)
            {
                w.Write(ids[i]); WriteBE16(w, offset); WriteBE16(w, opts[i].Length);
                offset += opts[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] b in opts) w.Write(b);
        }

        private static void Login(Session s, byte[] m, BinaryWriter w)
        {
            s.Version = BitConverter.ToUInt32(m, 4);
            int size = BitConverter.ToInt32(m, 8);
            // This stub accepts any user name and password and any database name without checking
            // them. Real SQL Server answers a wrong password, or a database that does not exist,
            // with an error token instead of LOGINACK.
            string user = LoginText(m, 40), db = LoginText(m, 68);
            if (db == "") db = "master";
            Console.WriteLine("[SQL Server] 登录: 用户 " + user + ", 数据库 " + db + ", TDS 0x" + s.Version.ToString("X8"));
            EnvChange(w, 1, UCS2(db), UCS2("master"), true);
            byte[] collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
            EnvChange(w, 7, collation, new byte[0], false);
            byte[] info = Concat(new byte[] { 1, (byte)(s.Version >> 24), (byte)(s.Version >> 16), (byte)(s.Version >> 8), (byte)s.Version },
                new byte[] { (byte)"GalraRio SQL stand-in".Length }, UCS2("GalraRio SQL stand-in"), new byte[] { 15, 0, 0x07, 0xD0 });
            w.Write((byte)0xAD); w.Write((ushort)info.Length); w.Write(info);
            if (size >= 512 && size <= 32767)
            {
                EnvChange(w, 4, UCS2(size.ToString()), UCS2(s.PacketSize.ToString()), true);
                s.PacketSize = size;
            }
            Done(s, w, 0, 0, 0);
        }

        private static string LoginText(byte[] m, int at)
        {
            int off = BitConverter.ToUInt16(m, at), len = BitConverter.ToUInt16(m, at + 2);
            return Encoding.Unicode.GetString(m, off, len * 2);
        }

        /// <summary>ENVCHANGE; text values carry a char count (B_VARCHAR), binary ones a byte count (B_VARBYTE).</summary>
        private static void EnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue, bool text)
        {
            int div = text ? 2 : 1;
            w.Write((byte)0xE3); w.Write((ushort)(3 + newValue.Length + oldValue.Length)); w.Write(type);
            w.Write((byte)(newValue.Length / div)); w.Write(newValue);
            w.Write((byte)(oldValue.Length / div)); w.Write(oldValue);
        }

        private static void Done(Session s, BinaryWriter w, int status, long rows, int cmd)
        {
            w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)cmd);
            if (s.Tds72) w.Write(rows); else w.Write((int)rows);
        }

        /// <summary>Skips ALL_HEADERS (TDS 7.2 and later) in front of a request.</summary>
        private static int HeadersEnd(Session s, byte[] m)
        {
            return s.Tds72 && m.Length >= 4 ? BitConverter.ToInt32(m, 0) : 0;
        }

        /// <summary>Transaction manager requests: begin (5), commit (7), rollback (8); a rollback runs the undo log backwards.</summary>
        private static void Transaction(Session s, byte[] m, BinaryWriter w)
        {
            int kind = BitConverter.ToUInt16(m, HeadersEnd(s, m));
            byte[] id = BitConverter.GetBytes(s.TranId);
            if (kind == 5)
            {
                s.TranId = Interlocked.Increment(ref mLastTranId);
                s.Undo = new List<Action>();
                EnvChange(w, 8, BitConverter.GetBytes(s.TranId), new byte[0], false);
            }
            else if (kind == 7 || kind == 8)
            {
                if (kind == 8 && s.Undo != null) lock (Gate) { for (int i = s.Undo.Count - 1; i >= 0; i--) s.Undo[i](); }
                s.Undo = null;
                EnvChange(w, (byte)(kind == 7 ? 9 : 10), new byte[0], id, false);
            }
            Console.WriteLine("[SQL Server] 事务请求 " + kind + ", 事务 " + s.TranId);
            Done(s, w, 0, 0, 0);
        }

        private static void RunBatch(Session s, byte[] m, BinaryWriter w)
        {
            int start = HeadersEnd(s, m);
            string sql = Encoding.Unicode.GetString(m, start, m.Length - start);
            Console.WriteLine("[SQL Server] 批: " + sql);
            List<object> outs = new List<object>();
            List<Action<Session, List<object>>> stmts;
            try
            {
                stmts = new Parser(sql).Batch();
            }
            catch (FormatException ex)
            {
                Console.WriteLine("[SQL Server] 不执行(" + ex.Message + ")");
                // This stub answers a batch it cannot parse with a plain DONE and a zero row
                // count. Real SQL Server sends an ERROR token and sets the error bit in DONE, so a
                // client that expects an exception gets none here.
                stmts = new List<Action<Session, List<object>>>();
            }
            // Statements change the shared tables at once, so another session sees rows written
            // inside an open transaction before it commits. Under its default READ COMMITTED
            // level, real SQL Server makes such a reader wait on the writer's locks.
            lock (Gate) foreach (var st in stmts) st(s, outs);
            if (outs.Count == 0) outs.Add(0L);
            for (int i = 0; i < outs.Count; i++)
            {
                int more = i < outs.Count - 1 ? 0x01 : 0;
                ResultSet rs = outs[i] as ResultSet;
                if (rs == null) { Done(s, w, 0x10 | more, (long)outs[i], 0xC3); continue; }
                WriteResult(s, w, rs);
                Done(s, w, 0x10 | more, rs.Rows.Count, 0xC1);
            }
        }

        /// <summary>COLMETADATA and ROWs: a column whose values are all whole numbers goes as INTN, else as NVARCHAR(4000).</summary>
        private static void WriteResult(Session s, BinaryWriter w, ResultSet rs)
        {
            w.Write((byte)0x81); w.Write((ushort)rs.Columns.Count);
            int[] width = new int[rs.Columns.Count];
            for (int c = 0; c < rs.Columns.Count; c++)
            {
                var vals = rs.Rows.Select(r => r[c]).Where(v => v != null).ToList();
                width[c] = vals.Count > 0 && vals.All(v => v is long) ? (vals.All(v => (long)v >= int.MinValue && (long)v <= int.MaxValue) ? 4 : 8) : 0;
                if (s.Tds72) w.Write(0); else w.Write((ushort)0);
                w.Write((ushort)0x0009);
                if (width[c] > 0) { w.Write((byte)0x26); w.Write((byte)width[c]); }
                else { w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
                w.Write((byte)rs.Columns[c].Length); w.Write(UCS2(rs.Columns[c]));
            }
            foreach (object[] row in rs.Rows)
            {
                w.Write((byte)0xD1);
                for (int c = 0; c < row.Length; c++)
                {
                    if (width[c] == 4) { if (row[c] == null) w.Write((byte)0); else { w.Write((byte)4); w.Write((int)(long)row[c]); } }
                    else if (width[c] == 8) { if (row[c] == null) w.Write((byte)0); else { w.Write((byte)8); w.Write((long)row[c]); } }
                    else if (row[c] == null) w.Write((ushort)0xFFFF);
                    else { byte[] b = UCS2(Convert.ToString(row[c])); w.Write((ushort)b.Length); w.Write(b); }
                }
            }
        }

        private static void WriteBE16(BinaryWriter w, int v) { w.Write((byte)(v >> 8)); w.Write((byte)v); }
        private static byte[] UCS2(string t) { return Encoding.Unicode.GetBytes(t); }
        private static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
        #endregion

        #region SQL
        /// <summary>
        /// Parses a whole batch before anything runs: select [*|columns|literals] [from T [where c = v [and …]]],
        /// if [not] exists(select …) stmt [else stmt], update T set c = v, … [where …], insert [into] T(cols) values(vals).
        /// Anything else throws FormatException, and the batch is then only answered with DONE.
        /// </summary>
        private class Parser
        {
            private readonly List<string> mTokens = new List<string>();
            private int mPos;

            public Parser(string sql)
            {
                for (int i = 0; i < sql.Length;)
                {
                    char ch = sql[i];
                    if (char.IsWhiteSpace(ch)) { i++; continue; }
                    int j = i + 1;
                    if (ch == '\'' || ((ch == 'N' || ch == 'n') && j < sql.Length && sql[j] == '\''))
                    {
                        if (ch != '\'') j++;
                        StringBuilder sb = new StringBuilder("'");
                        for (; ; j++)
                        {
                            if (j >= sql.Length) throw new FormatException("字符串未结束");
                            if (sql[j] == '\'') { if (j + 1 < sql.Length && sql[j + 1] == '\'') { sb.Append('\''); j++; } else { j++; break; } }
                            else sb.Append(sql[j]);
                        }
                        mTokens.Add(sb.ToString());
                    }
                    else if (ch == '[') { j = sql.IndexOf(']', i); if (j < 0) throw new FormatException("[ 未结束"); mTokens.Add(sql.Substring(i + 1, j - i - 1)); j++; }
                    else if (char.IsLetterOrDigit(ch) || ch == '_' || ch == '-' || ch == '@' || ch == '#')
                    {
                        while (j < sql.Length && (char.IsLetterOrDigit(sql[j]) || sql[j] == '_' || sql[j] == '.')) j++;
                        mTokens.Add(sql.Substring(i, j - i));
                    }
                    else mTokens.Add(ch.ToString());
                    i = j;
                }
            }

            private string Peek { get { return mPos < mTokens.Count ? mTokens[mPos] : ""; } }
            private bool Is(string t) { return string.Equals(Peek, t, StringComparison.OrdinalIgnoreCase); }
            private bool Take(string t) { if (!Is(t)) return false; mPos++; return true; }
            private void Expect(string t) { if (!Take(t)) throw new FormatException("应为 " + t + ", 实为 '" + Peek + "'"); }

            private string Name()
            {
                string t = Peek;
                if (t == "" || t.StartsWith("'") || !(char.IsLetter(t[0]) || t[0] == '_' || t[0] == '#')) throw new FormatException("应为名称, 实为 '" + t + "'");
                mPos++;
                return t.Substring(t.LastIndexOf('.') + 1);
            }

            /// <summary>A string literal, a whole number or NULL.</summary>
            private object Value()
            {
                string t = Peek;
                long n;
                if (t.StartsWith("'")) { mPos++; return t.Substring(1); }
                if (Take("null")) return null;
                if (long.TryParse(t, out n)) { mPos++; return n; }
                throw new FormatException("应为值, 实为 '" + t + "'");
            }

            private bool IsValue { get { long n; return Peek.StartsWith("'") || Is("null") || long.TryParse(Peek, out n); } }

            public List<Action<Session, List<object>>> Batch()
            {
                var list = new List<Action<Session, List<object>>>();
                while (mPos < mTokens.Count)
                {
                    if (Take(";")) continue;
                    list.Add(Statement());
                }
                return list;
            }

            private Action<Session, List<object>> Statement()
            {
                if (Is("select")) { Func<ResultSet> q = Select(); return (s, outs) => outs.Add(q()); }
                if (Take("if"))
                {
                    bool not = Take("not");
                    Expect("exists"); Expect("(");
                    Func<ResultSet> q = Select();
                    Expect(")");
                    Action<Session, List<object>> then = Statement(), other = null;
                    if (Take("else")) other = Statement();
                    return (s, outs) => { if ((q().Rows.Count > 0) != not) then(s, outs); else if (other != null) other(s, outs); };
                }
                if (Take("update"))
                {
                    string table = Name();
                    Expect("set");
                    var sets = new List<KeyValuePair<string, object>>();
                    do { string c = Name(); Expect("="); sets.Add(new KeyValuePair<string, object>(c, Value())); } while (Take(","));
                    Func<Dictionary<string, object>, bool> where = Where();
                    return (s, outs) =>
                    {
                        long n = 0;
                        foreach (var row in Rows(table).Where(where))
                        {
                            var old = new Dictionary<string, object>(row, StringComparer.OrdinalIgnoreCase);
                            if (s.Undo != null) s.Undo.Add(() => { row.Clear(); foreach (var kv in old) row[kv.Key] = kv.Value; });
                            // In this stub, update adds any set column that a matched row lacks,
                            // where real SQL Server rejects a column the table does not define.
                            foreach (var kv in sets) row[kv.Key] = kv.Value;
                            n++;
                        }
                        outs.Add(n);
                    };
                }
                if (Take("insert"))
                {
                    Take("into");
                    string table = Name();
                    var cols = new List<string>();
                    var vals = new List<object>();
                    Expect("("); do cols.Add(Name()); while (Take(",")); Expect(")");
                    Expect("values");
                    Expect("("); do vals.Add(Value()); while (Take(",")); Expect(")");
                    if (cols.Count != vals.Count) throw new FormatException("列数与值数不符");
                    return (s, outs) =>
                    {
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < cols.Count; i++) row[cols[i]] = vals[i];
                        List<Dictionary<string, object>> rows = Rows(table, true);
                        rows.Add(row);
                        if (s.Undo != null) s.Undo.Add(() => rows.Remove(row));
                        outs.Add(1L);
                    };
                }
                throw new FormatException("不支持的语句 '" + Peek + "'");
            }

            private Func<ResultSet> Select()
            {
                Expect("select");
                var items = new List<KeyValuePair<string, object>>();   // column name, or null with a literal
                bool star = Take("*");
                if (!star)
                    do
                    {
                        if (IsValue) items.Add(new KeyValuePair<string, object>(null, Value()));
                        else items.Add(new KeyValuePair<string, object>(Name(), null));
                    } while (Take(","));
                string table = Take("from") ? Name() : null;
                Func<Dictionary<string, object>, bool> where = table == null ? (r => true) : Where();
                return () =>
                {
                    ResultSet rs = new ResultSet();
                    var rows = table == null ? new List<Dictionary<string, object>> { new Dictionary<string, object>() } : Rows(table).Where(where).ToList();
                    // Here select * lists the keys found in the matching rows, in first-seen
                    // order, so with no matching rows it returns no columns. Real SQL Server
                    // always returns the table's defined columns, in the order they were defined,
                    // even for an empty result.
                    if (star) rs.Columns = rows.SelectMany(r => r.Keys).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                    else rs.Columns = items.Select(it => it.Key ?? "").ToList();
                    foreach (var r in rows)
                        rs.Rows.Add(star ? rs.Columns.Select(c => r.ContainsKey(c) ? r[c] : null).ToArray()
                                         : items.Select(it => it.Key == null ? it.Value : (r.ContainsKey(it.Key) ? r[it.Key] : null)).ToArray());
                    return rs;
                };
            }

            private Func<Dictionary<string, object>, bool> Where()
            {
                if (!Take("where")) return r => true;
                var conds = new List<KeyValuePair<string, object>>();
                do { string c = Name(); Expect("="); conds.Add(new KeyValuePair<string, object>(c, Value())); } while (Take("and"));
                // In this stub, a condition on a column that a row lacks is false for that row.
                // Real SQL Server rejects a column the table does not define.
                return r => conds.All(kv => r.ContainsKey(kv.Key) && SqlEquals(r[kv.Key], kv.Value));
            }
        }

        /// <summary>Equality as under a case-insensitive collation; NULL equals nothing; numbers compare as numbers.</summary>
        private static bool SqlEquals(object a, object b)
        {
            if (a == null || b == null) return false;
            long x, y;
            if ((a is long || b is long) && long.TryParse(Convert.ToString(a).Trim(), out x) && long.TryParse(Convert.ToString(b).Trim(), out y)) return x == y;
            return string.Equals(Convert.ToString(a).TrimEnd(), Convert.ToString(b).TrimEnd(), StringComparison.OrdinalIgnoreCase);
        }

        private static List<Dictionary<string, object>> Rows(string table, bool create = false)
        {
            List<Dictionary<string, object>> rows;
            // In this stub, a select from or an update of a table no insert has created gives no
            // rows, and insert creates the table with whatever columns it names. Real SQL Server
            // fails all three with an invalid object name error.
            if (!Tables.TryGetValue(table, out rows))
            {
                rows = new List<Dictionary<string, object>>();
                if (create) Tables[table] = rows;
            }
            return rows;
        }
        #endregion
    }
}
