/*
 * Keeps a shared view of the SQL Server link and records tray assignments taken from a JSON reply.
 * Init loads the database settings once and then, like Start, launches a background loop that
 * re-tests the connection every five seconds and updates the Connected flag. UpdateTrayInfo
 * unpacks containers and their materials into arrays owned by the caller and turns each real
 * battery into upserts against a main table and a backup table. It sends them in one call, then
 * reads back each tray's login time. Errors and notices go through Log_Record, which appends to a
 * daily file and can also queue a line on RealtimeInfoList for display.
 */
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace GalraRio
{
    public class CommWithDataBase
    {
        public readonly static string mSetFile = SystemCls.SettingDirectory + @"\setting.ini";
        public readonly static string mDBSetFile = SystemCls.Setting_DataBase_File;

        /// <summary>
        /// Written only by the probe thread; when SqlMode is not 1 it keeps whatever value it last
        /// had, which is false at start.
        /// </summary>
        private static bool mConnected = false;
        private static DataBasePara mDataBasePara;

        /// <summary>
        /// Display queue shared between threads; every writer in this class locks the list object
        /// itself before adding, so readers elsewhere need the same lock.
        /// </summary>
        public static List<string> RealtimeInfoList = new List<string>();

        public static string AutoAdjustFlag;

        /// <summary>
        /// Each real battery is upserted into both this table and the backup table with identical
        /// values.
        /// </summary>
        private readonly static string TableName = "BatInfoN";
        private readonly static string TableName_Backup = "BatInfoN_BackUp";

        public static bool Connected
        {
            get { return mConnected; }
        }

        public static DataBasePara DataBasePara
        {
            get { return CommWithDataBase.mDataBasePara; }
            set { CommWithDataBase.mDataBasePara = value; }
        }

        /// <summary>
        /// Creates and loads the database settings on first use, then starts the probe thread; each
        /// call to Init or Start adds one more endless background thread.
        /// </summary>
        public static void Init()
        {
            if (mDataBasePara == null)
            {
                mDataBasePara = new DataBasePara();
                mDataBasePara.InitPara();
            }
            Thread mThread = new Thread(Thread_DataBaseConnect);
            mThread.IsBackground = true;
            mThread.Start();

        }

        /// <summary>
        /// Starts another probe loop without loading settings; if Init has not run, mDataBasePara
        /// is null, each pass throws inside the try, and a connection failure is queued every five
        /// seconds.
        /// </summary>
        public static void Start()
        {
            Thread mThread = new Thread(Thread_DataBaseConnect);
            mThread.IsBackground = true;
            mThread.Start();

        }


        /// <summary>
        /// Endless probe: each pass tests the link only when SqlMode is 1, turns any exception into
        /// Connected false plus a queued message, and sleeps five seconds in finally so repeated
        /// failures do not spin.
        /// </summary>
        private static void Thread_DataBaseConnect()
        {
            do
            {
                try
                {
                    if (mDataBasePara.SqlMode == 1)
                    {
                        mConnected = mDataBasePara.SQLServerEngine.ConnectTest();
                    }
                }
                catch (Exception ex)
                {
                    mConnected = false;
                    lock (RealtimeInfoList)
                        RealtimeInfoList.Add("数据库连接失败[" + ex.Message + "];" + DateTime.Now.ToString());
                }
                finally
                {
                    Thread.Sleep(5000);
                }
            } while (true);

        }

        /// <summary>
        /// Escapes text for a single-quoted SQL literal by doubling quotes, so O'Neil becomes
        /// O''Neil; null becomes an empty literal.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 保存log信息
        /// </summary>
        /// <param name="Message">log信息</param>
        /// <param name="flag">是否向界面显示log信息</param>
        public static void Log_Record(String Message, Boolean flag)
        {
            // Showing the message on screen is optional, but the file line is written on every
            // call.
            if (flag)
                lock (RealtimeInfoList)
                    RealtimeInfoList.Add(Message + ";" + DateTime.Now.ToString());
            // The log path is StartupPath\log\database\yyyyMMdd.log, one file per day, opened in
            // append mode and closed after each line; each folder level is passed to
            // FileHelp.DirectoryExist, parent first.
            String tPath = System.Windows.Forms.Application.StartupPath + "\\log\\";
            FileHelp.DirectoryExist(tPath, true);
            tPath += "database\\";
            FileHelp.DirectoryExist(tPath, true);
            using (StreamWriter sw = new StreamWriter(tPath + DateTime.Now.Date.ToString("yyyyMMdd") + ".log", true))
            {
                sw.WriteLine(DateTime.Now.ToString() + " " + Message);
            }
        }

        /// <summary>
        /// 更新界面显示的托盘数据
        /// </summary>
        public static void UpdateTrayInfo(JObject mObj,Device mDevice,ref String mFlowName,ref String mLotNoString,ref String[] mTrayIDArr,ref String[] mBatCode,ref byte[] mBatPara,ref String[] mLoginTimeArr,ref String[] mTrayType)
        {
            // Collects the upserts so they reach the database in a single ExecuteNoQuery call
            // after all containers are parsed; if parsing throws first, nothing is written.
            List<string> sql = new List<string>();
            try
            {
                // One timestamp for the whole call, so every row written here carries the same
                // LoginTime.
                DateTime mLoginTime = DateTime.Now;           
               // Any other status leaves all ref arguments untouched and logs nothing; a missing
               // statusCode key throws and is logged by the outer catch.
               if (mObj["statusCode"].ToString() == "0")
                {                    
                    JArray containers = JsonConvert.DeserializeObject<JArray>(mObj["containers"].ToString().Replace("\r\n", ""));
                    // The caller's battery arrays are replaced, not filled: every channel starts
                    // at 1 and only a non-fake material sets it to 0; codes start as null.
                    mBatPara = new byte[mDevice.DeviceType.ChannelCount];
                    for (int i = 0; i < mDevice.DeviceType.ChannelCount; i++)
                    {
                        mBatPara[i] = 1;
                    }
                    mBatCode = new string[mDevice.DeviceType.ChannelCount];
                    // Channels are flattened tray by tray; with 24 channels and 2 trays each tray
                    // has 12, and tier 2 channel 3 lands at (2-1)*12+(3-1) = 14.
                    int channelsPerTray = mDevice.DeviceType.ChannelCount / mDevice.DeviceType.TrayCount;
                    if (containers.Count >= 1)
                    {
                        mFlowName = containers[0]["processName"].ToString();     
                        // These three arrays are sized by container count but indexed by tier, so
                        // tiers must run from 1 to containers.Count or the write throws into the
                        // outer catch.
                        mTrayIDArr = new string[containers.Count];                      
                        mLoginTimeArr = new string[containers.Count];
                        mTrayType = new string[containers.Count];
                        int trayIndex = 0;
                        for (int j = 0; j < containers.Count; j++)
                        {
                            // A tier that does not parse leaves trayIndex at 0, which becomes index -1
                            // and throws into the outer catch.
                            int.TryParse(containers[j]["tier"].ToString(), out trayIndex);
                            trayIndex = trayIndex - 1;                            
                            mTrayIDArr[trayIndex] = containers[j]["containerCode"].ToString();
                            mTrayType[trayIndex] = containers[j]["containerType"].ToString();
                            JArray materials = JsonConvert.DeserializeObject<JArray>(containers[j]["materials"].ToString().Replace("\r\n", ""));
                            for (int k = 0; k < materials.Count; k++)
                            {
                                // Channel numbers in the reply are 1-based; batterypos stores them
                                // back as 1-based.
                                int channel = int.Parse(materials[k]["channel"].ToString()) - 1;
                                mBatCode[trayIndex * channelsPerTray + channel] = materials[k]["skuCode"].ToString();
                                // Only the first skuCategory seen fills an empty lot string; a
                                // non-empty value supplied by the caller is kept.
                                if (mLotNoString == "")
                                    mLotNoString = materials[k]["skuCategory"].ToString();
                                // Fake positions still get their code in mBatCode but stay at 1
                                // and produce no SQL.
                                if (materials[k]["isFake"].ToString().ToLower() == "false")
                                {
                                    mBatPara[trayIndex * channelsPerTray + channel] = 0;
                                    // Upsert keyed by BatCode: an existing battery gets its tray,
                                    // device number, flow, time, lot and position overwritten;
                                    // otherwise a new row is inserted.
                                    sql.Add("if exists(select * from " + TableName + " where BatCode = '" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "') Update " + TableName + " set devicecode = '" + SqlText(mTrayIDArr[trayIndex]) + "',devaddr = '" + mDevice.ListNumber + "',flowname = '" + SqlText(mFlowName) + "',LoginTime = '" + mLoginTime.ToString() + "',lotid = '" + SqlText(mLotNoString) + "',batterypos = " + (channel + 1).ToString() + " where BatCode = '" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "' else Insert into " + TableName + "(batcode,logintime,devicecode,devaddr,flowname,lotid,batterypos) values ('" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "','" + mLoginTime.ToString() + "','" + SqlText(mTrayIDArr[trayIndex]) + "','" + mDevice.ListNumber + "','" + SqlText(mFlowName) + "','" + SqlText(mLotNoString) + "'," + (channel + 1).ToString() + ")");
                                    // Same statement against the backup table.
                                    sql.Add("if exists(select * from " + TableName_Backup + " where BatCode = '" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "') Update " + TableName_Backup + " set devicecode = '" + SqlText(mTrayIDArr[trayIndex]) + "',devaddr = '" + mDevice.ListNumber + "',flowname = '" + SqlText(mFlowName) + "',LoginTime = '" + mLoginTime.ToString() + "',lotid = '" + SqlText(mLotNoString) + "',batterypos = " + (channel + 1).ToString() + " where BatCode = '" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "' else Insert into " + TableName_Backup + "(batcode,logintime,devicecode,devaddr,flowname,lotid,batterypos) values ('" + SqlText(mBatCode[trayIndex * channelsPerTray + channel]) + "','" + mLoginTime.ToString() + "','" + SqlText(mTrayIDArr[trayIndex]) + "','" + mDevice.ListNumber + "','" + SqlText(mFlowName) + "','" + SqlText(mLotNoString) + "'," + (channel + 1).ToString() + ")");
                                }
                            }
                        }                       
                    }
                    else 
                    {
                        // With no containers the battery arrays are still reset, but tray IDs,
                        // types and login times keep the caller's values.
                        string para = "[DataBase]:读取库位[" + mDevice.ListNumber + "]组盘信息:返回值中无托盘信息";
                        Log_Record(para, true);
                    }
                    // Login times are read back only when at least one real battery was written.
                    if (sql.Count > 0)
                    {
                        mDataBasePara.SQLServerEngine.ExecuteNoQuery(sql.ToArray());
                        try
                        {                            
                            // Reads LoginTime by tray code; a tray with no matching row keeps a
                            // null entry, and a failure here is logged after the batch above has
                            // already run.
                            for (int i = 0; i < mTrayIDArr.Length; i++)
                            {
                                object o = mDataBasePara.SQLServerEngine.ExecuteScalar("select LoginTime from " + TableName + " where devicecode ='" + SqlText(mTrayIDArr[i]) + "'");
                                if (o != null)
                                {
                                    mLoginTimeArr[i] = o.ToString();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Log_Record(ex.Message, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log_Record(ex.Message, true);
            }

        }       
    }
}
