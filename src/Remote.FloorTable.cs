/*
 * Handles the data this program exchanges with the WCS web services for the storage locations
 * listed in SystemCls.AllDevice. Each call method creates a new service proxy and points its Url
 * at WCSParas.HttpURL plus an asmx path and the operation name. It makes a single call and copies
 * the reply's result and msg into a ResultMsg. It then pushes a timed log record onto
 * mFileLogMessageQueue. The heartbeat is the exception and queues nothing, and the manual/auto
 * switch writes through Log_Record instead and returns nothing. Most calls identify a location by
 * a number made of the row followed by the two-digit column and the two-digit layer. The public
 * static fields hold state shared across the whole program.
 */
using CATL.MES.CellTest;
using LA_02_00_DataAccessLib;
using LA_02_03_UserManagement;
using LA_05_00_PublicPara;
using LogFactory.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GalraRio
{
    /// <summary>
    /// 与WCS+自动化交互数据
    /// </summary>
    public partial class Remote
    {
        #region 静态可访问属性
        /// <summary>
        /// 判断是否允许向WCS发送可上传数据信息
        /// </summary>
        public static bool CanUpload = false;
        /// <summary>
        /// 工装开盖检测状态-0:未确认，1:允许入库上传,2:拒绝入库上传,3:不可操作中
        /// </summary>
        public static int[] OpenCheckState = new int[SystemCls.AllDevice.Length];
        /// <summary>
        /// 静态字段在首次使用Remote时初始化(库位列表已加载之后),而不是在编译引用它的方法时
        /// </summary>
        static Remote() { }
        /// <summary>
        /// Set and read only outside these methods; nothing here changes it.
        /// </summary>
        public static bool WcsState = false;//wcs是否队列
        private static int OutOfTempChCount = 5;
        /// <summary>
        /// 关闭窗体标识
        /// </summary>
        public static bool FormClose = false;

        /// <summary>
        /// 权限预申请
        /// </summary>
        public static List<PreUpdate> PreUpdates = new List<PreUpdate>();
        /// <summary>
        /// 系统运行日志文件存放目录
        /// </summary>
        public static readonly string Log_Directory = Application.StartupPath + @"\Log";

        /// <summary>
        /// 系统运行日志文件存放目录(WCS,AGVC通讯日志,请求响应和返回)
        /// </summary>
        public static readonly string Log_WCSLog_Directory = @"D:\Wcslog";

        /// <summary>
        /// WCS通讯日志文件
        /// </summary>
        public static readonly string Log_WCSData_File = Log_WCSLog_Directory + @"\WCSLog.db";
        /// <summary>
        /// 数据库密码
        /// </summary>
        public static readonly string SqlitePWD = "<SQLITE_PASSWORD>";
        #endregion

        #region WCS通信参数

        /// <summary>
        /// 获取表单中的工装条码和料盘条码
        /// </summary>
        /// <returns></returns>
        public ResultMsg<string[]> RENRIRA_GetListFormByAll()
        {
            // Each result starts from a fresh ResultMsg. IsSuccess is only set after a reply
            // arrives, so a thrown call or a null reply returns it unchanged.
            ResultMsg<string[]> tmpResultMsg = new ResultMsg<string[]>();
            // Log lines are gathered in call order and queued as one WCSLogType record at the end,
            // or at the point of an early error return.
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "GetListFormByAll";
            // The start time is taken before the proxy is built, so the logged duration includes
            // proxy setup as well as the web call.
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // Left unassigned here because every path through the try either assigns it or returns
            // from the catch.
            GalraRio.renriraFormService.FormListDataRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                // The operation name goes into both the query string and the proxy method, for
                // example HttpURL + "/RenriraInterfaceForForm.asmx?op=GetListFormByAll".
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.GetListFormByAll();
            }
            catch (Exception ex)
            {
                // On an exception the queued record holds only the start time and this error text.
                // No end time or duration is logged, and the same text is returned as Message.
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                // IsSuccess is only ever raised here, never lowered. A reply with result false
                // keeps whatever value the new ResultMsg started with.
                if (rsp.result)
                {
                    tmpResultMsg.IsSuccess = true;
                }
                // An empty msg does not overwrite Message, so a successful reply without text
                // leaves Message as it was.
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
                // When the reply has no data, Data stays unset even if result was true, so callers
                // must check Data for null separately from IsSuccess.
                if (rsp.data != null)
                {
                    // Data runs parallel to SystemCls.AllDevice: entry i holds the tray code for
                    // AllDevice[i], whatever order the reply lists its items in.
                    tmpResultMsg.Data = new string[SystemCls.AllDevice.Length];
                    for (int index = 0; index < tmpResultMsg.Data.Length; index++)
                    {
                        // The try sits per location, so one malformed ListNumber blanks only its
                        // own entry and the loop goes on.
                        try
                        {
                            // ListNumber must have at least three dash-separated numeric parts.
                            // Fewer parts, or text that will not parse, throw and land in the
                            // catch below.
                            string[] strArr = SystemCls.AllDevice[index].ListNumber.Split('-');
                            // Builds the same id the WCS uses. For example, "1-2-3" gives 1*10000
                            // + 2*100 + 3 = 10203, which matches the string "1"+"02"+"03" built by
                            // the update methods whenever the column and layer are below 100.
                            int floorValue = int.Parse(strArr[0]) * 10000 + int.Parse(strArr[1]) * 100 + int.Parse(strArr[2]);
                            // If several reply items share an id, the first one wins. If none
                            // matches, rspItem is null.
                            var rspItem = rsp.data.FirstOrDefault(o => o.id == floorValue);
                            // A location with no matching reply item gets null here, while one
                            // whose ListNumber could not be parsed gets "" from the catch. Callers
                            // can tell the two cases apart.
                            tmpResultMsg.Data[index] = rspItem?.tray_code;

                        }
                        catch (Exception)
                        {
                            tmpResultMsg.Data[index] = "";
                        }
                    }
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            // The reply data is serialized into the log only when result is true. A failed reply
            // logs timing and the function name but not its msg.
            if (rsp != null)
            {
                if (rsp.result)
                {
                    Logs.Add("[返回信息：]" + tmpResultMsg.Message + ",data:" + JsonConvert.SerializeObject(rsp.data));
                }
            }
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 获取工装信息
        /// </summary>
        public ResultMsg<string[]> RENRIRA_GetTrayInfo(string traycode)
        {
            // Follows the same call pattern as the list query, but goes through the tray service
            // and passes the tray code straight through.
            ResultMsg<string[]> tmpResultMsg = new ResultMsg<string[]>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForTray.asmx?op=";
            string InterfaceName = "GetTrayInfo";
            // Unlike the other calls, the start time is recorded here but only written to the log
            // after the call, so the log lines come out in the same order as the other methods.
            DateTime commStart = DateTime.Now;
            RenriraTrayService.TrayDataRsp rsp;
            try
            {
                RenriraTrayService.RenriraInterfaceForTray webService = new RenriraTrayService.RenriraInterfaceForTray();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.GetTrayInfo(traycode);
            }
            catch (Exception ex)
            {
                // This error path returns before the start time is added to Logs, so the queued
                // record contains only the error text.
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                if (rsp.result)
                {
                    tmpResultMsg.IsSuccess = true;
                }
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
                // battcodes is split on commas with empty entries kept, so ",," yields empty codes
                // at those places. A reply without data or battcodes leaves Data null.
                tmpResultMsg.Data = rsp.data?.battcodes?.Split(',');
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            // The tray code is logged as passed in, including when it is null or empty.
            Logs.Add("[传入参数：]" + traycode);
            if (rsp != null)
            {
                if (rsp.result)
                {
                    Logs.Add("[返回信息：]" + tmpResultMsg.Message + ",data:" + JsonConvert.SerializeObject(rsp.data));
                }
            }
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 2.1.WCS通知上位机更新货架状态(1 -测试完成 2 - 空闲 3 - 正在测试 4 - 收数完成 5-待启动,6-测完脱开,7-手动,8-库位锁定, 9 - 离线)
        /// </summary>
        /// <param name="row">排数</param>
        /// <param name="column">列数</param>
        /// <param name="layer">层数</param>
        /// <param name="status">状态</param>
        /// <param name="remoteNumber">远程库位号</param>
        /// <returns></returns>
        public ResultMsg<string> RENRIRA_UpdateFloorStatus(int row, int column, int layer, int status, string remoteNumber)
        {
            // The local copy of the location state is matched by RemoteNumberString, not by row,
            // column and layer. It is updated before the WCS call, so it changes even when the
            // call then fails.
            var floor = SystemCls.AllDevice.FirstOrDefault(o => o.RemoteNumberString == remoteNumber);
            if (floor != null)
            {
                // A location whose state is "11" keeps that value. Every other state, including
                // one with no match in the list, is overwritten with the new status as text.
                if (floor.DeviceRemoteState != "11")
                {
                    floor.DeviceRemoteState = status.ToString();
                }
            }
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateFloorStatus";
            // Builds the WCS location id from the arguments. Row 1, column 5, layer 3 give
            // "1"+"05"+"03" = "10503", which parses to 10503.
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                // The int.Parse sits inside the try, so an id that does not parse (for example
                // from a negative column, which formats as "-05") is reported as a call error, not
                // thrown to the caller.
                rsp = webService.UpdateFloorStatus(int.Parse(remoteNo), status);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                // Unlike the query methods, IsSuccess copies result directly, so a reply with
                // result false sets it to false.
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // The description is used only for the log line. The WCS receives the raw status
            // number.
            string updateStatus = GetFloorStateDescription(status);
            // Logs the id, the numeric status and its description; status 3 appears as
            // "state=3_正在测试".
            string tmpLog = string.Format("[传入参数]=｛id={0},state={1}_{2}｝", remoteNo, status, updateStatus);
            Logs.Add(tmpLog);
            tmpLog = string.Format("[返回信息]=｛result={0},msg={1}｝", tmpResultMsg.IsSuccess, tmpResultMsg.Message);
            Logs.Add(tmpLog);
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 获取库位状态描述
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetFloorStateDescription(int status)
        {
            string result = "";
            switch (status)
            {
                case 1: result = "测试完成"; break;
                case 2: result = "空闲"; break;
                case 3: result = "正在测试"; break;
                case 4: result = "收数完成"; break;
                case 5: result = "待启动"; break;
                case 6: result = "测完脱开"; break;
                case 7: result = "手动"; break;
                case 8: result = "库位锁定"; break;
                // Any value outside 1 to 8 falls here, including 0, 9 and negative numbers, so all
                // of them are logged as 离线.
                default: result = "离线"; break;
            }
            return result;
        }

        /// <summary>
        /// 2.2.WCS通知上位机更新上位机报警
        /// </summary>
        /// <param name="row">排数</param>
        /// <param name="column">列数</param>
        /// <param name="layer">层数</param>
        /// <param name="alarm">报警信息</param>
        /// <returns></returns>
        private ResultMsg<string> RENRIRA_UpdateMacAlarm(int row, int column, int layer, string alarm)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateMacAlarm";
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                // The alarm text is sent as is; null or empty text is not filtered out before the
                // call.
                rsp = webService.UpdateMacAlarm(int.Parse(remoteNo), alarm);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            Logs.Add("[传入参数：]" + remoteNo + " => " + alarm);
            // The reply message is logged only when it is non-empty, so a bare success leaves no
            // 返回信息 line.
            if (!string.IsNullOrEmpty(tmpResultMsg.Message))
            {
                Logs.Add("[返回信息：]" + tmpResultMsg.Message);
            }
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 2.3.WCS通知上位机更新取放电应答状态(0-无应答 1 - 允许取 2 - 允许放)
        /// </summary>
        /// <param name="row">排数</param>
        /// <param name="column">列数</param>
        /// <param name="layer">层数</param>
        /// <param name="status">状态</param>
        /// <returns></returns>
        public ResultMsg<string> RENRIRA_UpdateGetPutAns(int row, int column, int layer, int status, bool saveLog = true)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateGetPutAns";
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                // The status is sent as given. The 0/1/2 meanings are used below only to label the
                // log line.
                rsp = webService.UpdateGetPutAns(int.Parse(remoteNo), status);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                if (saveLog) mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                // Any non-null reply always leaves a non-empty Message, because an empty msg is
                // replaced with "无返回". A null reply leaves Message unchanged.
                tmpResultMsg.Message = string.IsNullOrEmpty(rsp.msg) ? "无返回" : rsp.msg;
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // Starts from the number itself, so a status outside 0 to 2 is logged as its digits,
            // for example "=> 5".
            string result = status.ToString();
            switch (status)
            {
                case 0: result = "无应答"; break;
                case 1: result = "允许取"; break;
                case 2: result = "允许放"; break;
            }
            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            Logs.Add("[传入参数：]" + remoteNo + " => " + result);
            // Unlike the alarm methods, this line is always added, because Message is filled
            // whenever a reply arrived.
            Logs.Add("[返回信息：]" + tmpResultMsg.Message);
            if (saveLog)
            {
                WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
                mFileLogMessageQueue.Enqueue(wcslog);
            }
            return tmpResultMsg;
        }

        /// <summary>
        /// 2.4.WCS通知上位机更新针床报警信息
        /// </summary>
        /// <param name="row">排数</param>
        /// <param name="column">列数</param>
        /// <param name="layer">层数</param>
        /// <param name="alarm">报警信息</param>
        /// <returns></returns>
        private ResultMsg<string> RENRIRA_UpdateNeedleBedSmoke(int row, int column, int layer, int alarm)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateNeedleBedSmoke";
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.UpdateNeedleBedSmoke(int.Parse(remoteNo), alarm);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            // The alarm number is logged in decimal after the location id, for example "10503 =>
            // 1".
            Logs.Add("[传入参数：]" + remoteNo + " => " + alarm);
            if (!string.IsNullOrEmpty(tmpResultMsg.Message))
            {
                Logs.Add("[返回信息：]" + tmpResultMsg.Message);
            }
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 2.5.WCS通知上位机更新启动指令下发状态
        /// </summary>
        /// <param name="row">排数</param>
        /// <param name="column">列数</param>
        /// <param name="layer">层数</param>
        /// <param name="status">状态</param>
        /// <returns></returns>
        private ResultMsg<string> RENRIRA_UpdateStartMac(int row, int column, int layer, int status)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateStartMac";
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.UpdateStartMac(int.Parse(remoteNo), status);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            Logs.Add("[耗时(ms)：]" + commEnd.Subtract(commStart).TotalMilliseconds.ToString());
            Logs.Add("[函数名称：]" + InterfaceName);
            // Only remoteNo is logged here; the status sent to the WCS does not appear in the
            // record.
            Logs.Add("[传入参数：]" + remoteNo);
            if (!string.IsNullOrEmpty(tmpResultMsg.Message))
            {
                Logs.Add("[返回信息：]" + tmpResultMsg.Message);
            }
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 2.7.WCS通知上位机更新手动状态
        /// </summary>
        /// <param name="listNumber">列表号</param>
        /// <param name="lockflag">手动状态标识</param>
        /// <param name="lockres">锁定原因</param>
        public void RENRIRA_UpdateManualAuto(string listNumber, int lockflag, string lockres)
        {
            string tmpStr;
            try
            {
                // TryParse leaves 0 in a part that does not parse, so "x-2-3" becomes row 0 and id
                // "0"+"02"+"03" = "00203", which is sent as 203 and not rejected.
                int row, col, floor;
                // A listNumber with fewer than three parts throws IndexOutOfRangeException here. A
                // null listNumber throws too. Both are caught by the outer catch.
                string[] strArr = listNumber.Split('-');
                int.TryParse(strArr[0], out row);
                int.TryParse(strArr[1], out col);
                int.TryParse(strArr[2], out floor);
                string remoteNo = row.ToString() + col.ToString("00") + floor.ToString("00");
                string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
                string InterfaceName = "UpdateManualAuto";
                tmpStr = "[WCS]:向WCS发送手自动切换[" + listNumber + "]";
                Log_Record(tmpStr, true);
                // Starts as null so the result check below runs even after the inner catch. A
                // failed call therefore writes two records: the error, then the "no reply"
                // message.
                renriraFormService.MsgRsp rsp = null;
                try
                {
                    renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                    webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                    rsp = webService.UpdateManualAuto(int.Parse(remoteNo), lockflag);
                }
                catch (Exception ex)
                {
                    // The exception is logged but not rethrown. Execution falls through to the
                    // null-reply branch.
                    tmpStr = "[WCS]:[" + listNumber + "]调用(UpdateManualAuto)出错：" + ex.Message;
                    Log_Record(tmpStr, true);
                }
                if (rsp == null)
                {
                    tmpStr = "[WCS]:手自动切换[" + listNumber + "]失败:WCS无返回信息";
                }
                else if (!rsp.result)
                {
                    tmpStr = "[WCS]:手自动切换[" + listNumber + "]失败:" + rsp.msg;
                }
                else
                {
                    tmpStr = "[WCS]:手自动切换[" + listNumber + "]完成";
                    // lockflag values outside 0 to 3 still count as success but get no mode
                    // suffix.
                    switch (lockflag)
                    {
                        case 0: tmpStr += "=>自动"; break;
                        case 1: tmpStr += "=>可入不可出"; break;
                        case 2: tmpStr += "=>可出不可入"; break;
                        case 3: tmpStr += "=>手动"; break;
                    }
                }
                Log_Record(tmpStr, true);
            }
            catch (Exception ex)
            {
                tmpStr = "[WCS]:手自动切换[" + listNumber + "]出错:" + ex.Message;
                // Only this outer-error path passes false to Log_Record. Every other message here
                // passes true.
                Log_Record(tmpStr, false);
            }
        }

        /// <summary>
        /// 发送心跳
        /// </summary>
        /// <returns></returns>
        private ResultMsg<string> RENRIRA_UpdateSysLive(string pcid)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateSysLive";
            renriraFormService.MsgRsp rsp = null;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.UpdateSysLive(pcid);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                tmpResultMsg.Message = strResult;
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            return tmpResultMsg;
        }

        /// <summary>
        /// 上位机通知WCS进盘信息
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="trayCode"></param>
        /// <param name="load_status"></param>
        public ResultMsg<string> RENRIRA_UpdateLoadStatusForTray(int row, int column, int layer, string trayCode, int load_status)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForTray.asmx?op=";
            string InterfaceName = "UpdateLoadStatusForTray";
            // Used only in the log text, padded to three digits per part, for example
            // "001-002-003". The service call itself identifies the tray by trayCode alone.
            string remoteNoDescription = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            RenriraTrayService.MsgRsp rsp;
            try
            {
                RenriraTrayService.RenriraInterfaceForTray webService = new RenriraTrayService.RenriraInterfaceForTray();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                // trayCode and load_status are forwarded unchanged. The row, column and layer are
                // never sent to the WCS.
                rsp = webService.UpdateLoadStatusForTray(trayCode, load_status);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));

            // Logs the padded location, the tray code and the load status together, so the record
            // ties the tray to its location even though the WCS was not told the location.
            string tmpLog = string.Format("[传入参数]=｛id={0},trayCode={1},load_status={2}｝", remoteNoDescription, trayCode, load_status);
            Logs.Add(tmpLog);
            tmpLog = string.Format("[返回信息]=｛result={0},msg={1}｝", tmpResultMsg.IsSuccess, tmpResultMsg.Message);
            Logs.Add(tmpLog);
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }

        /// <summary>
        /// 上位机通知WCS测试完成
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="status"></param>
        public ResultMsg<string> RENRIRA_UpdateFormResult(int row, int column, int layer, int status)
        {
            ResultMsg<string> tmpResultMsg = new ResultMsg<string>();
            List<string> Logs = new List<string>();
            string InterfacePath = "/RenriraInterfaceForForm.asmx?op=";
            string InterfaceName = "UpdateFormResult";
            string remoteNo = row.ToString() + column.ToString("00") + layer.ToString("00");
            DateTime commStart = DateTime.Now;
            Logs.Add("[开始时间：]" + commStart.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            renriraFormService.MsgRsp rsp;
            try
            {
                renriraFormService.RenriraInterfaceForForm webService = new renriraFormService.RenriraInterfaceForForm();
                webService.Url = WCSParas.HttpURL + InterfacePath + InterfaceName;
                rsp = webService.UpdateFormResult(int.Parse(remoteNo), status);
            }
            catch (Exception ex)
            {
                string strResult = "[调用(" + InterfaceName + ")出错：" + ex.Message;
                Logs.Add(strResult);
                tmpResultMsg.Message = strResult;
                mFileLogMessageQueue.Enqueue(new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true });
                return tmpResultMsg;
            }
            if (rsp != null)
            {
                tmpResultMsg.IsSuccess = rsp.result;
                if (!string.IsNullOrEmpty(rsp.msg))
                {
                    tmpResultMsg.Message = rsp.msg;
                }
            }
            DateTime commEnd = DateTime.Now;
            Logs.Add("[结束时间：]" + commEnd.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            string tmpLog = string.Format("[传入参数]=｛id={0},state={1}｝", remoteNo, status);
            Logs.Add(tmpLog);
            tmpLog = string.Format("[返回信息]=｛result={0},msg={1}｝", tmpResultMsg.IsSuccess, tmpResultMsg.Message);
            Logs.Add(tmpLog);
            WCSLogType wcslog = new WCSLogType { functionname = InterfaceName, message = Logs.ToArray(), flag = true };
            mFileLogMessageQueue.Enqueue(wcslog);
            return tmpResultMsg;
        }
        #endregion
    }
}
