/*
 * Sends warehouse-control reports and queries to a remote host and records each exchange for
 * logging. Most methods build a JObject that starts with the system and house codes from mWCSParas
 * and stamp a send time. They prepare SQL insert text for the table named by mTb_WCSLogInfo, call
 * HttpPost with a route and a method name, and then put a WCSLogType on mFileLogMessageQueue and
 * the insert text on mDBLogMessageQueue. When HttpPost throws, the methods that return a list of
 * strings stop early and queue nothing. The methods that return ResultMsg carry on, so the failure
 * shows up as a parse failure. Two public wrappers forward unchanged to the process-finished and
 * disconnect-press routines. The file also has XML helpers, a floor-state update that parses a
 * dash-separated location, and a web-service query that unpacks tray data into out parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using LA_02_10_EnumCls;

namespace GalraRio
{
    public partial class Remote
    {
        #region 申请托盘绑定
        /// <summary>
        /// 申请托盘绑定
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        private List<string> ApplyToolsByLocation(int row, int column, int layer, string toolType, out string str)
        {
            // recordLogs gathers the readable trace lines for the file log and is also returned,
            // so the caller sees the same lines, including the error line when the post fails.
            List<string> recordLogs = new List<string>();
            // logDatas collects complete SQL insert statements; they reach mDBLogMessageQueue only
            // if the call gets past the post without an exception.
            List<string> logDatas = new List<string>();
            // url and methodName are both handed to HttpPost; methodName also tags the log rows
            // with the suffix "_Send" or "_Receive".
            string url = "tooling";
            string methodName = "applyToolsByLocation";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("toolType", toolType);

            // Each coordinate is padded to three digits, so row 2, column 15, layer 3 gives
            // "002-015-003"; this text goes into the location column of both log rows.
            string site = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");

            // JObject.ToString produces indented JSON, and this text is placed unchanged inside
            // the quoted message value of the insert statement.
            string inputPara = jobj.ToString();
            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The column order is time, log type, system and house codes joined by "&", padded
            // location, an empty tray id, and the request text.
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + inputPara + "')");
            string input_parameter = jobj.ToString();
            // The out parameter must be assigned before any return, so callers get an empty string
            // when the post throws.
            str = string.Empty;
            try
            {
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                // On an exception the method returns here, before the end time and the queueing
                // steps, so this call leaves no entry in either log queue.
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
                return recordLogs;
            }
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('"
                                                                + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + str + "')");
            // Elapsed time is the difference between the two DateTime.Now readings, so its
            // precision depends on the system clock resolution.
            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + str);

            // One file-log entry bundles the method name with every trace line collected so far,
            // in the order they were added.
            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;
           
            // The file-log entry is queued before the SQL batch; both queues are drained by other
            // code of this class.
            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return recordLogs;
        }
        #endregion

        #region 报警
        /// <summary>
        /// 上报报警
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> FireAlarmByLocation(int row, int column, int layer, out string str)
        {
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "fireAlarm";
            string methodName = "fireAlarmByLocation";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            // The tier is always sent as 1, whatever the caller's location, because this method
            // takes no tier argument.
            jobj.Add("tier", 1);

            string site = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");

            string inputPara = jobj.ToString();

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + inputPara + "')");
            string input_parameter = jobj.ToString();
            str = string.Empty;
            try
            {
                // The alarm route and method name go to the same HttpPost helper; the raw reply is
                // passed back through str without being parsed.
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
                return recordLogs;
            }
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('"
                                                                + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + str + "')");
            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + str);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray(); 
            fileWCSLog.flag = true;

            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return recordLogs;
        }
        #endregion

        #region 位置动作异常
        /// <summary>
        /// 位置动作异常
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="errorCode"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> LocationError(int row, int column, int layer, string errorCode, string errorMessage, string trayCode, out string str)
        {
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "issue";
            string methodName = "locationError";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("tier", 1);
            // The tray code is sent as containerCode, but the tray id column of both log rows is
            // still written empty.
            jobj.Add("containerCode", trayCode);
            jobj.Add("errorCode", errorCode);
            jobj.Add("errorMessage", errorMessage);
            // The same three-digit padded location text as the other single-location reports, for
            // example "002-015-003".
            string site = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");

            string inputPara = jobj.ToString();

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + inputPara + "')");
            string input_parameter = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
                return recordLogs;
            }
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('"
                                                                + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + str + "')");
            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + str);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;

            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return recordLogs;
        }
        #endregion

        #region 上报设备状态
        /// <summary>
        /// 上报设备状态
        /// </summary>
        /// <param name="locationStatus"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> PostDeviceStatusByLocation(List<WCSLocationStatus> locationStatus, out string str)
        {
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "inventory";
            string methodName = "postDeviceStatusByLocation";

            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            JArray array = new JArray();
            // One JSON object is added per status entry with all six fields; an empty list still
            // posts a request whose locationStatus array is empty.
            for (int i = 0; i < locationStatus.Count; i++)
            {
                JObject job = new JObject();
                job.Add("row", locationStatus[i].row);
                job.Add("column", locationStatus[i].column);
                job.Add("layer", locationStatus[i].layer);
                job.Add("tier", locationStatus[i].tier);
                job.Add("deviceStatus", locationStatus[i].deviceStatus);
                job.Add("statusType", locationStatus[i].statusType);
                array.Add(job);
            }
            jobj.Add("locationStatus", array);

            string inputPara = jobj.ToString();

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // Each location gets its own log row, and every row carries the whole request JSON
            // rather than only that location's part.
            for (int i = 0; i < locationStatus.Count; i++)
            {
                // Unlike the single-location methods, this location text is not padded, so row 2,
                // column 15, layer 3 becomes "2-15-3".
                string site = locationStatus[i].row + "-" + locationStatus[i].column + "-" + locationStatus[i].layer;
                logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                            + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','','" + inputPara + "')");
            }

            string input_parameter = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
                return recordLogs;
            }
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // After the reply arrives, one more row per location is added, each holding the full
            // response text as its message.
            for (int i = 0; i < locationStatus.Count; i++)
            {
                string site = locationStatus[i].row + "-" + locationStatus[i].column + "-" + locationStatus[i].layer;
                logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('"
                                                                    + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                    + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','"
                                                                    + site + "','','" + str + "')");
            }
            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + str);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;

            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return recordLogs;
        }
        #endregion

        #region 根据行获取托盘信息
        /// <summary>
        /// 根据行获取托盘信息
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> GetTrayInfoByRow(List<string> rows, out string str)
        {
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "inventory";
            string methodName = "getTrayInfoByRow";

            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            JArray array = new JArray();
            // Each row string is wrapped as {"row": value}, so the row values are sent as JSON
            // strings, not numbers.
            for (int i = 0; i < rows.Count; i++)
            {
                JObject job = new JObject();
                job.Add("row", rows[i]);
                array.Add(job);
            }

            jobj.Add("rows", array);

            string inputPara = jobj.ToString();

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // One row is written per requested row; the location and tray id columns are left
            // empty, and each row holds the full request.
            for (int i = 0; i < rows.Count; i++)
            {
                string site = rows[i];
                logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                            + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','','','" + inputPara + "')");
            }

            string input_parameter = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
                return recordLogs;
            }
            // No receive rows are added to logDatas here, so the response reaches only the file
            // log and the caller through str.
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + str);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;

            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return recordLogs;
        }
        #endregion

        #region 制程完成确认
        /// <summary>
        /// 制程完成确认
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="containercode"></param>
        /// <returns></returns>
        public ResultMsg<string> CatlProcessFinishedByLocation(string processCode, int row, int column, int layer, int tier, string resource,
            int resourcetier, string containercode)
        {
            // The return value carries a success flag and a status message taken from the reply,
            // not the raw reply text.
            ResultMsg<string> resultmsg = new ResultMsg<string>();
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "process";
            string methodName = "catlProcessFinishedByLocation";

            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("processCode", processCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("tier", tier);
            jobj.Add("resource", resource);
            jobj.Add("resourceTier", resourcetier);
            jobj.Add("containerCode", containercode);

            string inputPara = jobj.ToString();

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // The location is padded to three digits, and the container code fills the tray id
            // column of both rows.
            string site = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                            + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','"
                                                            + site + "','" + containercode + "','" + inputPara + "')");
            string input_parameter = jobj.ToString();
            // response starts empty, so if the post throws, the parse below gets an empty string
            // and the method reports a failure instead of ending early.
            string response = string.Empty;
            
            try
            {
                response = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                // Unlike the list-returning methods, there is no return here, so both log queues
                // still get this call's entries after an error.
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
            }
            try
            {
                // For an empty string DeserializeObject returns null, so indexing it throws and
                // the catch below sets IsSuccess to false.
                var deserializeObject = JsonConvert.DeserializeObject<JObject>(response);
                // Success means the statusCode value's text is exactly "0". A reply of
                // {"statusCode":0,"statusMessage":"ok"} gives true, and -1 gives false.
                resultmsg.IsSuccess = deserializeObject["statusCode"].ToString() == "0";
                // If statusMessage is missing, the indexer yields null and ToString throws, so the
                // catch overrides a success already set on the line above.
                resultmsg.Message = deserializeObject["statusMessage"].ToString();
              
            }
            catch (Exception e)
            {
                resultmsg.IsSuccess = false;
                // The exception message and stack trace are joined straight into Message for the
                // caller.
                resultmsg.Message = "[解析异常] ：" + e.Message + e.StackTrace;
            }


            DateTime chidReceiveDate = DateTime.Now;

            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName +
            "(time,logtype,site,location,trayid,message) values('"
                + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                + "','" + methodName + "_Receive','" + mWCSParas.mSystemCode + "&"
                + mWCSParas.mHouseCode + "','" + site + "','" + containercode + "','" + response + "')");

            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]" + inputPara);
            recordLogs.Add("[返回参数：]" + response);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;
            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return resultmsg;
        }
        #endregion

        #region 制程完成确认

        /// <summary>
        /// Public entry point that passes all arguments unchanged to CatlProcessFinishedByLocation
        /// and returns its result.
        /// </summary>
        public ResultMsg<string> CatlProcessFinished(string processCode, int row, int column, int layer, int tier, string resource,
            int resourcetier, string containercode)
        {
            return CatlProcessFinishedByLocation(processCode, row, column, layer, tier, resource, resourcetier, containercode);
        }
        #endregion

        #region 申请分离机取放
        /// <summary>
        /// 申请分离机取放
        /// </summary>
        /// <param name="applyList"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private ResultMsg<bool[]> ApplyDisconnectPress(List<WCSLocationInfo> applyList, out string str)
        {
            ResultMsg<bool[]> resultmsg = new ResultMsg<bool[]>();
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            string url = "process";
            string methodName = "applyDisconnectPress";

            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);

            JArray array = new JArray();
            // Each application becomes an object with row, column, layer, tier and containerCode;
            // the order of the array matches applyList, and the reply is matched by that index
            // later.
            for (int i = 0; i < applyList.Count; i++)
            {
                JObject job = new JObject();
                job.Add("row", applyList[i].Row);
                job.Add("column", applyList[i].Column);
                job.Add("layer", applyList[i].Layer);
                job.Add("tier", applyList[i].Tier);
                job.Add("containerCode", applyList[i].ContainerCode);
                array.Add(job);
            }

            jobj.Add("applyList", array);

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Each entry gets its own send row holding only that entry's compact JSON, serialized
            // from array[i], with its container code in the tray id column.
            for (int i = 0; i < applyList.Count; i++)
            {
                string inputPara = JsonConvert.SerializeObject(array[i]);
                string site = applyList[i].Row.ToString("000") + "-" + applyList[i].Column.ToString("000") + "-" + applyList[i].Layer.ToString("000");
                logDatas.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff")
                                                                + "','" + methodName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + site + "','" + applyList[i].ContainerCode + "','" + inputPara + "')");
            }

            string input_parameter = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(url, methodName, input_parameter);
            }
            catch (Exception ex)
            {
                // The method carries on after a failed post; an empty str then fails parsing, and
                // the caller gets IsSuccess false.
                recordLogs.Add("[调用(" + methodName + ")出错：" + ex.Message);
            }


            #region 返回结果说明
            ///
            /// 	statusCode	0/-1	0：成功，-1：失败
            /// 	statusMessage	-	状态描述，失败时填写
            /// 	approvedList[]	-	通过申请的位置列表
            /// 	row	number	巷道
            /// 	column	number	列
            /// 	tire	number	排
            /// 	layer	number	层
            /// 	containerCode	string	托盘码
            ///
            #endregion

            try
            {
                // Data is sized to applyList before parsing, so every slot starts as false and
                // stays false for anything not approved or when parsing fails.
                resultmsg.Data = new bool[applyList.Count];
                JObject json_res = JsonConvert.DeserializeObject<JObject>(str);
                resultmsg.Message = json_res["statusMessage"].ToString();
                // Approvals are read only when the statusCode text is "0"; any other status leaves
                // all slots false, but Message still holds the reply text.
                if (json_res["statusCode"].ToString() == "0")
                {
                    resultmsg.IsSuccess = true;
                    // If approvedList is absent, the indexer returns null and ToList throws, which
                    // the catch reports as a parse failure.
                    List<object> approveList = json_res["approvedList"].ToList<object>();
                    if (approveList != null)
                    {
                        for (int i = 0; i < applyList.Count; i++)
                        {
                            WCSLocationInfo l = applyList[i];
                            // An application counts as approved only if some approved item matches
                            // all five fields as strings. For example, an item with row 2, column
                            // 15, layer 3, tier 1 and containerCode "T1" sets Data[i] true for
                            // that entry.
                            foreach (var item in approveList)
                            {
                                // Each approved item is parsed again from its text; if one is
                                // missing any of the five keys, ToString on null throws and the
                                // whole result becomes a failure.
                                JObject j = JsonConvert.DeserializeObject<JObject>(item.ToString());
                                if (j["row"].ToString() == l.Row.ToString()
                                    && j["column"].ToString() == l.Column.ToString()
                                    && j["layer"].ToString() == l.Layer.ToString()
                                    && j["tier"].ToString() == l.Tier.ToString()
                                    && j["containerCode"].ToString() == l.ContainerCode.ToString()
                                    )
                                {
                                    resultmsg.Data[i] = true;
                                    // Stopping at the first match is enough, because a slot only
                                    // ever changes from false to true.
                                    break;
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                resultmsg.IsSuccess = false;
                resultmsg.Message = "[解析异常] ：" + ex.Message + ex.StackTrace;
            }


            // One readable line per application lists its five fields in the file trace, after the
            // reply has been handled.
            for (int i = 0; i < applyList.Count; i++)
            {
                string site = applyList[i].Row.ToString("000") + "-" + applyList[i].Column.ToString("000") + "-" + applyList[i].Layer.ToString("000");
                recordLogs.Add("[传入参数：]:  row=" + applyList[i].Row + "   column=" + applyList[i].Column + "   layer=" +
                               applyList[i].Layer + "   tier=" + applyList[i].Tier + "   containerCode=" +
                               applyList[i].ContainerCode);
            }
            DateTime chidReceiveDate = DateTime.Now;
            recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
            recordLogs.Add("[函数名称：]" + methodName);
            recordLogs.Add("[传入参数：]");
            // A second per-entry listing pairs the padded location, such as "002-015-003", with
            // that entry's compact JSON.
            for (int i = 0; i < applyList.Count; i++)
            {
                string inputPara = JsonConvert.SerializeObject(array[i]);
                string site = applyList[i].Row.ToString("000") + "-" + applyList[i].Column.ToString("000") + "-" + applyList[i].Layer.ToString("000");
                recordLogs.Add("    库位:[" + site + "]" + inputPara);
            }
            recordLogs.Add("[返回参数：]" + str);

            WCSLogType fileWCSLog = new WCSLogType();
            fileWCSLog.functionname = methodName;
            fileWCSLog.message = recordLogs.ToArray();
            fileWCSLog.flag = true;

            mFileLogMessageQueue.Enqueue(fileWCSLog);
            mDBLogMessageQueue.Enqueue(logDatas.ToArray());
            return resultmsg;
        }
        #endregion

        #region 请求断液压
        /// <summary>
        /// 请求断液压
        /// </summary>
        /// <param name="applyList"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        public ResultMsg<bool[]> CatlDisconnectPress(List<WCSLocationInfo> applyList, out string str)
        {
            // Public entry point that forwards to ApplyDisconnectPress; str receives the raw reply
            // text.
            return ApplyDisconnectPress(applyList, out str);
        }
        #endregion

        #region 序列化XML
        /// <summary>
        /// 反序列化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="XMLStr"></param>
        /// <returns></returns>
        private object DeserialXML(Type type, String XMLStr)
        {
            // XmlSerializer builds a reader for the given type; the caller must cast the returned
            // object, and malformed XML makes Deserialize throw.
            using (StringReader sr = new StringReader(XMLStr))
            {
                XmlSerializer xmldes = new XmlSerializer(type);
                return xmldes.Deserialize(sr);
            }
        }

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="type"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        private string SerialXML(Type type, object obj)
        {
            // Serializes into memory and then reads the bytes back as text.
            MemoryStream Stream = new MemoryStream();
            XmlSerializer xml = new XmlSerializer(type);
            try
            {
                xml.Serialize(Stream, obj);
            }
            catch (Exception)
            {
                throw;
            }
            // Serialize leaves the stream at its end, so it must be rewound; without this
            // ReadToEnd would return an empty string.
            Stream.Position = 0;
            StreamReader sr = new StreamReader(Stream);
            string str = sr.ReadToEnd();

            sr.Dispose();
            Stream.Dispose();

            return str;
        }
        #endregion

        #region 调剂夹空盘处理
        /// <summary>
        /// Reads the location from device.ListNumber as cross-depth-floor and passes it with
        /// floorState and device.RemoteNumberString to RENRIRA_UpdateFloorStatus. For example,
        /// "2-15-3" gives 2, 15 and 3. A part that fails to parse becomes 0, parts after the third
        /// are ignored, and fewer than three parts or a null device make the method do nothing.
        /// </summary>
        public void UpdateFloorState(Device device, int floorState)
        {
            if (device == null) { return; }

            int cross, depth, floor;
            string[] numStrings = device.ListNumber.Split('-');
            if (numStrings.Length >= 3)
            {
                int.TryParse(numStrings[0], out cross);
                int.TryParse(numStrings[1], out depth);
                int.TryParse(numStrings[2], out floor);

                RENRIRA_UpdateFloorStatus(cross, depth, floor, floorState, device.RemoteNumberString);
            }
        }
        #endregion

        #region 调剂夹自用
        private ResultMsg<string> RENRIRA_GetListFormByID(bool record, int row, int column, int layer, out string trayCode, out int process, out int get_put_req)
        {
            ResultMsg<string> resultmsg = new ResultMsg<string>();
            List<string> recordLogs = new List<string>();
            List<string> logDatas = new List<string>();
            // The full address is WCSParas.HttpURL plus this path plus the method name, and it is
            // assigned to the service proxy on every call.
            string url = "/RenriraInterfaceForForm.asmx?op=";
            string methodName = "GetListFormByID";

            // The request id packs the row unpadded, followed by a two-digit column and a
            // two-digit layer. Row 2, column 15, layer 3 gives "21503", and row 12, column 5,
            // layer 1 gives 120501. Column and layer must stay within 0 to 99 to keep the packing
            // unambiguous.
            string inputPara = row.ToString() + column.ToString("00") + layer.ToString("00");
            string location_code = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");

            DateTime chidSendDate = DateTime.Now;
            recordLogs.Add("[开始时间：]" + chidSendDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // The out values are set to defaults first, so an early return or a failed reply
            // leaves them empty or 0.
            trayCode = string.Empty;
            process = 0;
            get_put_req = 0;

            renriraFormService.FormDataRsp response;
            try
            {
                GalraRio.renriraFormService.RenriraInterfaceForForm WS = new renriraFormService.RenriraInterfaceForForm();
                WS.Url = WCSParas.HttpURL + url + methodName;
                // int.Parse runs inside the try, so a packed id that is not a valid int is
                // reported as a call error like any service failure.
                response = WS.GetListFormByID(int.Parse(inputPara));
            }
            catch (Exception ex)
            {
                // Call errors return before the end-time lines; when record is set they are queued
                // to the file log here, and the returned Message carries them too.
                string strLog = "[调用(" + methodName + ")出错：" + ex.Message;
                recordLogs.Add(strLog);

                resultmsg.Message = strLog;
                if (record) mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = methodName, message = recordLogs.ToArray(), flag = true });
                return resultmsg;
            }

            string msg =  string.Empty;
            // A null response leaves IsSuccess unset and the out values at their defaults.
            if (response != null)
            {
                // Tray code, load status and the get/put request are copied out only when the
                // service reports success.
                if (response.result)
                {
                    resultmsg.IsSuccess = true;
                    trayCode = response.data.tray_code;
                    process = response.data.load_status;
                    get_put_req = response.data.get_put_req;
                }
                // The service message replaces Message only when it is not empty, even if the call
                // failed.
                if (!string.IsNullOrEmpty(response.msg))
                {
                    resultmsg.Message = response.msg;
                }
            }
            DateTime chidReceiveDate = DateTime.Now;

            // With record false the successful path writes no file log; this method never queues
            // anything for the database log.
            if (record)
            {
                recordLogs.Add("[结束时间：]" + chidReceiveDate.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                recordLogs.Add("[耗时(ms)：]" + chidReceiveDate.Subtract(chidSendDate).TotalMilliseconds.ToString());
                recordLogs.Add("[函数名称：]" + methodName);
                recordLogs.Add("[传入参数：]" + inputPara);
                // The returned data is added to the trace only for a successful reply, serialized
                // as JSON.
                if (response != null && response.result)
                {
                    recordLogs.Add("[返回信息：]" + resultmsg.Message + ",data:" + JsonConvert.SerializeObject(response.data));
                } 
                WCSLogType fileWCSLog = new WCSLogType();
                fileWCSLog.functionname = methodName;
                fileWCSLog.message = recordLogs.ToArray();
                fileWCSLog.flag = true;
                mFileLogMessageQueue.Enqueue(fileWCSLog);
            }
            return resultmsg;
        }
        #endregion

    }
}
