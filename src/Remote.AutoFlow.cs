/*
 * Runs the automatic tray flow for every storage location. After a startup wait it restores each
 * location's remote state and reports non-automatic locations to the scheduler. It then loops
 * forever, about once a second, over all devices. Each pass refreshes the scheduler's tray list
 * about every ten minutes, logs air pressure, handles pending pre-updates and reports alarm text
 * and floor status on change. It then moves the location's AutoFlowStep through a state machine:
 * open-circuit check, tray entry, scheduler and MES queries, channel bans, flow download, MES
 * start, device start, upload and removal. Per-location scratch state lives in arrays indexed by
 * loop position. AutoFlowExecutedTimes, IsContiune and AutoFlowStartTime on the device carry retry
 * state between passes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_05_00_PublicPara;
using LA_05_00_PublicPara.Model;
using LA_08_00_AdjustComm;
using LogFactory.Controller;
using static LogFactory.Domain;
using LogFactory.Model;
using Newtonsoft.Json;
using LA_04_00_FlowPara;


namespace GalraRio
{
    public partial class Remote
    {

        // 线程逻辑
        private void Thread_Communication()
        {
            // Startup wait before any device or scheduler traffic, presumably to let the device
            // links come up.
            Thread.Sleep(12000);
            // Remote states are kept in this ini file under the DeviceremoteState section, with
            // one key per RemoteNumberString.
            string filePath = Application.StartupPath + "\\set\\DeviceremoteStepFile.ini";

            //读取库位远程状态，非自动的库位通知调度切换手动
            for (int i = 0; i < SystemCls.AllDevice.Length; i++)
            {
                // The try covers one location, so a failing ini read or scheduler call skips only
                // that location, and startup goes on with the next.
                try
                {
                    Device mDevice = SystemCls.AllDevice[i];
                    // The remote state is restored from the ini file. An empty value keeps the
                    // current state.
                    string remoteState = FileHelp.ReadIniFile("DeviceremoteState", mDevice.RemoteNumberString, filePath);
                    if (remoteState != "")
                    {
                        // The restored text becomes the cached floor state. The main loop later
                        // parses it as the starting remoteFloorState, and text that is not a
                        // number starts from 0.
                        mDevice.DeviceRemoteState = remoteState;
                    }
                    // Without a scheduler link only the local state is restored, and nothing is
                    // sent.
                    if (!WcsState)
                    {
                        continue;
                    }
                    // ListNumber must read "a-b-c". Fewer parts throw and are caught below, and a
                    // part that does not parse becomes 0.
                    string[] mStrArr = mDevice.ListNumber.Split('-');
                    int.TryParse(mStrArr[0], out int row);
                    int.TryParse(mStrArr[1], out int column);
                    int.TryParse(mStrArr[2], out int layer);
                    // Locations that are hidden or not in automatic mode are reported to the
                    // scheduler as manual, floor state 7, once at startup.
                    if (!(mDevice.Visible && mDevice.WorkInfo.Manual_Auto == 1))
                    {
                        // The manual/auto update is addressed by the ListNumber text. The floor
                        // update uses the parsed row, column and layer plus RemoteNumberString.
                        // Both run once per location here; the main loop never sends floor state
                        // 7.
                        WCSCommunication.mCommWithWCS.RENRIRA_UpdateManualAuto(mDevice.ListNumber, 3, "切换手动模式");
                        RENRIRA_UpdateFloorStatus(row, column, layer, 7, mDevice.RemoteNumberString);
                    }
                }
                catch (Exception)
                {
                }
            }

            // mResult is the scratch text reused for every log line and exception message in the
            // loop.
            string mResult = "";
            // These MES settings are copied once, before the loop, so changes made to them while
            // the thread runs are not seen here. Only ProcessMode is written back to the shared
            // settings, during the tray query.
            string mSite = MESCommunication.mCommWithMes.MESParas.Site;
            string mProcessMode = MESCommunication.mCommWithMes.MESParas.ProcessMode;
            string mOperation = MESCommunication.mCommWithMes.MESParas.Operation;
            string mOperationRevision = MESCommunication.mCommWithMes.MESParas.OperationRevision;
            string mUser = MESCommunication.mCommWithMes.MESParas.User;
            string mActivityID = MESCommunication.mCommWithMes.MESParas.ActivityID;
            string mControlSystemID = MESCommunication.mCommWithMes.MESParas.ControlSystemID;
            string mDCGroup = MESCommunication.mCommWithMes.MESParas.DCGroup;
            string mDCGroupRevision = MESCommunication.mCommWithMes.MESParas.DCGroupRevision;
            // mFlowInfo holds the last flow file parsed in the tray-confirm step and is replaced
            // on every try. The location keeps its own deep copy.
            FlowParaCls.FlowInfoCls mFlowInfo = new FlowParaCls.FlowInfoCls();

            // With the post-decrement, the values 60 down to 1 skip and 0 reads, so the first
            // tray-list read happens on the 61st controlled pass. Each later read comes 601 passes
            // after the last. At one-second pacing that is about a minute, then about ten minutes.
            int mUploadData_Time = 60;
            // All of these arrays are indexed by the loop position i, one slot per device.
            int[] mTempError = new int[SystemCls.AllDevice.Length];
            // Counts idle passes per location. With the post-increment test against 10, passes
            // reading 0 to 9 do nothing, and the one reading 10 answers the scheduler and resets.
            // An answer therefore goes out every eleventh idle pass.
            int[] MESStartConnectFailTimes = new int[SystemCls.AllDevice.Length];
            // One ban record per location, created once and reused. Its ban list is cleared and
            // rebuilt whenever the lock-channel step runs, and it is logged when the work starts.
            Record_ChannelBan[] mChannelBanList = new Record_ChannelBan[SystemCls.AllDevice.Length];

            //对Channelban初始化
            for (int i = 0; i < mChannelBanList.Length; i++)
            {
                mChannelBanList[i] = new Record_ChannelBan { ResourceNumber = SystemCls.AllDevice[i].RemoteNumberString };
            }
            // Column header for the daily Drain log written by the air-pressure check. The fields
            // built there follow this order.
            string mDrainHead = "资源号,托盘号,泄压阀状态(ON打开),气压,针床压合(ON压合)";
            // mDelayTime serves both the 20 s voltage delay and the temperature wait of the start
            // step. For one location the two waits happen one after the other, so one slot each is
            // enough.
            DateTime[] mDelayTime = new DateTime[SystemCls.AllDevice.Length];
            // mTempCheckFlag records that the first good temperature reading has been seen and its
            // wait has begun. mMesStartDelay records that the 20 s voltage delay has begun.
            bool[] mTempCheckFlag = new bool[SystemCls.AllDevice.Length];
            bool[] mMesStartDelay = new bool[SystemCls.AllDevice.Length];
            // Names of process codes 32 and 34, which skip the temperature checks.
            NoTempCheckProcessNames = MesProcesses.FindAll(o => o.Code == 32 || o.Code == 34).Select(o => o.Name).ToArray();

            // -1 means no open-circuit reply has been read yet.
            for (int t = 0; t < OpenCheckState.Length; t++)
            {
                OpenCheckState[t] = -1;
            }
            while (true)
            {
                // The outer try covers work outside the per-location handler, mainly the scheduler
                // tray-list read. Whatever fails, the finally block still paces the loop.
                try
                {
                    // Nothing in the loop runs unless this station controls the scheduler link.
                    if (mWCSParas.IsControl)
                    {
                        #region 获取调度系统所有托盘信息
                        //限制调度系统读取数据频率大约是十分钟读取一次
                        if (mUploadData_Time-- <= 0)
                        {
                            mUploadData_Time = 600;
                            // WcsArr is later read by loop position, so entry i is taken as the
                            // scheduler's tray for device i. The idle step checks the array's
                            // length before reading it.
                            ResultMsg<string[]> resultMsg = RENRIRA_GetListFormByAll();
                            if (resultMsg.IsSuccess)
                            {
                                // The list changes only on this timed read or a forced one, so
                                // between reads the idle step compares against the last list read.
                                WcsArr = resultMsg.Data;
                            }
                            else
                            {
                                // On failure the list is replaced by an array of nulls sized to
                                // the device count. The "scheduler has a tray" check below then
                                // sees no tray instead of a stale code.
                                WcsArr = new string[SystemCls.AllDevice.Length];
                            }
                        }
                        #endregion 获取调度系统所有托盘信息

                        // Locations are handled one at a time in device order, so a sleep inside
                        // one location's step delays every location after it.
                        for (int i = 0; i < SystemCls.AllDevice.Length; i++)
                        {
                            try
                            {
                                Device mDevice = SystemCls.AllDevice[i];
                                // Hidden locations get no handling at all: no alarm text, floor
                                // status or flow step.
                                if (!mDevice.Visible)
                                {
                                    continue;
                                }
                                // Paused locations are skipped at the same point, before any alarm
                                // or floor status is sent.
                                if (mDevice.LocationState == LocationStateEnum.暂停)
                                {
                                    continue;
                                }

                                #region 气压检测
                                // curAirOpt stays empty unless the pressure branch builds a log
                                // line.
                                string curAirOpt = string.Empty;
                                // HR only: while IO 12 is on and the pressure magnitude is at
                                // least 5, a day log line is written each pass.
                                if (FlowParaCls.FlowType == FlowTypeEnum.HR && mDevice.DeviceStates.DeviceState != DeviceStateEnum.离线 && mDevice.DeviceStates.IODisplayValue[12] == 1 && Math.Abs(mDevice.DeviceStates.AirPressureValue) >= 5f)
                                {

                                    // Inside this branch IO 12 is already 1, so this text always
                                    // reads ON.
                                    string IntakeValveStates = mDevice.DeviceStates.IODisplayValue[12] == 1 ? "ON" : "OFF";

                                    // Fields follow mDrainHead: resource, first tray code, the
                                    // fixed ON, the signed pressure value and the IO 12 text. With
                                    // a null WorkInfo the tray field is empty, because ?. makes
                                    // the whole expression null.
                                    curAirOpt = $"{mDevice.RemoteNumberString},{mDevice.WorkInfo?.TrayCode[0]},ON,{mDevice.DeviceStates.AirPressureValue},{IntakeValveStates}";

                                    // Nothing is logged while IO 12 is off or the pressure
                                    // magnitude is below 5, so the log covers only the spans where
                                    // both hold.
                                    Log_RecordByDay(curAirOpt, mDrainHead, "Drain");
                                }
                                #endregion

                                #region 程序异常处理模块
                                // IndexNumber is 1-based, so PreUpdateFlag is indexed by
                                // IndexNumber - 1. The other per-location arrays in this method
                                // are indexed by the loop position i.
                                int tmpIndex = mDevice.IndexNumber - 1;
                                // A pending or running pre-update claims the location only while
                                // it is online and in the idle, tray-entry or open-circuit step.
                                // In later steps the flag is left alone and the normal flow
                                // continues.
                                if (mDevice.DeviceStates.DeviceState != DeviceStateEnum.离线 &&
                                    PreUpdateFlag[tmpIndex] != PreUpdateEnum.无更新 &&
                                    (mDevice.AutoFlowStep == AutoFlowStepEnum.非工作准备状态 ||
                                    mDevice.AutoFlowStep == AutoFlowStepEnum.托盘进入 ||
                                    mDevice.AutoFlowStep == AutoFlowStepEnum.开路检查))
                                {
                                    // Only the waiting state starts work here. In the
                                    // already-updated state the location just skips each pass
                                    // until the flag changes.
                                    if (PreUpdateFlag[tmpIndex] == PreUpdateEnum.等待预更新)
                                    {
                                        try
                                        {
                                            // Entries must belong to this location's
                                            // RemoteNumberString and still be waiting, so entries
                                            // already taken are not collected again.
                                            List<PreUpdate> preLst = PreUpdates.FindAll(o => o.Resource == mDevice.RemoteNumberString && o.PreState == PreUpdateEnum.等待预更新);
                                            if (preLst.Count < 1)
                                            {
                                                // With nothing to apply, the flag drops back to
                                                // no-update, and the normal flow resumes on the next
                                                // pass.
                                                PreUpdateFlag[tmpIndex] = PreUpdateEnum.无更新;
                                                mDevice.AutoFlowInfo = "没有可更新的，退出更新状态";
                                                continue;
                                            }
                                            else
                                            {
                                                PreUpdateFlag[tmpIndex] = PreUpdateEnum.已经更新;
                                                // The flag is set before the thread starts, so the
                                                // next pass does not start a second pre-update for
                                                // the same location. tmpIndex and preLst are
                                                // declared inside this iteration, so each thread
                                                // captures its own values.
                                                new Thread(() => PreUpdateStart(tmpIndex, preLst)).Start();
                                            }
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                    // While a pre-update is pending or running, the location skips
                                    // the whole rest of the pass, including alarms and status
                                    // reports.
                                    continue;
                                }
                                // Under maintenance the exception text is cleared and the location
                                // is otherwise left alone.
                                if (mDevice.LocationState == LocationStateEnum.维修中)
                                {
                                    mDevice.UploadWCSException = "";
                                    continue;
                                }
                                // Manual locations get no alarms, status or flow handling.
                                if (mDevice.WorkInfo.Manual_Auto == 0)
                                {
                                    //手动不处理
                                    continue;
                                }
                                // ResourceId is the MES resource sent with the tray, flow, lock
                                // and start requests. RemoteNumberString is used in messages and
                                // floor updates.
                                string mResourceId = mDevice.ResourceId;
                                // Row, column and layer parsed here address the location in every
                                // scheduler call below, in the same way as at startup.
                                string[] mStrArr = mDevice.ListNumber.Split('-');
                                int.TryParse(mStrArr[0], out int row);
                                int.TryParse(mStrArr[1], out int column);
                                int.TryParse(mStrArr[2], out int layer);
                                // mProcessCode, mProcessName, cellCodes and isEnableArr start
                                // empty on every pass and are filled only by the tray-query step.
                                int mProcessCode = 0;
                                string mProcessName = string.Empty;
                                string mProcessVersion = string.Empty;
                                string[] cellCodes = null;
                                byte[] isEnableArr = null;
                                // stateException comes from the first matching branch. Offline
                                // gives one text. The idle step adds IO faults. A step before
                                // program start uses the last exception text plus any device
                                // fault. Outside HR, a press check applies from the
                                // insulation-retest step on. Otherwise the text stays empty, and a
                                // cleared alarm is sent if the last one was not empty.
                                string stateException = "";
                                // The offline test reads the same device through
                                // SystemCls.AllDevice[i], which is mDevice.
                                if (SystemCls.AllDevice[i].DeviceStates.DeviceState == DeviceStateEnum.离线)
                                {
                                    stateException = "设备离线";
                                }
                                else if (mDevice.AutoFlowStep == AutoFlowStepEnum.非工作准备状态)
                                {
                                    // Each failing IO check appends its own text after a comma.
                                    // For example, IO 4 and IO 5 both at 0 give ",维修门未关闭,PLC未自动".
                                    // If all checks pass, the text stays empty.
                                    if (mDevice.DeviceStates.IODisplayValue[4] == 0)
                                    {
                                        stateException += ",维修门未关闭";
                                    }
                                    if (mDevice.DeviceStates.IODisplayValue[5] == 0)
                                    {
                                        stateException += ",PLC未自动";
                                    }
                                    if (mDevice.DeviceStates.IODisplayValue[6] == 1)
                                    {
                                        stateException += ",汽缸未弹开";
                                    }
                                    if (mDevice.DeviceStates.IODisplayValue[10] == 0)
                                    {
                                        stateException += ",消防门未打开";
                                    }
                                }
                                else if (mDevice.AutoFlowStep < AutoFlowStepEnum.程序启动成功)
                                {
                                    // For steps after idle and before program start, the alarm
                                    // repeats the current UploadWCSException, so flow error
                                    // messages reach the scheduler as alarms. A device fault adds
                                    // its description after a comma.
                                    stateException = mDevice.UploadWCSException;
                                    if (!(SystemCls.AllDevice[i].DeviceStates.DeviceException == DeviceExceptionEnum.无故障))
                                    {
                                        stateException = stateException + "," + EnumCls.GetEnumDescription(SystemCls.AllDevice[i].DeviceStates.DeviceException);
                                    }
                                }
                                else if (FlowParaCls.FlowType != FlowTypeEnum.HR && mDevice.AutoFlowStep >= AutoFlowStepEnum.取盘前通知绝缘复测 &&
                                    mDevice.DeviceStates.IODisplayValue[7] == 0)
                                {
                                    // From the insulation-retest step on, outside HR, IO 7 at 0
                                    // gives this single message.
                                    stateException = "压床未弹开到位";
                                }
                                // The alarm text is sent only when it differs from the last one
                                // sent. An empty string is sent when the alarm clears. Texts built
                                // from the door and IO checks start with a comma.
                                if (mDevice.DeviceWCSRemoteState != stateException)
                                {
                                    RENRIRA_UpdateMacAlarm(row, column, layer, stateException);
                                    mDevice.DeviceWCSRemoteState = stateException;
                                }
                                // mStrTemp carries tray codes and step messages inside the flow
                                // steps. channelAlarms collects channel alarm and temperature text
                                // during the checks below.
                                string mStrTemp = string.Empty;
                                string channelAlarms = string.Empty;
                                // mResult is cleared here so no text from the previous location
                                // carries into this one.
                                mResult = "";
                                // Channel checks run only when no work is running, the device is
                                // online, and the device is not waiting for removal.
                                if (mDevice.WorkInfo.ChartDataPath == null &&
                                    mDevice.DeviceStates.DeviceState != DeviceStateEnum.离线 &&
                                    mDevice.AutoFlowStep != AutoFlowStepEnum.液冷供电段测试完成待取出)
                                {
                                    //工作过程检查电池温度
                                    string checkRes = "";
                                    // errorChIndex holds 1 for each alarming channel, so the count
                                    // can be compared with the lock limit.
                                    int[] errorChIndex = new int[mDevice.Channels.Length];
                                    for (int j = 0; j < mDevice.Channels.Length; j++)
                                    {
                                        var raise = (int)mDevice.Channels[j].ChannelState.Ch_WorkStepState.BatException[0];
                                        // A channel alarms when its first battery exception value
                                        // is nonzero or its channel error status is not no-fault.
                                        if ((int)mDevice.Channels[j].ChannelState.Ch_WorkStepState.BatException[0] != 0 || mDevice.Channels[j].ChannelState.ChErr_Status != DeviceExceptionEnum.无故障)
                                        {
                                            errorChIndex[j] = 1;
                                            var raiseStr = SystemCls.UI_Language == "en" ? EnumCls.BatExceptionEnumDic[raise][2].ToString() : EnumCls.BatExceptionEnumDic[raise][1].ToString();
                                            // The alarm text uses the 1-based channel number. For
                                            // example, channel index 2 appears as 通道[3].
                                            channelAlarms += "通道[" + (j + 1) + "]报警：" + mDevice.Channels[j].ChannelState.ChannelException + ",";
                                        }
                                    }

                                    // When alarming channels reach MaxLockedChannelCount, the pass
                                    // for this location ends here. No floor status is reported and
                                    // no flow step runs until the count drops.
                                    if (errorChIndex.Count(v => v != 0) >= SystemCls.MaxLockedChannelCount)
                                    {
                                        checkRes = checkRes + $" 通道报警超限,报警通道数量大于等于{SystemCls.MaxLockedChannelCount}";
                                        // While the step lies after idle and before program start,
                                        // this text is sent as the alarm on a later pass through
                                        // the alarm branch above.
                                        mDevice.UploadWCSException = checkRes;
                                        continue;

                                    }
                                    else
                                    {
                                        // The over-limit message is cleared only if it is the
                                        // current one, so other exception texts survive.
                                        if (mDevice.UploadWCSException.Contains("通道报警超限"))
                                        {
                                            checkRes = "";
                                            mDevice.UploadWCSException = checkRes;
                                        }
                                    }

                                    // The array is cleared so the temperature scan below counts
                                    // only out-of-range channels, not the alarms already counted.
                                    errorChIndex = new int[mDevice.Channels.Length];
                                    if (FlowParaCls.IsSeries && SystemCls.OutOfTempAuto)
                                    {
                                        for (int j = 0; j < mDevice.Channels.Length; j++)
                                        {
                                            var t = mDevice.Channels[j].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BatTemperatureValue;
                                            // Applies only in series mode with OutOfTempAuto on.
                                            // The first realtime sample of each channel must lie
                                            // within the before-run limits.
                                            if (t < SystemCls.BeforeRunBatTemp_Low || t > SystemCls.BeforeRunBatTemp_UP)
                                            {
                                                // Each out-of-range reading is added to the channel
                                                // alarm text. For index 3 the entry begins 通道[4]温度：.
                                                errorChIndex[j] = 1;
                                                channelAlarms += "通道[" + (j + 1) + "]温度：" + t + ",";
                                            }
                                        }
                                        // A pass is bad only when more than OutOfTempChCount
                                        // channels are out of range. For example, with a limit of
                                        // 2, three out-of-range channels make a bad pass and two
                                        // do not.
                                        if (errorChIndex.Count(v => v != 0) > SystemCls.OutOfTempChCount)
                                        {
                                            // The post-increment allows six consecutive
                                            // out-of-range passes. On the seventh the counter
                                            // reads 6, 6 > 5 holds, and the location switches to
                                            // manual. Any pass inside the limit resets the counter
                                            // in the else branch, so only an unbroken run triggers
                                            // the switch.
                                            if (mTempError[i]++ > 5)
                                            {
                                                checkRes = checkRes + " 温度超限通道数量大于" + SystemCls.OutOfTempChCount;
                                                mDevice.UploadWCSException = checkRes;
                                                SwitchToManual(mDevice, checkRes);
                                                // The counter is cleared after the switch, so a
                                                // return to automatic starts a fresh run of passes.
                                                mTempError[i] = 0;
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            mTempError[i] = 0;
                                            // Only a temperature message is cleared here. Other
                                            // exception texts are left in place.
                                            if (mDevice.UploadWCSException.Contains("温度超限"))
                                            {
                                                checkRes = "";
                                                mDevice.UploadWCSException = checkRes;
                                            }
                                        }

                                    }
                                }
                                // The floor state starts from the last value sent. When none of
                                // the branches below match, nothing new is reported.
                                int.TryParse(mDevice.DeviceRemoteState, out int remoteFloorState);

                                // These three faults are reported through the needle-bed smoke
                                // call, not a floor status. While one is present, no floor status
                                // is computed.
                                if ((SystemCls.AllDevice[i].DeviceStates.DeviceException == DeviceExceptionEnum.气压异常) || SystemCls.AllDevice[i].DeviceStates.DeviceException == DeviceExceptionEnum.烟感报警 || SystemCls.AllDevice[i].DeviceStates.DeviceException == DeviceExceptionEnum.温感报警)
                                {
                                    // "11" in DeviceRemoteState marks a smoke, heat or
                                    // air-pressure alarm as already reported, so the scheduler is
                                    // told only once. When the alarm clears, the else branch
                                    // reports 0 and then recomputes the floor state. Because "11"
                                    // differs from every value computed there, a new floor status
                                    // is always sent.
                                    if (mDevice.DeviceRemoteState != "11")
                                    {
                                        RENRIRA_UpdateNeedleBedSmoke(row, column, layer, 1);
                                        mDevice.DeviceRemoteState = "11";
                                    }
                                }
                                else
                                {
                                    if (mDevice.DeviceRemoteState == "11")
                                    {
                                        RENRIRA_UpdateNeedleBedSmoke(row, column, layer, 0);
                                    }

                                    // Floor states are tried in this order: offline 0, paused 8,
                                    // idle device in the idle step 2, tray entry up to before
                                    // program start 5, program started 3, and finished waiting for
                                    // removal 1. A location that matches none of these keeps its
                                    // previous value.
                                    if (SystemCls.AllDevice[i].DeviceStates.DeviceState == DeviceStateEnum.离线)
                                    {
                                        remoteFloorState = 0;
                                    }
                                    else if (mDevice.LocationState == LocationStateEnum.暂停)
                                    {
                                        remoteFloorState = 8;
                                    }
                                    else if (SystemCls.AllDevice[i].DeviceStates.DeviceState == DeviceStateEnum.空闲 &&
                                        mDevice.AutoFlowStep == AutoFlowStepEnum.非工作准备状态)
                                    {
                                        remoteFloorState = 2;
                                    }
                                    else if (mDevice.AutoFlowStep < AutoFlowStepEnum.程序启动成功 &&
                                        mDevice.AutoFlowStep >= AutoFlowStepEnum.托盘进入)
                                    {
                                        remoteFloorState = 5;
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.程序启动成功)
                                    {
                                        remoteFloorState = 3;
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.液冷供电段测试完成待取出)
                                    {
                                        remoteFloorState = 1;
                                    }
                                    // Floor status is sent only on change, and the value sent is
                                    // cached, so repeated passes do not flood the scheduler.
                                    if (mDevice.DeviceRemoteState != remoteFloorState.ToString())
                                    {
                                        RENRIRA_UpdateFloorStatus(row, column, layer, remoteFloorState, mDevice.RemoteNumberString);
                                        // The cache holds the number as text. A restored value
                                        // such as "02" therefore differs from "2" and is sent once
                                        // more.
                                        mDevice.DeviceRemoteState = remoteFloorState.ToString();
                                    }
                                }

                                // While automatic adjustment is on and the location is in adjust
                                // state 2 to 8, the flow section is skipped and the adjust process
                                // owns the location.
                                bool condition = LA_08_00_AdjustComm.ParaCls.AutoAdjustFlag &&
                                  (mDevice.AutoAdjustState == "2" 
                                  || mDevice.AutoAdjustState == "3" 
                                  || mDevice.AutoAdjustState == "4" 
                                  || mDevice.AutoAdjustState == "5" 
                                  || mDevice.AutoAdjustState == "6" 
                                  || mDevice.AutoAdjustState == "7" 
                                  || mDevice.AutoAdjustState == "8");
                                // With AutoAdjustFlag off the adjust state is ignored, and the
                                // flow section runs.
                                if (condition)
                                {
                                    continue;
                                }
                                #endregion

                                #region 工艺流程模块
                                // The open-circuit step is handled before the work-path split, so
                                // it runs both before and after its template work file is set.
                                if (mDevice.AutoFlowStep == AutoFlowStepEnum.开路检查)
                                {
                                    // With the debug switch on, the open-circuit check is skipped
                                    // and the location goes straight back to idle.
                                    if (SystemCls.Debug.StopOpenCheck)
                                    {
                                        mDevice.AutoFlowStep = AutoFlowStepEnum.非工作准备状态;
                                        continue;
                                    }
                                    else if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.离线)
                                    {
                                        continue;
                                    }

                                    // The first pass of the open-circuit step queues the query
                                    // order, resets the state to -1 and starts the timer. Later
                                    // passes wait at least 5 s before judging the state reported
                                    // back.
                                    if (mDevice.AutoFlowExecutedTimes == 0)
                                    {
                                        // Console lines trace each query and judgement with the
                                        // state value last read for this location.
                                        Console.WriteLine($"{DateTime.Now}  发送查询,当前状态:{OpenCheckState[i]}");
                                        mDevice.AutoFlowInfo = "进入初始化,查询中位机初始化状态...";
                                        // Setting -1 clears any state left from an earlier check,
                                        // so only a reply to this query is judged.
                                        OpenCheckState[i] = -1;
                                        //查询
                                        WithDevice.AddUniqueOrder(mDevice, new object[] { 0x13, BitConverter.GetBytes(1) });
                                        // Order 0x13 with argument 1, queued just above, is the
                                        // query, and the same order with argument 2 below starts
                                        // the check. AutoFlowStartTime starts the 5 s and 10 s
                                        // timers used by the wait branch.
                                        mDevice.AutoFlowStartTime = DateTime.Now;
                                        // Raising the counter from 0 sends every later pass to the
                                        // wait branch below.
                                        mDevice.AutoFlowExecutedTimes++;
                                    }
                                    else
                                    {
                                        if (DateTime.Now.Subtract(mDevice.AutoFlowStartTime).TotalSeconds < 5)
                                        {
                                            continue;
                                        }

                                        //开路不通过，不能进料
                                        if (OpenCheckState[i] >= 3)
                                        {
                                            // A state of 3 or more fails on any pass after the
                                            // first 5 s, without waiting for a re-query.
                                            mDevice.AutoFlowInfo = "未通过开压判断，不能进料工作,跳转手动";
                                            SwitchToManual(mDevice, "未通过开压判断");
                                            continue;
                                        }
                                        else if (DateTime.Now.Subtract(mDevice.AutoFlowStartTime).TotalSeconds > 10)
                                        {
                                            //10秒重新查询
                                            WithDevice.AddUniqueOrder(mDevice, new object[] { 0x13, BitConverter.GetBytes(1) });
                                            // Between 5 and 10 s after the last query only the
                                            // failure test runs. After 10 s the query is resent
                                            // here, the timer restarts, and the state is judged
                                            // one second later. Cases 0 and 2 are therefore acted
                                            // on at most about once every 10 s.
                                            mDevice.AutoFlowStartTime = DateTime.Now;

                                            Console.WriteLine($"{DateTime.Now}  发送查询,当前状态:{OpenCheckState[i]}");
                                            // This sleep blocks the whole loop, so every other
                                            // location also waits one second.
                                            Thread.Sleep(1000);

                                            Console.WriteLine($"{DateTime.Now}  执行判断,当前状态:{OpenCheckState[i]}");
                                            Console.WriteLine($"{DateTime.Now}  -------------------------------------");

                                            // Any other state does nothing, including -1 when no
                                            // reply has arrived, and the next judgement comes
                                            // after another 10 s.
                                            switch (OpenCheckState[i])
                                            {
                                                case 0://模板文件拷贝
                                                    // Without the template file the state is set to 4,
                                                    // and the exception text names the file that was not
                                                    // found.
                                                    if (!FileHelp.FileExist(SystemCls.OpenCheckTemplateFile))
                                                    {
                                                        // State 4 meets the failure test, so once 5 s have
                                                        // passed since the re-query, the location is
                                                        // switched to manual.
                                                        OpenCheckState[i] = 4;
                                                        mDevice.UploadWCSException = "开路检查未找到模板文件:" + SystemCls.OpenCheckTemplateFile;
                                                        continue;
                                                    }

                                                    //清空工作信息
                                                    mDevice.WorkInfo.ChartDataPath = null;
                                                    mDevice.ClearDeviceInfo(0);
                                                    //记录开始工作时间
                                                    DateTime startTime = DateTime.Now;
                                                    // In the format string the doubled backslash yields
                                                    // a literal backslash. The data therefore goes into
                                                    // a yyyyMM folder with a dd folder inside it, under
                                                    // OpenCheckDataDir.
                                                    string pDir = Path.Combine(SystemCls.OpenCheckDataDir,
                                                        startTime.ToString("yyyyMM\\\\dd"));
                                                    // The file name joins ListNumber and the start time
                                                    // to the second, with a .cht extension.
                                                    string fileName = string.Format("{0}_{1:yyyyMMddHHmmss}.cht",
                                                        mDevice.ListNumber, startTime);
                                                    string path = Path.Combine(pDir, fileName);
                                                    FileHelp.DirectoryExist(pDir, true);
                                                    // File.Copy throws if the target exists. The name
                                                    // carries the time to the second, and any exception
                                                    // is caught by the per-location handler.
                                                    File.Copy(SystemCls.OpenCheckTemplateFile, path);
                                                    // The device and all its channels point at the
                                                    // copied file. A non-null ChartDataPath also
                                                    // switches off the channel checks and the idle-step
                                                    // handling while the check runs.
                                                    mDevice.WorkInfo.ChartDataPath = path;
                                                    foreach (var channel in mDevice.Channels)
                                                    {
                                                        channel.WorkInfo.ChartDataPath = path;
                                                    }
                                                    // The template work is started first, then a 1 s
                                                    // wait, then the execute order is queued. The order
                                                    // command reaches the device after the work has been
                                                    // set up.
                                                    StartWorkWithTemplate(mDevice);

                                                    // As with the query, this sleep holds up the whole
                                                    // loop for one second.
                                                    Thread.Sleep(1000);
                                                    Console.WriteLine($"{DateTime.Now}  发送执行,当前状态:{OpenCheckState[i]}");
                                                    //执行
                                                    WithDevice.AddUniqueOrder(mDevice, new object[] { 0x13, BitConverter.GetBytes(2) });
                                                    mDevice.AutoFlowInfo = "启用初始化--开路检查";
                                                    break;
                                                case 2:
                                                    //开路流程完毕
                                                    if (mDevice.AutoFlowStep == AutoFlowStepEnum.开路检查)
                                                    {
                                                        mDevice.AutoFlowInfo = "读取到开路电压检测完成信号，跳转下一步";
                                                        mDevice.WorkInfo.ChartDataPath = null;
                                                        mDevice.ClearDeviceInfo(0);
                                                        // After the break the same pass goes on.
                                                        // ChartDataPath is null again and the step is idle,
                                                        // so the idle-step handling below runs at once.
                                                        mDevice.AutoFlowStep = AutoFlowStepEnum.非工作准备状态;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                // A null ChartDataPath means no work file is open. Steps up to the
                                // flow download are handled here, and the steps after the work has
                                // started are handled in the else branch.
                                if (mDevice.WorkInfo.ChartDataPath == null)
                                {
                                    string mInfo;
                                    if (mDevice.AutoFlowStep == AutoFlowStepEnum.非工作准备状态)
                                    {
                                        // Pre-locked locations are taken out of automatic mode and
                                        // moved to maintenance once they are idle with no work.
                                        if (mDevice.LocationState == LocationStateEnum.预锁定)
                                        {
                                            // Manual_Auto is cleared before the switch and the
                                            // maintenance state set after it, so later passes stop
                                            // at the maintenance check.
                                            mDevice.WorkInfo.Manual_Auto = 0;
                                            SwitchToManual(mDevice, "预锁定切换到维护");
                                            mDevice.LocationState = LocationStateEnum.维修中;
                                            continue;
                                        }
                                        if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.离线)
                                        {
                                            continue;
                                        }
                                        // A program already running on the device puts the flow
                                        // into the tray-entry step.
                                        if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.程序正在运行中)
                                        {
                                            // A running program found in the idle step moves the
                                            // flow to tray entry, and the tray query follows from
                                            // there.
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.托盘进入;
                                            continue;
                                        }
                                        else if (WcsArr != null && i < WcsArr.Length && !string.IsNullOrEmpty(WcsArr[i]) && WcsArr[i] != mDevice.LastTrayCode)
                                        {
                                            //调度有托盘，但是库位上没有托盘
                                            mInfo = "调度有托盘号,库位未检测到托盘:" + WcsArr[i] + ",请确认该库位托盘状态。";
                                            // The text and the refresh are set only when the
                                            // message changes, so the forced list reload does not
                                            // run on every pass.
                                            if (mInfo != mDevice.UploadWCSException)
                                            {
                                                mDevice.UploadWCSException = mInfo;
                                                // 改变上报托盘出错时间,不然下一次会参数10分钟时间
                                                mUploadData_Time = 0;
                                            }
                                        }
                                        else if (MESStartConnectFailTimes[i]++ >= 10)
                                        {
                                            // Every eleventh idle pass with no scheduler mismatch
                                            // clears any leftover mismatch message and answers the
                                            // scheduler's get/put request.
                                            if (mDevice.UploadWCSException.Contains("调度有托盘号"))
                                            {
                                                mDevice.UploadWCSException = "";
                                            }
                                            // Answer 0 goes out if any listed IO check fails, the
                                            // floor state is not 2, or a device fault is present.
                                            // Otherwise the answer is 2. For example, IO 10 at 0
                                            // alone gives 0.
                                            if (mDevice.DeviceStates.IODisplayValue[0] == 1 ||
                                                    mDevice.DeviceStates.IODisplayValue[1] == 1 ||
                                                    mDevice.DeviceStates.IODisplayValue[5] == 0 ||
                                                    mDevice.DeviceStates.IODisplayValue[6] == 1 ||
                                                    mDevice.DeviceStates.IODisplayValue[10] == 0 ||
                                                    remoteFloorState != 2 ||
                                                    SystemCls.AllDevice[i].DeviceStates.DeviceException != DeviceExceptionEnum.无故障)
                                            {
                                                RENRIRA_UpdateGetPutAns(row, column, layer, 0, true);
                                            }
                                            else
                                            {
                                                RENRIRA_UpdateGetPutAns(row, column, layer, 2, true);
                                            }
                                            // Resetting starts the next eleven-pass wait.
                                            MESStartConnectFailTimes[i] = 0;
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.托盘进入)
                                    {
                                        //等待空盘进入信号
                                        if (mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                            mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                            mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                            mDevice.DeviceStates.IODisplayValue[7] == 1)
                                        {
                                            // The tray signals must hold for ten passes before the
                                            // query step starts. Readings 0 to 9 skip, and the
                                            // pass that reads 10 advances. A dropped signal goes
                                            // to the timeout check instead of advancing.
                                            if (mDevice.AutoFlowExecutedTimes++ < 10)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.前工序查询;
                                            }
                                        }
                                        else
                                        {
                                            // If the tray signals drop, the counter keeps its
                                            // value. Once the signals return, a count already at
                                            // 10 or more advances on the next good pass without
                                            // another ten passes.
                                            CheckAutoFlowTimeOut(mDevice, "BCS", "托盘进入", 120, 2);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.前工序查询)
                                    {
                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[7] == 1) ||
                                            mDevice.IsContiune)
                                        {
                                            // IsContiune is cleared at once, so one manual
                                            // continue grants one pass of this step.
                                            mDevice.IsContiune = false;
                                            // Post-increment retry rule: passes that read 0 and 1
                                            // query the scheduler. The pass that reads 2 only
                                            // posts the "too many failures" message. Every later
                                            // pass skips until the counter is reset or set from
                                            // outside this step.
                                            if (mDevice.AutoFlowExecutedTimes++ == 2)
                                            {
                                                // The message asks for the tray to be checked at the
                                                // scheduler, and the step stays here.
                                                mStrTemp = "向调度系统获取托盘信息失败次数过多,请在调度系统上确认该库位是否有托盘信息!";
                                                mDevice.UploadWCSException = mStrTemp;
                                                continue;
                                            }
                                            else if (mDevice.AutoFlowExecutedTimes > 2)
                                            {
                                                continue;
                                            }
                                            mStrTemp = string.Empty;
                                            // The scheduler reply gives the tray code through
                                            // mStrTemp and the process code through mProcessCode.
                                            ResultMsg<string> resultMsg = RENRIRA_GetListFormByID(true, row, column,
                                                layer, out mStrTemp, out mProcessCode, out int State);
                                            // A failed scheduler read keeps the step, and the next
                                            // good pass tries again under the retry counter.
                                            if (!resultMsg.IsSuccess)
                                            {
                                                mResult = "[BCS-->WCS]:读取调度库位[" + mDevice.RemoteNumberString + "]托盘条码失败,调度返回信息:[ = " + resultMsg.Message + "]";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                                continue;
                                            }
                                            // The process is looked up for both flow types. Other
                                            // flows require it, and HR uses it only to choose
                                            // ProcessMode later.
                                            MesProcess mProcess = MesProcesses.FirstOrDefault(o => o.Code == mProcessCode);
                                            if(FlowParaCls.FlowType == FlowTypeEnum.HR)
                                            {
                                                if(mProcessCode != 20 && mProcessCode!=21)
                                                {
                                                    mResult = "[BCS-->WCS]:读取调度库位[" + mDevice.RemoteNumberString + "]托盘信息内容有误:托盘[" + mStrTemp + "]工序不是化成,code=" + mProcessCode;
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                                // HR accepts only codes 20 and 21, and the name is
                                                // fixed by the code rather than taken from the
                                                // process table.
                                                mProcessName = mProcessCode == 20 ? "化成" : "化成复测";
                                            }
                                            else
                                            {   if (null == mProcess)
                                                {
                                                    mResult = "[BCS-->WCS]:读取调度库位[" + mDevice.RemoteNumberString + "]托盘信息内容有误:托盘[" + mStrTemp + "]工序不对,code=" + mProcessCode;
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                                mProcessName = mProcess.Name;
                                            }
                                            mResult = "[BCS-->WCS]:读取调度库位[" + mDevice.RemoteNumberString + "]托盘条码完成,托盘条码:" + mStrTemp + "工序:" + mProcessName;
                                            mDevice.AutoFlowInfo = mResult;
                                            Log_Record(mResult, true);

                                            // The tray time is recorded for position i as soon as
                                            // the scheduler reply is accepted, before MES is asked
                                            // for the cells.
                                            SystemCls.exAutoHandleCls.SetTrayTime(i, DateTime.Now);
                                            // MES returns the tray's cell codes in channel order,
                                            // so entry j is taken as channel j+1.
                                            ResultMsg<string[]> mesResult_sfcList = MESCommunication.mCommWithMes.MES_GetCellListByTrayId(mSite, mStrTemp, mResourceId);
                                            if (!mesResult_sfcList.IsSuccess)
                                            {
                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]从MES获取托盘信息失败,请确认MES返回的信息:[ = " + mesResult_sfcList.Message + "]";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                                continue;
                                            }
                                            else if (mesResult_sfcList.Data == null)
                                            {
                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]从MES获取托盘信息返回失败:sfcList = null,电池条码为空";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                                continue;
                                            }
                                            // One entry per power channel. An empty MES code or a
                                            // missing list entry marks the channel as 1 (not run),
                                            // with an empty code.
                                            // MES entries beyond the channel count are ignored.
                                            cellCodes = new string[mDevice.DeviceSpec.mPowerChannelCount];
                                            isEnableArr = new byte[mDevice.DeviceSpec.mPowerChannelCount];
                                            string noCodeChannels = "";
                                            // For example, with 24 power channels and 22 MES
                                            // entries, channels 23 and 24 are disabled with empty
                                            // codes. noCodeChannels names only empty entries that
                                            // fall inside the list.
                                            for (int j = 0; j < mDevice.DeviceSpec.mPowerChannelCount; j++)
                                            {
                                                if (j < mesResult_sfcList.Data.Length)
                                                {
                                                    if (string.IsNullOrEmpty(mesResult_sfcList.Data[j]))
                                                    {
                                                        // An empty MES entry leaves the channel disabled and
                                                        // names it in noCodeChannels.
                                                        isEnableArr[j] = 1;
                                                        cellCodes[j] = "";
                                                        noCodeChannels += $"{(j + 1)}#,";
                                                    }
                                                    else
                                                    {
                                                        cellCodes[j] = mesResult_sfcList.Data[j];
                                                    }
                                                }
                                                else
                                                {
                                                    isEnableArr[j] = 1;
                                                    cellCodes[j] = "";
                                                }
                                            }
                                            // cellCodes and isEnableArr are assigned just above.
                                            if (cellCodes == null || isEnableArr == null)
                                            {
                                                mResult = "[BCS<--MES]:调度返回的库位[" + mDevice.RemoteNumberString + "]托盘信息内容有误,请确认调度系统是该库位的托盘信息是否正确。";
                                                mDevice.UploadWCSException = mResult;
                                                Log_Record(mResult, true);
                                                if (!string.IsNullOrEmpty(mStrTemp))
                                                {
                                                    mDevice.LastTrayCode = mStrTemp;
                                                }
                                                continue;
                                            }

                                            // HR cross-checks the cells: the scheduler's own list
                                            // for the same tray must match the MES list channel by
                                            // channel.
                                            if (FlowParaCls.FlowType == FlowTypeEnum.HR)
                                            {
                                                //1、获取电芯码绑定扫描记录
                                                //需要与调度系统，查询条码
                                                ResultMsg<string[]> wcsCellCodeRes = RENRIRA_GetTrayInfo(mStrTemp);
                                                if (!wcsCellCodeRes.IsSuccess)
                                                {
                                                    mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]从调度获取电池条码失败,调度返回信息:[ = " + wcsCellCodeRes.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }

                                                string[] wcsCellCodes = wcsCellCodeRes.Data;

                                                // HR only. The scheduler's cell list must have the
                                                // same length as the channel array before codes are
                                                // compared position by position.
                                                if (wcsCellCodes == null || wcsCellCodes.Length != cellCodes.Length)
                                                {
                                                    mResult = "MES返回电芯条码数量与调度返回电芯条码数量不一致，请确认信息";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }

                                                List<int>difChannels = new List<int>();
                                                for (int j = 0; j < wcsCellCodes.Length; j++)
                                                {
                                                    // Codes are compared after Trim, so surrounding
                                                    // spaces do not count as a difference, and a channel
                                                    // empty in both lists matches.
                                                    if (wcsCellCodes[j].Trim() != cellCodes[j].Trim())
                                                    {
                                                        difChannels.Add(j + 1);
                                                    }
                                                }

                                                if (difChannels.Count > 0)
                                                {
                                                    StringBuilder errDetails = new StringBuilder();
                                                    // The report names the differing channels, then
                                                    // lists every channel with its MES code and
                                                    // scheduler code, separated by tabs and commas.
                                                    errDetails.AppendLine("MES返回电芯条码数量与调度返回电芯条码数量不一致，请确认信息"+ " 通道："+string.Join(",",difChannels));
                                                    errDetails.AppendLine("序号\t,MES条码\t,调度条码");

                                                    for (int j = 0; j < cellCodes.Length; j++)
                                                    {
                                                        errDetails.AppendLine((j + 1).ToString() + "\t,"+cellCodes[j] +"\t,"+ wcsCellCodes[j]);

                                                    }
                                                    mResult = errDetails.ToString();
                                                    // LastTrayCode records the outgoing tray, so the
                                                    // idle step does not treat the scheduler's copy of
                                                    // this code as a new mismatch.
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                            }
                                            //给远程流程名称赋值
                                            // A code missing from the process table (HR names it
                                            // by its code) counts as a normal flow.
                                            if (mProcess == null || mProcess.Mode == MesProcessMode.正常流程)
                                            {
                                                // ProcessMode is stored on the shared MES settings,
                                                // so it applies to every MES call after this point,
                                                // for all locations.
                                                MESCommunication.mCommWithMes.MESParas.ProcessMode = "NORMAL";
                                            }
                                            else
                                            {
                                                // Any other mode in the process table sends RETEST
                                                // for the MES calls that follow.
                                                MESCommunication.mCommWithMes.MESParas.ProcessMode = "RETEST";
                                            }
                                            // The lot number is the day the tray was read.
                                            mDevice.WorkInfo.LotNo = DateTime.Now.ToString("yyyyMMdd");
                                            // From here on, WorkInfo holds one tray code, the cell
                                            // codes, the per-channel flags, the process name and
                                            // the login time, and every later step reads them.
                                            mDevice.WorkInfo.TrayCode = new string[1] { mStrTemp };
                                            mDevice.WorkInfo.BatCode = cellCodes;
                                            mDevice.WorkInfo.BatPara = isEnableArr;
                                            mDevice.WorkInfo.ProcessName = mProcessName;
                                            // LoginTime is a readable date and time, while LotNo
                                            // above has no separators.
                                            mDevice.WorkInfo.LoginTime = new string[1] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                                            mResult = "[BCS<--WCS]:库位[" + mDevice.RemoteNumberString + "]获取托盘信息完成,托盘条码[" + mStrTemp + "]";
                                            Log_Record(mResult, true);
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.托盘确认;
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->WCS]", "向调度系统获取托盘信息", 20, 2);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.托盘确认)// 托盘确认
                                    {

                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[7] == 1) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            // Without a tray code from the query step, the process
                                            // file cannot be requested. The message is set only on
                                            // the first pass.
                                            if (mDevice.WorkInfo.TrayCode == null || mDevice.WorkInfo.TrayCode.Length < 1)
                                            {
                                                if (mDevice.AutoFlowExecutedTimes == 0)
                                                {
                                                    mDevice.UploadWCSException = "[BCS-->MES]:设备[" + mDevice.RemoteNumberString + "]未从调度系统获取托盘信息，不能向MES获取工艺流程！";
                                                }
                                                continue;
                                            }
                                            // Here the pass that reads 2 posts the failure message
                                            // but does not skip, so a third MES request is still
                                            // made. From a count of 3 onward every pass skips.
                                            if (mDevice.AutoFlowExecutedTimes++ == 2)
                                            {
                                                mStrTemp = "向MES获取工艺流程失败次数过多,请确认MES网络是否断开!";
                                                mDevice.UploadWCSException = "[BCS-->WCS]:设备[" + mDevice.RemoteNumberString + "]:" + mStrTemp;
                                            }
                                            else if (mDevice.AutoFlowExecutedTimes > 2)
                                            {
                                                continue;
                                            }
                                            mFlowInfo = new FlowParaCls.FlowInfoCls();
                                            // The tray code from the query step is the key for the
                                            // MES flow request.
                                            mStrTemp = mDevice.WorkInfo.TrayCode[0];
                                            if (FlowParaCls.FlowType == FlowTypeEnum.HR)
                                            {
                                                // HR asks for one path text. Other flows get an
                                                // array whose first element is the path text and
                                                // whose second is the process step.
                                                ResultMsg<string> flowFileRes = MESCommunication.mCommWithMes.MES_GetProcessFilePathByTrayId_HC(mSite, mDevice.WorkInfo.ProcessName, mOperationRevision, mResourceId, mStrTemp);
                                                if (!flowFileRes.IsSuccess)
                                                {
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]获取MES工艺流程失败,MES返回信息:[ = " + flowFileRes.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                                try
                                                {
                                                    // The MES reply is "path$version". The version part
                                                    // is checked only when present.
                                                    string[] resArr = flowFileRes.Data.Split('$');
                                                    //版本检查
                                                    if (resArr.Length >= 2)
                                                    {
                                                        // When the version check fails, the pass ends and
                                                        // the step stays, so MES is asked again on the next
                                                        // pass under the same three-try counter.
                                                        if (!CheckVersion(resArr[1], mDevice))
                                                            continue;
                                                    }

                                                    // The path part is used as it is. Without a $ the
                                                    // whole reply is the path, and no version check
                                                    // runs.
                                                    string mStrFlowInfoPath = resArr[0];
                                                    mResult = "[BCS<--MES]:获取MES工艺流程文件路径：" + mStrFlowInfoPath;
                                                    Log_Record(mResult, true);
                                                    mDevice.AutoFlowInfo = mResult;
                                                    // The file at the returned path is read as text and
                                                    // parsed as JSON into a flow. CheckFlowInfo can give
                                                    // null, which is handled below.
                                                    string mStrFlowInfo = FileHelp.ReadTxtFile(mStrFlowInfoPath);
                                                    mFlowInfo = JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(mStrFlowInfo);
                                                    mFlowInfo = FlowParaCls.CheckFlowInfo(mFlowInfo);

                                                    if (null == mFlowInfo)
                                                    {
                                                        mResult = "[BCS<--MES]:获取MES工艺流程返回失败:未找到工序[" + mProcessName + "],[" + mDevice.RemoteNumberString + "]设备无法启动工作";
                                                        Log_Record(mResult, true);
                                                        mDevice.UploadWCSException = mResult;
                                                        continue;
                                                    }
                                                    // A flow with no step list in section 2 is rejected
                                                    // before any location state changes.
                                                    if (mFlowInfo.Section2_Steppara.StepInfo == null)
                                                    {
                                                        mResult = "[BCS<--MES]:获取MES工艺流程返回失败:工序[" + mProcessName + "]流程文件无内容,[" + mDevice.RemoteNumberString + "]设备无法启动工作";
                                                        Log_Record(mResult, true);
                                                        mDevice.UploadWCSException = mResult;
                                                        continue;
                                                    }
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]向MES获取工艺流程完成";
                                                    Log_Record(mResult, true);
                                                    // Path, deep copy and flow name are all stored
                                                    // before the step moves to lock-channel retrieval.
                                                    mDevice.WorkInfo.FlowInfoPath = mStrFlowInfoPath;
                                                    // A deep copy is stored, so later changes to
                                                    // mFlowInfo do not reach the location's flow.
                                                    mDevice.WorkInfo.FlowInfo = mFlowInfo.DeepClone();
                                                    // FileInfo is used only to split the name here; the
                                                    // file was already read above.
                                                    FileInfo flowInfo = new FileInfo(mStrFlowInfoPath);
                                                    string mStrFlowName = flowInfo.Name;
                                                    // Strips the extension from the file name. For
                                                    // example, "Flow1.json" becomes "Flow1".
                                                    mStrFlowName = mStrFlowName.Replace(flowInfo.Extension, "");
                                                    mDevice.WorkInfo.FlowName = mStrFlowName;
                                                    mDevice.AutoFlowStep = AutoFlowStepEnum.获取锁定通道;
                                                }
                                                catch (Exception ex)
                                                {
                                                    // A file or parse error leaves the step as it is, so
                                                    // the next pass retries under the three-try counter.
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]解析MES工艺流程返回失败[" + ex.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                }
                                            }
                                            else
                                            {
                                                ResultMsg<string[]> flowFileRes = MESCommunication.mCommWithMes.MES_GetProcessFilePathByTrayId_FR(mSite, mDevice.WorkInfo.ProcessName, mOperationRevision, mResourceId, mStrTemp);

                                                if (!flowFileRes.IsSuccess)
                                                {
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]获取MES工艺流程失败,MES返回信息:[ = " + flowFileRes.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                                try
                                                {
                                                    // Data[0] has the same path$version form as the HR
                                                    // reply.
                                                    string[] resArr = flowFileRes.Data[0].Split('$');
                                                    //版本检查
                                                    if (resArr.Length >= 2)
                                                    {
                                                        // As in HR, a failed version check ends the pass and
                                                        // leaves the step unchanged.
                                                        if (!CheckVersion(resArr[1], mDevice))
                                                            continue;
                                                    }

                                                    string mStrFlowInfoPath = resArr[0];
                                                    mResult = "[BCS<--MES]:获取MES工艺流程文件路径：" + mStrFlowInfoPath;
                                                    Log_Record(mResult, true);
                                                    mDevice.AutoFlowInfo = mResult;
                                                    string mStrFlowInfo = FileHelp.ReadTxtFile(mStrFlowInfoPath);
                                                    mFlowInfo = JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(mStrFlowInfo);
                                                    mFlowInfo = FlowParaCls.CheckFlowInfo(mFlowInfo);

                                                    if (null == mFlowInfo)
                                                    {
                                                        mResult = "[BCS<--MES]:获取MES工艺流程返回失败:未找到工序[" + mProcessName + "],[" + mDevice.RemoteNumberString + "]设备无法启动工作";
                                                        Log_Record(mResult, true);
                                                        mDevice.UploadWCSException = mResult;
                                                        continue;
                                                    }
                                                    if (mFlowInfo.Section2_Steppara.StepInfo == null)
                                                    {
                                                        mResult = "[BCS<--MES]:获取MES工艺流程返回失败:工序[" + mProcessName + "]流程文件无内容,[" + mDevice.RemoteNumberString + "]设备无法启动工作";
                                                        Log_Record(mResult, true);
                                                        mDevice.UploadWCSException = mResult;
                                                        continue;
                                                    }
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]向MES获取工艺流程完成";
                                                    Log_Record(mResult, true);
                                                    mDevice.WorkInfo.FlowInfoPath = mStrFlowInfoPath;
                                                    mDevice.WorkInfo.FlowInfo = mFlowInfo.DeepClone();
                                                    FileInfo flowInfo = new FileInfo(mDevice.WorkInfo.FlowInfoPath);
                                                    string mStrFlowName = flowInfo.Name;
                                                    mStrFlowName = mStrFlowName.Replace(flowInfo.Extension, "");
                                                    mDevice.WorkInfo.FlowName = mStrFlowName;
                                                    // The FR reply carries the process step as its
                                                    // second element. It is kept on the work info and
                                                    // cached under "<ListNumber>_ProcessStep".
                                                    if (int.TryParse(flowFileRes.Data[1], out int step))
                                                    {
                                                        mDevice.WorkInfo.ProcessCode = step;
                                                    }

                                                    // The step text is cached even when it is not a
                                                    // number. ProcessCode changes only when the text
                                                    // parses.
                                                    LogFactory.DAO.CacheDic.AddOrUpdate(mDevice.ListNumber + "_ProcessStep", flowFileRes.Data[1]);

                                                    mDevice.AutoFlowStep = AutoFlowStepEnum.获取锁定通道;
                                                }
                                                catch (Exception ex)
                                                {
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]解析MES工艺流程返回失败[" + ex.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->MES]", "向MES获取工艺流程", 20, 2);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.获取锁定通道)
                                    {
                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[7] == 1) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            // The same three-try rule as the process-file step:
                                            // the third try posts the failure message and still
                                            // runs, and later passes skip.
                                            if (mDevice.AutoFlowExecutedTimes++ == 2)
                                            {
                                                mStrTemp = "向MES获取锁定通道失败次数过多,请确认MES网络是否断开!";
                                                mDevice.UploadWCSException = "[BCS-->WCS]:设备[" + mDevice.RemoteNumberString + "]:" + mStrTemp;
                                            }
                                            else if (mDevice.AutoFlowExecutedTimes > 2)
                                            {
                                                continue;
                                            }
                                            // The ban list is cleared before it is rebuilt, so
                                            // retries of this step do not add duplicate entries.
                                            mChannelBanList[i].BanDatas.Clear();
                                            // MES returns the 1-based numbers of the channels it
                                            // locks for this resource and tier.
                                            ResultMsg<int[]> channelStatusRes = MESCommunication.mCommWithMes.MES_GetChannelStatus(mSite, mResourceId, mDevice.ResourceTier);
                                            if (channelStatusRes == null)
                                            {
                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]获取MES锁定通道返回失败[channelStatusResponse = null,MES返回锁定信息为空]";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                                continue;
                                            }
                                            else
                                            {
                                                // A failed MES reply stops the step before any ban
                                                // is built, and the step retries under its counter.
                                                if (!channelStatusRes.IsSuccess)
                                                {
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]向MES获取锁定通道失败,MES返回信息:[ = " + channelStatusRes.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Each ban source gets its own record with a
                                                    // message, so the logged ban data shows why each
                                                    // channel is off.
                                                    ChannelBanData noBatCodeBan = new ChannelBanData() { Message = "无条码锁定" };

                                                    // BatPara uses 1 for a channel that does not run.
                                                    // Channels with no cell code were marked 1 when the
                                                    // tray was read.
                                                    for (int j = 0; j < mDevice.WorkInfo.BatPara.Length; j++)
                                                    {
                                                        byte b = mDevice.WorkInfo.BatPara[j];
                                                        if (b != 1)
                                                        {
                                                            continue;
                                                        }
                                                        // Channels are added by 1-based number, so BatPara
                                                        // index 0 is channel 1.
                                                        noBatCodeBan.AddCh(j + 1);
                                                    }
                                                    if (noBatCodeBan.ChMask!=0)
                                                    {
                                                        mResult = "库位[" + mDevice.RemoteNumberString + "],无条码锁定锁定通道=>" + String.Join(",", noBatCodeBan.ChannelList);
                                                        Log_Record(mResult, true);
                                                        mDevice.AutoFlowInfo = mResult;
                                                    }



                                                    // MES bans are also written into BatPara, so later
                                                    // checks see them together with the other bans.
                                                    ChannelBanData mesBanDatas = new ChannelBanData() {Message = "MES锁定"};

                                                    foreach (var sel in channelStatusRes.Data)
                                                    {
                                                        // MES channel numbers are 1-based. Numbers above the
                                                        // channel count are ignored.
                                                        if (sel > mDevice.WorkInfo.BatPara.Length)
                                                        {
                                                            continue;
                                                        }
                                                        // For example, MES channel 3 sets BatPara[2] to 1
                                                        // and is added to the MES record.
                                                        mDevice.WorkInfo.BatPara[sel - 1] = 1;
                                                        mesBanDatas.AddCh(sel);

                                                    }
                                                    mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]向MES获取锁定通道完成";
                                                    // The log lists every number MES sent, including any
                                                    // above the channel count that were skipped.
                                                    if (channelStatusRes.Data != null && channelStatusRes.Data.Length > 0)
                                                    {
                                                        mResult += ",锁定通道=>" + String.Join(",", channelStatusRes.Data);
                                                        mDevice.AutoFlowInfo = mResult;
                                                        // When MES locks at least MesPreLock_chCount
                                                        // channels, a maintenance order is raised. Exists
                                                        // stops a second order for the same location. The
                                                        // location is set to pre-lock and is switched to
                                                        // maintenance once it comes back to idle.
                                                        if (SystemCls.MesPreLock && channelStatusRes.Data.Length >= SystemCls.MesPreLock_chCount)
                                                        {
                                                            mDevice.AutoFlowInfo = "MES有锁定通道触发库位预维护功能";
                                                            bool hasMaintain;
                                                            hasMaintain = MaintainController.Exists(mDevice.RemoteNumberString);
                                                            if (hasMaintain)
                                                            {
                                                                mResult = "已存在维护订单，不需要重复创建";
                                                            }
                                                            else
                                                            {
                                                                DateTime now = DateTime.Now;
                                                                // A new GUID identifies the maintenance order, and
                                                                // it is saved against this location below.
                                                                string maintainId = Guid.NewGuid().ToString();
                                                                Record_DeviceMaintain newMaintain = new Record_DeviceMaintain
                                                                {
                                                                    MaintainId = maintainId,
                                                                    maintainType = MaintainType.异常,
                                                                    ResourceNumber = mDevice.RemoteNumberString,
                                                                    ErrorInfo = "MES有锁定通道触发库位预维护功能",
                                                                    ChannelNumber = 0,
                                                                    StartTime = now,
                                                                    EndTime = now,
                                                                    FinishTime = now,
                                                                    LogUserId = "系统",
                                                                    FixUserId = "系统",
                                                                    ErrorType = "其他",
                                                                };
                                                                // The record is added, the location set to pre-lock,
                                                                // the change published, and the order saved under
                                                                // this location, in that order.
                                                                deviceMaintainDAO.Add(newMaintain);
                                                                // Both LocationState and SubLocationState become
                                                                // pre-lock. The idle step moves the location to
                                                                // maintenance once it is idle with no work.
                                                                mDevice.LocationState = mDevice.SubLocationState = LocationStateEnum.预锁定;
                                                                KafkaController.SendMaintainChange(newMaintain);
                                                                MaintainController.Save(mDevice.RemoteNumberString, maintainId);
                                                                mResult = "成功创建预维护订单";
                                                            }
                                                        }
                                                    }
                                                    // mResult now holds either the MES lock result or
                                                    // the maintenance outcome, and it replaces the ban
                                                    // summaries in AutoFlowInfo.
                                                    Log_Record(mResult, true);
                                                    mDevice.AutoFlowInfo = mResult;
                                                    //获取屏蔽通道
                                                    ChannelBanData localBanData = new ChannelBanData() { Message = "本地锁定" };
                                                    // Local bans are read from this location's row in
                                                    // the device settings database, found by
                                                    // IndexNumber.
                                                    SQLiteEngine engine = new SQLiteEngine(SystemCls.Setting_Device_File, SystemCls.SqlitePWD);
                                                    // The stored string holds one value per channel,
                                                    // split by '|'. A nonzero value bans the channel.
                                                    // Entries beyond the channel count are ignored, and
                                                    // a shorter string leaves the remaining channels
                                                    // untouched.
                                                    object storedBatPara = engine.ExecuteScalar(CommandType.Text, "select batpara from " + Device.Tb_DeviceInfo.TableName + " where indexnumber=" + mDevice.IndexNumber);
                                                    if (storedBatPara != null && storedBatPara.ToString() != "")
                                                    {
                                                        string[] localBanValues = storedBatPara.ToString().Split('|');
                                                        for (int n = 0; n < mDevice.WorkInfo.BatPara.Length; n++)
                                                        {
                                                            if (n >= localBanValues.Length)
                                                            {
                                                                break;
                                                            }
                                                            // byte.Parse throws on text that is not a number
                                                            // from 0 to 255, and the per-location catch then
                                                            // ends this location's pass. For example, "0|1|0"
                                                            // bans only channel 2.
                                                            if (byte.Parse(localBanValues[n]) == 0)
                                                            {
                                                                continue;
                                                            }
                                                            mDevice.WorkInfo.BatPara[n] = 1;
                                                            localBanData.AddCh(n + 1);
                                                        }
                                                        if (localBanData.ChMask != 0)
                                                        {
                                                            mResult = " 本地屏蔽通道：" + String.Join(",", localBanData.ChannelList);
                                                            mDevice.AutoFlowInfo = mResult;
                                                        }

                                                    }

                                                    ChannelBanData pulseBanData = null;
                                                    //串联模式下自动屏蔽
                                                    if (!FlowParaCls.IsSeries)
                                                    {
                                                        // Outside series mode, the temperature screen bans
                                                        // each out-of-range channel before the start.
                                                        ChannelBanData tempBanData = new ChannelBanData() { Message = "温度超限锁定" };
                                                        // Processes with code 32 or 34 skip the temperature
                                                        // screen.
                                                        if (!NoTempCheckProcessNames.Contains(mDevice.WorkInfo.ProcessName))
                                                        {
                                                            // errIndex holds zero-based channel indexes, which
                                                            // is why the ban record adds one to each.
                                                            bool tempOk = CheckTempBeforeStart(mDevice, out List<int> errIndex);
                                                            if (!tempOk)
                                                            {
                                                                foreach (var idx in errIndex)
                                                                {
                                                                    // Each out-of-range channel is banned in BatPara and
                                                                    // recorded under its 1-based number.
                                                                    mDevice.WorkInfo.BatPara[idx] = 1;
                                                                    tempBanData.AddCh(idx + 1);
                                                                }
                                                                mResult = " 温度超限自动屏蔽通道：" + String.Join(",", tempBanData.ChannelList);
                                                                mDevice.AutoFlowInfo = mResult;
                                                                // Out-of-range channels are banned one by one. If
                                                                // there are more than OutOfTempChCount of them, the
                                                                // start is stopped.
                                                                if (tempBanData.ChannelList.Count > OutOfTempChCount)
                                                                {
                                                                    mResult = "温度超限通道过多，停止下发流程";
                                                                    Log_Record(mResult, false);
                                                                    mDevice.UploadWCSException = mResult;
                                                                    // Forcing the counter to 5 makes the "> 2" guard
                                                                    // skip every later pass of this step. The location
                                                                    // stays here until IsContiune or an outside reset
                                                                    // lets it run again.
                                                                    mDevice.AutoFlowExecutedTimes = 5; //等待人工处理
                                                                    continue;
                                                                }
                                                            }
                                                        }
                                                        // pulseBanData becomes the temperature record even
                                                        // when it holds no channels.
                                                        pulseBanData = tempBanData;
                                                    }
                                                    else
                                                    {
                                                        // toolBanData stays null unless some channel is
                                                        // already banned. In that case null is passed on as
                                                        // the fourth ban record.
                                                        ChannelBanData toolBanData = null;
                                                        //串联模式下-->检测每12路是否有屏蔽的的，如果有则屏蔽所有的12路
                                                        if (mDevice.WorkInfo.BatPara.Count(v => v == 1) > 0)
                                                        {
                                                            toolBanData = new ChannelBanData() { Message = "串联整通道屏蔽" };
                                                            // In series mode the channels form two groups of
                                                            // twelve (1–12 and 13–24). One banned channel bans
                                                            // its whole group. For example, a ban on channel 15
                                                            // also bans 13 to 24. The loop reads indexes 0 to
                                                            // 23, so BatPara must hold at least 24 entries.
                                                            // After the first hit the inner loop breaks, because
                                                            // the group is already fully banned.
                                                            for (int partSize = 12, part = 0; part < 2; part++)
                                                            {
                                                                for (int j = 0; j < partSize; j++)
                                                                {
                                                                    int ch = part * partSize + j;
                                                                    // The scan looks for the first banned channel in
                                                                    // each group of twelve, and a group with none is
                                                                    // left alone.
                                                                    if (mDevice.WorkInfo.BatPara[ch] != 1)
                                                                    {
                                                                        continue;
                                                                    }
                                                                    for (int k = part * partSize; k < part * partSize + partSize; k++)
                                                                    {
                                                                        mDevice.WorkInfo.BatPara[k] = 1;
                                                                        toolBanData.AddCh(k + 1);
                                                                    }
                                                                    mResult = string.Format(" 串联模式：电芯{0}被屏蔽，自动屏蔽电芯{1}-{2}", ch + 1, part * partSize + 1, part * partSize + partSize);
                                                                    mDevice.AutoFlowInfo = mResult;
                                                                    break;
                                                                }
                                                            }

                                                        }
                                                        pulseBanData = toolBanData;
                                                    }
                                                    //判定是否超限制数量，如果超限则后续报警
                                                    if (mDevice.WorkInfo.BatPara.Count(o => o == 1) >= SystemCls.MaxLockedChannelCount)
                                                    {
                                                        // The limit counts banned channels from every
                                                        // source, including whole series groups. For
                                                        // example, in series mode with a limit of 12, one
                                                        // banned channel in each group bans all 24 and stops
                                                        // the start.
                                                        mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]锁定通道超限(" + SystemCls.MaxLockedChannelCount + "),启动失败,请人工确认异常排出!";
                                                        Log_Record(mResult, false);
                                                        mDevice.UploadWCSException = mResult;
                                                        //停止启动
                                                        mDevice.AutoFlowExecutedTimes = 5; //等待人工处理
                                                        continue;
                                                    }
                                                    // The step advances before the ban records are
                                                    // stored. They are kept on the location and logged
                                                    // when the work starts.
                                                    mDevice.AutoFlowStep = AutoFlowStepEnum.下发流程;
                                                    // The four records are added in source order: no
                                                    // code, MES, local, then temperature or series
                                                    // group.
                                                    mChannelBanList[i].AddChannelBanData(noBatCodeBan);
                                                    mChannelBanList[i].AddChannelBanData(mesBanDatas);
                                                    mChannelBanList[i].AddChannelBanData(localBanData);
                                                    mChannelBanList[i].AddChannelBanData(pulseBanData);
                                                    mChannelBanList[i].RefreshTotal();
                                                }
                                            }
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->MES]", "向MES获取锁定通道", 20, 2);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.下发流程)
                                    {
                                        // Entry needs the four IO signals at 1 and a counter of 0,
                                        // unless IsContiune is set.
                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[7] == 1 &&
                                                mDevice.AutoFlowExecutedTimes == 0) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            // The counter is raised first, so the step is entered
                                            // once per trigger, and a later entry needs
                                            // IsContiune.
                                            mDevice.AutoFlowExecutedTimes++;
                                            DateTime now = DateTime.Now;
                                            // StartTime uses the same moment as the data file's
                                            // folder and name.
                                            mDevice.WorkInfo.StartTime = now.ToString("yyyy-MM-dd HH:mm:ss");
                                            string dataDirectory = Device.ChartDataDirectory;
                                            FileHelp.DirectoryExist(dataDirectory, true);
                                            // Layout: ChartDataDirectory, then a yyyyMM folder,
                                            // then a two-digit day folder, then
                                            // ListNumber_RemoteNumber_TrayCode_timestamp.cht.
                                            dataDirectory = dataDirectory + "\\" + now.ToString("yyyyMM");
                                            FileHelp.DirectoryExist(dataDirectory, true);
                                            dataDirectory = dataDirectory + "\\" + now.Day.ToString("00");
                                            FileHelp.DirectoryExist(dataDirectory, true);
                                            dataDirectory = dataDirectory + "\\" + mDevice.ListNumber + "_" + mDevice.RemoteNumberString + "_" + mDevice.WorkInfo.TrayCode[0] + "_" + now.ToString("yyyyMMddHHmmss") + ".cht";
                                            mDevice.WorkInfo.ChartDataPath = dataDirectory;
                                            // A new WorkUid ties this run to the start log and to
                                            // the tray record written at the MES start.
                                            mDevice.WorkInfo.WorkUid = Guid.NewGuid().ToString();
                                            //没有创建数据或者连接数据库失败
                                            if (!StartWork(mDevice))
                                            {
                                                mDevice.UploadWCSException = mDevice.RemoteNumberString + " 创建数据文件失败";
                                                continue;
                                            }
                                            // 启动日志
                                            DeviceInfoController.LogStartWorkInfo(mDevice, mDevice.WorkInfo);
                                            //禁屏日志
                                            ChannelBanDataController.LogChannelBanData(mDevice, mChannelBanList[i]);
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS]", "下发流程", 20, 2);
                                        }
                                    }
                                }
                                else
                                {
                                    if (mDevice.AutoFlowStep == AutoFlowStepEnum.下发流程完成)
                                    {
                                        // After the flow is sent, the device state decides the
                                        // next step. The leak test leads to one wait step, and
                                        // press-complete leads directly to the press-complete
                                        // step.
                                        if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.测堵)
                                        {
                                            // The leak-test state leads to the leak-done wait. The
                                            // press-complete states skip that wait.
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.测漏完成待启动;
                                        }
                                        else if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.等待启动信号 || mDevice.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动)
                                        {
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.压合完成待启动;
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS]", "测堵", 120, -1);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.测漏完成待启动)// 测漏完成待启动
                                    {
                                        if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.等待启动信号 || mDevice.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动)
                                        {
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.压合完成待启动;
                                        }
                                        else
                                        {
                                            // Only a message is raised after 60 s. The step is not
                                            // changed.
                                            if (DateTime.Now.Subtract(mDevice.AutoFlowStartTime).TotalSeconds > 60)
                                            {
                                                mDevice.UploadWCSException = ":设备[" + mDevice.RemoteNumberString + "]:压合超时，因为设备状态是测漏或者等待启动信号";
                                            }
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.压合完成待启动)// 压合完成待启动
                                    {
                                        // The first pass fires when pressing has finished or any
                                        // device fault is present. After that only IsContiune
                                        // re-enters.
                                        if (((mDevice.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动 ||
                                                mDevice.DeviceStates.DeviceException != DeviceExceptionEnum.无故障) &&
                                            mDevice.AutoFlowExecutedTimes == 0) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            mDevice.AutoFlowExecutedTimes++;
                                            // HR only: the counter is bumped a second time and
                                            // order 0x19 is queued once.
                                            if(FlowParaCls.FlowType == FlowTypeEnum.HR)
                                            {
                                                mDevice.IsContiune = false;
                                                mDevice.AutoFlowExecutedTimes++;

                                                // OrderList is locked for each add, as everywhere in
                                                // this loop, so adds do not interleave with other
                                                // users of the list.
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0x19, null });
                                            }
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS]", "测漏", 200, -1);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.启动完成未下发启动)// 启动完成未下发启动信号
                                    {
                                        if ((mDevice.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动 &&
                                                mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[6] == 1 &&
                                                mDevice.AutoFlowExecutedTimes == 0) ||
                                            mDevice.IsContiune)
                                        {
                                            // Clearing IsContiune here means a manual continue
                                            // grants a single pass through these checks.
                                            mDevice.IsContiune = false;
                                            // HR only: the start is held while IO 13 reads 0.
                                            if (FlowParaCls.FlowType == FlowTypeEnum.HR && mDevice.DeviceStates.IODisplayValue[13] == 0)
                                            {
                                                // The start is held with this message and no counter
                                                // change, so it is retried on later passes once IO
                                                // 13 changes.
                                                mDevice.UploadWCSException = "排液阀未关闭";
                                                continue;
                                            }

                                            //非复测工序检验电池电压
                                            if (!mDevice.WorkInfo.ProcessName.Contains("复测"))
                                            {
                                                // Processes whose name has no "复测" wait 20 s after
                                                // this step is first reached, then check voltage.
                                                // mMesStartDelay is cleared only after all checks
                                                // pass, so the delay is not repeated on retries.
                                                if (!(mMesStartDelay[i]))
                                                {
                                                    // The first pass only records the time, and the
                                                    // voltage check waits for a later pass.
                                                    mDelayTime[i] = DateTime.Now;
                                                    mMesStartDelay[i] = true;
                                                    continue;
                                                }
                                                // For example, if this step is first reached at 0 s,
                                                // the voltage check runs on the first pass at 20 s
                                                // or later.
                                                if ((DateTime.Now - mDelayTime[i]).TotalSeconds < 20)
                                                {
                                                    continue;
                                                }
                                                // A failed voltage check shows its message as the
                                                // exception text.
                                                ResultMsg<string> volresult = CheckDeviceVoltage(mDevice);
                                                if (!volresult.IsSuccess)
                                                {
                                                    mDevice.UploadWCSException = volresult.Message;
                                                    // The increment makes the "== 0" entry test fail on
                                                    // later passes, so a failed voltage check waits for
                                                    // IsContiune.
                                                    mDevice.AutoFlowExecutedTimes++;
                                                    continue;
                                                }
                                            }

                                            if (!NoTempCheckProcessNames.Contains(mDevice.WorkInfo.ProcessName))
                                            {
                                                string checkRes;
                                                // Two-stage temperature check: the first good
                                                // reading starts a wait of AllBatTempOKWaitTime
                                                // seconds, and then the check runs again. Only two
                                                // good readings in a row let the start go on.
                                                if (!(mTempCheckFlag[i]))
                                                {
                                                    // A failing first check leaves the flag clear, so
                                                    // each later pass checks again with no wait.
                                                    if (!CheckTempBeforeStart(mDevice, out _))
                                                    {
                                                        checkRes = " 存在电池温度不达标,等待所有启用的通道电池温度达标后,自动执行流程。";
                                                        mDevice.UploadWCSException = checkRes;
                                                        continue;
                                                    }
                                                    else
                                                    {
                                                        // mDelayTime is reused here, since the voltage delay
                                                        // is over by this point.
                                                        mDelayTime[i] = DateTime.Now;
                                                        mTempCheckFlag[i] = true;
                                                        checkRes = " 所有电池温度达标,延时等待[" + SystemCls.AllBatTempOKWaitTime + "]秒后,再次判断温度。";
                                                        mDevice.AutoFlowInfo = checkRes;
                                                    }
                                                }
                                                // For example, with AllBatTempOKWaitTime at 30, the
                                                // second check runs on the first pass at least 30 s
                                                // after the first good reading.
                                                if ((DateTime.Now - mDelayTime[i]).TotalSeconds < SystemCls.AllBatTempOKWaitTime)
                                                {
                                                    continue;
                                                }
                                                // Clearing the flag makes any later retry start the
                                                // two-stage check from the beginning.
                                                mTempCheckFlag[i] = false;
                                                // After this increment the entry test no longer
                                                // holds, so a failing second check waits for
                                                // IsContiune instead of looping.
                                                mDevice.AutoFlowExecutedTimes++;
                                                //等待时间到了之后再次判断，如果再次判断正常则开始流程，不正常则等待人工处理
                                                if (!CheckTempBeforeStart(mDevice, out _))
                                                {
                                                    checkRes = " 延时等待[" + SystemCls.AllBatTempOKWaitTime + "]秒后,存在电池温度不达标,请人工处理温度问题。";
                                                    mDevice.UploadWCSException = checkRes;
                                                    continue;
                                                }
                                            }
                                            // Both checks have passed. Clearing the delay flag
                                            // makes the next tray wait its own 20 s.
                                            mMesStartDelay[i] = false;
                                            // The counter is raised again, so no later pass
                                            // re-enters without IsContiune, whatever the MES
                                            // result.
                                            mDevice.AutoFlowExecutedTimes++;

                                            // Channels still enabled take their value from
                                            // ChannelDisenableState. Banned channels keep 1.
                                            int pow = 0;
                                            // pow is declared outside the loop so the spec loop
                                            // below can reuse it.
                                            for (; pow < mDevice.WorkInfo.BatPara.Length; pow++)
                                            {
                                                if (mDevice.WorkInfo.BatPara[pow] == 1)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    if (pow < mDevice.ChannelDisenableState.Length)
                                                    {
                                                        // For example, an enabled channel whose
                                                        // ChannelDisenableState text is "1" becomes banned.
                                                        // A channel past the end of that array keeps 0.
                                                        mDevice.WorkInfo.BatPara[pow] = byte.Parse(mDevice.ChannelDisenableState[pow]);
                                                    }
                                                }
                                            }


                                            //取出规格中 已屏蔽的索引位置
                                            TraySpec tray = SystemCls.AllDeviceSpecList.FirstOrDefault(val => val.mName == mDevice.DeviceType.Name);

                                            // The spec is matched by name to the device type.
                                            // Within mTotalCount, any channel whose mCellEnable is
                                            // 0 is banned, and without a matching spec nothing
                                            // changes.
                                            if (tray != null)
                                            {
                                                for (pow = 0; pow < mDevice.WorkInfo.BatPara.Length; pow++)
                                                {
                                                    if (pow >= tray.mTotalCount)
                                                    {
                                                        break;
                                                    }

                                                    // A channel disabled in the spec is banned even when
                                                    // MES and the local settings allow it.
                                                    if (tray.mCellEnable[pow] == 0)
                                                    {
                                                        mDevice.WorkInfo.BatPara[pow] = 1;
                                                    }
                                                }
                                            }


                                            int mesStartFailCount = 0;
                                            string mStartFailChannels = "";
                                            bool existFaultCh = false;

                                            // A fault on any channel still enabled blocks the MES
                                            // start for the whole tray, and no channel is started.
                                            for (int k = 0; k < mDevice.WorkInfo.BatPara.Length; k++)
                                            {
                                                // Banned channels are not checked, so a fault on a
                                                // disabled channel does not block the start.
                                                if (mDevice.WorkInfo.BatPara[k] == 1)
                                                {
                                                    continue;
                                                }
                                                if (mDevice.Channels[k].ChannelState.ChErr_Status != DeviceExceptionEnum.无故障 || mDevice.Channels[k].ChannelState.Ch_WorkStepState.BatException[0] != 0)
                                                {
                                                    existFaultCh = true;
                                                    break;
                                                }
                                            }
                                            if (existFaultCh)
                                            {
                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]待工作通道存在异常不能通知mes启动";
                                                mDevice.UploadWCSException = mResult;
                                                Log_Record(mResult, true);
                                                continue;
                                            }
                                            // MES is started one channel at a time, and only
                                            // channels whose BatPara is 0 (enabled). Banned
                                            // channels are never reported as started.
                                            for (int m = 0; m < mDevice.DeviceSpec.mTotalCount; m++)
                                            {
                                                // The loop runs to mTotalCount, so BatPara and
                                                // BatCode must have at least that many entries.
                                                if (mDevice.WorkInfo.BatPara[m] != 0)
                                                {
                                                    continue;
                                                }
                                                mProcessName = mDevice.WorkInfo.ProcessName;
                                                // Each enabled channel's cell code is sent in its
                                                // own MES call, with the process name, operation
                                                // revision and resource.
                                                ResultMsg<string> resultMsg = MESCommunication.mCommWithMes.MES_Start(mSite, new string[]
                                                {
                                                    mDevice.WorkInfo.BatCode[m]
                                                }, mProcessName, mOperationRevision, mDevice.ResourceId);
                                                if (!resultMsg.IsSuccess)
                                                {
                                                    if (!string.IsNullOrEmpty(resultMsg.Message))
                                                    {
                                                        mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]第[" + (m + 1) + "]通道发送mes启动测试,MES返回启动失败=>" + resultMsg.Message;
                                                    }
                                                    else
                                                    {
                                                        mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]第[" + (m + 1) + "]通道发送mes启动测试返回启动失败,请确认MES网络是否断开!";
                                                    }
                                                    mStartFailChannels += "[" + (m + 1) + "],";
                                                    mDevice.AutoFlowInfo = mResult;
                                                    Log_Record(mResult, false);
                                                    // Failures are counted and listed, and the remaining
                                                    // channels are still started.
                                                    mesStartFailCount++;
                                                }
                                            }
                                            // A start counts as failed only when more channels
                                            // fail than MaxMesStartError. Otherwise the tray
                                            // record is written with StartNum equal to enabled
                                            // channels minus failed ones. For example, 20 enabled
                                            // and 1 failed gives 19.
                                            if (mesStartFailCount != 0 && mesStartFailCount > SystemCls.MaxMesStartError)
                                            {
                                                // On too many failures the step stays, and the
                                                // counter blocks re-entry, so IsContiune is needed
                                                // to try every enabled channel again.
                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]通知MES启动测试失败通道超限,启动失败通道: " + mStartFailChannels;
                                                mDevice.UploadWCSException = mResult;
                                                Log_Record(mResult, true);
                                            }
                                            else
                                            {

                                                mResult = "[BCS-->MES]:库位[" + mDevice.RemoteNumberString + "]通知mes启动测试完成";
                                                mDevice.AutoFlowInfo = mResult;
                                                Log_Record(mResult, true);

                                                //记录进出工序过账
                                                var tio = new Record_TrayInOut()
                                                {
                                                    StartNum = mDevice.WorkInfo.BatPara.Count(o => o == 0) - mesStartFailCount,
                                                    WorkUid = mDevice.WorkInfo.WorkUid,
                                                    TrayCode = mDevice.WorkInfo.TrayCode[0],
                                                    ResourceNumber = mDevice.RemoteNumberString
                                                };
                                                // One tray-in record is written per successful
                                                // start, before the step moves to the device start.
                                                trayInOutDAO.Add(tio);
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.启动完成待确认;
                                            }
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->MES]", "通知MES启动测试", 20, 1);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.启动完成待确认)// 启动完成确认【压合式】
                                    {
                                        // A device already reporting program start moves the flow
                                        // on without another start order.
                                        if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.程序启动成功)
                                        {
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.程序启动成功;
                                        }
                                        else if ((mDevice.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动 &&
                                                    mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                    mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                                    mDevice.DeviceStates.IODisplayValue[5] == 1 &&
                                                    mDevice.DeviceStates.IODisplayValue[6] == 1 &&
                                                    mDevice.AutoFlowExecutedTimes == 0) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            // The counter leaves 0, so the start order is sent
                                            // once, and only IsContiune sends it again.
                                            mDevice.AutoFlowExecutedTimes++;

                                            byte[] mStartArr = new byte[mDevice.DeviceSpec.mPowerChannelCount];
                                            for (int j = 0; j < mDevice.DeviceSpec.mPowerChannelCount; j++)
                                            {
                                                mStartArr[j] = 2;
                                            }
                                            //按通道映射填入启用状态
                                            for (int n = 0; n < mDevice.WorkInfo.BatPara.Length; n++)
                                            {
                                                // mSetCellMappingIndex maps a logical channel n to a
                                                // 1-based physical slot. For example, a mapping
                                                // value of 5 writes BatPara[n] into mStartArr[4].
                                                // Physical slots that no logical channel maps to
                                                // keep the default value 2 set above.
                                                int ch = mDevice.DeviceSpec.mSetCellMappingIndex[n] - 1;
                                                mStartArr[ch] = mDevice.WorkInfo.BatPara[n];
                                            }

                                            // Order 0x12 carries the whole per-slot array in a
                                            // single command.
                                            lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0x12, mStartArr });
                                            string startedChannels = string.Empty;
                                            for (int ch = 0; ch < mStartArr.Length; ch++)
                                            {
                                                // The log lists the physical channel numbers whose
                                                // flag is 0.
                                                if (mStartArr[ch] == 0)
                                                {
                                                    startedChannels = startedChannels + (ch + 1) + ",";
                                                }
                                            }
                                            mResult = "[BCS]:库位[" + mDevice.RemoteNumberString + "]通知设备启动测试,通道:" + startedChannels;
                                            Log_Record(mResult, true);
                                            // The scheduler is told the machine started, and floor
                                            // state 3 is sent directly. The cached
                                            // DeviceRemoteState is not changed here.
                                            RENRIRA_UpdateStartMac(row, column, layer, 2);
                                            RENRIRA_UpdateFloorStatus(row, column, layer, 3, mDevice.RemoteNumberString);
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->MES]", "通知设备启动测试", 20, 1);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.上传数据)// 上传数据
                                    {
                                        // Only IO 0 and 1 are checked in this step.
                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1) ||
                                            mDevice.IsContiune)
                                        {
                                            // HR only, on the first pass with IO 12 on: a control
                                            // word with bit 7 set is queued before upload.
                                            if (mDevice.AutoFlowExecutedTimes == 0 && FlowParaCls.FlowType == FlowTypeEnum.HR
                                                && mDevice.DeviceStates.IODisplayValue[12] == 1)
                                            {
                                                byte[] bytes = new byte[16];
                                                bytes[7] = 1;
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                            }
                                            // While AutoFlowThreadExecute is set, this block
                                            // starts nothing.
                                            if (!mDevice.AutoFlowThreadExecute)
                                            {
                                                // A thread starts only on an entry with a counter
                                                // below 1 and no IsContiune. A manual continue only
                                                // clears the flag.
                                                if (mDevice.AutoFlowExecutedTimes < 1 && !mDevice.IsContiune)
                                                {
                                                    // CanUpload lets only one upload thread run at a
                                                    // time across all locations. AutoFlowThreadExecute
                                                    // keeps a location from starting a second one.
                                                    if (!CanUpload)
                                                    {
                                                        CanUpload = true;
                                                        mDevice.AutoFlowThreadExecute = true;
                                                        // mDevice is declared inside the loop body, so each
                                                        // thread captures its own location.
                                                        Thread uploadThread = new Thread(() => MES_UploadData(mDevice));
                                                        // As a background thread, the upload does not keep
                                                        // the process running at exit.
                                                        uploadThread.IsBackground = true;
                                                        uploadThread.Start();
                                                    }
                                                }
                                            }
                                            mDevice.IsContiune = false;
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->MES]", "测试完成向MES上传数据", 20, 0);
                                        }
                                    }
                                    else if (mDevice.AutoFlowStep == AutoFlowStepEnum.测试完成待取出)// 测试完成待取出
                                    {
                                        if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                                mDevice.DeviceStates.IODisplayValue[1] == 1) ||
                                            mDevice.IsContiune)
                                        {
                                            mDevice.IsContiune = false;
                                            // Floor status 1 is sent to the scheduler. On failure
                                            // the step is retried on the next pass.
                                            ResultMsg<string> floorStatusRes = RENRIRA_UpdateFloorStatus(row, column, layer, 1, mDevice.RemoteNumberString);
                                            if (!floorStatusRes.IsSuccess)
                                            {
                                                mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]通知调度测试完成失败,调度返回信息:[ = " + floorStatusRes.Message + "]";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                                continue;
                                            }
                                            else
                                            {
                                                mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]已通知调度测试完成";
                                                mDevice.AutoFlowInfo = mResult;
                                                Log_Record(mResult, true);
                                                // The alarm text at the scheduler is cleared once
                                                // completion is acknowledged.
                                                RENRIRA_UpdateMacAlarm(row, column, layer, "");
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.取盘前通知绝缘复测;
                                            }
                                        }
                                        else
                                        {
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->WCS]", "通知调度测试完成", 20, 0);
                                        }
                                    }
                                }
                                if (mDevice.AutoFlowStep == AutoFlowStepEnum.托盘异常取出)// 托盘异常取出
                                {
                                    // HR, or IsContiune, enters this step on any pass. Otherwise
                                    // the step runs at most three times and needs IO 7.
                                    if ((mDevice.AutoFlowExecutedTimes < 3 &&
                                        mDevice.DeviceStates.IODisplayValue[7] == 1) ||
                                        FlowParaCls.FlowType == FlowTypeEnum.HR || mDevice.IsContiune)
                                    {
                                        // Unless entry came from IsContiune, the timeout check
                                        // runs first, even on the entering pass.
                                        if(!mDevice.IsContiune)
                                            CheckAutoFlowTimeOut(mDevice, "[BCS-->WCS]", "通知异常排出托盘", 120, 2);
                                        mDevice.IsContiune = false;
                                        mDevice.AutoFlowExecutedTimes++;

                                        // The tray code comes from the running work if any,
                                        // otherwise from the last tray, otherwise from the
                                        // scheduler list.
                                        string trayCode = mDevice.WorkInfo.ChartDataPath == null ? mDevice.LastTrayCode : mDevice.WorkInfo.TrayCode[0];
                                        if (string.IsNullOrEmpty(trayCode) && WcsArr != null)
                                        {
                                            trayCode = WcsArr[i];
                                        }
                                        // With no tray code the step stays. Outside HR it is
                                        // retried on later passes with IO 7 at 1 while the counter
                                        // stays below 3, and after that only the timeout check
                                        // runs.
                                        if (string.IsNullOrEmpty(trayCode))
                                        {
                                            mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]异常排出失败,无托盘条码信息,请刷新调度托盘信息或在调度操作人工取出!";
                                            Log_Record(mResult, true);
                                            mDevice.UploadWCSException = mResult;
                                        }
                                        else
                                        {
                                            // The tray's load status is set to 83 at the scheduler
                                            // first, and the location result is set to 1 only if
                                            // that succeeds.
                                            ResultMsg<string> loadStatusRes = RENRIRA_UpdateLoadStatusForTray(row, column, layer, trayCode, 83);
                                            if (!loadStatusRes.IsSuccess)
                                            {
                                                mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]异常排出失败,调用更新托盘状态接口失败,请在调度操作人工取出,调度返回信息:[ = " + loadStatusRes.Message + "]";
                                                Log_Record(mResult, true);
                                                mDevice.UploadWCSException = mResult;
                                            }
                                            else
                                            {
                                                ResultMsg<string> result = RENRIRA_UpdateFormResult(row, column, layer, 1);
                                                if (!result.IsSuccess)
                                                {
                                                    mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]异常排出失败,调用更新库位结果状态接口失败,调度返回信息:[ = " + result.Message + "]";
                                                    Log_Record(mResult, true);
                                                    mDevice.UploadWCSException = mResult;
                                                }
                                            }
                                            // This message and the step change happen even when
                                            // one of the scheduler calls above failed. Their
                                            // failure text stays in UploadWCSException.
                                            mResult = "[BCS-->WCS]:库位[" + mDevice.RemoteNumberString + "]向调度发送异常排出完成";
                                            mDevice.AutoFlowInfo = mResult;
                                            Log_Record(mResult, true);

                                            mDevice.AutoFlowStep = AutoFlowStepEnum.取盘前通知绝缘复测;
                                        }
                                    }
                                    else
                                    {
                                        CheckAutoFlowTimeOut(mDevice, "[BCS-->WCS]", "通知异常排出托盘", 120, 2);
                                    }
                                }
                                else if (mDevice.AutoFlowStep == AutoFlowStepEnum.取盘前通知绝缘复测)// 取盘前通知绝缘复测
                                {
                                    // This entry test has no counter, so it runs on every pass
                                    // with the three IO signals at 1 until the step changes.
                                    if ((mDevice.DeviceStates.IODisplayValue[0] == 1 &&
                                            mDevice.DeviceStates.IODisplayValue[1] == 1 &&
                                            mDevice.DeviceStates.IODisplayValue[5] == 1) ||
                                        mDevice.IsContiune)
                                    {
                                        mDevice.IsContiune = false;
                                        mDevice.AutoFlowExecutedTimes++;
                                        if (FlowParaCls.FlowType == FlowTypeEnum.HR)
                                        {
                                            //压床有气压关闭气压
                                            if (Math.Abs(mDevice.DeviceStates.AirPressureValue) >= 5f)
                                            {
                                                // For HR with pressure at 5 or more the step does
                                                // not change. The release word is queued twice again
                                                // on every pass until the pressure drops, with 1.4 s
                                                // of sleep each time that holds up the loop.
                                                byte[] bytes = new byte[16];
                                                //Bit 5 Dwn HeavyPress_CLel_On 气压抬起
                                                bytes[5] = 1;
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                // The same pressure-release word is queued twice,
                                                // 400 ms apart.
                                                Thread.Sleep(400);
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                Thread.Sleep(1000);
                                            }
                                            else
                                            {
                                                // HR with pressure below 5 skips the needle-bed wait
                                                // and goes straight to waiting for removal.
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.液冷供电段测试完成待取出;
                                            }
                                        }
                                        else
                                        {
                                            //抬针床
                                            byte[] bytes = new byte[16];
                                            // Outside HR the lift word is queued once, and the
                                            // flow moves straight to the wait-for-lift step, where
                                            // IO 7 confirms it.
                                            bytes[1] = 1;
                                            lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.针床已抬起待取出;
                                        }
                                    }
                                }
                                else if (mDevice.AutoFlowStep == AutoFlowStepEnum.针床已抬起待取出)// 针床已抬起待取出
                                {
                                    // IO 7 at 1 is the only exit from this step. Without it the
                                    // step waits for the timeout check.
                                    if (mDevice.DeviceStates.IODisplayValue[7] == 1)
                                    {
                                        mDevice.AutoFlowStep = AutoFlowStepEnum.液冷供电段测试完成待取出;
                                    }
                                    else
                                    {
                                        CheckAutoFlowTimeOut(mDevice, "[BCS-->WCS]", "压床脱开", 20, 2);
                                    }
                                }
                                else if (mDevice.AutoFlowStep == AutoFlowStepEnum.液冷供电段测试完成待取出)//液冷供电段测试完成待取出
                                {
                                    // HR and IsContiune enter without IO 7.
                                    if (mDevice.DeviceStates.IODisplayValue[7] == 1 ||
                                            FlowParaCls.FlowType == FlowTypeEnum.HR || mDevice.IsContiune)
                                    {
                                        mDevice.IsContiune = false;
                                        // With IO 10 at 0 the step waits, and the scheduler is not
                                        // asked about removal.
                                        if (mDevice.DeviceStates.IODisplayValue[10] == 0)
                                        {
                                            mDevice.UploadWCSException = "消防门未打开";
                                            continue;
                                        }
                                        // The fire-door text is cleared as soon as the door check
                                        // passes.
                                        mDevice.UploadWCSException = "";
                                        if (FlowParaCls.FlowType == FlowTypeEnum.HR)
                                        {
                                            // Pressure is released and the pass ends. This repeats
                                            // each pass until the pressure falls below 5.
                                            if (Math.Abs(mDevice.DeviceStates.AirPressureValue) >= 5f)
                                            {
                                                byte[] bytes = new byte[16];
                                                bytes[5] = 1;
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                Thread.Sleep(400);
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });

                                                continue;
                                            }
                                            else
                                            {
                                                // Bit 6 is queued only when IO 7 is 1 and IO 12 is
                                                // 0.
                                                if (mDevice.DeviceStates.IODisplayValue[7] == 1 && mDevice.DeviceStates.IODisplayValue[12] == 0)
                                                {
                                                    //压床已完全弹开
                                                    byte[] bytes = new byte[16];
                                                    // Byte 6 is queued on every pass while these
                                                    // conditions hold, before the scheduler is asked
                                                    // about removal.
                                                    bytes[6] = 1;
                                                    lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                    string msg = "库位[" + mDevice.RemoteNumberString + "] 针床打开 & 泄压阀打开 满足条件=》打开排液阀";
                                                    Log_Record(msg, false);
                                                    mDevice.AutoFlowInfo = msg;
                                                }
                                            }
                                        }
                                        mStrTemp = string.Empty;
                                        int process = 0;
                                        int getPutRequest = 0;
                                        // The scheduler is asked on every pass in this step. A
                                        // getPutRequest value other than 1, 21 or 99 leaves the
                                        // step unchanged.
                                        ResultMsg<string> resultMsg = RENRIRA_GetListFormByID(false, row, column, layer,
                                            out mStrTemp, out process, out getPutRequest);
                                        // The scheduler state decides the outcome: 1 asks to take
                                        // the tray, 21 means it was taken, and 99 restarts this
                                        // location with the same tray.
                                        if (getPutRequest == 1)
                                        {
                                            // HR with IO 7 at 0: the bed is opened first and the
                                            // step goes back to waiting for the bed, so the take
                                            // request is answered on a later pass.
                                            if (FlowParaCls.FlowType == FlowTypeEnum.HR && mDevice.DeviceStates.IODisplayValue[7] == 0)
                                            {
                                                mResult = "[WCS-->BCS]:库位[" + mDevice.RemoteNumberString + "]WCS取盘请求,调度请求取盘,弹开压床";
                                                Log_Record(mResult, true);
                                                mDevice.AutoFlowInfo = mResult;
                                                byte[] bytes = new byte[16];
                                                // With IO 18 at 0, pressure is released first using
                                                // the double send. The same buffer then has bit 5
                                                // cleared and bit 1 set.
                                                if (mDevice.DeviceStates.IODisplayValue[18] == 0)
                                                { 
                                                    bytes[5] = 1;
                                                    lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                    Thread.Sleep(400);
                                                    lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                    Thread.Sleep(1000);
                                                }
                                                bytes[5] = 0;
                                                bytes[1] = 1;
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                // Going back to the wait-for-lift step means the
                                                // take request is answered only after IO 7 reads 1
                                                // again.
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.针床已抬起待取出;
                                                continue;
                                            }
                                            // Answer 1 goes out on every pass while the scheduler
                                            // keeps asking.
                                            mResult = "[WCS-->BCS]:库位[" + mDevice.RemoteNumberString + "]WCS取盘请求,调度请求取盘,允许取盘";
                                            Log_Record(mResult, true);
                                            mDevice.AutoFlowInfo = mResult;

                                            //取盘请求
                                            RENRIRA_UpdateGetPutAns(row, column, layer, 1, true);
                                        }
                                        else if (getPutRequest == 21)
                                        {
                                            mResult = "[BCS-->WCS]:设备[" + mDevice.RemoteNumberString + "] 调度系统取盘完成";
                                            Log_Record(mResult, true);
                                            mDevice.AutoFlowInfo = mResult;
                                            // The gripper-open step then waits for the tray
                                            // signals to clear before the reset.
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.托盘取走完打开夹具;
                                        }
                                        else if (getPutRequest == 99)
                                        {
                                            mResult = "[BCS-->WCS]:设备[" + mDevice.RemoteNumberString + "] 调度系统已修改状态,要求原库位二次启动";
                                            Log_Record(mResult, true);
                                            mDevice.AutoFlowInfo = mResult;
                                            // Only byte 12 is set. The reset is queued 1 s later
                                            // and the location returns to the open-circuit check,
                                            // as after a normal removal.
                                            byte[] mStartArr = { 0x00, 0x00, 0x00, 0x00,
                                                                            0x00,0x00,0x00,0x00,
                                                                            0x00,0x00,0x00,0x00,
                                                                            0x01,0x00,0x00,0x00 };
                                            // The word with byte 12 set goes out first, and the
                                            // reset order follows one second later.
                                            lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, mStartArr });
                                            Thread.Sleep(1000);
                                            // LastTrayCode is taken from the running work before
                                            // the reset, so the idle step does not treat this tray
                                            // as a scheduler mismatch.
                                            mDevice.LastTrayCode = mDevice.WorkInfo.TrayCode[0];

                                            object[] obj = new object[] { 0xA8, BitConverter.GetBytes(0) };
                                            //复位
                                            lock (mDevice.OrderList) mDevice.OrderList.Add(obj);
                                            mResult = "库位[" + mDevice.RemoteNumberString + "]下发复位设备指令";
                                            Log_Record(mResult, true);
                                            mDevice.AutoFlowInfo = mResult;
                                            // The open-circuit check runs again before the
                                            // location takes the tray a second time.
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.开路检查;
                                        }
                                    }
                                }
                                else if (mDevice.AutoFlowStep == AutoFlowStepEnum.托盘取走完打开夹具)// 托盘取走完
                                {
                                    // This holds when neither tray signal is on, when the device
                                    // is idle, or when it is waiting for a tray.
                                    if (!((mDevice.DeviceStates.IODisplayValue[0] != 0 ||
                                            mDevice.DeviceStates.IODisplayValue[1] != 0) &&
                                        mDevice.DeviceStates.DeviceState != DeviceStateEnum.空闲) ||
                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.等待托盘进入)
                                    {
                                        if (FlowParaCls.FlowType == FlowTypeEnum.HR)
                                        {
                                            // HR only. Passes that read 0 to 11 are skipped. On
                                            // the pass that reads 12 the command with bit 7 set is
                                            // queued, followed by a 2 s wait. The increment then
                                            // reads 12, which is not below 12, so the same pass
                                            // goes on to the reset sequence.
                                            if (mDevice.AutoFlowExecutedTimes == 12)
                                            {
                                                byte[] bytes = new byte[16];
                                                bytes[7] = 1;
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, bytes });
                                                string msg = "库位[" + mDevice.RemoteNumberString + "]复位前下发关闭排液阀指令";
                                                Log_Record(msg, false);
                                                mDevice.AutoFlowInfo = msg;
                                                Thread.Sleep(2000);
                                            }
                                            if (mDevice.AutoFlowExecutedTimes++ < 12)
                                                continue;
                                        }
                                        // Same word and reset sequence as the restart case above.
                                        byte[] byteArr = new byte[16] {  0x00, 0x00, 0x00, 0x00,
                                                                            0x00,0x00,0x00,0x00,
                                                                            0x00,0x00,0x00,0x00,
                                                                            0x01,0x00,0x00,0x00 };
                                        lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xaa, byteArr });
                                        Thread.Sleep(1000);
                                        // Set before the reset so the idle step ignores this tray
                                        // code if the scheduler still lists it.
                                        mDevice.LastTrayCode = mDevice.WorkInfo.TrayCode[0];

                                        object[] mSendArr = new object[] { 0xA8, BitConverter.GetBytes(0) };
                                        //复位
                                        lock (mDevice.OrderList) mDevice.OrderList.Add(mSendArr);
                                        mResult = "库位[" + mDevice.RemoteNumberString + "]下发复位设备指令";
                                        Log_Record(mResult, true);
                                        mDevice.AutoFlowInfo = mResult;
                                        // Every tray removal ends in the open-circuit check, which
                                        // must pass before the next tray is accepted.
                                        mDevice.AutoFlowStep = AutoFlowStepEnum.开路检查;
                                    }
                                }
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                // The catch is per location, so one location's error does not stop
                                // the others in the same pass.
                                mResult = "[WCS]库位操作错误=>" + ex.Message.ToString() + "|" + ex.StackTrace;
                                // The stack trace follows the message after a bar.
                                Log_Record(mResult, false);
                            }
                        }
                    }
                }
                catch (Exception ex2)
                {
                    mResult = "调度系统通讯错误=>" + ex2.Message.ToString() + "|" + ex2.StackTrace;
                    Log_Record(mResult, false);
                }
                finally
                {
                    // The pass rate is paced to about one per second plus the per-location work.
                    // The countdown timings above depend on this.
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
