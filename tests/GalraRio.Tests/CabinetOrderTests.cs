using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GalraRio;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using LA_09_00_FireControlSystem;
using LogFactory.Controller;
using LogFactory.Model;
using Xunit;
using static StandIns;

/// <summary>
/// 库位的其他命令(库位3,端口19003):IO、测漏、开路检查、网络、温度校准、工装、中位机日志、分包、安全触发;
/// 版本与固件;Debug数据和历史流程。命令放入库位的OrderList,由程序启动建立的设备连接发出
/// </summary>
public class CabinetOrderTests : IDisposable
{
    private const int Port = 19003;
    /// <summary>
    /// The connection paired with mDev; tests call its receive handler directly to feed crafted
    /// debug data.
    /// </summary>
    private readonly WithDevice mLink;
    private readonly Device mDev;
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temp directory for firmware
    /// and chart files.
    /// </summary>
    private readonly string mRoot = Path.Combine(Path.GetTempPath(), "cabinet_" + Guid.NewGuid().ToString("N"));
    private readonly AutoFlowStepEnum mStep;
    private readonly string mException;

    public CabinetOrderTests()
    {
        List<WithDevice> links = StandIns.StartProgram();
        Device[] visible = SystemCls.AllDevice.Where(d => d.Visible).ToArray();
        mDev = visible.Single(d => d.Port == Port);
        // Relies on the returned links following the same order as the visible devices.
        mLink = links[Array.IndexOf(visible, mDev)];
        Directory.CreateDirectory(mRoot);
        // Waits up to 30 s until the socket is up, the slot is idle and a master version has been
        // read, since several tests compare against that version.
        Assert.True(Until(() => mDev.IsSocketConnected && mDev.DeviceStates.DeviceState == DeviceStateEnum.空闲 && mDev.Master_Version != null, 30));
        mStep = mDev.AutoFlowStep;
        mException = mDev.UploadWCSException;
    }

    /// <summary>库位复原:解除报警,整库位复位(压床弹开),取走托盘,清除工作信息</summary>
    public void Dispose()
    {
        // Clears the alarm, queues the reset order and then waits up to 15 s on two IO display
        // values before the tray is removed; the wait's result is ignored.
        CabinetStandIn.SetAlarm(Port, 0);
        mDev.IsOnlyResetDevice = true;
        Send(0xA8, BitConverter.GetBytes(0));
        Until(() => mDev.DeviceStates.IODisplayValue[7] == 1 || mDev.DeviceStates.IODisplayValue[1] == 0, 15);
        CabinetStandIn.PutTray(Port, false);
        mDev.ClearDeviceInfo();
        mDev.AutoFlowStep = mStep;
        mDev.UploadWCSException = mException;
        // Restores the saved flow step and exception text, then waits up to 10 s for the idle
        // state. A failed directory delete is ignored.
        Until(() => mDev.DeviceStates.DeviceState == DeviceStateEnum.空闲, 10);
        try { Directory.Delete(mRoot, true); } catch (IOException) { }
    }

    #region 辅助
    /// <summary>
    /// Content may be null for orders without data.
    /// </summary>
    private void Send(int code, byte[] content) => mDev.OrderList.Add(new object[] { code, content });
    /// <summary>
    /// Each int becomes 4 BitConverter bytes in argument order; for example Ints(0, 4) gives 8
    /// bytes.
    /// </summary>
    private static byte[] Ints(params int[] values) => values.SelectMany(BitConverter.GetBytes).ToArray();
    /// <summary>
    /// Counts matching lines in a snapshot taken under the list's lock; callers compare the count
    /// before and after an order, so old messages do not count.
    /// </summary>
    private static int Said(string text) { lock (SystemCls.RealtimeInfoList) return SystemCls.RealtimeInfoList.ToArray().Count(o => o != null && o.Contains(text)); }
    /// <summary>
    /// One log file per slot and per day under the program's start folder.
    /// </summary>
    private string MidLog => Application.StartupPath + "\\log\\midlog\\" + mDev.ListNumber + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";

    /// <summary>0x1C读中位机日志(到日志文件),返回新写入的文本</summary>
    private string ReadMidLog()
    {
        // Remembers the current length, so only text written after the 0x1C order is returned;
        // returns "" if nothing arrives within 10 s.
        long before = File.Exists(MidLog) ? new FileInfo(MidLog).Length : 0;
        Send(0x1C, null);
        if (!Until(() => File.Exists(MidLog) && new FileInfo(MidLog).Length > before, 10)) return "";
        // Gives the writer 300 ms to finish the block before the new bytes are decoded.
        Thread.Sleep(300);
        byte[] all = File.ReadAllBytes(MidLog);
        return Encoding.Default.GetString(all, (int)before, all.Length - (int)before);
    }

    /// <summary>按Remote预更新的格式组装下位机固件指令内容:板掩码、长度、[CRC32]、文件</summary>
    private byte[] FirmwareOrder(int mask, string firstLine, int size)
    {
        string path = Path.Combine(mRoot, "fw_" + firstLine + ".bin");
        File.WriteAllBytes(path, Encoding.ASCII.GetBytes(firstLine + "\n").Concat(Enumerable.Range(0, size).Select(i => (byte)(i * 7))).ToArray());
        FileCacheCls file = PreUpdateController.ReadFile(path);
        // Layout: board mask, file length, the CRC32 only when SendOrderWithCrc_0x01 is on, then
        // the file. Bit n of the mask selects Slave_Version[n], so 0x04 addresses index 2.
        List<byte> b = new List<byte>(Ints(mask, file.FileBytes.Length));
        if (SystemCls.SendOrderWithCrc_0x01) b.AddRange(BitConverter.GetBytes(file.CrcValue));
        b.AddRange(file.FileBytes);
        return b.ToArray();
    }

    private bool QueryVersion(Func<Master_VersionCls, bool> done)
    {
        // Succeeds only once Master_Version has been replaced by a new object and done accepts it,
        // within 10 s.
        Master_VersionCls old = mDev.Master_Version;
        Send(0xB2, null);
        return Until(() => mDev.Master_Version != old && done(mDev.Master_Version), 10);
    }
    #endregion

    [Fact]
    public void SlotHardwareOrdersReachTheCabinetAndTheirRepliesLand()
    {
        string[] tray = mDev.WorkInfo.TrayCode;
        float board1 = mDev.DeviceStates.BoardTemperatureValue[0];
        string slave2 = mDev.Master_Version.Slave_Version[1].version;
        CabinetStandIn.PutTray(Port, true);
        mDev.WorkInfo.TrayCode = new[] { "IO-T1" };
        try
        {
            // 0xAA压床压合,IO读回(6压床压合,12进气阀)
            mDev.DeviceStates.IOControlValue[0] = 1;
            Assert.True(Until(() => mDev.DeviceStates.IODisplayValue[6] == 1 && mDev.DeviceStates.IODisplayValue[12] == 1 && mDev.DeviceStates.DeviceState == DeviceStateEnum.CanWork, 20));
            Assert.All(mDev.DeviceStates.IOControlValue, o => Assert.Equal(0, o));
            // 0x19测漏:结果存于库位并记入漏率表
            mDev.AutoFlowStep = AutoFlowStepEnum.Leakrate;
            // -9 cannot be a real result, so reading 0 afterwards proves the reply was stored.
            mDev.LeakrateNGFlag = -9;
            Send(0x19, null);
            Assert.True(Until(() => mDev.AutoFlowStep == AutoFlowStepEnum.Start_Confirm, 10));
            Assert.Equal(0, mDev.LeakrateNGFlag);
            Assert.Equal(0.2f, mDev.LeakrateVacuumValue);
            DataTable leak = new SQLiteEngine(Application.StartupPath + "\\Log\\LogFactory.db").ExecuteDataTable("select * from Leakrate where TrayCode='IO-T1' order by Id desc");
            Assert.Equal("3-1", leak.Rows[0]["ResourceNumber"]);
            Assert.Equal("测漏成功", leak.Rows[0]["Message"]);
            // 0x13开路检查:执行后查询,状态到Remote.OpenCheckState
            Remote.OpenCheckState[mDev.IndexNumber - 1] = -1;
            WithDevice.AddUniqueOrder(mDev, new object[] { 0x13, BitConverter.GetBytes(2) });
            Assert.True(Until(() => Remote.OpenCheckState[mDev.IndexNumber - 1] == 1, 10));
            Assert.True(Until(() => { WithDevice.AddUniqueOrder(mDev, new object[] { 0x13, BitConverter.GetBytes(1) }); Thread.Sleep(500); return Remote.OpenCheckState[mDev.IndexNumber - 1] == 3; }, 15));
            // 0xAC/0x3A网络设置,0xCF温度校准(板温1校准到30.0℃)
            Send(0xAC, new byte[] { 127, 0, 0, 1, 255, 0, 0, 0 });
            Send(0x3A, new byte[] { 127, 0, 0, 1, 3, 0 });
            // Bytes 44, 1 read as little-endian 300, that is 30.0 °C in tenths, the same scale
            // finally uses to restore the value.
            Send(0xCF, new byte[] { 44, 1, 0, 0, 0, 0, 0, 0 });
            Assert.True(Until(() => Math.Abs(mDev.DeviceStates.BoardTemperatureValue[0] - 30f) < 0.05, 10));
            Assert.True(Said("设备(" + mDev.ListNumber + ")温度校准成功") > 0);
            string operate = File.ReadAllText(Application.StartupPath + "\\log\\operate\\" + DateTime.Now.ToString("yyyyMMdd") + ".csv", Encoding.Default);
            Assert.Contains("," + mDev.ListNumber + ",,修改设备IP,3-1", operate);
            Assert.Contains("," + mDev.ListNumber + ",,修改设备PLC IP和层号,3-1", operate);
            // 工装命令:WaitOrderReceive等到的回复(通道6的电压)
            Send(0xC1, BitConverter.GetBytes(5));
            // Blocks until the 0xC1 reply; its first int echoes 5 and its second is that channel's
            // voltage.
            Assert.True(WithDevice.WaitOrderReceive(mDev, "0xc1", out string msg, out byte[] res));
            Assert.Equal(5, BitConverter.ToInt32(res, 0));
            Assert.InRange(BitConverter.ToInt32(res, 4), 3000, 4200);
            // 0x1C中位机日志写入日志文件
            string log = ReadMidLog();
            Assert.Contains("收到命令0xC1", log);
            Assert.Contains("开路检查开始", log);
            // 0x42分包下发(3包)到下位机板2,版本读回
            mDev.UpdateLowComputerByteData = FirmwareOrder(0x02, "V5.4.2", 2500);
            Send(0x42, null);
            Assert.True(Until(() => ReadMidLog().Contains("分包下发收齐3包,校验通过"), 15));
            Assert.True(QueryVersion(v => v.Slave_Version[1].version == "V5.4.2"));
            // 0x11安全触发交给消防连接
            int fc = CommWithFCSystem.mCommWithFCSystem.FCLocationStartIndex + mDev.IndexNumber - 1;
            CommWithFCSystem.mCommWithFCSystem.LocationAlarmStatus.TryRemove(fc, out _);
            CommWithFCSystem.mCommWithFCSystem.LocationStart.TryRemove(fc, out _);
            CabinetStandIn.SetAlarm(Port, (byte)DeviceExceptionEnum.safe_miss_System);
            Assert.True(Until(() => CommWithFCSystem.mCommWithFCSystem.LocationAlarmStatus.ContainsKey(fc), 10));
            CabinetStandIn.SetAlarm(Port, (byte)DeviceExceptionEnum.safe_miss_neg_smoke_sensor);
            Assert.True(Until(() => CommWithFCSystem.mCommWithFCSystem.LocationStart.ContainsKey(fc), 10));
            Assert.Contains("消防库位[" + fc + "]写入启动", File.ReadAllText(Application.StartupPath + "\\Log\\FireControl\\" + DateTime.Now.ToString("yyyyMMdd") + ".log"));
        }
        finally
        {
            CabinetStandIn.SetAlarm(Port, 0);
            // Reflashes board 2 with its original version and restores board temperature 1 in
            // tenths; UpdateLowComputerByteData turns null once the update is done.
            mDev.UpdateLowComputerByteData = FirmwareOrder(0x02, slave2, 16);
            Send(0x01, mDev.UpdateLowComputerByteData);
            Send(0xCF, BitConverter.GetBytes((short)Math.Round(board1 * 10)));
            Until(() => mDev.UpdateLowComputerByteData == null, 10);
            mDev.WorkInfo.TrayCode = tray;
        }
    }

    [Fact]
    public void VersionsReadAndFirmwareFileSentWithCrc()
    {
        Assert.Equal(4, mDev.Master_Version.Slave_Version.Count);
        Assert.StartsWith("V", mDev.Master_Version.version);
        string old = mDev.Master_Version.Slave_Version[2].version;
        // Success messages logged before this test are counted so only a new one satisfies the
        // wait.
        int ok = Said("设备(" + mDev.ListNumber + ")更新下位机程序成功");
        SystemCls.SendOrderWithCrc_0x01 = true;
        try
        {
            mDev.UpdateLowComputerByteData = FirmwareOrder(0x04, "V3.1.0", 600);
            Send(0x01, mDev.UpdateLowComputerByteData);
            Assert.True(Until(() => mDev.UpdateLowComputerByteData == null && Said("设备(" + mDev.ListNumber + ")更新下位机程序成功") > ok, 10));
            // Board index 2 must show the new version, and index 0 must still show the version
            // that index 2 had before.
            Assert.True(QueryVersion(v => v.Slave_Version[2].version == "V3.1.0" && v.Slave_Version[0].version == old));
        }
        finally
        {
            SystemCls.SendOrderWithCrc_0x01 = false;
            mDev.UpdateLowComputerByteData = FirmwareOrder(0x04, old, 16);
            Send(0x01, mDev.UpdateLowComputerByteData);
            Assert.True(Until(() => mDev.UpdateLowComputerByteData == null, 10));
        }
    }

    [Fact]
    public void Firmware_FailureReplyResentUpToTheAllowedCountThenReported()
    {
        // Reads the log once so that the read after the failure holds only this test's lines.
        ReadMidLog();
        int failed = Said("设备(" + mDev.ListNumber + ")更新下位机程序失败");
        SystemCls.SendOrderWithCrc_0x01 = true;
        try
        {
            byte[] order = FirmwareOrder(0x08, "V9.9.9", 100);
            // Bytes 0–7 are the mask and length ints, so byte 8 is the first CRC byte; flipping it
            // guarantees a CRC mismatch.
            order[8] ^= 0xFF;
            mDev.UpdateLowComputerByteData = order;
            Send(0x01, order);
            Assert.True(Until(() => Said("设备(" + mDev.ListNumber + ")更新下位机程序失败") > failed, 15));
        }
        finally { SystemCls.SendOrderWithCrc_0x01 = false; }
        // After the last failed attempt the pending firmware data is cleared.
        Assert.Null(mDev.UpdateLowComputerByteData);
        string log = ReadMidLog();
        // Each send shows up in the log as one received 0x01 and one CRC error, and both counts
        // must equal UpdateLowComputerCount.
        Assert.Equal(mDev.UpdateLowComputerCount, log.Split('\n').Count(o => o.Contains("收到命令0x01")));
        Assert.Equal(mDev.UpdateLowComputerCount, log.Split('\n').Count(o => o.Contains("固件CRC错误")));
        Assert.True(QueryVersion(v => v.Slave_Version[3].version != "V9.9.9"));
    }

    [Fact]
    public void LeakTest_EachResultFlagGivesItsRecordAndException()
    {
        string[] tray = mDev.WorkInfo.TrayCode;
        mDev.WorkInfo.TrayCode = new[] { "LEAK-T1" };
        try
        {
            // Clears UploadWCSException so the wait matches only this order's text; returns the
            // flag and the vacuum value as "flag:value".
            Func<string, string> leak = text =>
            {
                mDev.UploadWCSException = "";
                Send(0x19, null);
                Assert.True(Until(() => mDev.UploadWCSException.Contains(text), 10));
                return mDev.LeakrateNGFlag + ":" + mDev.LeakrateVacuumValue;
            };
            // Without a tray the result is -1 with vacuum 0; with a tray but no pressing it is 2;
            // once the slot is pressed to CanWork, it is 1 with a leak rate of 1.7.
            Assert.Equal("-1:0", leak("测漏率数据无效"));
            CabinetStandIn.PutTray(Port, true);
            Assert.Equal("2:0", leak("测漏抽真空到设定值失败"));
            mDev.DeviceStates.IOControlValue[0] = 1;
            mDev.DeviceStates.IOControlValue[6] = 1;
            Assert.True(Until(() => mDev.DeviceStates.DeviceState == DeviceStateEnum.CanWork, 20));
            Assert.Equal("1:1.7", leak("漏率数据超限，漏率 = 1.7"));
            DataTable dt = new SQLiteEngine(Application.StartupPath + "\\Log\\LogFactory.db").ExecuteDataTable("select NGFlag, Message from Leakrate where TrayCode='LEAK-T1' order by Id");
            // The three newest rows must appear in the same order as the three calls.
            Assert.Equal(new[] { "-1数据无效", "2抽真空到设定值失败", "1漏率超限" }, dt.Rows.Cast<DataRow>().Skip(dt.Rows.Count - 3).Select(r => r[0] + "" + r[1]));
        }
        finally
        {
            // Sets control value 7 and waits up to 10 s for display value 13 before restoring the
            // tray code.
            mDev.DeviceStates.IOControlValue[7] = 1;
            Until(() => mDev.DeviceStates.IODisplayValue[13] == 1, 10);
            mDev.WorkInfo.TrayCode = tray;
        }
    }

    [Fact]
    public void DebugDataWrittenAndHandedOn_HistoryFlowSavedAndRestored()
    {
        DebugDataModel debug = null;
        byte[] snapshot = null;
        Action<Device, DebugDataModel> on07 = (d, m) => debug = m;
        Action<Device, byte[]> on08 = (d, b) => snapshot = b;
        // Handlers are removed in finally so later tests on this slot do not keep writing to these
        // locals.
        mDev.EventForReceive0x07 += on07;
        mDev.EventForReceive0x08 += on08;
        try
        {
            Send(0x07, Ints(0, 4));
            Send(0x08, Ints(4));
            Assert.True(Until(() => debug != null && snapshot != null, 10));
        }
        finally { mDev.EventForReceive0x07 -= on07; mDev.EventForReceive0x08 -= on08; }
        Assert.Equal(4, BitConverter.ToInt32(snapshot, 0));
        // Number echoes the 4 that was sent; there are three data types, and each type's array
        // holds TotalPoints values.
        Assert.True(debug.Number == 4 && debug.TotalTypes == 3 && debug.TotalPoints > 0 && debug.Alldata[2].Length == debug.TotalPoints);
        DataTable chart = DebugFile("_MainBorad_5_", debug.TotalPoints);
        // A chart row joins the three types' values for one point with '|'.
        Assert.Equal(debug.Alldata[0][0] + "|" + debug.Alldata[1][0] + "|" + debug.Alldata[2][0], chart.Rows[0][0]);

        // 历史流程:运行中的通道1保存到historyflow.wi,再恢复
        int manual = mDev.WorkInfo.Manual_Auto;
        CabinetStandIn.PutTray(Port, true);
        try
        {
            WorkInfoCls w = mDev.WorkInfo;
            // Manual_Auto is set to 0 for the run and restored in finally.
            w.Manual_Auto = 0;
            w.TrayCode = new[] { "HF-T1" };
            w.BatCode = Enumerable.Range(1, 24).Select(i => "HF-C" + i).ToArray();
            w.BatPara = new byte[24];
            w.LoginTime = new[] { DateTime.Now.ToString() };
            w.ProcessName = "化成"; w.LotNo = "LOT-HF"; w.FlowName = "HF";
            // A single 10-minute pause step keeps channel 1 running long enough to save its
            // history.
            w.FlowInfo = new FlowParaCls.FlowInfoCls { FlowName = "F7", Section2_Steppara = new StepParaCls { StepNum = 1, StepInfo = new[] { new StepInfoCls { StepType = StepTypeEnum.暂停, WorkTime_Minute = 10 } } } };
            w.ChartDataPath = mRoot + "\\history.cht";
            Assert.True(Remote.StartWork(mDev));
            Assert.True(Until(() => mDev.DeviceStates.DeviceState == DeviceStateEnum.Device_Rest, 40));
            Send(0x03, Ints(0));
            // Saving channel 0 (channel 1#) must log success and clear that channel's chart path.
            Assert.True(Until(() => Said("对设备(" + mDev.ListNumber + ") [1#]通道进行保存历史流程操作成功") > 0 && mDev.Channels[0].WorkInfo.ChartDataPath == null, 10));
            SQLiteEngine history = new SQLiteEngine(Device.HistoryDirectory + "\\historyflow.wi", SystemCls.SqlitePWD);
            // The history row's tray code is prefixed with the channel number, as in '1|HF-T1'.
            DataRow h = history.ExecuteDataTable("select * from historyflow where traycode='1|HF-T1' order by number desc").Rows[0];
            Assert.Equal("HF-C1", h["batcode"]);
            Assert.Equal(1L, h["mindex"]);
            string[] info = h["lowercomputerinfo"].ToString().Split('|');
            Assert.Equal(6, info.Length);

            SystemCls.RecoverHistoryFlow.ChannelIndex = 1;
            SystemCls.RecoverHistoryFlow.number = Convert.ToInt32(h["number"]);
            mDev.Channels[0].WorkInfo.TrayCode = new[] { "HF-T1" };
            mDev.Channels[0].WorkInfo.ChartDataPath = w.ChartDataPath;
            // The recovery order is channel 0 followed by the six saved fields, each parsed back
            // to one byte.
            Send(0x04, Ints(0).Concat(info.Select(byte.Parse)).ToArray());
            // ChannelIndex falls back to -1 once the recovery has been handled.
            Assert.True(Until(() => SystemCls.RecoverHistoryFlow.ChannelIndex == -1, 10));
            h = history.ExecuteDataTable("select * from historyflow where number=" + h["number"]).Rows[0];
            Assert.Equal(mDev.ListNumber + "|1#", h["recoverdevicelistnumber"] + "|" + h["recoverchannelnumber"]);
            Assert.Equal("1|HF-T1", new SQLiteEngine(w.ChartDataPath).ExecuteScalar("select traycode from workinfo"));
            Assert.True(Until(() => mDev.Channels[0].ChannelState.ChRun_Status == ChannelStateEnum.ChannelCh_Run, 10));
        }
        finally { mDev.WorkInfo.Manual_Auto = manual; }
    }

    [Fact]
    public void DebugData_LayoutTypesPerPointAndFailureReply()
    {
        DebugDataModel debug = null;
        Action<Device, DebugDataModel> on07 = (d, m) => debug = m;
        mDev.EventForReceive0x07 += on07;
        // After the header, values are point-major with one value per type: (11,21), (12,22),
        // (13,23) split into {11,12,13} and {21,22,23}, with times 500 apart.
        try { mLink.Thread_HandleReceiveDebugData(Ints(1, 2, 24, 10, 500, 3, 2, 11, 21, 12, 22, 13, 23)); }
        finally { mDev.EventForReceive0x07 -= on07; }
        Assert.Equal(new[] { 11, 12, 13 }, debug.Alldata[0]);
        Assert.Equal(new[] { 21, 22, 23 }, debug.Alldata[1]);
        Assert.Equal(new long[] { 4000, 4500, 5000 }, debug.TimeArray);
        DataTable chart = DebugFile("_ByPass_3_", 3);
        Assert.Equal(new[] { "11|21", "12|22", "13|23" }, chart.Rows.Cast<DataRow>().Select(r => r[0]));
        int failed = Said("读取设备(" + mDev.ListNumber + ")Debug数据失败");
        // Code 99 gives a failure reply, seen as a new failure message.
        Send(0x07, Ints(0, 99));
        Assert.True(Until(() => Said("读取设备(" + mDev.ListNumber + ")Debug数据失败") > failed, 10));
    }

    /// <summary>今天的.dbcht文件(文件名含part)的chartdata;workinfo记录点数与类型数</summary>
    private DataTable DebugFile(string part, int points)
    {
        DateTime now = DateTime.Now;
        // Files are under yyyyMM, then a two-digit day, then the slot's list number; the name that
        // sorts last among those containing part is used.
        string dir = Device.DebugDataDirectory + "\\" + now.ToString("yyyyMM") + "\\" + now.Day.ToString("00") + "\\" + mDev.ListNumber;
        string file = null;
        Assert.True(Until(() => (file = Directory.Exists(dir) ? Directory.GetFiles(dir, "*" + part + "*.dbcht").OrderBy(o => o).LastOrDefault() : null) != null, 10));
        SQLiteEngine db = new SQLiteEngine(file);
        DataTable chart = null;
        // Polls up to 10 s until chartdata holds exactly points rows, since the file may still be
        // filling.
        Assert.True(Until(() => (chart = db.ExecuteDataTable("select datainfo from chartdata")) != null && chart.Rows.Count == points, 10));
        DataRow w = db.ExecuteDataTable("select * from workinfo").Rows[0];
        Assert.Equal(mDev.ListNumber + "|" + points, w["DeviceListNumber"] + "|" + w["TotalPoints"]);
        return chart;
    }
}
