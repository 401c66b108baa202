/*
 * These are steps of the automatic flow for one storage-location device. They cover starting work
 * from a template, checking temperature and voltages before a start, pushing firmware to the
 * mid-level controller and lower units, checking the running versions against a version-control
 * file, the WCS heartbeat, uploading results to MES, timeout diagnosis and switching to manual.
 * The methods work mostly through shared state on Device: they queue commands into
 * device.OrderList under its lock, write progress text to AutoFlowInfo, and set errors in
 * UploadWCSException. Several of them block the calling thread for many seconds with Thread.Sleep
 * and polling loops.
 */
using LA_05_00_PublicPara;
using LogFactory;
using LogFactory.Controller;
using static LogFactory.Domain;
using LogFactory.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GalraRio
{
    public partial class Remote
    {
        /// <summary>
        /// Prepares a device for a new job in two databases. First it updates the chart-data
        /// database, then it applies WorkInfoDAO's update statements to the device's own .wi file.
        /// The return value reflects only the second batch: it is true when that batch reports
        /// "ok", and the result of the first update is not checked.
        /// </summary>
        public bool StartWorkWithTemplate(Device device)
        {
            device.InitLastCharts();

            LA_02_00_DataAccessLib.SQLiteEngine SQLiteEngine = new LA_02_00_DataAccessLib.SQLiteEngine(device.WorkInfo.ChartDataPath);
            // The statement has no WHERE clause, so every row of workinfo in the chart-data file
            // gets the list number, the remote number and the current time.
            string sqlStr = string.Format("update workinfo set DeviceListNumber='{0}',remoteNumber='{1}',starttime='{2}'", device.ListNumber, device.RemoteNumberString, DateTime.Now);
            SQLiteEngine.ExecuteNoQuery(sqlStr);

            List<string> strList = WorkInfoDAO.GetUpdateForWi(device);
            // The variable is reused for a different file,
            // WorkInfoDirectory\<RemoteNumberString>.wi, so statements from GetUpdateForWi never
            // touch the chart-data database.
            SQLiteEngine = new LA_02_00_DataAccessLib.SQLiteEngine(Device.WorkInfoDirectory + "\\" + device.RemoteNumberString + ".wi");
            string res = SQLiteEngine.ExecuteNoQuery(strList.ToArray(), 0);
            return res == "ok";
        }

        /// <summary>
        /// 检查当前设备温度,是否满足启动条件
        /// </summary>
        /// <param name="device">已经在StartWork赋值Para的设备</param>
        /// <param name="outList">不满足条件的通道</param>
        /// <returns>通过or失败</returns>
        public bool CheckTempBeforeStart(Device device, out List<int> outList)
        {
            outList = new List<int>();
            for (int j = 0; j < device.Channels.Length; j++)
            {
                // A channel whose BatPara entry is 1 is never checked and never appears in
                // outList.
                if (device.WorkInfo.BatPara[j] == 1) continue;
                // Only the first realtime sample, index 0, is used as the channel's current
                // temperature.
                float temp = device.Channels[j].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BatTemperatureValue;
                // Both limits are exclusive. A temperature exactly equal to the low or the high
                // bound passes.
                if ((temp < SystemCls.BeforeRunBatTemp_Low) || (temp > SystemCls.BeforeRunBatTemp_UP))
                {
                    outList.Add(j);
                }
            }
            // The result is true when no channel failed, including when every channel was skipped.
            return (outList.Count <= 0);
        }

        /// <summary>
        /// 启动前电压测量判断，在StartWork中调用，判断电池采样数据是否满足设置的电压范围，采样和，压差，均匀性
        /// </summary>
        /// <param name="device">设备对象</param>
        public ResultMsg<string> CheckDeviceVoltage(Device device)
        {
            ResultMsg<string> resMsg = new ResultMsg<string>();
            resMsg.IsSuccess = true;
            // In series mode every 12 consecutive channels form one group whose sample voltages
            // are summed. Otherwise each channel is its own group. The channel count must then be
            // a multiple of 12 so that ch / seriesCount stays below the group count. Example: 24
            // channels give 2 groups, with channels 0 to 11 in group 0.
            int seriesCount = (LA_04_00_FlowPara.FlowParaCls.IsSeries ? 12 : 1);//电池串数 除数
            float[] seriesSumVol = new float[device.Channels.Length / seriesCount];
            // For each channel the checks run in a fixed order: sample voltage, port voltage, tab
            // voltage, then the tab-minus-sample difference. The first failure on any channel ends
            // the whole scan, and its message names that 1-based channel.
            for (int ch = 0; ch < device.Channels.Length; ch++)
            {
                if (device.WorkInfo.BatPara[ch] == 1) continue;
                float batVol = device.Channels[ch].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Voltage;
                if ((batVol < SystemCls.BeforeRunBatVol_Low) || (batVol > SystemCls.BeforeRunBatVol_UP))
                {
                    resMsg.IsSuccess = false;
                    resMsg.Message = $"开始前采样电压超限,电池[{ch + 1}]:{batVol}mv";
                    break;
                }
                // A channel is added to its group's sum only after its sample voltage has passed.
                // Skipped channels add nothing, so their group sum is lower by their voltage.
                seriesSumVol[ch / seriesCount] += batVol;

                float boardVol = device.Channels[ch].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BoardPointVoltage;
                if ((boardVol < SystemCls.BeforeRunPortVol_Low) || (boardVol > SystemCls.BeforeRunPortVol_UP))
                {
                    resMsg.IsSuccess = false;
                    resMsg.Message = $"开始前端口电压超限,电池[{ch + 1}]:{boardVol}mv";
                    break;
                }
                float lineVol = device.Channels[ch].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].LineVoltage;
                if ((lineVol < SystemCls.BeforeRunLineVol_Low) || (lineVol > SystemCls.BeforeRunLineVol_UP))
                {
                    resMsg.IsSuccess = false;
                    resMsg.Message = $"开始前极耳超限,电池[{ch + 1}]:{lineVol}mv";
                    break;
                }
                // Example: a tab voltage of 3650 mv and a sample voltage of 3600 mv give 50 mv,
                // which must lie strictly inside the BeforeRunDiffVol limits.
                float diffValue = lineVol - batVol;
                if ((diffValue < SystemCls.BeforeRunDiffVol_Low) || (diffValue > SystemCls.BeforeRunDiffVol_UP))
                {
                    resMsg.IsSuccess = false;
                    resMsg.Message = $"(极耳-采样)压差超限,电池[{ch + 1}]:{lineVol} - {batVol} = {diffValue}mv";
                    break;
                }
            }
            // The group-sum check runs only when every per-channel check passed. Otherwise the
            // sums may be incomplete because the loop stopped early.
            if (resMsg.IsSuccess)
            {
                for (int x = 0; x < seriesSumVol.Length; x++)
                {
                    // Whether a group is skipped, and which port voltage it is compared with, both
                    // depend only on the group's first channel, x*seriesCount. Example: group 1 in
                    // series mode uses channel 12's port voltage against the sum of channels 12 to
                    // 23.
                    if (device.WorkInfo.BatPara[x * seriesCount] == 1) continue;
                    float boardVol = device.Channels[x * seriesCount].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BoardPointVoltage;
                    // Example in series mode: twelve cells at 3600 mv sum to 43200 mv. A port
                    // voltage of 43250 mv gives a difference of 50 mv, which is compared against
                    // the BeforeRunDiffSum limits.
                    float diffValue = boardVol - seriesSumVol[x];
                    if ((diffValue < SystemCls.BeforeRunDiffSum_Low) || (diffValue > SystemCls.BeforeRunDiffSum_UP))
                    {
                        resMsg.IsSuccess = false;
                        // The number in brackets here is the 1-based group number, not a channel
                        // number.
                        resMsg.Message = $"(端口-采样和)压差超限,通道[{x + 1}]:{boardVol} - {seriesSumVol[x]} = {diffValue}mv";
                        break;
                    }
                }
            }
            // When everything passes, IsSuccess stays true and Message is left unset.
            return resMsg;
        }

        /// <summary>
        /// 版本更新
        /// </summary>
        private void PreUpdateStart(int index, List<PreUpdate> preList)
        {
            // Receives the output text from ShellHelper.RunCMD for the TFTP path.
            string outMsg = null;
            // With nothing to update, only the device's pre-update flag is cleared. The finally
            // block below does not run on this path.
            if (preList == null || preList.Count < 1)
            {
                //清空标识
                PreUpdateFlag[index] = PreUpdateEnum.None;
                return;
            }

            // The same index selects both the device and its entry in PreUpdateFlag.
            Device device = SystemCls.AllDevice[index];
            try
            {
                device.AutoFlowInfo = $"**********预更新·开始**********";
                // Each lower-unit entry sets bit (Index - 1), with Index counted from 1. Example:
                // Index 1 and Index 3 give mask 0b101, which is 5.
                int mask = 0;
                int count = 0;
                bool hasMid = false;
                string slavePath = "";
                // Only entries in the Saved state are handled. Mid-level entries are sent at once,
                // in list order. Lower-unit entries are only collected here and sent together
                // after the loop.
                foreach (PreUpdate res in preList)
                {
                    if (res.PreState != PreUpdateEnum.Saved) continue;
                    if (res.IsMid)
                    {
                        hasMid = true;
                        if (res.UpdateMode == PreUpdateModeEnum.TFTP)
                        {
                            //方式一：外部工具，TFTP更新方式（适用1.66版本）
                            List<string> strs = new List<string>() { @"tftp -i " + device.IP + @" put """ + res.Path?.Trim('"') + @"""" };
                            // An empty result string is taken as success. Any other text is
                            // reported as the failure reason.
                            string result = ShellHelper.RunCMD(strs, ref outMsg);


                            if (result == "")
                            {
                                device.AutoFlowInfo = $"更新中位机(TFTP)成功";
                            }
                            else
                            {
                                device.AutoFlowInfo = $"更新中位机(TFTP)失败：{result}";
                            }
                            // Only the TFTP path marks the entry Updated and writes it through
                            // PreUpdateDAO.
                            res.PreState = PreUpdateEnum.Updated;//更新结束
                            PreUpdateDAO.Update(res);
                        }
                        else if (res.UpdateMode == PreUpdateModeEnum.IAP)
                        {
                            //需要标识原始值
                            Master_VersionCls oldMaster = device.Master_Version;
                            // The timeout is measured from this moment, so reading the file, the 4
                            // s wait and the polling all count toward PreUpdate.TimeOut.
                            DateTime preTime = DateTime.Now;
                            //方式二：IAP方式
                            FileCacheCls fileCache = PreUpdateController.ReadFile(res.Path);
                            // A mid-level file that cannot be read is skipped without a log entry.
                            // A lower-unit file that cannot be read is logged and not sent.
                            if (fileCache == null) continue;
                            //中位机升级标识 0
                            List<byte> lbytes = new List<byte>();
                            // The payload layout is: a 4-byte target mask (0 selects the mid-level
                            // controller), the 4-byte file length, an optional 4-byte CRC, then
                            // the file bytes. The integers are written in machine byte order by
                            // BitConverter.
                            lbytes.AddRange(BitConverter.GetBytes(0));
                            lbytes.AddRange(BitConverter.GetBytes(fileCache.FileBytes.Length));
                            if (SystemCls.SendOrderWithCrc_0x01)
                                lbytes.AddRange(BitConverter.GetBytes(fileCache.CrcValue));
                            lbytes.AddRange(fileCache.FileBytes);
                            device.UpdateLowComputerByteData = lbytes.ToArray();
                            // Commands are queued rather than sent here, and every access to
                            // OrderList takes its lock. Command 0x01 carries the file.
                            lock (device.OrderList) device.OrderList.Add(new object[] { 0x01, device.UpdateLowComputerByteData });
                            // After 4 s, command 0xA8 is queued with a 4-byte zero payload. The
                            // status message calls this the reset that starts the update.
                            Thread.Sleep(4000);
                            lock (device.OrderList) device.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
                            device.AutoFlowInfo = $"发送中位机文件完成,发送复位开始更新";
                            //版本没有变。当变化时，说明版本更新完成。时间已经超过设定值，直接结束
                            while (true)
                            {
                                if (DateTime.Now.Subtract(preTime).TotalSeconds > PreUpdate.TimeOut)
                                {
                                    device.AutoFlowInfo = $"更新中位机失败(版本未变),超时({PreUpdate.TimeOut}S)结束";
                                    break;
                                }
                                // oldMaster is the object held before the update. Completion is
                                // detected when Master_Version now has a non-empty time that
                                // differs from that object's time.
                                if (!string.IsNullOrWhiteSpace(device.Master_Version?.time) && oldMaster.time != device.Master_Version.time)
                                {
                                    device.AutoFlowInfo = "版本号已变动，更新中位机完成";
                                    break;
                                }
                                Thread.Sleep(3000);
                            }
                        }
                    }
                    else
                    {
                        // Later entries overwrite slavePath, so the file of the last Saved
                        // lower-unit entry is sent to every selected unit. Duplicate indexes raise
                        // count without adding bits.
                        mask |= 1 << (res.Index - 1);
                        slavePath = res.Path;
                        count++;
                    }
                }
                // Lower units are updated only when at least one lower-unit entry was collected.
                if (mask != 0)
                {
                    if (hasMid)
                    {
                        device.AutoFlowInfo = "中位机更新完成，延时20s再更新下位机";
                        Thread.Sleep(20000);
                    }
                    // When all 32 units are selected every bit of the mask is set. Mask 0 would
                    // select the mid-level controller instead.
                    if (count == 32) mask = -1;
                    // The list reference is taken before sending. The polling loop below compares
                    // it with whatever list Master_Version holds later.
                    List<Slave_VersionCls> slaveList = device.Master_Version.Slave_Version;
                    DateTime dt = DateTime.Now;
                    FileCacheCls fileCache = PreUpdateController.ReadFile(slavePath);
                    if (fileCache == null)
                    {
                        Log_Record($"库位[{device.RemoteNumberString}]下位机文件读取失败,不更新下位机:{slavePath}", true);
                        // Returning here still runs the finally block, so the flag and the entry
                        // states are reset.
                        return;
                    }
                    List<byte> lbytes = new List<byte>();
                    // Here the first four bytes carry the unit mask instead of 0. The rest of the
                    // layout is the same as for the mid-level file.
                    lbytes.AddRange(BitConverter.GetBytes(mask));
                    lbytes.AddRange(BitConverter.GetBytes(fileCache.FileBytes.Length));
                    if (SystemCls.SendOrderWithCrc_0x01)
                        lbytes.AddRange(BitConverter.GetBytes(fileCache.CrcValue));
                    lbytes.AddRange(fileCache.FileBytes);
                    device.AutoFlowInfo = $"下位机开始更新，掩码=0x{mask:X2},等待30s.....";
                    device.UpdateLowComputerByteData = lbytes.ToArray();
                    device.UpdateLowComputerCount = 5;
                    lock (device.OrderList) device.OrderList.Add(new object[] { 0x01, device.UpdateLowComputerByteData });
                    // The 30 s wait already counts toward PreUpdate.TimeOut, because dt was taken
                    // before it.
                    Thread.Sleep(30000);
                    // 指定时间内，对指定的设备的版本进行检查
                    // 设置时间到了说明过时了，直接结束
                    // 当版本的时间字段改变，说明更新成功
                    while (true)
                    {
                        if (DateTime.Now.Subtract(dt).TotalSeconds > PreUpdate.TimeOut)
                        {
                            device.AutoFlowInfo = $"更新下位机超时({PreUpdate.TimeOut}S)结束";
                            break;
                        }
                        // isTimeOut stays true, and the loop ends, when no selected unit with a
                        // non-empty captured time still shows an equal time at the same index.
                        // Units with an empty captured time are ignored, so if all of them are
                        // empty the loop ends on its first pass.
                        bool isTimeOut = true;
                        for (int i = 0; i < slaveList.Count; i++)
                        {
                            if ((mask & (1 << i)) == 0) continue;
                            string time = slaveList[i].time;
                            if (string.IsNullOrWhiteSpace(time)) continue;

                            if (device.Master_Version.Slave_Version[i].time == slaveList[i].time)
                            {
                                isTimeOut = false;
                            }
                        }
                        if (isTimeOut)
                        {
                            break;
                        }
                        Thread.Sleep(3000);
                    }
                    //重启
                    lock (device.OrderList) device.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
                    device.AutoFlowInfo = $"更新下位机结束,发送二次复位";
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged and not rethrown. The finally block still resets the
                // state.
                Log_Record($"库位[{device.RemoteNumberString}]预更新出错:{ex.Message}", true);
            }
            finally
            {
                PreUpdateFlag[index] = PreUpdateEnum.None;
                // Every entry is set back to None on the objects only. This reset is not written
                // through PreUpdateDAO here.
                foreach (PreUpdate res in preList)
                {
                    res.PreState = PreUpdateEnum.None;
                }
                device.AutoFlowInfo = $"**********预更新·结束**********";
            }
        }

        #region ========内部方法============================

        /// <summary>
        /// 检查BCS的当前执行版本是否在文件里
        /// </summary>
        public static bool CheckVersion(string versionPath, Device mDevice)
        {
            string msg = $"[BCS<--MES]:获取MES版本管控文件路径：" + versionPath;
            mDevice.AutoFlowInfo = msg;
            List<LA_05_00_PublicPara.Model.ProgramVersion> versionModels = SystemCls.GetVersionsFromPath(versionPath);
            // Only the two early failures, an empty parse and no matching entries, set
            // UploadWCSException. Every later result is only logged to AutoFlowInfo.
            if (versionModels == null || versionModels.Count < 1)
            {
                msg = "版本文件解析为空,请检查版本文件";
                mDevice.UploadWCSException = msg;
                return false;
            }
            for (int i = 0; i < versionModels.Count; i++)
            {
                // Versions are trimmed so that spaces in the file do not break the exact string
                // comparisons below. Every entry must have a non-null Version for Trim to succeed.
                versionModels[i].Version = versionModels[i].Version.Trim();
            }
            // The Process column is matched against the description text of the current FlowType
            // enum value.
            string flowTypeStr = LA_02_10_EnumCls.EnumCls.GetEnumDescription<LA_02_10_EnumCls.FlowTypeEnum>(LA_04_00_FlowPara.FlowParaCls.FlowType);
            List<LA_05_00_PublicPara.Model.ProgramVersion> lineAreaVersions = versionModels.FindAll((o) =>
            {
                return (o.Line == SystemCls.Line && o.Area == SystemCls.Area && o.Process == flowTypeStr && o.IsValid);
            });
            if (lineAreaVersions == null || lineAreaVersions.Count < 1)
            {
                msg = $"版本文件没有属于区域[{SystemCls.Area}],拉线[{SystemCls.Line}],工序[{flowTypeStr}] 的有效版本信息,请检查版本文件";
                mDevice.UploadWCSException = msg;
                return false;
            }
            #region 上位机检查
            List<LA_05_00_PublicPara.Model.ProgramVersion> models = lineAreaVersions.FindAll((o) => { return o.ProgramType == "UP-PROG"; });
            // The match is an exact, case-sensitive string comparison with the running
            // host-program version.
            bool upState = (models != null && models.Exists((o) => { return o.Version == SystemCls.UpVersion; }));
            string mVersions = string.Join(",", models.Select((o) => { return o.Version; }));
            msg = $"上位机版本检查{upState}，当前版本:{SystemCls.UpVersion}|管控版本{mVersions}";
            mDevice.AutoFlowInfo = msg;
            #endregion 上位机检查

            #region 中位机检查
            // When Master_Version is null, midVersion is null and cannot match, because every
            // Version was trimmed to a non-null string.
            string midVersion = mDevice.Master_Version?.version;
            models = lineAreaVersions.FindAll((o) => { return o.ProgramType == "MI-PROG"; });
            bool midState = models != null && (models.Exists((o) => { return o.Version == midVersion; }));
            mVersions = string.Join(",", models.Select((o) => { return o.Version; }));
            msg = $"中位机版本检查{midState}，当前版本:{midVersion}|管控版本:{mVersions}";
            mDevice.AutoFlowInfo = msg;
            #endregion 中位机检查

            #region PLC检查
            string plcVersion = mDevice.Master_Version?.PLC?.version;
            models = lineAreaVersions.FindAll((o) => { return o.ProgramType == "PLC-PROG"; });
            bool plcState = models != null && models.Exists((o) => { return o.Version == plcVersion; });
            mVersions = string.Join(",", models.Select((o) => { return o.Version; }));
            msg = $"  PLC   版本检查{plcState}，当前版本:{plcVersion}|管控版本:{mVersions}";
            mDevice.AutoFlowInfo = msg;
            #endregion PLC检查

            #region 下位机检查
            List<Slave_VersionCls> lows = mDevice.Master_Version?.Slave_Version;
            models = lineAreaVersions.FindAll((o) => { return o.ProgramType == "LOW-PROG"; });
            bool lowsState = true;
            // FindAll never returns null, so this branch fails only when the device reports no
            // lower-unit list. Every reported unit must match some LOW-PROG version, and an empty
            // list passes.
            if (models != null && lows != null)
            {
                msg = "下位机管控版本: " + string.Join(",", models.Select((o) => { return o.Version; }));
                mDevice.AutoFlowInfo = msg;
                for (int i = 0; i < lows.Count; i++)
                {
                    bool lowState = models.Exists((o) => { return o.Version == lows[i].version; });
                    msg = $"下位机版本检查{i + 1:D2} {lowState}，当前版本:{lows[i].version}";
                    mDevice.AutoFlowInfo = msg;
                    if (lowState == false) lowsState = false;
                }
            }
            else lowsState = false;
            #endregion 下位机检查

            // The non-short-circuit & combines four flags that are already computed. All four must
            // be true.
            bool vResult = upState & midState & plcState & lowsState;
            msg = "版本检查(汇总)：" + vResult;
            mDevice.AutoFlowInfo = msg;
            return vResult;
        }

        /// <summary>
        /// 心跳
        /// </summary>
        private void thread_BeatHeart()
        {
            // The loop never ends. Every 2.5 s it refreshes WcsState, which SwitchToManual reads.
            // When a call throws, WcsState keeps its previous value.
            while (true)
            {
                try
                {
                    ResultMsg<string> resM = RENRIRA_UpdateSysLive(SystemCls.PCID);
                    WcsState = resM.IsSuccess;
                }
                catch (Exception)
                {
                }
                finally
                {
                    Thread.Sleep(2500);
                }
            }
        }

        /// <summary>
        /// 向MES上传数据
        /// </summary>
        public void MES_UploadData(Device mDevice)
        {
            // This flag is set for the duration of the upload and always cleared in finally. The
            // executed-times counter increases on every call.
            mDevice.AutoFlowThreadExecute = true;
            mDevice.AutoFlowExecutedTimes++;
            try
            {
                string msg;
                msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]开始解析数据,文件路径:" + mDevice.WorkInfo.ChartDataPath;
                mDevice.AutoFlowInfo = msg;
                string[] resStrs;
                ResultDataCls resultData;
                bool isOk;
                string resMsg;
                // One string is expected per channel. Index i selects both the battery code and
                // the 1-based channel number in messages.
                resStrs = GetCATL_MESDataFlie(mDevice.WorkInfo.ChartDataPath, out resultData, out isOk, out resMsg);
                if (!isOk)
                {
                    msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]解析CSV文件失败:" + resMsg;
                    mDevice.AutoFlowInfo = msg;
                    return;
                }
                if (resStrs == null)
                {
                    msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]解析生成CSV文件为空";
                    mDevice.AutoFlowInfo = msg;
                    return;
                }
                msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]开始向MES上传数据";
                mDevice.AutoFlowInfo = msg;
                int NgNum = 0;//NG数量
                int allNum = 0;//总数量
                string ngList = string.Empty;//NG列表
                msg = string.Empty;
                for (int i = 0; i < resStrs.Length; i++)
                {
                    // An early return on FormClose still runs finally, but the counts, the tray
                    // record and the flow step are not updated.
                    if (FormClose) return;
                    // Blank results are skipped and not counted in allNum, so they affect neither
                    // the NG count nor the threshold below.
                    if (string.IsNullOrWhiteSpace(resStrs[i])) continue;
                    allNum++;
                    ResultMsg<string> res = MESCommunication.mCommWithMes.MES_mipostICResult(
                        mDevice.WorkInfo.ProcessName, MESCommunication.mCommWithMes.MESParas,
                        mDevice.WorkInfo.BatCode[i], i, resStrs[i], resultData);
                    // A null response counts as a failure just like an unsuccessful one. Only
                    // non-null responses add their message text.
                    if (res == null || !res.IsSuccess)
                    {
                        NgNum++;
                        ngList += $"[{i + 1}],";
                        msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]通道[{i + 1}],电池条码[{mDevice.WorkInfo.BatCode[i]}]向MES上传数据失败";
                        if (res != null) msg += ":" + res.Message;
                        mDevice.AutoFlowInfo = msg;
                        Log_Record(msg, true);
                        continue;
                    }
                    msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]通道[{i + 1}],电池条码[{mDevice.WorkInfo.BatCode[i]}]向MES上传数据成功";
                    mDevice.AutoFlowInfo = msg;
                    Log_Record(msg, true);
                }
                SystemCls.ReportRecords.UpdataCount(allNum, NgNum, resultData.LotNo);
                //-=- 换托盘表工作完成的时间
                Record_TrayInOut model = trayInOutDAO.SelectByWorkUid(mDevice.WorkInfo.WorkUid);
                // The tray record found by the work UID gets its out time and its OK/NG counts.
                // When there is no record, this step is silently skipped.
                if (model != null)
                {
                    model.OutTime = DateTime.Now;
                    model.CompleteNum = allNum;
                    model.OkNum = allNum - NgNum;
                    model.NgNum = NgNum;
                    trayInOutDAO.Update(model);
                }
                // Moving on to tray removal needs fewer than half the channels to have failed.
                // Example: with 24 uploads, 11 failures pass and 12 stop the flow for manual
                // confirmation. Compared without integer division, so with 1 upload and no failure
                // (or 1 failure of 3) the flow also moves on.
                if (NgNum * 2 < allNum)
                {
                    msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]向MES上传数据完成";
                    mDevice.AutoFlowInfo = msg;
                    Log_Record(msg, true);
                    // The 10 s wait happens before the step changes to tray removal.
                    mDevice.AutoFlowInfo = "延时等待过账中......";
                    Thread.Sleep(10000);
                    //调整工序为清理
                    mDevice.AutoFlowStep = AutoFlowStepEnum.CmdAGV_Remove;
                    return;
                }
                // On this path AutoFlowStep is left unchanged, and the failed channel list goes to
                // UploadWCSException.
                msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]向MES上传数据完成，但存在上传失败通道:{ngList},需要人工确认";
                mDevice.UploadWCSException = msg;
                Log_Record(msg, true);
            }
            catch (Exception ex)
            {
                string msg = $"[BCS-->MES]:库位[{mDevice.RemoteNumberString}]向MES上传数据出错:" + ex.Message;
                mDevice.UploadWCSException = msg;
                Log_Record(msg, true);
            }
            finally
            {
                mDevice.AutoFlowThreadExecute = false;
                // CanUpload is cleared on every exit, including failures and early returns.
                CanUpload = false;
            }
        }

        /// <summary>
        /// Nothing happens until more than timeOut seconds have passed since AutoFlowStartTime.
        /// After that, each call writes the exception message again. pressMode -1 skips the I/O
        /// diagnosis. pressMode 1 also checks the press-closed input and 2 the press-open input;
        /// any other value checks neither. Example: timeOut 60, started 61 s ago, with IO 0 at 0,
        /// produces "&lt;operation&gt;超时！ =&gt; 托盘未到位," and sets PlcIOError.
        /// </summary>
        private static void CheckAutoFlowTimeOut(Device mDevice, string operationMode, string operation, int timeOut, int pressMode = 1)
        {
            // operationMode--PLC/WCS，operation--操作描述，timeOut--超时秒
            if (DateTime.Now.Subtract(mDevice.AutoFlowStartTime).TotalSeconds > timeOut)
            {
                string errInfo = operation + "超时！";
                if (pressMode != -1)
                {
                    //-=- 检查是否超时是由于PLC I/O信号触发的问题
                    string plcIoSignalErrorInfo = "";
                    if (mDevice.DeviceStates.IODisplayValue[0] == 0) plcIoSignalErrorInfo += "托盘未到位,";
                    if (mDevice.DeviceStates.IODisplayValue[1] == 0) plcIoSignalErrorInfo += "无托盘,";
                    if (mDevice.DeviceStates.IODisplayValue[5] == 0) plcIoSignalErrorInfo += "库位PLC未处于自动模式,";
                    if ((pressMode == 1) && (mDevice.DeviceStates.IODisplayValue[6] == 0)) plcIoSignalErrorInfo += "压床未压合,";
                    if ((pressMode == 2) && (mDevice.DeviceStates.IODisplayValue[7] == 0)) plcIoSignalErrorInfo += "压床未弹开,";
                    if (mDevice.DeviceStates.IODisplayValue[10] == 0) plcIoSignalErrorInfo += "消防门未打开,";
                    if (plcIoSignalErrorInfo != "")
                    {
                        errInfo += " => " + plcIoSignalErrorInfo;
                        //-=- 设置变量，以进入异常处理流程
                        mDevice.PlcIOError = true;
                    }
                }
                mDevice.UploadWCSException = operationMode + ":设备[" + mDevice.RemoteNumberString + "]:" + errInfo;
            }
        }

        /// <summary>
        /// 切换手动页面
        /// </summary>
        private void SwitchToManual(Device mDevice, string Exception)
        {
            // The manual flag is changed in memory first and then saved to the device's .wi file,
            // which is opened with the SQLite password.
            mDevice.WorkInfo.Manual_Auto = 0;
            LA_02_00_DataAccessLib.SQLiteEngine sqlite = new LA_02_00_DataAccessLib.SQLiteEngine(Device.WorkInfoDirectory + "\\" + mDevice.RemoteNumberString + ".wi",SystemCls.SqlitePWD);
            sqlite.ExecuteNoQuery("update workinfo set man_auto=0");

            SystemCls.LogRecords.Write_Operate("", mDevice.ListNumber, "", "切换手动模式", mDevice.ResourceId, mDevice.ResourceTier, "", "");
            // WCS is notified only when the last heartbeat succeeded. Otherwise only the local
            // state and the operation log change.
            if (WcsState)
            {
                WCSCommunication.mCommWithWCS.RENRIRA_UpdateManualAuto(mDevice.ListNumber, 3, "切换手动模式");
                // ListNumber is expected in the form row-column-layer. A part that does not parse
                // becomes 0, and fewer than three parts throws.
                string[] strCarryArr = mDevice.ListNumber.Split('-');
                int.TryParse(strCarryArr[0], out int row);
                int.TryParse(strCarryArr[1], out int column);
                int.TryParse(strCarryArr[2], out int layer);
                RENRIRA_UpdateGetPutAns(row, column, layer, 0, true);
                RENRIRA_UpdateFloorStatus(row, column, layer, 7, mDevice.RemoteNumberString);
                RENRIRA_UpdateMacAlarm(row, column, layer, Exception);
            }
        }
        #endregion ========内部方法============================
    }
}
