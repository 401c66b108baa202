/*
 * Settings for a WCS interface are kept as one JSON string in a single-column SQLite table stored
 * in a settings file under the startup path. The constructor builds the SQLite parameters and
 * engine, which are static and so shared by every instance. InitPara must run before SavePara,
 * because it builds the table description that SavePara uses. InitPara loads the stored row into
 * this object, seeding it with the current values if empty, and SavePara writes this object back.
 */
using LA_02_00_DataAccessLib;
using LA_02_03_UserManagement;
using LA_05_00_PublicPara;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;

namespace GalraRio
{
    [Serializable]
    public class WCSPara
    {
        public  static readonly string mSetFile = Application.StartupPath + @"\set\setting.ini";
        public static readonly string SettingDirectory = Application.StartupPath + @"\Setting";
        public static readonly string Setting_System_File = SettingDirectory + @"\SettingSystem.set";
        public static readonly string SqlitePWD = "<SQLITE_PASSWORD>";
        public bool IsControl  = false;
        public string HttpURL  = @"http://203.0.113.10:8080/fts_app/restful/api/v3/";
        public int TimeOut = 50000;
        public string mSystemCode = "ESC01";
        public string mHouseCode = "L1B_HC";
        public string DeviceType = "化成";
        private static SqlitePara mSqlitePara;
        private static SQLiteEngine mSQLiteEngine;
        private static TableStruct mTb_WCSInfo;
        public static SqlitePara SqlitePara
        {
            get
            {
                return mSqlitePara;
            }

            set
            {
                mSqlitePara = value;
            }
        }

        public static SQLiteEngine SQLiteEngine
        {
            get
            {
                return mSQLiteEngine;
            }

            set
            {
                mSQLiteEngine = value;
            }
        }


        public static TableStruct Tb_WCSInfo
        {
            get
            {
                return mTb_WCSInfo;
            }
        }
        /// <summary>
        /// Each new instance, including those created during JSON deserialization, replaces the
        /// shared engine with a fresh one for the same file.
        /// </summary>
        public WCSPara()
        {
            FileHelp.DirectoryExist(SettingDirectory, true);
            mSqlitePara = new SqlitePara(Setting_System_File, SqlitePWD);
            mSQLiteEngine = new SQLiteEngine(mSqlitePara);
        }
        public WCSPara DeepClone()
        {
            // Only public instance fields go through JSON, so static members are not part of the
            // copy; deserializing runs the constructor again.
            return JsonConvert.DeserializeObject<WCSPara>(JsonConvert.SerializeObject(this));
        }
        public void InitPara()
        {

            if (mTb_WCSInfo == null)
            {
                // The table has exactly one column, mConfig, holding the whole serialized object.
                ColumnStruct[] mHeaders = new ColumnStruct[1];
                for (int i = 0; i < mHeaders.Length; i++)
                {
                    mHeaders[i] = new ColumnStruct();
                }
                mHeaders[0].columnName = "mConfig";
                mHeaders[0].columnType = ColumnType.TEXT;
                mTb_WCSInfo = new TableStruct(TableStruct.Pre_TableName + "WCSInfo", mHeaders);
            }

            // Doubling single quotes lets the JSON sit inside the single-quoted SQL literal below.
            String sPara = JsonConvert.SerializeObject(this).Replace("'", "''");

            if (!mSQLiteEngine.TableExist(mTb_WCSInfo.TableName))
            {
                mSQLiteEngine.CreateTable(mTb_WCSInfo);
                // A newly created table is seeded with this object's current values, so the load
                // below reads them back unchanged.
                mSQLiteEngine.ExecuteNoQuery("insert into " + mTb_WCSInfo.TableName + " (mConfig)values('" + sPara + "')");
            }
            DataTable mdt = mSQLiteEngine.ExecuteDataTable("select * from " + mTb_WCSInfo.TableName);
            // This covers an existing table that has no rows: it inserts the current values and
            // queries again.
            if (mdt == null || mdt.Rows.Count <= 0)
            {
                mSQLiteEngine.ExecuteNoQuery("insert into " + mTb_WCSInfo.TableName + " (mConfig)values('" + sPara + "')");
                mdt = mSQLiteEngine.ExecuteDataTable("select * from " + mTb_WCSInfo.TableName);
                // If the table is still empty, the fields keep their present values.
                if (mdt == null || mdt.Rows.Count <= 0) return;
            }

            // Only the first row is read; its values overwrite each instance field one by one.
            WCSPara mPara = JsonConvert.DeserializeObject<WCSPara>(mdt.Rows[0]["mConfig"].ToString());
            IsControl = mPara.IsControl;
            HttpURL = mPara.HttpURL;
            mHouseCode = mPara.mHouseCode;
            TimeOut = mPara.TimeOut;
            mSystemCode = mPara.mSystemCode;
            DeviceType = mPara.DeviceType;
        }

        public bool SavePara()
        {
            if (!mSQLiteEngine.TableExist(mTb_WCSInfo.TableName))
            {
                mSQLiteEngine.CreateTable(mTb_WCSInfo);
            }
            string sSql = "Select * from " + mTb_WCSInfo.TableName;
            DataTable mdt = mSQLiteEngine.ExecuteDataTable(sSql);
            String sPara = JsonConvert.SerializeObject(this).Replace("'", "''");
            // With no row present it inserts; otherwise the update below has no WHERE clause and
            // rewrites every row.
            if(mdt ==null || mdt.Rows.Count == 0)
            {
                sSql = "insert into " +mTb_WCSInfo.TableName+ " (mConfig)values('"+sPara+"')";
            }
            else
            {
                sSql = "Update " + mTb_WCSInfo.TableName + " set mConfig = '" + sPara + "'";
            }
            string str = mSQLiteEngine.ExecuteNoQuery(sSql);
            // ExecuteNoQuery reports success as the string "ok"; any other result returns false.
            if (str == "ok") return true;
            return false;
      
        }
    }
    /// <summary>
    /// WCS接口WMS日志所需实体类
    /// </summary>
    [Serializable]
    public class WCSLogType
    {
        /// <summary>
        /// Plain data holder; its public fields are what Json.NET serializes.
        /// </summary>
        public string functionname;
        public string[] message;
        public bool flag;
    }
}
