/*
 * Sets up WCS logging and reporting when constructed. The constructor loads WCS parameters and the
 * debug-print flag, creates the log directories, opens the SQLite engine and makes sure the WCS
 * log table exists. It then subscribes to the tray events, starts two background loops that drain
 * the DB and file log queues every 50 ms, and calls Start. Start runs the communication, state and
 * heartbeat threads only when control is enabled, and always initialises the per-device process
 * steps and the MES process list. Thread_State_S counts one-second ticks and sends each Kafka
 * report when the tick count is a multiple of that report's interval.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;


using LA_08_00_AdjustComm;

namespace GalraRio
{
    public partial class Remote
    {
        /// <summary>
        /// Backing field for WCSParas; the constructor fills it before Start reads IsControl.
        /// </summary>
        private WCSPara mWCSParas;

        /// <summary>
        /// PLC连接状态
        /// </summary>
        public bool ConnectState = false;

        /// <summary>
        /// 实时信息
        /// </summary>
        public List<string> RealtimeInfoList = new List<string>();

        /// <summary>
        /// WCS参数
        /// </summary>
        public WCSPara WCSParas
        {
            get => mWCSParas;
            set => mWCSParas = value;
        }
        public string SimulateGetTrayInfoResponse;
        public string SimulateProcessCompleteResponse;
        public string SimulatePinUpResponse;
        public string SimulateTrayOutResponse;

        //DB
        public static SqlitePara SqlitePara
        {
            get => mSqlitePara;
            set => mSqlitePara = value;
        }

        public static SQLiteEngine SQLiteEngine
        {
            get => mSQLiteEngine;
            set => mSQLiteEngine = value;
        }

        public static TableStruct Tb_WCSLogInfo => mTb_WCSLogInfo;
        private readonly object uploadLock = new object();
        /// <summary>
        /// Each entry is a batch of SQL statements that Log_Record_DB passes to the engine in one
        /// ExecuteNoQuery call.
        /// </summary>
        private ConcurrentQueue<string[]> mDBLogMessageQueue = new ConcurrentQueue<string[]>();
        /// <summary>
        /// File log entries; an entry's flag decides whether its messages are also appended to
        /// RealtimeInfoList.
        /// </summary>
        private ConcurrentQueue<WCSLogType> mFileLogMessageQueue = new ConcurrentQueue<WCSLogType>();
        /// <summary>
        /// Static, so it is shared by every instance; GetDebugPrint sets it from the ini file.
        /// </summary>
        private static bool mDebugPrint;
        public static string mAdjustToolType;
        public string[] NoTempCheckProcessNames = new string[2];

        /// <summary>
        /// One slot per device, sized when the field initialiser runs, so SystemCls.AllDevice must
        /// already be populated when Remote is constructed.
        /// </summary>
        public string[] WcsArr = new string[SystemCls.AllDevice.Length];
        public static List<LA_05_00_PublicPara.Model.MesProcess> MesProcesses;
        public static LogFactory.Model.PreUpdateEnum[] PreUpdateFlag;

        private static SqlitePara mSqlitePara;         //数据库参数
        private static SQLiteEngine mSQLiteEngine;       //数据库操作
        private static TableStruct mTb_WCSLogInfo;  //WCS log表

        private int mLogrecording = 0;

        public Remote()
        {
            // Static array, so each new Remote replaces the flags for every instance, with one
            // entry per device.
            PreUpdateFlag = new LogFactory.Model.PreUpdateEnum[SystemCls.AllDevice.Length];
            string str = DateTime.Now.ToString() + SystemCls.AllDevice[0].RemoteNumberString;
            mWCSParas = new WCSPara();
            mWCSParas.InitPara();
            InitSimulateResponse();
            GetDebugPrint();

            //创建数据库、log文件目录
            FileHelp.DirectoryExist(Log_Directory, true);
            FileHelp.DirectoryExist(Log_WCSLog_Directory, true);

            // Opens the engine here; InitPara opens it again only if one of the two static
            // references is still null.
            mSqlitePara = new SqlitePara(Log_WCSData_File,SqlitePWD);
            mSQLiteEngine = new SQLiteEngine(mSqlitePara);
            //初始化参数
            InitPara();

            #region 订阅机械事件
            // The handlers are attached once per constructed instance.
            SystemCls.EventForTrayOut += TrayoutEvent;
            SystemCls.EventForAskTrayInfo += AskTrayInfoEvent;
            #endregion


            //记录log线程
            new Thread(new ThreadStart(() => Log_Record_DB())) { IsBackground = true }.Start();
            new Thread(new ThreadStart(() => Log_Record_File())) { IsBackground = true }.Start();


            // Runs last, after the log table is known to exist, so the threads it starts can log
            // to it.
            this.Start();

        }
        #region 功能函数



        /// <summary>
        /// 赋值，订阅事件
        /// </summary>
        public void InitPara()
        {
         
            
            // The table definition is static and built only once per process, even if InitPara
            // runs again.
            if (mTb_WCSLogInfo == null)
            {
                ColumnStruct[] cs = new ColumnStruct[7];
                for (int i = 0; i < cs.Length; i++)
                {
                    cs[i] = new ColumnStruct();
                }
                cs[0].columnName = "time";  //时间  DATETIME
                cs[0].columnType = ColumnType.Time;
                cs[1].columnName = "logtype"; //Log类型 int
                cs[1].columnType = ColumnType.Int;
                cs[2].columnName = "site"; //工站 int
                cs[2].columnType = ColumnType.Int;
                cs[3].columnName = "location"; //链条位置 int
                cs[3].columnType = ColumnType.Int;
                cs[4].columnName = "trayid"; //Trayid
                cs[4].columnType = ColumnType.Int;
                cs[5].columnName = "cellid"; //cellid
                cs[5].columnType = ColumnType.Int;
                cs[6].columnName = "message"; //返回信息 String
                cs[6].columnType = ColumnType.Text;

                // Table name is the shared prefix plus WCSLogInfo, with time and logtype passed as
                // the key column list.
                mTb_WCSLogInfo = new TableStruct(TableStruct.Pre_TableName + "WCSLogInfo", cs, new List<string> { "time", "logtype" });
            }

            if (mSqlitePara == null || mSQLiteEngine == null)
            {
                mSqlitePara = new SqlitePara(Log_WCSData_File, SqlitePWD);
                mSQLiteEngine = new SQLiteEngine(mSqlitePara);
            }
            //判断有无表，初始化表
            if (!mSQLiteEngine.TableExist(mTb_WCSLogInfo.TableName))
            {
                mSQLiteEngine.CreateTable(mTb_WCSLogInfo);
            }

            // C# events keep every added handler, so each further InitPara call attaches
            // ParaCls_ReQuestAdjustEvent once more.
            LA_08_00_AdjustComm.ParaCls.ReQuestAdjustEvent += ParaCls_ReQuestAdjustEvent;

        }



        /// <summary>
        /// 启动WCS参数查询，启动线程
        /// </summary>
        public void Start()
        {
            // Without control mode, no communication, state-report or heartbeat thread is started.
            if (mWCSParas.IsControl)
            {
                new Thread(new ThreadStart(Thread_Communication)) { IsBackground = true }.Start();
                new Thread(new ThreadStart(Thread_State_S)) { IsBackground = true }.Start();
                new Thread(new ThreadStart(thread_BeatHeart)) { IsBackground = true }.Start();

            }
            new Thread(InitProcessStep) { IsBackground = true }.Start();
            if (LogFactory.Domain.mesProcessDAO==null) LogFactory.Domain.mesProcessDAO = new LogFactory.DAO.MesProcessDAO();
            // MES processes are static and loaded only while the list is null or empty, so an
            // empty result is retried on the next Start.
            if (MesProcesses == null || MesProcesses.Count < 1)
            {
                MesProcesses =
                    LogFactory.Domain.mesProcessDAO.GetMesProcesses();
            }
        }
        
        /// <summary>
        /// 定时上传状态（状态，产量等） 1=EAP禁用; 2=EAP串货; 3=EAP异常; 4=EAP故障; 5=PT空闲; 6=PT维修; 7=PT保养; 8=PT异常; 9=PT故障; 10=PT上料(每个TRAY入料计数);
        /// 11=PT下料(每个TRAY出料计数); 16=PT产出(PASS产出计数); 17=PT产出(FAIL产出计数); 18= PT产出(NG产出计数); 19=PT产出(OCV产出计数); 20=机械手取走空Tray(机械手清理残留空Tray计数); 22=PT级联到连线PT(PT之间转移Tray计数);
        /// 36= PT待机; 37= PT校正; 38= PT测试; 39=PT结束; 40=PT准备测试(机械手将产品放入PT夹具); 41=PT撤离(等待机械手从夹具中取出产品); 42=PT准备结束; 43=PT暂停; 44=PT继续; 45=PT停止
        /// </summary>
        private void Thread_State_S()
        {
            // Waits 10 seconds before the first report.
            Thread.Sleep(10000);

            var A_First_StateTime = SystemCls.CommonProducer.Topic_REASON_S_Time; //立即发送状态间隔时间单位秒
            var F_First_StateTime = 1800;   //产量统计时间30分钟
            var F_First_PPM_Time = SystemCls.CommonProducer.Topic_PPM_Time;    //PPM统计时间
            var ParaTime = SystemCls.CommonProducer.Topic_PARAM_Time;    //参数上传时间
            var paramSendTime = 5;  //上传产线值间隔秒数
 
           // Startup pass: each visible device reports its current state, then the lock state of
           // every channel.
           foreach(var d in SystemCls.AllDevice)
            {
                if (!d.Visible) continue;
                //开机发送当前分机状态
                LogFactory.Controller.KafkaController.SendLocationStateChange(d, true);
                //开机封锁机状态
                var cb = LogFactory.Domain.ChannelBanDAO?.SelectLastByResourceNumber(d.RemoteNumberString);
                // A device with no ban record sends no channel lock messages.
                if (cb == null) continue;
                var mask = cb.GetTotalMask();
                for (int i = 0; i < d.DeviceType.TotalBatCount; i++)
                {
                    // Bit i of the mask marks channel i+1. For example, mask 5 (binary 101) with
                    // three batteries reports channels 1 and 3 as locked and channel 2 as
                    // unlocked.
                    var locked =(mask & (1<<i))!=0;
                    LogFactory.Controller.KafkaController.SendChannelLockChange(d, i+1, locked);
                }
            }
            // sec counts ticks from 1, and a report with interval N fires at ticks N, 2N, 3N and
            // so on. For example, with an interval of 60 the report goes out at ticks 60 and 120.
            for (var sec = 1L; ; )    //每秒
            {
                try
                {
                    #region 
                    if (sec % A_First_StateTime == 0)   //第一类型状态
                    {
                        foreach (var d in SystemCls.AllDevice)
                        {
                            if (d.Visible) LogFactory.Controller.KafkaController.SendLocationStateChange(d, false);
                        }
                    }
                    // Output counts are sent every 1800 ticks and cover the last 1800 seconds, so
                    // the windows roughly line up without overlap.
                    if (sec % F_First_StateTime == 0)   
                    {

                        foreach (var device in SystemCls.AllDevice)
                        {
                            if (!device.Visible) continue;
                            DateTime windowStart = DateTime.Now.AddSeconds(0 - F_First_StateTime);
                            int[] counts = LogFactory.Domain.trayInOutDAO.GetCountByTime(windowStart, DateTime.Now,
                                device.RemoteNumberString);

                            LogFactory.Controller.KafkaController.SendOutPut(device.RemoteNumberString, counts);
                        }



                    }

                    if (sec % F_First_PPM_Time == 0)    
                    {
                        foreach (var device in SystemCls.AllDevice)
                        {
                            if (!device.Visible) continue;
                            DateTime windowStart = DateTime.Now.AddSeconds(0 - F_First_PPM_Time);
                            int[] counts = LogFactory.Domain.trayInOutDAO.GetCountByTime(windowStart, DateTime.Now,
                                device.RemoteNumberString);
                            int ppm = 0;
                            // The fourth count is sent as PPM; a null or shorter result sends 0.
                            if (counts != null && counts.Length >= 4)
                                ppm = counts[3];
                            LogFactory.Controller.KafkaController.SendPPM(device,ppm);

                        }
                    }
                    if (sec % ParaTime == 0)
                    {
                        // Parameter upload uses only the first device's ResourceId and is skipped
                        // when that id is null.
                        string resourceId = SystemCls.AllDevice[0].ResourceId;
                        if (resourceId != null)
                        {
                            var pv = LA_04_00_FlowPara.ParaCompareFun.uploadDic;
                            LogFactory.Controller.KafkaController.SendParam(resourceId, pv, DateTime.Now, "");
                        }

                    }

                    if (sec % paramSendTime == 0)
                    {
                        //设备参数发送
                        if (LA_04_00_FlowPara.ParaCompareFun.UploadList.Count > 0)
                        {
                            List<LogFactory.Controller.ParamKV> list = new List<LogFactory.Controller.ParamKV>();
                            // Drains the whole change queue into one batch, skipping null entries,
                            // and sends it once for the first device.
                            while (LA_04_00_FlowPara.ParaCompareFun.UploadList.Count > 0)
                            {
                                LA_04_00_FlowPara.ParaCompare change =
                                    LA_04_00_FlowPara.ParaCompareFun.UploadList.Dequeue();
                                if (change != null)
                                {
                                    list.Add(new LogFactory.Controller.ParamKV()
                                    {
                                        paramKey = change.paraName,
                                        balance = change.afterValue,
                                        lower = change.lowLimit,
                                        upper = change.upLimit
                                    });
                                }
                            }

                            LogFactory.Controller.KafkaController.SendVisionChange(SystemCls.AllDevice[0], list);
                        }
                    }
                    
                    

                    #endregion

                }
                catch (Exception) { }
                finally
                {
                    // The finally block runs even after an exception is swallowed, so the tick
                    // still advances and the loop never stops.
                    sec++;
                    Thread.Sleep(1000);
                }
            }

        }

        /// <summary>
        /// 初始化工艺段
        /// </summary>
        private static void InitProcessStep()
        {
            try
            {
                // Waits 2 seconds before touching the cache.
                Thread.Sleep(2000);
                string st = "_ProcessStep";
                for (int i = 0; i < SystemCls.AllDevice.Length; i++)
                {
                    Device d = SystemCls.AllDevice[i];
                    var v =LogFactory.DAO.CacheDic.GetValue(d.ListNumber + st);
                    // Writes the default "13" only when a device's step key is missing or blank;
                    // existing values are kept.
                    if (v== null || string.IsNullOrWhiteSpace(v.ToString()))
                    {
                        LogFactory.DAO.CacheDic.AddOrUpdate(d.ListNumber + st, "13");
                    }

                }
            }
            catch (Exception) { }

        }




        /// <summary>
        ///  //记录WCSLog信息（DB）
        /// </summary>
        public void Log_Record_DB()
        {
               while (true)
            {
                try
                {
                    // continue inside try still runs finally, so an empty queue sleeps 50 ms
                    // instead of spinning.
                    if (mDBLogMessageQueue.IsEmpty) continue;
                    if (mDBLogMessageQueue.TryDequeue(out string[] sqls))
                    {
                        // Dequeues at most one batch per 50 ms cycle; a failing batch is dropped
                        // because the exception is swallowed after it has left the queue.
                        mSQLiteEngine.ExecuteNoQuery(sqls,0);
                    }
                 
                }
                catch (Exception)
                {
                }
                finally
                {
                    Thread.Sleep(50);
                }
            }
        }


        /// <summary>
        ///  //记录WCSLog信息（Log文件）
        /// </summary>
        public void Log_Record_File()
        {

            // Makes sure the directories exist again, since this thread can start before or after
            // the constructor's own check.
            FileHelp.DirectoryExist(Log_Directory, true);
            FileHelp.DirectoryExist(Log_WCSLog_Directory, true);
            while (true)
            {
                try
                {
                    // As in the DB loop, continue still reaches finally, so the 50 ms sleep
                    // applies.
                    if (mFileLogMessageQueue.IsEmpty) continue;
                    if (mFileLogMessageQueue.TryDequeue(out WCSLogType logstr))
                    {
                        if (logstr.flag)
                        {
                            // RealtimeInfoList only grows here; nothing in this loop removes
                            // entries.
                            this.RealtimeInfoList.AddRange(logstr.message);
                        }

                        // Logs go into one subdirectory per function name and one file per day,
                        // named [yyyy-MM-dd].log from the date at the time of writing.
                        string dir = Log_WCSLog_Directory + "\\" + logstr.functionname;
                        FileHelp.DirectoryExist(dir, true);
                        string filename = dir + "\\[" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "].log";
                        FileHelp.WriteCSV(filename, logstr.message, System.IO.FileMode.Append);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// 打印输出信息，不对log数据库进行记录
        /// </summary>
        private void GetDebugPrint()
        {
            // An empty value means the key is missing; it then defaults to true and writes "True"
            // back, so the key exists on later runs.
            string str = FileHelp.ReadIniFile("Dispatch", "DebugPrint", WCSPara.mSetFile);
            if (str == "")
            {
                mDebugPrint = true;
                FileHelp.WriteIniFile("Dispatch", "DebugPrint", "True", WCSPara.mSetFile);
            }
            else
            {
                // Only FALSE in any letter case turns printing off; any other text, such as "no",
                // leaves it on.
                if (str.ToUpper() == "FALSE")
                {
                    mDebugPrint = false;
                }
                else
                {
                    mDebugPrint = true;
                }
            }
        }
        #endregion
    }
}
