/*
 * Loads the factory database settings from a local SQLite settings file, creating the table and
 * seeding it with the field defaults when it is missing or empty, then builds an SQL Server access
 * object from the resulting values. SQLServerEngine opens a new connection for each call, runs a
 * batch of statements inside one transaction or reads a single scalar, and lets errors propagate
 * to the caller. InitPara must run before SQLServerEngine is used, since that field is null until
 * then.
 */
using LA_02_00_DataAccessLib;
using Mono.Data.Sqlite;
using System;
using System.Data;
using System.Data.SqlClient;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 工厂数据库设置，保存在 SystemCls.Setting_DataBase_File 中；表缺失或为空时写入默认值
    /// </summary>
    public class DataBasePara
    {
        /// <summary>
        /// 0:不使用数据库；1:SQL Server
        /// </summary>
        public int SqlMode = 1;
        public string Server = "127.0.0.1,14330";
        public string DataBase = "BatteryDB";
        public string UserID = "<SQLSERVER_USER>";
        public string Password = "<SQLSERVER_PASSWORD>";
        /// <summary>
        /// Null until InitPara runs, which then builds it whatever SqlMode holds.
        /// </summary>
        public SQLServerEngine SQLServerEngine;

        /// <summary>
        /// The table name gets the shared Tb_ prefix, giving Tb_DataBaseInfo; every column except
        /// SqlMode is stored as text.
        /// </summary>
        private static readonly TableStruct mTb_DataBaseInfo = new TableStruct(TableStruct.Pre_TableName + "DataBaseInfo", new ColumnStruct[]
        {
            new ColumnStruct { columnName = "SqlMode", columnType = ColumnType.Int },
            new ColumnStruct { columnName = "Server", columnType = ColumnType.TEXT },
            new ColumnStruct { columnName = "DataBase", columnType = ColumnType.TEXT },
            new ColumnStruct { columnName = "UserID", columnType = ColumnType.TEXT },
            new ColumnStruct { columnName = "Password", columnType = ColumnType.TEXT }
        });

        /// <summary>
        /// 读取设置（只读第一行），并按设置建立 SQL Server 访问对象
        /// </summary>
        public void InitPara()
        {
            SQLiteEngine db = new SQLiteEngine(SystemCls.Setting_DataBase_File, SystemCls.SqlitePWD);
            // Creating the table here lets the select below run against a fresh settings file.
            if (!db.TableExist(mTb_DataBaseInfo.TableName))
                db.CreateTable(mTb_DataBaseInfo);
            DataTable dt = db.ExecuteDataTable("select * from " + mTb_DataBaseInfo.TableName);
            // Only the first row is read; any extra rows are ignored.
            if (dt != null && dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // Convert.ToInt32 throws if the stored SqlMode is not numeric, so a corrupted row
                // stops initialisation.
                SqlMode = Convert.ToInt32(row["SqlMode"]);
                Server = row["Server"].ToString();
                DataBase = row["DataBase"].ToString();
                UserID = row["UserID"].ToString();
                Password = row["Password"].ToString();
            }
            else
            {
                // An empty table is seeded with the current field values, which are the defaults,
                // so the next start reads them back from row 0. The values go through parameters,
                // so quotes in them need no escaping.
                db.ExecuteNoQuery("insert into " + mTb_DataBaseInfo.TableName + " (SqlMode,Server,DataBase,UserID,Password) values (@SqlMode,@Server,@DataBase,@UserID,@Password)",
                    new SqliteParameter("@SqlMode", SqlMode), new SqliteParameter("@Server", Server), new SqliteParameter("@DataBase", DataBase),
                    new SqliteParameter("@UserID", UserID), new SqliteParameter("@Password", Password));
            }
            // Built in both branches from whatever values ended up in the fields.
            SQLServerEngine = new SQLServerEngine(Server, DataBase, UserID, Password);
        }
    }

    /// <summary>
    /// SQL Server 访问（System.Data.SqlClient）；出错时抛出异常，由调用方记录
    /// </summary>
    public class SQLServerEngine
    {
        private readonly string mConnectionString;

        public SQLServerEngine(string server, string dataBase, string userID, string password)
        {
            // The builder quotes each value as needed, so characters such as ; in a password do
            // not break the connection string.
            mConnectionString = new SqlConnectionStringBuilder { DataSource = server, InitialCatalog = dataBase, UserID = userID, Password = password }.ConnectionString;
        }

        /// <summary>
        /// 打开连接并执行 select 1，结果为1时返回true；连接失败时抛出异常
        /// </summary>
        public bool ConnectTest()
        {
            // A null from ExecuteScalar converts to 0 and gives false.
            return Convert.ToInt32(ExecuteScalar("select 1")) == 1;
        }

        /// <summary>
        /// 所有语句作为一个批在一个事务中执行；出错时回滚并抛出异常
        /// </summary>
        public void ExecuteNoQuery(string[] sqls)
        {
            using (SqlConnection conn = new SqlConnection(mConnectionString))
            {
                conn.Open();
                using (SqlTransaction tran = conn.BeginTransaction())
                using (SqlCommand cmd = new SqlCommand(string.Join("\r\n", sqls), conn, tran))
                {
                    try
                    {
                        cmd.ExecuteNonQuery();
                        tran.Commit();
                    }
                    catch
                    {
                        // Rolling back before the rethrow leaves none of the batch applied, and
                        // throw without an argument keeps the original stack trace.
                        tran.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// 返回第一行第一列；无行或值为NULL时返回null
        /// </summary>
        public object ExecuteScalar(string sql)
        {
            using (SqlConnection conn = new SqlConnection(mConnectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                object o = cmd.ExecuteScalar();
                // DBNull is mapped to null, so callers see the same value for no row and for a
                // NULL column.
                return o == DBNull.Value ? null : o;
            }
        }
    }
}
