/*
 * Owns the single SQLite engine behind all log DAOs and controllers. The engine is created on
 * first use, which also creates every table not yet present, and each call is serialized on one
 * lock. Values bind positionally as @p0, @p1 and so on after conversion: dates as millisecond
 * text, booleans as 1 or 0, enums as names, and null as NULL. Any failure is thrown as an
 * exception, so a caller either succeeds or stops.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using Mono.Data.Sqlite;

namespace LogFactory.DAO
{
    /// <summary>
    /// 本地日志库(Log\LogFactory.db)：各DAO共用，首次使用时建表；值均以参数传入
    /// </summary>
    internal static class LogDb
    {
        public static readonly string DbFile = Application.StartupPath + "\\Log\\LogFactory.db";
        /// <summary>
        /// Fixed-width, year-first text, so stored times compare correctly as strings in SQL range
        /// checks.
        /// </summary>
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private static readonly object mLock = new object();
        private static SQLiteEngine mEngine;

        private static readonly string[] mTables =
        {
            "create table if not exists CacheDic (Key TEXT primary key, Value TEXT)",
            "create table if not exists MesProcess (Code INTEGER primary key, Name TEXT, Mode INTEGER, Operation TEXT, ParseMode INTEGER)",
            "create table if not exists TrayInOut (WorkUid TEXT primary key, ResourceNumber TEXT, TrayCode TEXT, InTime TEXT, OutTime TEXT, StartNum INTEGER, CompleteNum INTEGER, OkNum INTEGER, NgNum INTEGER)",
            "create table if not exists ChannelBan (Id INTEGER primary key autoincrement, ResourceNumber TEXT, WorkUid TEXT, TrayCode TEXT, LogTime TEXT, TotalMask INTEGER, Channels TEXT, BanDatas TEXT)",
            "create table if not exists Leakrate (Id INTEGER primary key autoincrement, ResourceNumber TEXT, TrayCode TEXT, StateTime TEXT, Value REAL, NGFlag INTEGER, Message TEXT)",
            "create table if not exists DeviceMaintain (MaintainId TEXT primary key, ResourceNumber TEXT, MaintainType TEXT, ErrorType TEXT, ErrorInfo TEXT, ChannelNumber INTEGER, StartTime TEXT, EndTime TEXT, FinishTime TEXT, LogUserId TEXT, FixUserId TEXT)",
            "create table if not exists PreUpdate (Resource TEXT, IsMid INTEGER, Idx INTEGER, Path TEXT, UpdateMode TEXT, PreState TEXT, UpdateTime TEXT, primary key(Resource, IsMid, Idx))",
            "create table if not exists WorkInfoLog (WorkUid TEXT, Channel INTEGER, ResourceNumber TEXT, TrayCode TEXT, ProcessName TEXT, FlowName TEXT, LotNo TEXT, StartTime TEXT, EndTime TEXT, ChartDataPath TEXT, primary key(WorkUid, Channel))",
            "create table if not exists DeviceError (Id INTEGER primary key autoincrement, ResourceNumber TEXT, WorkUid TEXT, TrayCode TEXT, Channel INTEGER, BatIndex INTEGER, ErrorCode INTEGER, Message TEXT, LogTime TEXT)"
        };

        private static SQLiteEngine Engine
        {
            get
            {
                // Setup runs once. The engine is stored only after all tables are created, so a
                // failed setup is retried on the next call.
                if (mEngine == null)
                {
                    SQLiteEngine engine = new SQLiteEngine(DbFile);
                    // ExecuteNoQuery reports success by returning "ok"; any other text is the
                    // error.
                    string res = engine.ExecuteNoQuery(mTables);
                    if (res != "ok") throw new Exception("日志库建表失败:" + res);
                    mEngine = engine;
                }
                return mEngine;
            }
        }

        /// <summary>
        /// 执行语句，值依次绑定为@p0,@p1…；失败抛出错误信息
        /// </summary>
        public static void Execute(string sql, params object[] values)
        {
            string res;
            // The lock makes every statement on the shared engine run one at a time.
            lock (mLock) res = Engine.ExecuteNoQuery(sql, Params(values));
            if (res != "ok") throw new Exception("日志库写入失败:" + res);
        }

        public static DataTable Query(string sql, params object[] values)
        {
            DataTable dt;
            lock (mLock) dt = Engine.ExecuteDataTable(sql, Params(values));
            if (dt == null) throw new Exception("日志库查询失败:" + sql);
            return dt;
        }

        public static string Time(DateTime time)
        {
            return time.ToString(TimeFormat);
        }

        public static DateTime ToTime(object value)
        {
            // NULL and missing values become default(DateTime); text not in TimeFormat makes
            // ParseExact throw.
            return value is DBNull || value == null ? default(DateTime) : DateTime.ParseExact(value.ToString(), TimeFormat, null);
        }

        private static SqliteParameter[] Params(object[] values)
        {
            // E.g. values (null, true, MaintainType.异常, 5) bind @p0=NULL, @p1=1, @p2="异常" and
            // @p3=5.
            return values.Select((v, i) => new SqliteParameter("@p" + i,
                v == null ? DBNull.Value : v is DateTime t ? Time(t) : v is bool b ? (b ? 1 : 0) : v is Enum ? v.ToString() : v)).ToArray();
        }
    }

    /// <summary>
    /// 持久化的键值缓存
    /// </summary>
    public static class CacheDic
    {
        /// <summary>
        /// 取值，没有时返回null
        /// </summary>
        public static object GetValue(string key)
        {
            DataTable dt = LogDb.Query("select Value from CacheDic where Key=@p0", key);
            // A missing key and a stored NULL both return null.
            return dt.Rows.Count == 0 || dt.Rows[0][0] is DBNull ? null : dt.Rows[0][0];
        }

        public static void AddOrUpdate(string key, string value)
        {
            // Replace on the primary key overwrites any existing value for the key.
            LogDb.Execute("insert or replace into CacheDic (Key, Value) values (@p0, @p1)", key, value);
        }
    }
}
