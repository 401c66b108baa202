/*
 * Runs SQL on one local SQLite file through a connection cache shared by all instances. Each
 * public method wraps its work in a lambda and passes it to Use. Use fetches the file's cache
 * entry from Entry, locks it, and reopens the connection if the file changed since its last use.
 * It then runs the lambda and records the file's new stamp. Entry also closes connections idle for
 * over a minute, but only while some call is running, since no timer drives it. Statement methods
 * turn failures into an error string or null, while TableExist and CreateTable let exceptions
 * through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using Mono.Data.Sqlite;

namespace LA_02_00_DataAccessLib
{
    /// <summary>
    /// 本地SQLite数据库文件（带密码，由SQLCipher加密）的访问
    /// </summary>
    public class SQLiteEngine
    {
        private readonly string mFile;
        /// <summary>
        /// This is also the cache key, and it contains both file and password. One file opened with
        /// two passwords gets two entries, while engines with equal settings share one connection.
        /// </summary>
        private readonly string mConnectionString;

        public SQLiteEngine(SqlitePara para) : this(para.DataSource, para.Password)
        {
        }

        public SQLiteEngine(string file) : this(file, SqlitePara.DefaultPassword)
        {
        }

        public SQLiteEngine(string file, string password)
        {
            // The folder is made here because opening the connection needs it to exist.
            file = FileHelp.LocalPath(file);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            // GetDirectoryName gives null or empty for a root path, and that case is skipped.
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            mFile = file;
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = file, Password = password }.ConnectionString;
        }

        #region 连接缓存

        /// <summary>
        /// 打开过的连接，按连接字符串（文件+密码）缓存，各实例、各线程共用：
        /// 每打开一个连接SQLCipher都要由密码重新导出密钥（约30ms），用缓存的连接一个事务只需执行语句
        /// </summary>
        private static readonly Dictionary<string, CachedConnection> mConnections = new Dictionary<string, CachedConnection>();

        /// <summary>
        /// 闲置超过此时间的连接被关闭并移出缓存（用完的曲线文件等不一直打开着）
        /// </summary>
        private static readonly TimeSpan mIdleTime = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Mono下取文件inode用的类型（Mono.Posix），取不到时为null
        /// </summary>
        private static readonly Type mUnixFileInfo = Type.GetType("Mono.Unix.UnixFileInfo, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");

        /// <summary>
        /// 一个缓存的连接；连接不能多线程同时用，用时锁住本对象
        /// </summary>
        private class CachedConnection
        {
            public SqliteConnection Conn;
            /// <summary>
            /// 上次用完时文件的标识
            /// </summary>
            public string Stamp;
            public DateTime LastUse;
            /// <summary>
            /// 已因闲置移出缓存，不再使用
            /// </summary>
            public bool Removed;

            public void Close()
            {
                if (Conn != null) Conn.Dispose();
                Conn = null;
            }
        }

        /// <summary>
        /// 取本文件的缓存项（没有则加入），顺便关闭闲置的连接
        /// </summary>
        private CachedConnection Entry()
        {
            lock (mConnections)
            {
                DateTime now = DateTime.UtcNow;
                // The idle sweep runs under the global lock on every Entry call. LastUse is the
                // time an entry was last fetched, not the time its work finished.
                foreach (KeyValuePair<string, CachedConnection> idle in mConnections.Where(kv => now - kv.Value.LastUse > mIdleTime).ToList())
                {
                    // An entry locked by a thread that is using it is skipped rather than waited
                    // on. It stays cached, and a later sweep looks at it again.
                    if (!Monitor.TryEnter(idle.Value)) continue;
                    idle.Value.Close();
                    // Removed tells a thread that fetched this entry before the sweep to fetch
                    // again instead of reopening an entry no longer in the cache.
                    idle.Value.Removed = true;
                    mConnections.Remove(idle.Key);
                    Monitor.Exit(idle.Value);
                }
                CachedConnection c;
                // A new entry starts with no connection; Use opens one later while holding the
                // entry's lock.
                if (!mConnections.TryGetValue(mConnectionString, out c)) mConnections.Add(mConnectionString, c = new CachedConnection());
                c.LastUse = now;
                return c;
            }
        }

        /// <summary>
        /// 文件的标识：inode（删除后重建、换成别的文件时改变；只在Mono下有）、长度和修改时间（被覆盖、被别的进程写过时改变）；
        /// 只取文件状态不打开文件（关闭文件会放掉本进程在其上的锁）；文件不存在时为null
        /// </summary>
        private string Stamp()
        {
            FileInfo info = new FileInfo(mFile);
            if (!info.Exists) return null;
            object inode = null;
            try
            {
                // The inode is read by reflection from Mono.Posix. When that type is unavailable,
                // inode stays null and the first part of the stamp is empty.
                if (mUnixFileInfo != null) inode = mUnixFileInfo.GetProperty("Inode").GetValue(Activator.CreateInstance(mUnixFileInfo, mFile));
            }
            catch (Exception)
            {
                // A failure while reading the inode gives null, the same stamp as a missing file.
                return null;
            }
            // Example: inode 812 and length 8192 give 812|8192| followed by the write ticks.
            // Without Mono.Posix the stamp is |8192| followed by the ticks.
            return inode + "|" + info.Length + "|" + info.LastWriteTimeUtc.Ticks;
        }

        /// <summary>
        /// 锁住本文件的缓存连接执行work；文件自上次用完后被删除、替换或改写过时先重新打开；出错时关闭连接并抛出
        /// </summary>
        private T Use<T>(Func<SqliteConnection, T> work)
        {
            // The loop repeats only when the fetched entry was swept between Entry and taking its
            // lock.
            while (true)
            {
                CachedConnection c = Entry();
                lock (c)
                {
                    if (c.Removed) continue;
                    // A differing stamp means the file was replaced or written elsewhere, so the
                    // old connection is dropped. On first use no connection exists yet, so one is
                    // opened either way.
                    if (c.Stamp != Stamp()) c.Close();
                    try
                    {
                        if (c.Conn == null)
                        {
                            c.Conn = new SqliteConnection(mConnectionString);
                            c.Conn.Open();
                        }
                        T result = work(c.Conn);
                        // The stamp is taken after the work, so this connection's own writes are
                        // not mistaken for outside changes on the next call.
                        c.Stamp = Stamp();
                        return result;
                    }
                    catch
                    {
                        // Any error closes the connection so the next call opens a fresh one. The
                        // stamp is left as it was.
                        c.Close();
                        throw;
                    }
                }
            }
        }

        #endregion

        #region 执行语句

        /// <summary>
        /// 执行一条语句，成功返回"ok"，失败返回错误信息
        /// </summary>
        public string ExecuteNoQuery(string sql, params SqliteParameter[] ps)
        {
            return ExecuteNoQuery(new string[] { sql }, ps);
        }

        /// <summary>
        /// 在一个事务中执行多条语句，成功返回"ok"，失败回滚并返回错误信息
        /// </summary>
        public string ExecuteNoQuery(string[] sqls)
        {
            return ExecuteNoQuery(sqls, null);
        }

        /// <summary>
        /// 在一个事务中执行多条语句；para为SqliteParameter[]时绑定到每条语句
        /// </summary>
        public string ExecuteNoQuery(string[] sqls, object para)
        {
            try
            {
                // All statements share one transaction on the cached connection. A failure rolls
                // back the earlier statements, and the error message is returned.
                return Use(conn =>
                {
                    using (SqliteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            foreach (string sql in sqls)
                            {
                                // Null or empty entries are skipped, so an array holding only such
                                // entries commits nothing and still returns ok.
                                if (string.IsNullOrEmpty(sql)) continue;
                                using (SqliteCommand cmd = new SqliteCommand(sql, conn, tran))
                                {
                                    // para is set through the single-statement overload. Each
                                    // command receives clones of the parameters rather than the
                                    // caller's own objects.
                                    if (para is SqliteParameter[] ps) cmd.Parameters.AddRange(ps.Select(p => (SqliteParameter)((ICloneable)p).Clone()).ToArray());
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            tran.Commit();
                        }
                        catch
                        {
                            // After the rollback the rethrow reaches Use, which closes the
                            // connection. The outer catch then turns the exception into its
                            // message.
                            tran.Rollback();
                            throw;
                        }
                    }
                    return "ok";
                });
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 查询，失败返回null
        /// </summary>
        public DataTable ExecuteDataTable(string sql, params SqliteParameter[] ps)
        {
            try
            {
                // A failed query gives null, while a query that matches no rows gives an empty
                // table.
                return Use(conn => Query(conn, sql, ps));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 多条查询；ignoreError为true时失败的查询对应null，否则任一失败返回null
        /// </summary>
        public DataTable[] ExecuteDataTable(string[] sqls, bool ignoreError = false)
        {
            try
            {
                return Use(conn =>
                {
                    DataTable[] tables = new DataTable[sqls.Length];
                    for (int i = 0; i < sqls.Length; i++)
                    {
                        try
                        {
                            // Each query runs on its own. With ignoreError, a failed slot keeps
                            // its default null and the remaining queries still run; otherwise the
                            // first failure makes the whole result null.
                            tables[i] = Query(conn, sqls[i], null);
                        }
                        catch (Exception)
                        {
                            if (!ignoreError) return null;
                        }
                    }
                    return tables;
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static DataTable Query(SqliteConnection conn, string sql, SqliteParameter[] ps)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                if (ps != null) cmd.Parameters.AddRange(ps);
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    return dt;
                }
            }
        }

        /// <summary>
        /// 返回第一行第一列，失败返回null
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(CommandType.Text, sql);
        }

        public object ExecuteScalar(CommandType type, string sql)
        {
            try
            {
                return Use(conn =>
                {
                    using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                    {
                        cmd.CommandType = type;
                        return cmd.ExecuteScalar();
                    }
                });
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region 表

        public bool TableExist(string tableName)
        {
            // Unlike the statement methods, errors here are not caught and reach the caller.
            return Use(conn =>
            {
                using (SqliteCommand cmd = new SqliteCommand("select count(*) from sqlite_master where type='table' and name=@name", conn))
                {
                    cmd.Parameters.AddWithValue("@name", tableName);
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            });
        }

        /// <summary>
        /// 按表结构建表（已存在则不变），主键列组成主键，索引列上建索引（可重复：日志同一时刻同一类型可有多行）
        /// </summary>
        public void CreateTable(TableStruct table)
        {
            // Example: columns Id (Int) and Name (VarCharType) with key Id on table T give create
            // table if not exists T (Id INTEGER,Name VARCHAR,primary key(Id)).
            List<string> parts = table.Columns.Select(c => c.columnName + " " + SqlType(c.columnType)).ToList();
            if (table.Keys.Count > 0) parts.Add("primary key(" + string.Join(",", table.Keys) + ")");
            string res = ExecuteNoQuery("create table if not exists " + table.TableName + " (" + string.Join(",", parts) + ")");
            // The index is named idx_ plus the table name, so a table gets at most one index from
            // here. If that index already exists, a changed column list does not alter it.
            if (res == "ok" && table.Index.Count > 0)
                res = ExecuteNoQuery("create index if not exists idx_" + table.TableName + " on " + table.TableName + " (" + string.Join(",", table.Index) + ")");
            // Whichever step failed, its message is thrown as an exception.
            if (res != "ok") throw new Exception(res);
        }

        private static string SqlType(ColumnType type)
        {
            switch (type)
            {
                case ColumnType.Int: return "INTEGER";
                case ColumnType.VarCharType: return "VARCHAR";
                case ColumnType.Time: return "DATETIME";
                case ColumnType.Real: return "REAL";
                // Any other ColumnType value maps to TEXT.
                default: return "TEXT";
            }
        }

        #endregion
    }
}
