/*
 * Holds the MES connection and upload settings and persists them in a local SQLite table. The
 * constructor opens the shared SQLite engine. InitPara defines the table, seeds it on first run
 * and loads stored values over the field defaults, and SavePara writes every field back by
 * inserting or updating. InitPara must run before SavePara, because only InitPara builds the table
 * description that SavePara uses. The two small classes at the end carry a log entry and a name,
 * type and value result.
 */
using CATL.MES.CellTest;
using LA_02_00_DataAccessLib;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Windows.Forms;

namespace GalraRio
{
    public class MESPara
    {
        public bool IsControl = false;
        /// <summary>
        /// Field initializers are the defaults; InitPara overwrites each field whose stored column
        /// is not null, and the seed row copies this URL, the timeout, the user name and the
        /// password.
        /// </summary>
        public string HttpURL = @"http://mes-server.example:50000/";
        public int TimeOut = 50000;
        public string UserName = "MES_USER_PLACEHOLDER";
        public string UserPWD = "MES_PASSWORD_PLACEHOLDER";
        public string Site = "2001";
        public string ActivityID = "";
        public string User = "";
        public string ControlSystemID = "08";
        /// <summary>
        /// Operation and PCTag have no default and stay null until loaded; SqlText writes null as
        /// an empty string.
        /// </summary>
        public string Operation;
        public string OperationRevision = "#";
        public string TrayMode = "ROW-FIRST";
        public string ProcessMode = "AUTO";
        public string ProcessSFCMode = "";
        public string DCGroup = "";
        public string DCGroupRevision = "";
        public string PCTag;
        /// <summary>
        /// Not loaded by InitPara; SavePara serializes it to JSON in the DCDataArray column, and a
        /// null value is stored as the text null.
        /// </summary>
        public DCGroupManageCls.DCGroupCls mDCDataArray;
        public string DeviceType = "分容";
        public string UploadEndDataFilePath;
        public string UploadStepResultDataFilePath;
        public string UploadSmokeAlarmPath;
        /// <summary>
        /// Settings live under the application's startup folder; Setting_System_File is the SQLite
        /// file opened by the constructor.
        /// </summary>
        public readonly static string SettingDirectory = Application.StartupPath + @"\Setting";
        public readonly static string Setting_System_File = SettingDirectory + @"\SettingSystem.set";
        public readonly static string SqlitePWD = "<SQLITE_PASSWORD>";

        /// <summary>
        /// Static, so the engine is shared by all MESPara instances and replaced by each new one.
        /// </summary>
        private static SqlitePara mSqlitePara;
        private static SQLiteEngine mSQLiteEngine;

        public static SqlitePara SqlitePara
        {
            get { return mSqlitePara; }
            set { mSqlitePara = value; }
        }
        public static SQLiteEngine SQLiteEngine
        {
            get { return mSQLiteEngine; }
            set { mSQLiteEngine = value; }
        }

        /// <summary>
        /// Table description built once per process by InitPara; it is null until then.
        /// </summary>
        private static TableStruct mTb_MesInfo;
        public static TableStruct Tb_MesInfo
        {
            get { return mTb_MesInfo; }
        }
        /// <summary>
        /// Every construction reopens the shared engine on the same file with the fixed password,
        /// affecting all existing instances.
        /// </summary>
        public MESPara()
        {
            FileHelp.DirectoryExist(SettingDirectory, true);
            mSqlitePara = new SqlitePara(Setting_System_File, SqlitePWD);

            mSQLiteEngine = new SQLiteEngine(mSqlitePara);

        }

        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Loads settings from the first row of the MesInfo table, creating and seeding the table
        /// when it is missing.
        /// </summary>
        public void InitPara()
        {
            if (mTb_MesInfo == null)
            {
                // Twenty-two columns, one per persisted field; the names must match the insert,
                // update and read statements exactly.
                ColumnStruct[] mcolumnStructs = new ColumnStruct[22];
                for (int i = 0; i < mcolumnStructs.Length; i++)
                {
                    mcolumnStructs[i] = new ColumnStruct();
                }
                mcolumnStructs[0].columnName = "IsControl";
                mcolumnStructs[0].columnType = ColumnType.Int;
                mcolumnStructs[1].columnName = "HttpURL";
                mcolumnStructs[1].columnType = ColumnType.VarCharType;
                mcolumnStructs[2].columnName = "TimeOut";
                mcolumnStructs[2].columnType = ColumnType.Int;
                mcolumnStructs[3].columnName = "UserName";
                mcolumnStructs[3].columnType = ColumnType.VarCharType;
                mcolumnStructs[4].columnName = "UserPWD";
                mcolumnStructs[4].columnType = ColumnType.VarCharType;
                mcolumnStructs[5].columnName = "Site";
                mcolumnStructs[5].columnType = ColumnType.VarCharType;
                mcolumnStructs[6].columnName = "ActivityID";
                mcolumnStructs[6].columnType = ColumnType.VarCharType;
                mcolumnStructs[7].columnName = "User";
                mcolumnStructs[7].columnType = ColumnType.VarCharType;
                mcolumnStructs[8].columnName = "ControlSystemID";
                mcolumnStructs[8].columnType = ColumnType.VarCharType;
                mcolumnStructs[9].columnName = "Operation";
                mcolumnStructs[9].columnType = ColumnType.VarCharType;
                mcolumnStructs[10].columnName = "OperationRevision";
                mcolumnStructs[10].columnType = ColumnType.VarCharType;
                mcolumnStructs[11].columnName = "TrayMode";
                mcolumnStructs[11].columnType = ColumnType.VarCharType;
                mcolumnStructs[12].columnName = "ProcessMode";
                mcolumnStructs[12].columnType = ColumnType.VarCharType;
                mcolumnStructs[13].columnName = "ProcessSFCMode";
                mcolumnStructs[13].columnType = ColumnType.VarCharType;
                mcolumnStructs[14].columnName = "DCGroup";
                mcolumnStructs[14].columnType = ColumnType.VarCharType;
                mcolumnStructs[15].columnName = "DCGroupRevision";
                mcolumnStructs[15].columnType = ColumnType.VarCharType;
                mcolumnStructs[16].columnName = "PCTag";
                mcolumnStructs[16].columnType = ColumnType.VarCharType;
                mcolumnStructs[17].columnName = "DCDataArray";
                mcolumnStructs[17].columnType = ColumnType.VarCharType;
                mcolumnStructs[18].columnName = "DeviceType";
                mcolumnStructs[18].columnType = ColumnType.VarCharType;
                mcolumnStructs[19].columnName = "UploadEndDataFilePath";
                mcolumnStructs[19].columnType = ColumnType.VarCharType;
                mcolumnStructs[20].columnName = "UploadStepResultDataFilePath";
                mcolumnStructs[20].columnType = ColumnType.VarCharType;
                mcolumnStructs[21].columnName = "UploadSmokeAlarmPath";
                mcolumnStructs[21].columnType = ColumnType.VarCharType;

                // The table name is TableStruct.Pre_TableName followed by MesInfo.
                mTb_MesInfo = new TableStruct(TableStruct.Pre_TableName + "MesInfo", mcolumnStructs);
            }
            // The seed row stores IsControl 0 plus the current URL, timeout, user name and
            // password; other columns are left unset, so the DBNull checks below keep their field
            // defaults.
            if (!mSQLiteEngine.TableExist(Tb_MesInfo.TableName))
            {
                mSQLiteEngine.CreateTable(Tb_MesInfo);
                //插入预先存在的属性

                mSQLiteEngine.ExecuteNoQuery("insert into " + mTb_MesInfo.TableName
                  + " (IsControl,HttpURL,TimeOut,UserName,UserPWD)"
                    + "values(0,'" + SqlText(HttpURL) + "'," + TimeOut + ",'" + SqlText(UserName) + "','" + SqlText(UserPWD) + "')");


            }
            DataTable mDataTable = mSQLiteEngine.ExecuteDataTable("select * from " + mTb_MesInfo.TableName);
            // A null result or zero rows is fatal here, so a caller has to catch the exception to
            // carry on without settings.
            if (mDataTable == null || mDataTable.Rows.Count <= 0)
                throw new Exception("MesInfo表中没有参数");
            // Only the exact text 1 enables control; a null column gives an empty string and any
            // other value disables it.
            if (mDataTable.Rows[0]["IsControl"].ToString() == "1")
                IsControl = true;
            else
                IsControl = false;
            // Null columns leave the field's current value, so defaults survive a partly filled
            // row.
            if (mDataTable.Rows[0]["HttpURL"] != DBNull.Value)
                HttpURL = mDataTable.Rows[0]["HttpURL"].ToString();
            // A stored value that is not a number makes TryParse set TimeOut to 0 rather than keep
            // the default.
            if (mDataTable.Rows[0]["TimeOut"] != DBNull.Value)
                Int32.TryParse(mDataTable.Rows[0]["TimeOut"].ToString(), out TimeOut);
            if (mDataTable.Rows[0]["UserName"] != DBNull.Value)
                UserName = mDataTable.Rows[0]["UserName"].ToString();
            if (mDataTable.Rows[0]["UserPWD"] != DBNull.Value)
                UserPWD = mDataTable.Rows[0]["UserPWD"].ToString();
            if (mDataTable.Rows[0]["Site"] != DBNull.Value)
                Site = mDataTable.Rows[0]["Site"].ToString();
            if (mDataTable.Rows[0]["ActivityID"] != DBNull.Value)
                ActivityID = mDataTable.Rows[0]["ActivityID"].ToString();
            if (mDataTable.Rows[0]["User"] != DBNull.Value)
                User = mDataTable.Rows[0]["User"].ToString();
            if (mDataTable.Rows[0]["ControlSystemID"] != DBNull.Value)
                ControlSystemID = mDataTable.Rows[0]["ControlSystemID"].ToString();
            if (mDataTable.Rows[0]["Operation"] != DBNull.Value)
                Operation = mDataTable.Rows[0]["Operation"].ToString();
            if (mDataTable.Rows[0]["OperationRevision"] != DBNull.Value)
                OperationRevision = mDataTable.Rows[0]["OperationRevision"].ToString();
            if (mDataTable.Rows[0]["TrayMode"] != DBNull.Value)
                TrayMode = mDataTable.Rows[0]["TrayMode"].ToString();
            if (mDataTable.Rows[0]["ProcessMode"] != DBNull.Value)
                ProcessMode = mDataTable.Rows[0]["ProcessMode"].ToString();
            if (mDataTable.Rows[0]["ProcessSFCMode"] != DBNull.Value)
                ProcessSFCMode = mDataTable.Rows[0]["ProcessSFCMode"].ToString();
            if (mDataTable.Rows[0]["DCGroup"] != DBNull.Value)
                DCGroup = mDataTable.Rows[0]["DCGroup"].ToString();
            if (mDataTable.Rows[0]["DCGroupRevision"] != DBNull.Value)
                DCGroupRevision = mDataTable.Rows[0]["DCGroupRevision"].ToString();
            if (mDataTable.Rows[0]["PCTag"] != DBNull.Value)
                PCTag = mDataTable.Rows[0]["PCTag"].ToString();
            if (mDataTable.Rows[0]["DeviceType"] != DBNull.Value)
                DeviceType = mDataTable.Rows[0]["DeviceType"].ToString();
            if (mDataTable.Rows[0]["UploadEndDataFilePath"] != DBNull.Value)
                UploadEndDataFilePath = mDataTable.Rows[0]["UploadEndDataFilePath"].ToString();
            if (mDataTable.Rows[0]["UploadStepResultDataFilePath"] != DBNull.Value)
                UploadStepResultDataFilePath = mDataTable.Rows[0]["UploadStepResultDataFilePath"].ToString();
            if (mDataTable.Rows[0]["UploadSmokeAlarmPath"] != DBNull.Value)
                UploadSmokeAlarmPath = mDataTable.Rows[0]["UploadSmokeAlarmPath"].ToString();

        }
        ///<summary>
        ///将共享属性保存到数据库中
        ///</summary>
        public Boolean SavePara()
        {
            // mTb_MesInfo must already be built by InitPara; the table itself is created here if
            // it is missing.
            if (!mSQLiteEngine.TableExist(mTb_MesInfo.TableName))
            {
                mSQLiteEngine.CreateTable(mTb_MesInfo);
            }
            string sql = "Select * from " + mTb_MesInfo.TableName;
            DataTable mDataTable = mSQLiteEngine.ExecuteDataTable(sql);
            // IsControl goes out as 1 or 0, matching the check InitPara applies when reading.
            int controlValue = IsControl ? 1 : 0;
            // The data collection group is stored as JSON text in one column.
            String dcDataJson = JsonConvert.SerializeObject(mDCDataArray);
            // With no row, an insert fills all 22 columns; otherwise the update has no WHERE
            // clause, so every row in the table receives the same values.
            if (mDataTable == null || mDataTable.Rows.Count == 0)
            {
                sql = "Insert into " + mTb_MesInfo.TableName + " (IsControl,HttpURL,TimeOut,UserName,UserPWD,Site,ActivityID,User,ControlSystemID,Operation,OperationRevision,TrayMode,ProcessMode,ProcessSFCMode,DCGroup,DCGroupRevision,PCTag,DCDataArray,DeviceType,UploadEndDataFilePath,UploadStepResultDataFilePath,UploadSmokeAlarmPath)"
                 + "values(" + controlValue + ",'" + SqlText(HttpURL) + "'," + TimeOut + ",'" + SqlText(UserName) + "','" + SqlText(UserPWD) + "','" + SqlText(Site) + "','" + SqlText(ActivityID) + "','" + SqlText(User) + "','" + SqlText(ControlSystemID) + "','" + SqlText(Operation) + "','" + SqlText(OperationRevision) + "','" + SqlText(TrayMode) + "','" + SqlText(ProcessMode) + "','" + SqlText(ProcessSFCMode) + "','" + SqlText(DCGroup) + "','" + SqlText(DCGroupRevision) + "','" + SqlText(PCTag) + "','" + SqlText(dcDataJson) + "','" + SqlText(DeviceType) + "','" + SqlText(UploadEndDataFilePath) + "','" + SqlText(UploadStepResultDataFilePath) + "','" + SqlText(UploadSmokeAlarmPath) + "')";
            }
            else
            {
                sql = "Update " + mTb_MesInfo.TableName + " set IsControl = " + controlValue
                    + ",HttpURL = '" + SqlText(HttpURL) + "',TimeOut = " + TimeOut
                    + ",UserName = '" + SqlText(UserName) + "',UserPWD = '" + SqlText(UserPWD) + "',Site = '" + SqlText(Site)
                    + "',ActivityID = '" + SqlText(ActivityID) + "',User = '" + SqlText(User) + "',ControlSystemID = '" + SqlText(ControlSystemID)
                    + "',Operation = '" + SqlText(Operation) + "',OperationRevision = '" + SqlText(OperationRevision) + "',TrayMode = '" + SqlText(TrayMode)
                    + "',ProcessMode = '" + SqlText(ProcessMode) + "',ProcessSFCMode = '" + SqlText(ProcessSFCMode) + "',DCGroup = '" + SqlText(DCGroup) + "',DCGroupRevision = '" + SqlText(DCGroupRevision)
                    + "',PCTag = '" + SqlText(PCTag) + "',DCDataArray = '" + SqlText(dcDataJson) + "',DeviceType = '" + SqlText(DeviceType) + "',UploadEndDataFilePath = '" + SqlText(UploadEndDataFilePath) + "',UploadStepResultDataFilePath = '" + SqlText(UploadStepResultDataFilePath) + "',UploadSmokeAlarmPath = '" + SqlText(UploadSmokeAlarmPath) + "'";
            }
            // Success is reported only when the engine returns the exact string ok; any other
            // reply gives false.
            String result = mSQLiteEngine.ExecuteNoQuery(sql);
            if (result == "ok")
                return true;
            else
                return false;
        }



    }
     


    /// <summary>
    /// Plain carrier with no behaviour, marked serializable so instances can pass through .NET
    /// serialization.
    /// </summary>
    [Serializable]
    public class MesLogType
    {
        public String functionname;
        public String[] message;
        public Boolean flag;
    }

    /// <summary>
    /// Carrier for one result, with its name, data type and value all held as text.
    /// </summary>
    public class MESICResultData
    {
        public string name;
        public string dataType;
        public string value;
    }





}
