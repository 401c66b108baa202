/*
 * Wraps the MES web services used by the cell test station. Each MES_ method builds a typed SOAP
 * request from MESParas and the caller's arguments, sends it, and turns the reply into a result
 * whose Message has the form "code_message". Most methods retry up to SendMaxTime times. Every
 * call also records a timed text trace and, for most calls, SQL insert statements. These go onto
 * two concurrent queues that the two background threads started by the constructor write to daily
 * log files and to a SQLite table. The SQLite settings, engine and table definition are static, so
 * all instances share one database. The HttpGet, HttpPost and HTTP_XML helpers give raw HTTP
 * access and are the only code that updates ConnectState.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.Linq;
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;
using GalraRio.MiDGChargeService;
using GalraRio.MiBatchStartAndGetParameterService;
using GalraRio.CellTestIntegrationService;
using GalraRio.CtiGetProcessFilePathAndStepByTrayIdServiceService;
using GalraRio.SfcStartService;
using GalraRio.PostICResultExService;
using CATL.MES.CellTest;
using Model = LA_05_00_PublicPara.Model;
using GalraRio.CompleteProcessLotService;
using LogFactory;

namespace GalraRio
{
    /// <summary>
    /// An instance owns the two log queues and the threads that drain them. Other code reaches a
    /// shared instance through MESCommunication.mCommWithMes, which MES_GetCellListByTrayId itself
    /// reads for the tray mode.
    /// </summary>
    public class CommWithMES
    {
        /// <summary>
        /// The constructor and the file-log thread create this directory, but every MES trace file
        /// is written under Log_MESLog_Directory instead.
        /// </summary>
        public static readonly string Log_Directory = Application.StartupPath + "\\Log";
        public static readonly string Log_MESLog_Directory = "D:\\Meslog";
        /// <summary>
        /// The SQLite log database sits inside Log_MESLog_Directory. That directory must exist
        /// before the engine is built, which is why the constructor creates it first.
        /// </summary>
        public static readonly string Log_MESData_File = Log_MESLog_Directory + "\\MesLog.db";
        public static readonly string SqlitePWD = "<sqlite-password>";
        /// <summary>
        /// Upper bound on attempts in the retry loops. The test times++ &lt; 3 passes with times at
        /// 0, 1 and 2, so a call is made at most three times. The loop stops earlier as soon as a
        /// non-null response arrives.
        /// </summary>
        private const int SendMaxTime = 3;

        /// <summary>
        /// Per-instance MES settings: base URL, credentials, timeout and tray mode. The constructor
        /// fills them through InitPara before any call can use them.
        /// </summary>
        private MESPara mMESParas;
        public MESPara MESParas
        {
            get { return mMESParas; }
            set { mMESParas = value; }
        }
        /// <summary>
        /// Static, so every instance writes through the same SQLite settings. The most recently
        /// constructed instance replaces them.
        /// </summary>
        private static SqlitePara mSqlitePara;
        public static SqlitePara SqlitePara
        {
            get { return CommWithMES.mSqlitePara; }
            set { CommWithMES.mSqlitePara = value; }
        }
        /// <summary>
        /// Static engine used by Log_Record_DB for every queued batch. It is rebuilt by InitPara if
        /// it was cleared.
        /// </summary>
        private static SQLiteEngine mSQLiteEngine;
        public static SQLiteEngine SQLiteEngine
        {
            get { return CommWithMES.mSQLiteEngine; }
            set { CommWithMES.mSQLiteEngine = value; }
        }
        /// <summary>
        /// Read-only table definition built once by InitPara. Every queued insert statement takes
        /// its table name from it, so it must exist before any MES_ method runs.
        /// </summary>
        private static TableStruct mTb_MesLogInfo;
        public static TableStruct Tb_MesLogInfo
        {
            get { return mTb_MesLogInfo; }
        }
        private List<string> mSendedList = new List<string>();
        private ConcurrentQueue<string> mConcurrentSendQueue = new ConcurrentQueue<string>();
        private ConcurrentQueue<string> mConcurrentReceiveQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Each entry holds all SQL statements from one MES call, in the order they were built.
        /// Log_Record_DB executes the whole entry in one ExecuteNoQuery call.
        /// </summary>
        private ConcurrentQueue<string[]> mDBLogMessageQueue = new ConcurrentQueue<string[]>();
        /// <summary>
        /// Each entry is one call's text trace plus the function name that picks its log folder.
        /// When flag is set, the lines are also copied into RealtimeInfoList.
        /// </summary>
        private ConcurrentQueue<MesLogType> mFileLogMessageQueue = new ConcurrentQueue<MesLogType>();
        /// <summary>
        /// Filled only by the file-log thread. Nothing in this class removes entries, so it keeps
        /// growing until other code clears it.
        /// </summary>
        public List<string> RealtimeInfoList = new List<string>();

        /// <summary>
        /// Set to true after a successful HTTP exchange and false after a failed one, by the three
        /// HTTP helpers only. The SOAP-based MES_ methods never change it.
        /// </summary>
        public bool ConnectState = false;

        /// <summary>
        /// Canned replies prepared by InitSimulateResponse. Of these fields, only
        /// SimulateDGChargeResponse and SimulateBatchStartAndGetParameterResponse are read by the
        /// methods here.
        /// </summary>
        public CellTestIntegrationService.getCellListByTrayIdResponse SimulateCellListResponse;
        public CellTestIntegrationService.getProcessFilePathByTrayIdResponse SimulateProcessFilePathResponse;
        public MiDGChargeService.miDGChargeMethodResponse SimulateDGChargeResponse;
        public MiBatchStartAndGetParameterService.miBatchStartAndGetParameterResponse SimulateBatchStartAndGetParameterResponse;
        public CellTestIntegrationService.getChannelStatusResponse SimulateChannelStatusResponse;
        public SfcStartService.StartSfcResponse[] SimulateStartResponse;
        public PostICResultExService.mipostICResultExResponse SimulatePostICResultResponse;
        public CompleteProcessLotService.ctiCompleteProcessLotForEachResponse SimulateCompleteProcessLotResponse;



        public CommWithMES()
        {
            // InitPara on the parameter object must run first, because the directory and SQLite
            // setup that follow expect a configured instance.
            mMESParas = new MESPara();
            mMESParas.InitPara();
            FileHelp.DirectoryExist(Log_Directory);
            FileHelp.DirectoryExist(Log_MESLog_Directory);
            // The engine is built after both directories exist, so the database file can be
            // created inside Log_MESLog_Directory.
            mSqlitePara = new SqlitePara(Log_MESData_File, SqlitePWD);
            mSQLiteEngine = new SQLiteEngine(mSqlitePara);
            // Runs before the worker threads start, so the table exists and mTb_MesLogInfo is set
            // by the time the first batch is executed.
            InitPara();
            InitSimulateResponse();
            // Both loops run forever. IsBackground lets the process exit without stopping them
            // explicitly.
            new Thread(() => Log_Record_DB()) { IsBackground = true }.Start();
            new Thread(() => Log_Record_File()) { IsBackground = true }.Start();
        }

        public void StartThread()
        {
            if (mMESParas.IsControl)
            {
            }
        }

        /// <summary>
        /// Builds the log table definition once, makes sure a SQLite engine exists, and creates the
        /// table when the database lacks it. Repeated calls are harmless, because each step is
        /// skipped when its result is already there.
        /// </summary>
        public void InitPara()
        {
            #region Table MesLog
            // The definition is static, so only the first instance in the process builds it; later
            // instances reuse the same object.
            if (mTb_MesLogInfo == null)
            {
                // Seven columns: time as DateTime, message as MEMO so whole JSON payloads fit, and
                // the rest as TEXT. Each MES_ method fills only the columns that suit its call,
                // for example cellid for per-cell calls and location plus trayid for tray calls.
                ColumnStruct[] columns = new ColumnStruct[7];
                for (int i = 0; i < columns.Length; i++)
                {
                    columns[i] = new ColumnStruct();
                }
                columns[0].columnName = "time";
                columns[0].columnType = ColumnType.DateTime;
                columns[1].columnName = "logtype";
                columns[1].columnType = ColumnType.TEXT;
                columns[2].columnName = "site";
                columns[2].columnType = ColumnType.TEXT;
                columns[3].columnName = "location";
                columns[3].columnType = ColumnType.TEXT;
                columns[4].columnName = "trayid";
                columns[4].columnType = ColumnType.TEXT;
                columns[5].columnName = "cellid";
                columns[5].columnType = ColumnType.TEXT;
                columns[6].columnName = "message";
                columns[6].columnType = ColumnType.MEMO;

                // Indexes time and logtype, the two columns every insert fills, so rows can be
                // found by moment and by call kind such as "getChannelStatus_Send".
                List<string> index = new List<string>() { "time", "logtype" };
                mTb_MesLogInfo = new TableStruct(TableStruct.Pre_TableName + "MesLogInfo", columns, index);
            }
            // Rebuilds the engine if the static settings or engine were cleared after
            // construction, so the table check below always has an engine to use.
            if (mSqlitePara == null || mSQLiteEngine == null)
            {
                mSqlitePara = new SqlitePara(Log_MESData_File, SqlitePWD);
                mSQLiteEngine = new SQLiteEngine(mSqlitePara);
            }
            // The table is created only when missing. An existing table keeps its rows and its old
            // column layout even if the column list above changes.
            if (!mSQLiteEngine.TableExist(mTb_MesLogInfo.TableName))
            {
                mSQLiteEngine.CreateTable(mTb_MesLogInfo);
            }

            #endregion
        }
        #region 日志记录函数
        /// <summary>
        /// Polls the DB queue and executes one batch per cycle. The continue inside try still runs
        /// the finally block, so every cycle sleeps 50 ms. That caps throughput at about 20 batches
        /// per second plus execution time.
        /// </summary>
        public void Log_Record_DB()
        {
            while (true)
            {
                try
                {
                    if (mDBLogMessageQueue.IsEmpty)
                        continue;
                    string[] sql;
                    if (mDBLogMessageQueue.TryDequeue(out sql))
                    {
                        // Any exception here is swallowed and the dequeued batch is dropped
                        // without a retry. A failing statement therefore loses the whole call's
                        // rows.
                        mSQLiteEngine.ExecuteNoQuery(sql);
                    }
                }
                catch (Exception ex) { }
                finally
                {
                    Thread.Sleep(50);
                }
            }
        }

        /// <summary>
        /// Drains the file-log queue one entry per 50 ms cycle. Each entry is written to a
        /// per-function, per-day file, and flagged entries are also copied to RealtimeInfoList.
        /// </summary>
        public void Log_Record_File()
        {
            FileHelp.DirectoryExist(Log_Directory);
            FileHelp.DirectoryExist(Log_MESLog_Directory);
            while (true)
            {
                try
                {
                    if (mFileLogMessageQueue.IsEmpty)
                        continue;
                    MesLogType log;
                    if (mFileLogMessageQueue.TryDequeue(out log))
                    {
                        // Every MES_ method here enqueues with flag set to true, so each trace
                        // line is also mirrored into RealtimeInfoList.
                        if (log.flag)
                        {
                            RealtimeInfoList.AddRange(log.message);
                        }
                        // The folder is named after the MES function. For example, a
                        // getChannelStatus trace goes to
                        // Log_MESLog_Directory\getChannelStatus\[yyyy-MM-dd].log, using the
                        // current date, so each function gets one file per day.
                        string dir = Log_MESLog_Directory + "\\" + log.functionname;
                        FileHelp.DirectoryExist(dir);
                        string path = dir + "\\[" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "].log";
                        // Appends, so traces from all calls of one function on one day accumulate
                        // in order of dequeueing.
                        FileHelp.WriteCSV(path, log.message, FileMode.Append);
                    }
                }
                catch (Exception ex) { }
                finally
                {
                    Thread.Sleep(50);
                }
            }
        }
        #endregion
        #region Http Soap
        /// <summary>
        /// Sends a GET to HttpURL + serviceName + "/" + funcName. HttpURL must therefore end with a
        /// separator: with serviceName "svc" and funcName "f", the path ends in "svc/f". It returns
        /// the body as UTF-8 text, or an empty string on any failure.
        /// </summary>
        public string HttpGet(string serviceName, string funcName, string dataStr)
        {
            string URL = mMESParas.HttpURL + serviceName + "/" + funcName;
            string receiveString = string.Empty;
            try
            {
                // The query part is added only when dataStr is not the empty string. With "a=1"
                // the request ends in "svc/f?a=1", and with "" no "?" is added.
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(URL + (dataStr == "" ? "" : "?") + dataStr);
                httpWebRequest.Method = "GET";
                httpWebRequest.ContentType = "text/html;charset=UTF-8";
                // A 1000 ms timeout. Any exception, including a timeout or an HTTP error status,
                // yields an empty string with ConnectState false. An empty reply body therefore
                // differs from a failure only through ConnectState.
                httpWebRequest.Timeout = 1000;
                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                    {
                        receiveString = streamReader.ReadToEnd();
                    }
                }
                ConnectState = true;
            }
            catch (Exception)
            {
                ConnectState = false;
            }
            return receiveString;
        }

        /// <summary>
        /// Posts dataStr as JSON to the same URL scheme as HttpGet, with a 10 second timeout and
        /// the fixed credential built below instead of MESParas. It returns the response text, or
        /// an empty string with ConnectState false on any failure.
        /// </summary>
        public string HttpPost(string serviceName, string funcName, string dataStr)
        {
            string URL = mMESParas.HttpURL + serviceName + "/" + funcName;
            string receiveString = string.Empty;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(URL);
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 10000;
                httpWebRequest.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count, not the character count. StreamWriter
                // over a stream writes UTF-8 without a byte-order mark, so the bytes sent match. A
                // body containing "é" counts that character as 2 bytes.
                httpWebRequest.ContentLength = Encoding.UTF8.GetByteCount(dataStr);

                NetworkCredential myNetworkCredential = new NetworkCredential("<user-name>", "<password>");
                httpWebRequest.Credentials = myNetworkCredential;

                using (Stream newStream = httpWebRequest.GetRequestStream())
                {
                    using (StreamWriter streamWriter = new StreamWriter(newStream))
                    {
                        streamWriter.Write(dataStr);
                    }
                }
                HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse();

                using (Stream stream = response.GetResponseStream())
                {
                    using (StreamReader streamReader = new StreamReader(stream))
                    {
                        receiveString = streamReader.ReadToEnd();
                    }
                }
                ConnectState = true;
            }
            catch (Exception)
            {
                ConnectState = false;
            }
            return receiveString;

        }
        /// <summary>
        /// Posts bytes the caller has already encoded as an XML document. It uses the configured
        /// credentials with PreAuthenticate and the configured timeout, and returns the response
        /// text or an empty string.
        /// </summary>
        public string HTTP_XML(string serviceName, string funcName, byte[] sendbyte)
        {
            string URL = mMESParas.HttpURL + serviceName + "/" + funcName;
            string receiveString = string.Empty;
            try
            {
                string userName = mMESParas.UserName;
                string passWord = mMESParas.UserPWD;
                NetworkCredential networkCredential = new NetworkCredential(userName, passWord);
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(URL);
                request.Credentials = networkCredential;
                request.PreAuthenticate = true;
                request.Method = "POST";
                request.Timeout = mMESParas.TimeOut;
                request.ContentLength = sendbyte.Length;
                request.ContentType = "text/xml;charset=UTF-8";
                request.Headers.Add("content", "text/xml;charset=UTF-8");

                // A failure while writing the body returns at once with an empty string and
                // ConnectState false. Failures while reading the response fall through to the
                // outer catch, which gives the same result.
                try
                {
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(sendbyte, 0, sendbyte.Length);
                    }
                }
                catch (Exception)
                {
                    ConnectState = false;
                    return receiveString;
                }
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (StreamReader responseStream = new StreamReader(response.GetResponseStream()))
                {
                    receiveString = responseStream.ReadToEnd();
                }
                ConnectState = true;
            }
            catch (Exception)
            {
                ConnectState = false;
            }
            return receiveString;
        }
        #endregion
        #region MES SoapApi
        #region CellList
        /// <summary>
        /// Asks MES for the cell (SFC) list of a tray. On code 0 it returns success with the list
        /// in Data. It logs Send, Receive and, on a non-zero code, ReceiveError rows to SQLite,
        /// plus a text trace.
        /// </summary>
        public ResultMsg<string[]> MES_GetCellListByTrayId(string site, string traycode, string resource)
        {
            ResultMsg<string[]> returnmsg = new ResultMsg<string[]>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            // Only the service path is appended to HttpURL. The SOAP proxy selects the operation
            // itself, unlike the HTTP helpers that append funcName.
            string serviceName = "atlmeswebservice/CellTestIntegrationServiceService";
            string funcName = "getCellListByTrayId";

            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            CellTestIntegrationServiceService cellListService = new CellTestIntegrationServiceService();
            cellListService.Url = mMESParas.HttpURL + serviceName;
            cellListService.Credentials = myNetworkCredential;
            cellListService.PreAuthenticate = true;
            cellListService.Timeout = mMESParas.TimeOut;
            getCellListByTrayId cellList = new getCellListByTrayId();
            cellList.CellListRequest = new CellTestIntegrationService.cellListRequest();
            cellList.CellListRequest.site = site;
            cellList.CellListRequest.processLot = traycode;
            // Only the exact text "ROW-FIRST" selects row-first order; any other value, including
            // null, means column-first. The setting comes from the shared
            // MESCommunication.mCommWithMes instance, not from this instance's MESParas.
            if (MESCommunication.mCommWithMes.MESParas.TrayMode == "ROW-FIRST")
            {
                cellList.CellListRequest.mode = CellTestIntegrationService.ModeTrayMatrix.ROWFIRST;
            }
            else
            {
                cellList.CellListRequest.mode = CellTestIntegrationService.ModeTrayMatrix.COLUMNFIRST;
            }
            // This JSON is used only for the logs; the SOAP proxy serializes the request on its
            // own.
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(cellList);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The Send row leaves cellid unset. Its time is the start timestamp, so it sorts
            // before the matching Receive row.
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + resource + "','" + traycode + "','" + SendString + "')");
            #region 发送
            CellTestIntegrationService.getCellListByTrayIdResponse recvResponse = null;

            int times = 0;
            // A new attempt happens only after an exception. Message keeps the latest exception
            // text, and a reply with a result later replaces it with "code_message".
            while (times++ < SendMaxTime && recvResponse == null)
            {
                try
                {
                    recvResponse = cellListService.getCellListByTrayId(cellList);
                }
                catch (Exception ex)
                {

                    recvResponse = null;
                    returnmsg.Message = ex.Message;
                }
            }
            #endregion
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                // If all attempts failed, ReceiveString stays empty, and the Receive row is still
                // written with an empty message.
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + resource + "','" + traycode + "','" + ReceiveString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[设备资源：]" + resource);
            writeMessages.Add("[传入参数：]" + SendString);
            if (recvResponse != null)
            {
                // A reply without a result leaves IsSuccess false and Data null. Message then
                // holds the last exception text or stays null.
                if (recvResponse.@return != null)
                {
                    int code = recvResponse.@return.code;
                    string message = recvResponse.@return.message;
                    string[] sfcList = recvResponse.@return.sfcList;
                    // On code 0 each SFC is logged with a 1-based number. For sfcList {"A","B"}
                    // the trace gains "[sfcList1：]A" and "[sfcList2：]B". A null list writes no
                    // such lines.
                    if (recvResponse.@return.code == 0)
                    {
                        writeMessages.Add("[返回参数：]getCellListByTrayIdResponse");
                        writeMessages.Add("    [code：]" + code);
                        writeMessages.Add("    [message：]null");
                        for (int i = 0; sfcList != null && i < sfcList.Length; i++)
                        {
                            writeMessages.Add("    [sfcList" + (i + 1).ToString() + "：]" + sfcList[i]);
                        }
                        returnmsg.IsSuccess = true;
                    }
                    else
                    {
                        // A non-zero code adds a third SQL row of type ReceiveError that carries
                        // only the MES message text.
                        writeMessages.Add("[返回参数：]getCellListByTrayIdResponse");
                        writeMessages.Add("    [code：]" + code);
                        writeMessages.Add("    [message：]" + message);
                        writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                            "(time,logtype,site,location,trayid,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + resource + "','" + traycode + "','" + message + "')");
                    }
                    // Message and Data are set whatever the code. A code of 0 with a null message
                    // gives "0_", and a failed reply can still carry a partial sfcList.
                    returnmsg.Message = code + "_" + message;
                    returnmsg.Data = sfcList;
                }
            }
            // The batch is queued only after all rows are built, so Send, Receive and ReceiveError
            // stay together and in that order in the database.
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        #region ProcessFilePath
        /// <summary>
        /// Asks for the process file path of a tray through the CellTestIntegration service and
        /// returns it in Data. This variant writes only the text trace and no SQLite rows.
        /// </summary>
        public ResultMsg<string> MES_GetProcessFilePathByTrayId_HC(string site, string processName, string operationRevision, string resource, string traycode)
        {
            ResultMsg<string> returnmsg = new ResultMsg<string>();
            List<string> writeMessages = new List<string>();

            string serviceName = "atlmeswebservice/CellTestIntegrationServiceService";
            string funcName = "getProcessFilePathByTrayId";

            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            CellTestIntegrationServiceService processService = new CellTestIntegrationServiceService();
            processService.Url = mMESParas.HttpURL + serviceName;
            processService.Credentials = myNetworkCredential;
            processService.PreAuthenticate = true;
            processService.Timeout = mMESParas.TimeOut;
            getProcessFilePathByTrayId processFilePath = new getProcessFilePathByTrayId();
            processFilePath.ProcessFilePathRequest = new CellTestIntegrationService.processFilePathRequest();
            processFilePath.ProcessFilePathRequest.site = site;
            processFilePath.ProcessFilePathRequest.processLot = traycode;
            // The first configured process whose Name matches exactly supplies operation and mode;
            // later duplicates are ignored. If none matches, the method returns before any request
            // or log entry is made.
            Model.MesProcess process = Remote.MesProcesses.FirstOrDefault(o => o.Name == processName);
            if (process != null)
            {
                processFilePath.ProcessFilePathRequest.operation = process.Operation;
                processFilePath.ProcessFilePathRequest.mode = process.Mode;
            }
            else
            {
                returnmsg.IsSuccess = false;
                returnmsg.Message = "无法找到[" + processName + "]对应的MES工序参数,请查看配置文件是否正常！";
                return returnmsg;
            }
            processFilePath.ProcessFilePathRequest.operationRevision = operationRevision;
            processFilePath.ProcessFilePathRequest.resource = resource;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(processFilePath);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            #region 发送
            CellTestIntegrationService.getProcessFilePathByTrayIdResponse recvResponse = null;
            int times = 0;
            // The same three-attempt retry as the other tray calls: a new attempt follows only an
            // exception, and Message holds the latest exception text.
            while (times++ < SendMaxTime && recvResponse == null)
            {
                try
                {
                    recvResponse = processService.getProcessFilePathByTrayId(processFilePath);
                }
                catch (Exception ex)
                {
                    recvResponse = null;
                    returnmsg.Message = ex.Message;
                }
            }
            #endregion
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[设备资源：]" + resource);
            writeMessages.Add("[传入参数：]" + SendString);
            if (recvResponse != null)
            {
                // The reply's result object is read without a null check, so a reply lacking it
                // raises an exception out of this method before the trace is queued.
                int code = recvResponse.@return.code;
                string message = recvResponse.@return.message;
                string processFile = recvResponse.@return.processFilePath;
                if (recvResponse.@return.code == 0)
                {
                    writeMessages.Add("[返回参数：]" + "getProcessFilePathByTrayIdResponse" + " = " + ReceiveString);
                    returnmsg.IsSuccess = true;
                }
                else
                {
                    writeMessages.Add("[返回参数：]" + "getProcessFilePathByTrayIdResponse" + " = " + ReceiveString);
                }
                returnmsg.Message = code + "_" + message;
                // Data is the returned path, set even when code is non-zero.
                returnmsg.Data = processFile;
            }
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }

        /// <summary>
        /// Like the HC variant but uses the CtiGetProcessFilePathAndStepByTrayId service. It
        /// returns both the file path and the process step, and also writes SQLite rows.
        /// </summary>
        public ResultMsg<string[]> MES_GetProcessFilePathByTrayId_FR(string site, string processName, string operationRevision, string resource, string traycode)
        {
            ResultMsg<string[]> returnmsg = new ResultMsg<string[]>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            string serviceName = "atlmeswebservice/CtiGetProcessFilePathAndStepByTrayIdServiceService";
            string funcName = "CtiGetProcessFilePathAndStepByTrayId";

            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            CtiGetProcessFilePathAndStepByTrayIdServiceService.CtiGetProcessFilePathAndStepByTrayIdServiceService processService = new CtiGetProcessFilePathAndStepByTrayIdServiceService.CtiGetProcessFilePathAndStepByTrayIdServiceService();
            processService.Url = mMESParas.HttpURL + serviceName;
            processService.Credentials = myNetworkCredential;
            processService.PreAuthenticate = true;
            processService.Timeout = mMESParas.TimeOut;
            ctiGetProcessFilePathAndStepByTrayId processFilePath = new ctiGetProcessFilePathAndStepByTrayId();
            processFilePath.GetProcessFilePathAndStepByTrayIdRequest = new getProcessFilePathAndStepByTrayIdRequest();

            // Same process lookup as the HC variant. A missing name ends the call before anything
            // is sent or logged.
            Model.MesProcess process = Remote.MesProcesses.FirstOrDefault(o => o.Name == processName);
            if (process != null)
            {
                processFilePath.GetProcessFilePathAndStepByTrayIdRequest.operation = process.Operation;
                processFilePath.GetProcessFilePathAndStepByTrayIdRequest.mode = process.Mode;
            }
            else
            {
                returnmsg.IsSuccess = false;
                returnmsg.Message = "无法找到[" + processName + "]对应的MES工序参数,请查看配置文件是否正常！";
                return returnmsg;
            }

            processFilePath.GetProcessFilePathAndStepByTrayIdRequest.operationRevision = operationRevision;
            processFilePath.GetProcessFilePathAndStepByTrayIdRequest.resource = resource;
            processFilePath.GetProcessFilePathAndStepByTrayIdRequest.site = site;
            processFilePath.GetProcessFilePathAndStepByTrayIdRequest.processLot = traycode;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(processFilePath);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + resource + "','" + traycode + "','" + SendString + "')");
            #region 发送
            ctiGetProcessFilePathAndStepByTrayIdResponse recvResponse = null;
            int times = 0;
            // Up to three attempts, repeated only on exceptions; the latest exception text is kept
            // in Message.
            while (times++ < SendMaxTime && recvResponse == null)
            {
                try
                {
                    recvResponse = processService.ctiGetProcessFilePathAndStepByTrayId(processFilePath);
                }
                catch (Exception ex)
                {
                    recvResponse = null;
                    returnmsg.Message = ex.Message;
                }
            }
            #endregion
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + resource + "','" + traycode + "','" + ReceiveString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[设备资源：]" + resource);
            writeMessages.Add("[传入参数：]" + SendString);
            if (recvResponse != null)
            {
                int code = recvResponse.@return.code;
                string message = recvResponse.@return.message;
                string processFile = recvResponse.@return.processFilePath;
                string stepNumber = recvResponse.@return.processStep;
                if (recvResponse.@return.code == 0)
                {
                    writeMessages.Add("[返回参数：]" + "ctiGetProcessFilePathAndStepByTrayIdResponse" + " = " + ReceiveString);
                    returnmsg.IsSuccess = true;
                }
                else
                {
                    writeMessages.Add("[返回参数：]" + "ctiGetProcessFilePathAndStepByTrayIdResponse" + " = " + ReceiveString);
                    writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                        "(time,logtype,site,location,trayid,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + resource + "','" + traycode + "','" + message + "')");
                }
                returnmsg.Message = code + "_" + message;
                // Data always has two entries: index 0 is the process file path and index 1 is the
                // step as text. A caller that needs the step as a number must parse index 1
                // itself.
                returnmsg.Data = new string[] { processFile, stepNumber };
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        #region OCVData
        /// <summary>
        /// Builds a batch-start request for a tray's SFCs and logs it. The reply is read from
        /// SimulateBatchStartAndGetParameterResponse, not from ocvService, so the result depends on
        /// what has been assigned to that field.
        /// </summary>
        public ResultMsg<string> MES_GetOCVData(string site, string[] sfclist, string operation, string operationrevision, string resource, string traycode, string resourceoperation)
        {
            ResultMsg<string> returnmsg = new ResultMsg<string>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            string funcName = "getOCVData";
            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            MiBatchStartAndGetParameterServiceService ocvService = new MiBatchStartAndGetParameterServiceService();
            ocvService.Credentials = myNetworkCredential;
            ocvService.PreAuthenticate = true;
            ocvService.Timeout = mMESParas.TimeOut;
            miBatchStartAndGetParameter ocv = new miBatchStartAndGetParameter();
            ocv.BatchStartSfcRequest = new MiBatchStartAndGetParameterService.batchStartAndGetParamRequest();
            ocv.BatchStartSfcRequest.operation = operation;
            ocv.BatchStartSfcRequest.operationRevision = operationrevision;
            ocv.BatchStartSfcRequest.resource = resource;
            ocv.BatchStartSfcRequest.site = site;
            ocv.BatchStartSfcRequest.processLot = traycode;
            ocv.BatchStartSfcRequest.sfcArray = sfclist;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(ocv);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + resource + "','" + traycode + "','" + SendString + "')");
            // InitSimulateResponse does not set this field. Unless a caller assigns it,
            // recvResponse is null, IsSuccess stays false and Message stays null.
            MiBatchStartAndGetParameterService.miBatchStartAndGetParameterResponse recvResponse = SimulateBatchStartAndGetParameterResponse;
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + resource + "','" + traycode + "','" + SendString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[设备资源：]" + resource);
            writeMessages.Add("[传入参数：]" + SendString);
            if (recvResponse != null)
            {
                // The result object is read without a null check, so an assigned response must
                // carry a non-null result.
                int code = recvResponse.@return.code;
                string message = recvResponse.@return.message;
                string processLot = recvResponse.@return.processLot;
                if (recvResponse.@return.code == 0)
                {
                    writeMessages.Add("[返回参数：]" + "miBatchStartAndGetParameterResponse" + " = " + ReceiveString);
                    returnmsg.IsSuccess = true;
                }
                else
                {
                    writeMessages.Add("[返回参数：]" + "miBatchStartAndGetParameterResponse" + " = " + ReceiveString);
                    writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                        "(time,logtype,site,location,trayid,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + resource + "','" + traycode + "','" + message + "')");
                }
                // On a reply, Data is the processLot echoed back and Message is "code_message".
                returnmsg.Message = code + "_" + recvResponse.@return.message;
                returnmsg.Data = processLot;
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        #region DGCharge
        /// <summary>
        /// Returns the raw MES charge response instead of a ResultMsg, so the caller must check the
        /// result code itself. The response comes from SimulateDGChargeResponse.
        /// </summary>
        public miDGChargeMethodResponse MES_GetDGCharge(string site, string ocv, string sfc, float devicecurrent)
        {
            miDGChargeMethodResponse returnmsg = new miDGChargeMethodResponse();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            string serviceName = "atlmeswebservice/MiDGChargeServiceService";
            string funcName = "miDGChargeMethod";

            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            MiDGChargeServiceService dgService = new MiDGChargeServiceService();

            dgService.Credentials = myNetworkCredential;
            dgService.PreAuthenticate = true;
            dgService.Timeout = mMESParas.TimeOut;
            miDGChargeMethod dgchargemethod = new miDGChargeMethod();
            dgchargemethod.MiDGChargeRequest = new miDGChargeRequest();
            dgchargemethod.MiDGChargeRequest.site = site;
            // decimal.Parse uses the current culture: "3.512" parses where "." is the decimal
            // separator. A non-numeric string throws FormatException out of the method before
            // anything is logged.
            dgchargemethod.MiDGChargeRequest.ocv = decimal.Parse(ocv);
            dgchargemethod.MiDGChargeRequest.sfc = sfc;
            // The float-to-decimal conversion keeps at most seven significant digits, so 2.5f
            // becomes 2.5 exactly while longer values are rounded.
            dgchargemethod.MiDGChargeRequest.devicecurrent = (decimal)devicecurrent;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(dgchargemethod);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Per-cell call: rows fill cellid with the SFC and leave location and trayid empty.
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,cellid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + sfc + "','" + SendString + "')");
            #region 发送
            // Replaces the object created at the top with the shared SimulateDGChargeResponse
            // instance. Every call returns that same object, so changes a caller makes to it
            // appear in later results.
            returnmsg = SimulateDGChargeResponse;
            #endregion
            string ReceiveString = string.Empty;
            if (returnmsg != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(returnmsg);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,cellid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + sfc + "','" + ReceiveString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[传入参数：]" + SendString);
            if (returnmsg != null)
            {
                // A non-zero code only adds a ReceiveError row. Success is judged by the caller
                // from the returned object.
                int code = returnmsg.@return.code;
                string message = returnmsg.@return.message;
                if (returnmsg.@return.code == 0)
                {
                    writeMessages.Add("[返回参数：]" + "miDGChargeMethodResponse" + " = " + ReceiveString);
                }
                else
                {
                    writeMessages.Add("[返回参数：]" + "miDGChargeMethodResponse" + " = " + ReceiveString);
                    writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                        "(time,logtype,site,cellid,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + sfc + "','" + message + "')");
                }
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        #region ChannelStatus
        /// <summary>
        /// Asks MES for the channel status list of one tier of a resource. On return code 0, Data
        /// holds the channel numbers as integers.
        /// </summary>
        public ResultMsg<int[]> MES_GetChannelStatus(string site, string resource, string tier)
        {
            ResultMsg<int[]> returnmsg = new ResultMsg<int[]>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            string serviceName = "atlmeswebservice/CellTestIntegrationServiceService";
            string funcName = "getChannelStatus";
            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            CellTestIntegrationServiceService channelStatusService = new CellTestIntegrationServiceService();
            channelStatusService.Url = mMESParas.HttpURL + serviceName;
            channelStatusService.Credentials = myNetworkCredential;
            channelStatusService.PreAuthenticate = true;
            channelStatusService.Timeout = mMESParas.TimeOut;
            getChannelStatus channelStatus = new getChannelStatus();
            channelStatus.ChannelStatusRequest = new CellTestIntegrationService.channelStatusRequest();
            channelStatus.ChannelStatusRequest.site = site;
            channelStatus.ChannelStatusRequest.resource = resource;
            channelStatus.ChannelStatusRequest.tier = tier;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(channelStatus);

            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + resource + "','" + SendString + "')");
            #region 发送
            CellTestIntegrationService.getChannelStatusResponse recvResponse = null;
            int times = 0;
            // Unlike the other retry loops, the catch breaks out, so an exception ends the call
            // after one attempt. Another attempt happens only when the proxy returns null without
            // throwing.
            while (times++ < SendMaxTime && recvResponse == null)
            {
                try
                {
                    recvResponse = channelStatusService.getChannelStatus(channelStatus);
                }
                catch (Exception ex)
                {
                    recvResponse = null;
                    returnmsg.Message = ex.Message;
                    break;
                }
            }
            #endregion
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + resource + "','" + ReceiveString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[设备资源：]" + resource);
            writeMessages.Add("[传入参数：]" + SendString);
            if (recvResponse != null)
            {
                // This reply names its code field returnCode, not code as in the other services.
                int returncode = recvResponse.@return.returnCode;
                string message = recvResponse.@return.message;
                CellTestIntegrationService.channelStatus[] channelStatusArray = recvResponse.@return.channelStatusList;
                if (returncode == 0)
                {
                    writeMessages.Add("[返回参数：]" + "getChannelStatusResponse" + " = " + ReceiveString);
                    List<int> channelList = new List<int>();
                    if (channelStatusArray != null)
                    {
                        foreach (CellTestIntegrationService.channelStatus cs in channelStatusArray)
                        {
                            // Each channel text is parsed as an integer, so "01" becomes 1 and
                            // "12" becomes 12. Every listed channel is included whatever its
                            // status. A non-numeric channel throws FormatException, and that
                            // call's logs are never queued.
                            channelList.Add(int.Parse(cs.channel));
                        }
                    }

                    // Data is set only on success; a failed reply leaves it null while Message
                    // still gets "code_message".
                    returnmsg.Data = channelList.ToArray();
                    returnmsg.IsSuccess = true;
                }
                else
                {
                    writeMessages.Add("[返回参数：]" + "getChannelStatusResponse" + " = " + ReceiveString);
                    writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                        "(time,logtype,site,location,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + resource + "','" + message + "')");
                }
                // The failure case and the success case both end with Message in the form
                // "returnCode_message".
                returnmsg.Message = returncode + "_" + message;
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        #region Start
        /// <summary>
        /// MES上线工应答
        /// </summary>
        /// <param name="site"></param>
        /// <param name="sfclist"></param>
        /// <param name="processName"></param>
        /// <param name="operationrevision"></param>
        /// <param name="resourceoperation"></param>
        public ResultMsg<string> MES_Start(string site, string[] sfclist, string processName, string operationrevision, string resourceoperation)
        {
            // Starts the listed SFCs at the configured operation through the SfcStart service. It
            // succeeds whenever any response array comes back.
            ResultMsg<string> returnMessage = new ResultMsg<string>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();
            string serviceName = "manufacturing-papiservices/SfcStartServiceWSService";
            string funcName = "start";
            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            SfcStartServiceWSService sfcStartServiceWSService = new SfcStartServiceWSService();
            sfcStartServiceWSService.Url = mMESParas.HttpURL + serviceName;
            sfcStartServiceWSService.Credentials = myNetworkCredential;
            sfcStartServiceWSService.PreAuthenticate = true;
            sfcStartServiceWSService.Timeout = mMESParas.TimeOut;
            SfcStartService.start start = new SfcStartService.start();
            start.Site = site;
            List<SfcStartService.StartSfcRequest> startRequests = new List<SfcStartService.StartSfcRequest>();
            string operation = "";
            // The operation comes from the process configuration, while the revision and resource
            // come from the caller. An unknown processName returns before any log entry is made.
            Model.MesProcess process = Remote.MesProcesses.FirstOrDefault(o => o.Name == processName);
            if (process != null)
            {
                operation = process.Operation;
            }
            else
            {
                returnMessage.IsSuccess = false;
                returnMessage.Message = "无法找到[" + processName + "]对应的MES工序参数,请查看配置文件是否正常！";
                return returnMessage;
            }
            // Null or empty entries are left out of the request. With site "S1", sfc "C01",
            // operation "OP", revision "A" and resource "R1", the references are "SFCBO:S1,C01",
            // "OperationBO:S1,OP,A" and "ResourceBO:S1,R1".
            for (int i = 0; i < sfclist.Length; i++)
            {
                if (!string.IsNullOrEmpty(sfclist[i]))
                {
                    SfcStartService.StartSfcRequest request = new SfcStartService.StartSfcRequest() { sfcRef = "SFCBO:" + site + ',' + sfclist[i], operationRef = "OperationBO:" + site + ',' + operation + ',' + operationrevision, resourceRef = "ResourceBO:" + site + ',' + resourceoperation };
                    startRequests.Add(request);
                }
            }
            start.Request = startRequests.ToArray();
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(start);

            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // One Send row per sfclist entry, empty ones included, each holding the whole request
            // JSON. Together with the Receive rows, a list of N entries adds 2N rows.
            for (int i = 0; i < sfclist.Length; i++)
            {
                writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                    "(time,logtype,site,cellid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + sfclist[i] + "','" + SendString + "')");
            }
            #region 发送
            SfcStartService.StartSfcResponse[] recvResponse = null;
            int times = 0;
            // Up to three attempts, repeated only on exceptions. A null sfclist has already thrown
            // at the Length check above.
            while (times++ < SendMaxTime && recvResponse == null)
            {
                try
                {
                    recvResponse = sfcStartServiceWSService.start(start);
                }
                catch (Exception ex)
                {
                    recvResponse = null;
                    returnMessage.Message = ex.Message;
                }
            }
            #endregion
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            for (int i = 0; i < sfclist.Length; i++)
            {
                writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                    "(time,logtype,site,cellid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + sfclist[i] + "','" + ReceiveString + "')");
            }
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[传入参数：]" + SendString);
            // Success means only that a non-null array arrived; the per-SFC entries are not
            // inspected. Message keeps the last exception text or null, and Data is never set.
            if (recvResponse != null)
            {
                writeMessages.Add("[返回参数：]" + "StartSfcResponse" + " = " + ReceiveString);
                returnMessage.IsSuccess = true;
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType(){ functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnMessage;
        }
        #endregion
        #region PostICResult
        /// <summary>
        /// MES化成应答
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="mesPara"></param>
        /// <param name="sfc"></param>
        /// <param name="channelIndex"></param>
        /// <param name="filepath"></param>
        /// <param name="resultDataCls"></param>
        /// <returns></returns>
        public ResultMsg<string> MES_mipostICResult(string processName, MESPara mesPara, string sfc, int channelIndex, string filepath, ResultDataCls resultDataCls)
        {
            // Parses a finished channel's test log into parametric data and posts it to the
            // MiPostICResultEx service for one SFC. It also copies the log to a dated backup path
            // that is reported to MES. Site, user and data-collection fields come from mesPara,
            // while URL, credentials and timeout come from this instance's MESParas.
            ResultMsg<string> returnMessage = new ResultMsg<string>();
            string operation = "";
            // An unknown processName returns a failure before the log file is touched or anything
            // is sent.
            Model.MesProcess process = Remote.MesProcesses.FirstOrDefault(o => o.Name == processName);
            if (process != null)
            {
                operation = process.Operation;
            }
            else
            {
                returnMessage.IsSuccess = false;
                returnMessage.Message = "无法找到[" + processName + "]对应的MES工序参数,请查看配置文件是否正常！";
                return returnMessage;
            }

            string site = mesPara.Site;
            string processmode = mesPara.ProcessMode;
            string operationrevision = mesPara.OperationRevision;
            string user = mesPara.User;
            string activityid = mesPara.ActivityID;
            string controlsystemid = mesPara.ControlSystemID;
            string dcgroup = mesPara.DCGroup;
            string dcgrouprevision = mesPara.DCGroupRevision;
            // RemoteNumber is expected as "resource-tier", so "R1-3" gives resource "R1" and tier
            // "3". Any other shape falls back to the RemoteNumberString of the device whose
            // ListNumber matches DeviceListNumber. If no device matches, the method returns with a
            // message and posts nothing.
            string[] remoteArray = resultDataCls.RemoteNumber.Split('-');
            if (remoteArray.Length != 2)
            {
                Device device = SystemCls.AllDevice.FirstOrDefault(o => o.ListNumber == resultDataCls.DeviceListNumber);
                if (device != null)
                {
                    remoteArray = device.RemoteNumberString.Split('-');
                }
                else
                {
                    returnMessage.Message = string.Format("无法根据已有信息[RemoteNumber:{0} ListNumber:{1}]确定远程编号", resultDataCls.RemoteNumber, resultDataCls.DeviceListNumber);
                    return returnMessage;
                }
                
            }
            string resource = remoteArray[0]; 
            string tierid = remoteArray[1];
            // Only the first tray code is sent, so TrayCodes must contain at least one entry.
            string traycode = resultDataCls.TrayCodes[0];
            // A blank EndTime is replaced by the current time in the default format of the current
            // culture.
            string outtime = string.IsNullOrWhiteSpace(resultDataCls.EndTime) ? DateTime.Now.ToString() : resultDataCls.EndTime;
            string datafilepath = resultDataCls.FlowRemotePath;
            // D2 sets a minimum width, so index 0 becomes "01", 11 becomes "12" and 99 becomes
            // "100".
            string channelIdx = (channelIndex + 1).ToString("D2");//ChannelIndex从0开始，MES从1开始
            List<string> writeMessages = new List<string>();
            string serviceName = "atlmeswebservice/MiPostICResultExServiceService";
            string funcName = "mipostICResult";
            ICellTestDataInterface cellData = new CATL.MES.CellTest.CellTestData();
            string parseInfo = null;
            string fileType = null;
            FileInfo logFile = FileHelp.GetFileInfo(filepath);
            // The backup directory is built one level at a time, since each level must exist
            // before the next: MESCSVFilePath, then a folder per day, then a folder per resource
            // and tier.
            string CSVDirectory = SystemCls.MESCSVFilePath;
            DateTime date = DateTime.Now;
            FileHelp.DirectoryExist(CSVDirectory);
            CSVDirectory = CSVDirectory + @"\" + date.ToString("yyyyMMdd");
            FileHelp.DirectoryExist(CSVDirectory);
            CSVDirectory = CSVDirectory + @"\" + resource + "_" + tierid;
            FileHelp.DirectoryExist(CSVDirectory);
            // With sfc "C01", resource "R1", tier "3", channel "05" and a source ".csv" file, the
            // name is "C01_R1_3_05_yyyyMMdd_HHmmss.csv", stamped with the time captured in date.
            string bakLogFile = CSVDirectory + @"\" + sfc + "_" + resource + "_" + tierid + "_" + channelIdx + "_" + date.ToString("yyyyMMdd_HHmmss") + logFile.Extension;
            object cellResult;
            // Ic flows use the IC parser. Other flows need the process step and pick the DG or AG
            // parser from the process's ParseMode.
            if (LA_04_00_FlowPara.FlowParaCls.FlowType == LA_02_10_EnumCls.FlowTypeEnum.Ic)
            {
                cellResult = cellData.ParseICLogFile(filepath, bakLogFile, ref parseInfo, ref fileType);
            }
            else
            {
                // Reads the cached step under the key "<DeviceListNumber>_ProcessStep", for
                // example "7_ProcessStep". The cached value must convert to an integer string, or
                // int.Parse throws.
                string stepString = LogFactory.DAO.CacheDic.GetValue(resultDataCls.DeviceListNumber + "_ProcessStep").ToString();
                int processStep = int.Parse(stepString);
                if (process.ParseMode == Model.MesParseMode.DG)
                {
                    cellResult = cellData.ParseDGLogFile(filepath, bakLogFile, processStep, ref parseInfo, ref fileType);
                }
                else
                {
                    cellResult = cellData.ParseAGLogFile(filepath, bakLogFile, processStep, ref parseInfo, ref fileType);
                }
            }

            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            NetworkCredential networkCredential = new NetworkCredential(userName, passWord);

            MiPostICResultExServiceService mesCommService = new MiPostICResultExServiceService();
            mesCommService.Url = mMESParas.HttpURL + serviceName;
            mesCommService.Credentials = networkCredential;
            mesCommService.PreAuthenticate = true;
            mesCommService.Timeout = mMESParas.TimeOut;
            mipostICResultEx mesSendClass = new mipostICResultEx();
            mesSendClass.MiPostICResultExRequest = new PostICResultExService.miPostICResultExRequest();
            mesSendClass.MiPostICResultExRequest.site = site;
            mesSendClass.MiPostICResultExRequest.resource = resource;
            mesSendClass.MiPostICResultExRequest.sfc = sfc;
            mesSendClass.MiPostICResultExRequest.operation = operation;
            mesSendClass.MiPostICResultExRequest.operationRevision = operationrevision;
            mesSendClass.MiPostICResultExRequest.user = user;
            mesSendClass.MiPostICResultExRequest.activityID = activityid;
            mesSendClass.MiPostICResultExRequest.controlSystemID = controlsystemid;
            mesSendClass.MiPostICResultExRequest.channelID = channelIdx;
            mesSendClass.MiPostICResultExRequest.dcGroup = dcgroup;
            mesSendClass.MiPostICResultExRequest.dcGroupRevision = dcgrouprevision;
            // When parsing yields nothing, the request is still sent, but without a parametric
            // data array.
            if (cellResult != null)
            {
                List<machineIntegrationParametricData> mipds = new List<machineIntegrationParametricData>();
                // Every public property of the parsed result becomes one parametric entry, so the
                // result type's properties decide what MES receives.
                Type dataType = cellResult.GetType();
                PropertyInfo[] AllProperties = dataType.GetProperties();
                {
                    machineIntegrationParametricData tmp;
                    foreach (PropertyInfo properInfo in AllProperties)
                    {
                        tmp = new machineIntegrationParametricData();
                        // Underscores are removed from the name, so "Cap_Max" is sent as "CapMax".
                        tmp.name = properInfo.Name.Replace("_", "");
                        // The CLR type name is upper-cased before matching. String maps to TEXT,
                        // Boolean to BOOLEAN, and Double or Int32 to NUMBER. Single, Decimal,
                        // Int64, DateTime and all other types are sent as FORMULA.
                        string valueType = properInfo.PropertyType.Name.ToUpper();
                        
                        if (valueType == "STRING")
                        {
                            tmp.dataType = ParameterDataType.TEXT;
                        }
                        else if (valueType == "BOOLEAN")
                        {
                            tmp.dataType = ParameterDataType.BOOLEAN;
                        }
                        else if (valueType == "NUMBER" || valueType == "DOUBLE" || valueType == "INT" || valueType == "INT32")
                        {
                            tmp.dataType = ParameterDataType.NUMBER;
                        }
                        else
                        {
                            tmp.dataType = ParameterDataType.FORMULA;
                        }
                        // ToString is called on every value, so every property of the parsed
                        // result must be non-null or the method throws before anything is sent.
                        tmp.value = properInfo.GetValue(cellResult, null).ToString();
                        mipds.Add(tmp);
                    }
                }
                #region  放入额外的数据
                {
                    // The fixed extras are added after the parsed properties and in this order.
                    // Three of their names get an IC or DG prefix from the flow type.
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = "PROCESSLOT";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = traycode;
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = LA_04_00_FlowPara.FlowParaCls.FlowType == LA_02_10_EnumCls.FlowTypeEnum.Ic ? "ICAGSTATION" : "DGAGSTATION";
                    tmp.dataType = ParameterDataType.TEXT;
                    // Sends the raw RemoteNumber text even when resource and tier came from the
                    // device fallback.
                    tmp.value = resultDataCls.RemoteNumber;
                    mipds.Add(tmp);
                }
               
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = LA_04_00_FlowPara.FlowParaCls.FlowType == LA_02_10_EnumCls.FlowTypeEnum.Ic ? "ICOUTTIME" : "DGOUTTIME";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = outtime;
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = LA_04_00_FlowPara.FlowParaCls.FlowType == LA_02_10_EnumCls.FlowTypeEnum.Ic ? "ICTRANSFTIME" : "DGTRANSFTIME";
                    tmp.dataType = ParameterDataType.TEXT;
                    // The transfer time is the moment captured before parsing, the same one used
                    // in the backup file name, not the time of sending.
                    tmp.value = date.ToString();
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = "BACKUPPATH";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = bakLogFile;
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = "CHANNELID";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = channelIdx;
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = "TIERID";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = tierid;
                    mipds.Add(tmp);
                }
                {
                    machineIntegrationParametricData tmp = new machineIntegrationParametricData();
                    tmp.name = "PROCESSFILEPATH";
                    tmp.dataType = ParameterDataType.TEXT;
                    tmp.value = datafilepath;
                    mipds.Add(tmp);
                }
                #endregion
                mesSendClass.MiPostICResultExRequest.parametricDataArray = mipds.ToArray();
            }
            // The JSON is written only to the trace. No SQLite rows are made for this call.
            string writeSendString = Newtonsoft.Json.JsonConvert.SerializeObject(mesSendClass);
            DateTime sendDateTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + sendDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            System.Threading.Thread.Sleep(35);
            mipostICResultExResponse recvResponse = null;
            // A single attempt with no retry. An exception leaves recvResponse null and puts its
            // text in Message.
            try
            {
                recvResponse = mesCommService.mipostICResultEx(mesSendClass);
            }
            catch (Exception ex)
            {
                returnMessage.Message = ex.Message;
            }
            string ReceiveString = string.Empty;
            if (recvResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(recvResponse);
            }
            DateTime acceptDateTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + acceptDateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeMessages.Add("[耗时(ms)：]" + acceptDateTime.Subtract(sendDateTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[传入参数：]" + writeSendString);
            if (recvResponse != null)
            {
                writeMessages.Add("[返回参数：]" + "mipostICResultExResponse" + " = " + ReceiveString);
                int code = recvResponse.@return.code;
                string message = recvResponse.@return.message;
                // Only code 0 counts as success; Message becomes "code_message" either way.
                if (code == 0)
                {
                    returnMessage.IsSuccess = true;
                }
                returnMessage.Message = code + "_" + message;
            }
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnMessage;
        }

        #endregion
        #endregion
        #region MES SimulateApi

        #endregion
        #region 更新uph
        /// <summary>
        /// Reports a tray as complete at an operation through the CtiCompleteProcessLotForEach
        /// service. It makes a single attempt and succeeds only on code 0.
        /// </summary>
        public ResultMsg<string> MES_ctiCompleteProcessLotForEach(string site, string traycode, string operation, string operationRevision, string resource)
        {
            ResultMsg<string> returnmsg = new ResultMsg<string>();
            List<string> writeMessages = new List<string>();
            List<string> writeDBMessages = new List<string>();

            string serviceName = "atlmeswebservice/CtiCompleteProcessLotForEachServiceService";
            string funcName = "ctiCompleteProcessLotForEach";
            string userName = mMESParas.UserName;
            string passWord = mMESParas.UserPWD;
            System.Net.NetworkCredential myNetworkCredential = new System.Net.NetworkCredential(userName, passWord);
            CtiCompleteProcessLotForEachServiceService completeProcessLotService = new CtiCompleteProcessLotForEachServiceService();
            completeProcessLotService.Url = mMESParas.HttpURL + serviceName;
            completeProcessLotService.Credentials = myNetworkCredential;
            completeProcessLotService.PreAuthenticate = true;
            completeProcessLotService.Timeout = mMESParas.TimeOut;
            ctiCompleteProcessLotForEach completeProcessLot = new ctiCompleteProcessLotForEach();
            completeProcessLot.CompleteProcessLotForEachRequest = new completeProcessLotForEachRequest();
            completeProcessLot.CompleteProcessLotForEachRequest.site = site;
            completeProcessLot.CompleteProcessLotForEachRequest.resource = resource;
            completeProcessLot.CompleteProcessLotForEachRequest.processLot = traycode;
            completeProcessLot.CompleteProcessLotForEachRequest.operation = operation;
            completeProcessLot.CompleteProcessLotForEachRequest.operationRevision = operationRevision;
            string SendString = Newtonsoft.Json.JsonConvert.SerializeObject(completeProcessLot);
            DateTime StartTime = DateTime.Now;
            writeMessages.Add("[开始时间：]" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + StartTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send" + "','" + site + "','" + resource + "','" + traycode + "','" + SendString + "')");
            #region 发送
            // No retry loop here, unlike the tray queries. One exception ends the call with its
            // text in Message.
            ctiCompleteProcessLotForEachResponse receiveResponse = null;
            try
            {
                receiveResponse = completeProcessLotService.ctiCompleteProcessLotForEach(completeProcessLot);

            }
            catch (Exception ex)
            {
                returnmsg.Message = ex.Message;
            }
            #endregion
            string ReceiveString = string.Empty;
            if (receiveResponse != null)
            {
                ReceiveString = Newtonsoft.Json.JsonConvert.SerializeObject(receiveResponse);
            }
            DateTime FinishTime = DateTime.Now;
            writeMessages.Add("[结束时间：]" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                "(time,logtype,site,location,trayid,message) values('" + FinishTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive" + "','" + site + "','" + resource + "','" + traycode + "','" + ReceiveString + "')");
            writeMessages.Add("[耗时(ms)：]" + FinishTime.Subtract(StartTime).TotalMilliseconds);
            writeMessages.Add("[函数名称：]" + funcName);
            writeMessages.Add("[传入参数：]" + SendString);
            // Without a reply, only the trace and the Send and empty Receive rows are logged, and
            // IsSuccess stays false.
            if (receiveResponse != null)
            {
                writeMessages.Add("[返回参数：]" + "ctiCompleteProcessLotForEachResponse" + "=" + ReceiveString);
                int code = receiveResponse.@return.code;
                string message = receiveResponse.@return.message;
                if (code == 0)
                {
                    returnmsg.IsSuccess = true;
                }
                else
                {
                    // A non-zero code adds a ReceiveError row carrying the MES message text.
                    writeDBMessages.Add("Insert into " + mTb_MesLogInfo.TableName +
                    "(time,logtype,site,location,trayid,message) values('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_ReceiveError" + "','" + site + "','" + resource + "','" + traycode + "','" + message + "')");
                }
                returnmsg.Message = code + "_" + message;
            }
            mDBLogMessageQueue.Enqueue(writeDBMessages.ToArray());
            MesLogType mstype = new MesLogType() { functionname = funcName, message = writeMessages.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(mstype);
            return returnmsg;
        }
        #endregion
        /// <summary>
        /// Fills the Simulate response fields with fixed replies that all have code 0 and a null
        /// message. The constructor calls it, so these fields are set from construction on;
        /// SimulateBatchStartAndGetParameterResponse is not among them.
        /// </summary>
        public void InitSimulateResponse()
        {
            #region Cell List
            SimulateCellListResponse = new CellTestIntegrationService.getCellListByTrayIdResponse();
            SimulateCellListResponse.@return = new CellTestIntegrationService.cellListResponse();
            SimulateCellListResponse.@return.code = 0;
            SimulateCellListResponse.@return.message = null;
            // One entry is generated: its suffix is the 1-based index in two digits, so the only
            // SFC ends in "01".
            SimulateCellListResponse.@return.sfcList = new string[1];
            for (int i = 0; i < SimulateCellListResponse.@return.sfcList.Length; i++)
            {
                SimulateCellListResponse.@return.sfcList[i] = "CCCCDDDDAAAABB" + (i + 1).ToString("00");
            }
            #endregion
            #region Process File Path
            SimulateProcessFilePathResponse = new CellTestIntegrationService.getProcessFilePathByTrayIdResponse();
            SimulateProcessFilePathResponse.@return = new CellTestIntegrationService.processFilePathResponse();
            SimulateProcessFilePathResponse.@return.code = 0;
            SimulateProcessFilePathResponse.@return.message = null;
            SimulateProcessFilePathResponse.@return.processFilePath = "\\\\192.168.1.100\\testprocess\\text.lsd";
            #endregion
            #region DG Charge
            SimulateDGChargeResponse = new MiDGChargeService.miDGChargeMethodResponse();
            SimulateDGChargeResponse.@return = new MiDGChargeService.miDGChargeResponse();
            SimulateDGChargeResponse.@return.code = 0;
            SimulateDGChargeResponse.@return.message = null;
            SimulateDGChargeResponse.@return.sfc = "CCCCAAAABBBBCC01";
            SimulateDGChargeResponse.@return.time = "123";
            #endregion
            #region Channel Status
            SimulateChannelStatusResponse = new CellTestIntegrationService.getChannelStatusResponse();
            SimulateChannelStatusResponse.@return = new CellTestIntegrationService.channelStatusResponse();
            SimulateChannelStatusResponse.@return.returnCode = 0;
            SimulateChannelStatusResponse.@return.message = null;
            // One channel entry with channel "01" and status "MANUAL_LOCKED". MES_GetChannelStatus
            // would turn it into the integer 1.
            SimulateChannelStatusResponse.@return.channelStatusList = new CellTestIntegrationService.channelStatus[1];
            for (int i = 0; i < SimulateChannelStatusResponse.@return.channelStatusList.Length; i++)
            {
                SimulateChannelStatusResponse.@return.channelStatusList[i] = new CellTestIntegrationService.channelStatus();
                SimulateChannelStatusResponse.@return.channelStatusList[i].channel = (i + 1).ToString("00");
                SimulateChannelStatusResponse.@return.channelStatusList[i].status = "MANUAL_LOCKED";
            }
            #endregion
            #region Start
            // Two start results whose SFC references end in "01" and "02", built the same way as
            // the list above.
            SimulateStartResponse = new SfcStartService.StartSfcResponse[2];
            for (int i = 0; i < SimulateStartResponse.Length; i++)
            {
                SimulateStartResponse[i] = new SfcStartService.StartSfcResponse();
                SimulateStartResponse[i].sfcRef = "SFCBO:2001,AAAABBBBCCCCDD" + (i + 1).ToString("00");
                SimulateStartResponse[i].itemRef = "ItemBO:2001,OCVMAT,A";
                SimulateStartResponse[i].routerRef = "RouterBO:2001,OCV-TEST,U,A";
                SimulateStartResponse[i].stepId = "030";
            }
            #endregion
            #region PostICResult
            SimulatePostICResultResponse = new PostICResultExService.mipostICResultExResponse();
            SimulatePostICResultResponse.@return = new PostICResultExService.miPostICResultExResponse();
            SimulatePostICResultResponse.@return.code = 0;
            SimulatePostICResultResponse.@return.message = null;
            #endregion
            #region CompleteProcessLotForEach
            SimulateCompleteProcessLotResponse = new CompleteProcessLotService.ctiCompleteProcessLotForEachResponse();
            SimulateCompleteProcessLotResponse.@return = new CompleteProcessLotService.completeProcessLotForEachResponse();
            SimulateCompleteProcessLotResponse.@return.code = 0;
            SimulateCompleteProcessLotResponse.@return.message = null;
            SimulateCompleteProcessLotResponse.@return.sfcArray = new CompleteProcessLotService.completeSfcArrayData[1];
            // The array has one slot, so the loop body runs once and fills index 0.
            for (int i = 0; i < SimulateCompleteProcessLotResponse.@return.sfcArray.Length; i++)
            {
                SimulateCompleteProcessLotResponse.@return.sfcArray[0] = new CompleteProcessLotService.completeSfcArrayData();
                SimulateCompleteProcessLotResponse.@return.sfcArray[0].code = "0";
                SimulateCompleteProcessLotResponse.@return.sfcArray[0].operation = "AAA";
                SimulateCompleteProcessLotResponse.@return.sfcArray[0].sfc = "1234566790";
                SimulateCompleteProcessLotResponse.@return.sfcArray[0].nc = "1";
            }
            #endregion
        }
    }
}
