using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace LA_02_00_DataAccessLib
{
    /// <summary>
    /// 本地SQLite数据库文件（带密码，由SQLCipher加密）的访问
    /// </summary>
    public class SQLiteEngine
    {
        private readonly string mConnectionString;

        public SQLiteEngine(SqlitePara para) : this(para.DataSource, para.Password)
        {
        }

        public SQLiteEngine(string file) : this(file, SqlitePara.DefaultPassword)
        {
        }

        public SQLiteEngine(string file, string password)
        {
            file = FileHelp.LocalPath(file);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            mConnectionString = new SqliteConnectionStringBuilder { DataSource = file, Password = password }.ConnectionString;
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(mConnectionString);
            conn.Open();
            return conn;
        }

        #region 执行语句

        /// <summary>
        /// 执行一条语句，成功返回"ok"，失败返回错误信息
        /// </summary>
        public string ExecuteNoQuery(string sql, params SqliteParameter[] ps)
        {
            return ExecuteNoQuery(new string[] { sql }, (object)ps);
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
                using (SqliteConnection conn = Open())
                using (SqliteTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (string sql in sqls)
                        {
                            if (string.IsNullOrEmpty(sql)) continue;
                            using (SqliteCommand cmd = new SqliteCommand(sql, conn, tran))
                            {
                                if (para is SqliteParameter[] ps) cmd.Parameters.AddRange(ps.Select(p => (SqliteParameter)((ICloneable)p).Clone()).ToArray());
                                cmd.ExecuteNonQuery();
                            }
                        }
                        tran.Commit();
                    }
                    catch
                    {
                        tran.Rollback();
                        throw;
                    }
                }
                return "ok";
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
                using (SqliteConnection conn = Open())
                {
                    return Query(conn, sql, ps);
                }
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
                using (SqliteConnection conn = Open())
                {
                    DataTable[] tables = new DataTable[sqls.Length];
                    for (int i = 0; i < sqls.Length; i++)
                    {
                        try
                        {
                            tables[i] = Query(conn, sqls[i], null);
                        }
                        catch (Exception)
                        {
                            if (!ignoreError) return null;
                        }
                    }
                    return tables;
                }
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
                using (SqliteConnection conn = Open())
                using (SqliteCommand cmd = new SqliteCommand(sql, conn))
                {
                    cmd.CommandType = type;
                    return cmd.ExecuteScalar();
                }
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
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = new SqliteCommand("select count(*) from sqlite_master where type='table' and name=@name", conn))
            {
                cmd.Parameters.AddWithValue("@name", tableName);
                return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// 按表结构建表（已存在则不变），主键列组成主键，索引列上建索引（可重复：日志同一时刻同一类型可有多行）
        /// </summary>
        public void CreateTable(TableStruct table)
        {
            List<string> parts = table.Columns.Select(c => c.columnName + " " + SqlType(c.columnType)).ToList();
            if (table.Keys.Count > 0) parts.Add("primary key(" + string.Join(",", table.Keys) + ")");
            string res = ExecuteNoQuery("create table if not exists " + table.TableName + " (" + string.Join(",", parts) + ")");
            if (res == "ok" && table.Index.Count > 0)
                res = ExecuteNoQuery("create index if not exists idx_" + table.TableName + " on " + table.TableName + " (" + string.Join(",", table.Index) + ")");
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
                default: return "TEXT";
            }
        }

        #endregion
    }
}
