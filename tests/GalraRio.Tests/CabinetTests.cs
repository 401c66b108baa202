using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using GalraRio;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using Mono.Data.Sqlite;
using Xunit;
using static StandIns;

/// <summary>
/// 设备连接、曲线记录、库位测试运行:第4库位(端口19004),用后复位、取走托盘
/// </summary>
public class CabinetTests
{
    /// <summary>
    /// Slot() picks the device by this port and FakeCabinet listens on it, so both refer to the
    /// same cabinet.
    /// </summary>
    private const int Port = 19004;

    #region 连接、曲线、测试运行
    [Fact]
    public void EverySlotConnectsUpdatesAndReconnects()
    {
        StandIns.StartProgram();
        Device[] slots = SystemCls.AllDevice.Where(o => o.Visible).ToArray();
        // Every visible slot, not just slot 4, must be connected and out of 离线, with both
        // temperatures above 20 and a master version. A false result from Until fails the assert.
        Assert.True(Until(() => slots.All(o => o.IsSocketConnected && o.DeviceStates.DeviceState != DeviceStateEnum.离线
            && o.DeviceStates.BoardTemperatureValue[0] > 20 && o.DeviceStates.EnvironmentTemperatureValue[1] > 20 && o.Master_Version != null), 30));
        Device d = Slot();
        // Written by the event handler and read by the polling conditions, hence a concurrent
        // queue. Only transitions of slot 4 are kept.
        var seen = new ConcurrentQueue<DeviceStateEnum>();
        WithDevice.delDeviceStateChange h = o => { if (o == d) seen.Enqueue(o.DeviceStates.DeviceState); };
        WithDevice.EventForDeviceStateChange += h;
        try
        {
            // A tray put into the slot must lead to Device_Run, IO display 0 equal to 1 and every
            // channel's voltage above 3000.
            CabinetStandIn.PutTray(Port, true);
            Assert.True(Until(() => seen.Contains(DeviceStateEnum.Device_Run) && d.DeviceStates.IODisplayValue[0] == 1
                && d.Channels.All(c => c.ChannelState.CH_RealtimeData.Voltage > 3000), 15));
            CabinetStandIn.StopSlot(Port);
            Assert.True(Until(() => !d.IsSocketConnected && d.DeviceStates.DeviceState == DeviceStateEnum.离线 && seen.Last() == DeviceStateEnum.离线, 15));
            CabinetStandIn.StartSlot(Port);
            Assert.True(Until(() => d.IsSocketConnected && seen.Last() == DeviceStateEnum.Device_Run && d.Channels[0].ChannelState.CH_RealtimeData.Voltage > 3000, 20));
        }
        finally
        {
            // The handler is removed first so later transitions are not recorded. StartSlot runs
            // again in case an assert failed while the slot was stopped, then the tray is taken
            // out.
            WithDevice.EventForDeviceStateChange -= h;
            CabinetStandIn.StartSlot(Port);
            CabinetStandIn.PutTray(Port, false);
        }
    }

    [Fact]
    public void CurvePointsLandInTheChartDatabaseAndIdleCurvesInTheIdleFile()
    {
        Device d = Ready();
        // Saved because StartFlow overwrites Manual_Auto; Restore puts it back.
        int manualAuto = d.WorkInfo.Manual_Auto;
        // Idle curves go to one file per day, named 1_ plus today's yyyyMMdd, under
        // IdleChartDataDirectory.
        string idle = Device.IdleChartDataDirectory + "\\1_" + DateTime.Now.ToString("yyyyMMdd") + ".cht";
        // A missing idle file counts as zero rows, so the before counts also work on the first run
        // of a day.
        Func<string, int> idleRows = t => FileHelp.FileExist(idle) ? Count(new SQLiteEngine(idle), t) : 0;
        int idleBefore = idleRows("chartdata1"), boardBefore = idleRows("boardtemperaturedata1");
        try
        {
            // Mode 0, so the flow starts by itself: one constant-current charge of 2000 up to
            // 4200, then the end step.
            Assert.True(StartFlow(d, "CURVE", 0, Step(StepTypeEnum.恒流充电, 2000, 0, 4200, 0), Step(StepTypeEnum.工步结束, 0, 0, 0, 0)));
            SQLiteEngine db = new SQLiteEngine(d.WorkInfo.ChartDataPath);
            // The flow's chart file must get at least two chartdata1 points and at least one row
            // each in featuredata24, boardtemperaturedata4 and environmenttemperaturedata2.
            Assert.True(Until(() => Count(db, "chartdata1") >= 2 && Count(db, "featuredata24") >= 1 && Count(db, "boardtemperaturedata4") >= 1
                && Count(db, "environmenttemperaturedata2") >= 1, 60));
            string[] first = db.ExecuteScalar("select datainfo from chartdata1 order by rowid limit 1").ToString().Split('|');
            Assert.Equal(new[] { "0", "1", "8", "2" }, first.Take(4));
            // While the flow runs, chartdata1 and boardtemperaturedata1 in the idle file must
            // still grow past their earlier counts.
            Assert.True(Until(() => idleRows("chartdata1") > idleBefore && idleRows("boardtemperaturedata1") > boardBefore, 45));
        }
        finally { Restore(d, manualAuto); }
    }

    [Fact]
    public void AFlowRunsPausesContinuesSwitchesStepAndResetWritesEndTimesAndStepResults()
    {
        Device d = Ready();
        int manualAuto = d.WorkInfo.Manual_Auto;
        try
        {
            // Charge at 2000 up to 4200, discharge at 1000 down to 2500, then the end step.
            Assert.True(StartFlow(d, "RUN", 0, Step(StepTypeEnum.恒流充电, 2000, 0, 4200, 0), Step(StepTypeEnum.恒流放电, 1000, 0, 0, 2500), Step(StepTypeEnum.工步结束, 0, 0, 0, 0)));
            string chart = d.WorkInfo.ChartDataPath, uid = d.WorkInfo.WorkUid;
            // Channel 23, the highest index, must be running too before any order is sent.
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.Device_Charge && d.Channels[23].ChannelState.ChRun_Status == ChannelStateEnum.ChannelCh_Run, 40));
            // Each OrderList entry is a command code followed by its payload bytes. Here 0xA9 with
            // int 0 must give NormalPauseWork, 0xB0 with no payload must return to charging, and
            // 0xA1 with int 1 must move channel 0 to step 1, the discharge step.
            d.OrderList.Add(new object[] { 0xA9, BitConverter.GetBytes(0) });
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.NormalPauseWork, 15));
            d.OrderList.Add(new object[] { 0xB0, null });
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.Device_Charge, 15));
            d.OrderList.Add(new object[] { 0xA1, BitConverter.GetBytes(1) });
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.Device_Discharge && d.Channels[0].ChannelState.Ch_WorkStepState.StepNo == 1, 15));
            CabinetStandIn.SetAlarm(Port, 3);
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.ErrorPauseWork && d.DeviceStates.DeviceException == DeviceExceptionEnum.温感报警, 15));
            d.OrderList.Add(new object[] { 0xA5, null });
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.NormalPauseWork && d.DeviceStates.DeviceException == DeviceExceptionEnum.NORMAL, 15));
            // The chart path was copied before the reset, because the reset sets
            // WorkInfo.ChartDataPath to null.
            SQLiteEngine db = new SQLiteEngine(chart);
            Assert.True(Until(() => Count(db, "featuredata1") >= 2, 30));
            // Counted now, so the reset is judged only by the error lines it adds.
            int errors = ResultErrors(d);
            // 0xA8 with int 0 resets the whole slot. Afterwards the chart file's workinfo must
            // have an end time, and the last featuredata1 row must hold 13 in its third field. No
            // new result error may be logged, RUN\LOT4\ListNumber\T0004 must exist under
            // ResultDataDirectory, and the log database row for this WorkUid and channel 0 must
            // have an EndTime.
            d.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
            Assert.True(Until(() => d.WorkInfo.ChartDataPath == null, 15));
            Assert.NotEqual("", db.ExecuteScalar("select ifnull(endtime,'') from workinfo").ToString());
            Assert.Equal("13", db.ExecuteScalar("select datainfo from featuredata1 order by rowid desc limit 1").ToString().Split('|')[2]);
            Assert.Equal(errors, ResultErrors(d));
            Assert.True(FileHelp.DirectoryExist(Device.ResultDataDirectory + "\\RUN\\LOT4\\" + d.ListNumber + "\\T0004"));
            DataTable log = new SQLiteEngine(Application.StartupPath + "\\Log\\LogFactory.db").ExecuteDataTable("select EndTime from WorkInfoLog where WorkUid=@u and Channel=0", new SqliteParameter("@u", uid));
            Assert.NotEqual("", log.Rows[0][0].ToString());
        }
        finally { Restore(d, manualAuto); }
    }
    #endregion

    #region 帧规则(本测试顶替第4库位的中位机)
    [Fact]
    public void A2_FrameWithBadBccIsDropped()
    {
        Rule((d, c, seen) =>
        {
            // A frame with a bad check byte carrying 等待启动信号 must never appear among the recorded
            // states. The valid frame sent half a second later must still be handled.
            c.Send(0xA2, A2(DeviceStateEnum.等待启动信号, DevParaCls.NowdataMask), true);
            Thread.Sleep(500);
            c.Send(0xA2, A2(DeviceStateEnum.测堵, DevParaCls.NowdataMask));
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.测堵, 5));
            Assert.DoesNotContain(DeviceStateEnum.等待启动信号, seen);
        });
    }

    [Fact]
    public void A2_TwoFramesInOneReadAreBothHandled()
    {
        Rule((d, c, seen) =>
        {
            // Both frames go out in one socket write, the second appended after the first. The
            // last two recorded states must be Device_Discharge then 程序启动成功, in that order.
            c.Send(0xA2, A2(DeviceStateEnum.Device_Discharge, DevParaCls.NowdataMask), false, Frame(0xA2, A2(DeviceStateEnum.程序启动成功, DevParaCls.NowdataMask)));
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.程序启动成功, 5));
            Assert.Equal(new[] { DeviceStateEnum.Device_Discharge, DeviceStateEnum.程序启动成功 }, seen.Skip(seen.Count - 2).ToArray());
        });
    }

    [Fact]
    public void A2_ReplyWithAnotherMaskIsDropped()
    {
        Rule((d, c, seen) =>
        {
            // This reply's mask differs from DevParaCls.NowdataMask only in bit 0 and must be
            // ignored. The next reply, with the current mask, sets Device_Rest.
            c.Send(0xA2, A2(DeviceStateEnum.等待托盘进入, DevParaCls.NowdataMask ^ 0x01));
            Thread.Sleep(500);
            c.Send(0xA2, A2(DeviceStateEnum.Device_Rest, DevParaCls.NowdataMask));
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.Device_Rest, 5));
            Assert.DoesNotContain(DeviceStateEnum.等待托盘进入, seen);
        });
    }

    [Fact]
    public void A6_RecordLayoutIsWrittenAndItsSequenceEchoedWithA7()
    {
        Rule((d, c, seen) =>
        {
            // Mode 1, so no automatic start follows. The fake sends one A6 with sequence 1234 and
            // one point for channel 0.
            Assert.True(StartFlow(d, "A6", 1, Step(StepTypeEnum.恒流充电, 1000, 0, 4200, 0)));
            c.Send(0xA6, A6(1234, 1, Point(1, 0, 8, 2, 1500, 3650, 10000, 123, 4567, 890, 253, 77, 4000, 1)));
            // The program must acknowledge with 0xA7 carrying the sequence as a 2-byte value.
            Assert.Equal(BitConverter.GetBytes((short)1234), c.Wait(0xA7));
            SQLiteEngine db = new SQLiteEngine(d.WorkInfo.ChartDataPath);
            string[] p = db.ExecuteScalar("select datainfo from chartdata2").ToString().Split('|');
            // The test expects these stored forms: step time 1500 as 1 and 500, current 10000 as
            // 1000, 123 as 12.3, 4567 as 456.7, 890 as 89, temperature 253 as 25.3 and 77 as 7.7.
            // Field 15 is the time 4000 and the last field is point number 1.
            Assert.Equal(new[] { "0", "1", "8", "2", "1", "500", "3650.0", "1000", "12.3", "456.7", "89", "25.3", "7.7", "0" }, p.Take(14));
            Assert.Equal("4000", p[15]);
            Assert.Equal("1", p.Last());
            // The point lands in featuredata2 and chartdata2, not chartdata1. Each sensor block
            // adds one row: sensor 0's 265 as 26.5 in boardtemperaturedata1, and sensor 1's 243 as
            // 24.3 in environmenttemperaturedata2.
            Assert.Equal(1, Count(db, "featuredata2"));
            Assert.Equal(0, Count(db, "chartdata1"));
            Assert.Equal("4000|26.5|1", db.ExecuteScalar("select datainfo from boardtemperaturedata1").ToString());
            Assert.Equal("4000|24.3|1", db.ExecuteScalar("select datainfo from environmenttemperaturedata2").ToString());
        });
    }

    [Fact]
    public void A6_FinishedChannelGetsItsEndTimeAndB1()
    {
        Rule((d, c, seen) =>
        {
            Assert.True(StartFlow(d, "B1", 1, Step(StepTypeEnum.恒流充电, 1000, 0, 4200, 0)));
            // Channel 0 is marked NG first. An ExitWork point on it must make the program send
            // 0xB1 with int 1 and a 64-bit mask of 1, that is bit 0.
            d.Channels[0].ChannelState.ChRun_Status = ChannelStateEnum.NG;
            c.Send(0xA6, A6(7, 0, Point(1, 0, 0, (byte)WorkStepStateEnum.ExitWork, 9000, 4100, 0, 50, 0, 300, 260, 60, 9000, 2)));
            Assert.Equal(BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(1UL)), c.Wait(0xB1));
            // Here channel 0 corresponds to mindex 1. Only it gets an end time in the work-info
            // file, and the chart file's workinfo gets one as well.
            Assert.Equal(new[] { true, false }, WiEndTimes(d, 1, 2));
            Assert.NotEqual("", new SQLiteEngine(d.WorkInfo.ChartDataPath).ExecuteScalar("select ifnull(endtime,'') from workinfo").ToString());
        });
    }

    [Fact]
    public void A8_ChannelMaskResetWritesOnlyThoseChannelsEndTimes()
    {
        Rule((d, c, seen) =>
        {
            Assert.True(StartFlow(d, "A8", 1, Step(StepTypeEnum.恒流充电, 1000, 0, 4200, 0)));
            // Channels 0 to 2 are marked NG, then reset with mask 5, binary 101, meaning bits 0
            // and 2. So mindex 1 and 3 get end times and mindex 2 does not. The program must pass
            // the same payload on to the cabinet as 0xA8, and no featuredata1 row may be written.
            foreach (Channel ch in d.Channels.Take(3)) ch.ChannelState.ChRun_Status = ChannelStateEnum.NG;
            d.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(1), BitConverter.GetBytes(5UL) });
            Assert.Equal(BitConverter.GetBytes(1).Concat(BitConverter.GetBytes(5UL)), c.Wait(0xA8));
            Assert.True(Until(() => WiEndTimes(d, 1, 2, 3).SequenceEqual(new[] { true, false, true }), 5));
            Assert.Equal(0, Count(new SQLiteEngine(d.WorkInfo.ChartDataPath), "featuredata1"));
        });
    }

    [Fact]
    public void A6_SeriesPointsInOneStepAccumulateTheRunningSum()
    {
        // IsSeries is static, so it is saved here and restored in the finally block for the other
        // tests.
        bool series = FlowParaCls.IsSeries;
        // Series points carry 4 extra bytes. s inserts int 99 after the first 22 bytes of the
        // 52-byte point (cycle, the four byte fields, step time, voltage, current and the next
        // int), giving 56 bytes.
        Func<byte[], byte[]> s = p => p.Take(22).Concat(BitConverter.GetBytes(99)).Concat(p.Skip(22)).ToArray();
        Rule((d, c, seen) =>
        {
            Assert.True(StartFlow(d, "S6", 1, Step(StepTypeEnum.恒流充电, 1000, 0, 4200, 0)));
            FlowParaCls.IsSeries = true;
            try
            {
                c.Send(0xA6, A6(1, 0, s(Point(1, 0, 0, 2, 1000, 3600, 10000, 100, 0, 1000, 250, 0, 4000, 1))));
                // Waiting for each 0xA7 makes sure the first point is stored before the second
                // arrives.
                c.Wait(0xA7);
                c.Send(0xA6, A6(2, 0, s(Point(1, 0, 0, 2, 2000, 3600, 10000, 200, 0, 2000, 250, 0, 5000, 2))));
                c.Wait(0xA7);
            }
            finally { FlowParaCls.IsSeries = series; }
            // Both points share cycle 1, step 0 and work value 2. Field 14 of the last stored row
            // must be the running sum 720.0.
            Assert.Equal("720.0", new SQLiteEngine(d.WorkInfo.ChartDataPath).ExecuteScalar("select datainfo from chartdata1 order by rowid desc limit 1").ToString().Split('|')[14]);
        });
    }

    [Fact]
    public void A8_ResetAfterAConstantVoltagePhaseWithMillisecondTimesGivesStepResults()
    {
        Rule((d, c, seen) =>
        {
            // Type CC with 4200 as both voltage and upper limit. The two points use codes 20 and 1
            // with work value 3 and step times of 1500 and 3250 ms. The reset must add no result
            // error line.
            Assert.True(StartFlow(d, "CV", 1, Step(StepTypeEnum.CC, 1000, 4200, 4200, 0)));
            c.Send(0xA6, A6(1, 0, Point(1, 0, 20, 3, 1500, 4200, 1000, 50, 0, 300, 250, 0, 4000, 1)));
            c.Wait(0xA7);
            c.Send(0xA6, A6(2, 0, Point(1, 0, 1, 3, 3250, 4200, 500, 80, 0, 400, 250, 0, 5000, 2)));
            c.Wait(0xA7);
            int errors = ResultErrors(d);
            d.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
            Assert.True(Until(() => d.WorkInfo.ChartDataPath == null, 15));
            Assert.Equal(errors, ResultErrors(d));
        });
    }

    [Fact]
    public void Log_ALockedLogFileStopsNeitherLaterLogsNorFrames()
    {
        Rule((d, c, seen) =>
        {
            // Same file ResultErrors reads. Its directory is created first so the file can be
            // opened and locked.
            string log = Application.StartupPath + "\\log\\lowercomputer\\" + d.IndexNumber;
            FileHelp.DirectoryExist(log, true);
            log += "\\" + DateTime.Now.ToString("yyyMMdd") + "_Error.log";
            // Held with FileShare.None while a bad frame arrives, so the program cannot write that
            // error line. Counting afterwards uses ReadShared.
            using (new System.IO.FileStream(log, System.IO.FileMode.Append, System.IO.FileAccess.Write, System.IO.FileShare.None))
            {
                c.Send(0xA2, A2(DeviceStateEnum.等待启动信号, DevParaCls.NowdataMask), true);
                Thread.Sleep(500);
            }
            // Once the lock is released, one more bad frame must add exactly one BCC_error line,
            // and the good frame behind it must still set 测堵.
            int before = System.Text.RegularExpressions.Regex.Matches(StandIns.ReadShared(log), "BCC_error").Count;
            c.Send(0xA2, A2(DeviceStateEnum.等待启动信号, DevParaCls.NowdataMask), true);
            c.Send(0xA2, A2(DeviceStateEnum.测堵, DevParaCls.NowdataMask));
            Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.测堵, 5));
            Assert.Equal(before + 1, System.Text.RegularExpressions.Regex.Matches(StandIns.ReadShared(log), "BCC_error").Count);
        });
    }

    [Fact]
    public void Orders_AddedWhileTheSendThreadTakesTheHeadAreKeptOnce()
    {
        Rule((d, c, seen) =>
        {
            // 100000 filler 0x17 entries go in under the list's lock. Then, for 3 seconds,
            // numbered 0x1C entries are appended, also under the lock, while the program's send
            // thread takes entries from the head.
            lock (d.OrderList) d.OrderList.AddRange(Enumerable.Range(0, 100000).Select(k => new object[] { 0x17, null }));
            int added = 0;
            for (DateTime end = DateTime.Now.AddSeconds(3); DateTime.Now < end; added++, Thread.SpinWait(100))
                lock (d.OrderList) d.OrderList.Add(new object[] { 0x1C, BitConverter.GetBytes(added) });
            int[] got;
            lock (d.OrderList)
            {
                // Under the lock, the remaining 0x1C payloads are read and the list is cleared,
                // dropping the unsent fillers. The assertion needs every number from 0 to added-1
                // exactly once and in order; for example, added 5 needs 0, 1, 2, 3, 4.
                got = d.OrderList.Where(o => o != null && Equals(o[0], 0x1C)).Select(o => BitConverter.ToInt32((byte[])o[1], 0)).ToArray();
                d.OrderList.Clear();
            }
            Assert.Equal(Enumerable.Range(0, added), got);
        });
    }
    #endregion

    #region 辅助
    /// <summary>
    /// First throws if no device uses port 19004.
    /// </summary>
    private static Device Slot() => SystemCls.AllDevice.First(o => o.Port == Port);
    /// <summary>
    /// The table name is concatenated into the SQL, so callers pass only fixed names. A null scalar
    /// counts as 0.
    /// </summary>
    private static int Count(SQLiteEngine db, string table) => Convert.ToInt32(db.ExecuteScalar("select count(*) from " + table) ?? 0);

    /// <summary>该库位错误日志中工步结果生成失败的条数</summary>
    private static int ResultErrors(Device d) => System.Text.RegularExpressions.Regex.Matches(StandIns.ReadShared(Application.StartupPath + "\\log\\lowercomputer\\"
        + d.IndexNumber + "\\" + DateTime.Now.ToString("yyyMMdd") + "_Error.log"), "生成结果数据时出错|复位生成结果出错").Count;

    /// <summary>
    /// Each channel opens the work-info file from WorkInfoDAO.WiFile with Device.SqlitePWD. It
    /// reports whether that mindex's controltype 1 row has a non-empty endtime; a null endtime
    /// reads as empty through ifnull.
    /// </summary>
    private static bool[] WiEndTimes(Device d, params int[] channels) => channels.Select(ch => new SQLiteEngine(WorkInfoDAO.WiFile(d), Device.SqlitePWD)
        .ExecuteScalar("select ifnull(endtime,'') from workinfo where controltype=1 and mindex=" + ch).ToString() != "").ToArray();

    /// <summary>连接就绪、放入托盘</summary>
    private static Device Ready()
    {
        StandIns.StartProgram();
        Device d = Slot();
        // The connection must be up before the tray goes in, otherwise the Device_Run check could
        // not pass.
        Assert.True(Until(() => d.IsSocketConnected && d.DeviceStates.DeviceState != DeviceStateEnum.离线, 30));
        CabinetStandIn.PutTray(Port, true);
        Assert.True(Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.Device_Run, 15));
        return d;
    }

    /// <summary>复位(A8)、取走托盘、恢复手动/自动方式</summary>
    private static void Restore(Device d, int manualAuto)
    {
        // The alarm is cleared, then 0xA8 resets. The Until results are not checked, so Restore
        // always goes on to take out the tray, restore the mode and clear the device info.
        CabinetStandIn.SetAlarm(Port, 0);
        d.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
        Until(() => d.WorkInfo.ChartDataPath == null && d.DeviceStates.DeviceState == DeviceStateEnum.Device_Run, 20);
        CabinetStandIn.PutTray(Port, false);
        Until(() => d.DeviceStates.DeviceState == DeviceStateEnum.空闲, 10);
        d.WorkInfo.Manual_Auto = manualAuto;
        d.ClearDeviceInfo();
    }

    /// <summary>
    /// Every step lasts one minute; current, voltage and limits are used as passed.
    /// </summary>
    private static StepInfoCls Step(StepTypeEnum type, int current, int voltage, int upper, int lower) =>
        new StepInfoCls { StepType = type, WorkTime_Minute = 1, Current = current, Voltage = voltage, VoltageUpperLimit = upper, VoltageLowerLimit = lower };

    /// <summary>像自动流程那样备好工作信息,经Remote.StartWork下发(manualAuto为0时A0成功后自动启动)</summary>
    private static bool StartFlow(Device d, string flow, int manualAuto, params StepInfoCls[] steps)
    {
        DateTime now = DateTime.Now;
        // Chart files go under ChartDataDirectory\yyyyMM\dd, created if missing.
        string dir = Device.ChartDataDirectory + "\\" + now.ToString("yyyyMM") + "\\" + now.Day.ToString("00");
        FileHelp.DirectoryExist(dir, true);
        WorkInfoCls w = d.WorkInfo;
        w.Manual_Auto = manualAuto;
        w.TrayCode = new[] { "T0004" };
        // One code per battery, C01, C02 and so on: for 24 batteries, C01 to C24. BatPara stays
        // all zero.
        w.BatCode = Enumerable.Range(1, d.DeviceType.TotalBatCount).Select(i => "C" + i.ToString("00")).ToArray();
        w.BatPara = new byte[d.DeviceType.TotalBatCount];
        w.ProcessName = "化成"; w.LotNo = "LOT4"; w.FlowName = flow;
        w.FlowInfo = new FlowParaCls.FlowInfoCls { FlowName = flow, Section2_Steppara = new StepParaCls { StepNum = steps.Length, StepInfo = steps } };
        w.StartTime = now.ToString("yyyy-MM-dd HH:mm:ss");
        // The name joins ListNumber, RemoteNumberString, tray T0004 and a time stamp to the
        // millisecond, so repeated starts get distinct files.
        w.ChartDataPath = dir + "\\" + d.ListNumber + "_" + d.RemoteNumberString + "_T0004_" + now.ToString("yyyyMMddHHmmssfff") + ".cht";
        // A fresh WorkUid per start; the log database row is looked up by it.
        w.WorkUid = Guid.NewGuid().ToString();
        return Remote.StartWork(d);
    }

    /// <summary>0xA2应答:串联标志1、OCV标志1、需求码、设备状态,其余为0</summary>
    private static byte[] A2(DeviceStateEnum state, int mask)
    {
        // The payload is 6000 bytes, all zero except the two 2-byte flags at offsets 0 and 2, the
        // 4-byte mask at 4 and the state byte at 8.
        byte[] p = new byte[6000];
        BitConverter.GetBytes((short)1).CopyTo(p, 0);
        BitConverter.GetBytes((short)1).CopyTo(p, 2);
        BitConverter.GetBytes(mask).CopyTo(p, 4);
        p[8] = (byte)state;
        return p;
    }

    /// <summary>0xA6应答:序号、串联标志、各电池点数(点只给通道channel,0起)、点、板温1一点、环温2一点</summary>
    private static byte[] A6(short seq, int channel, byte[] point)
    {
        // Layout: 2-byte sequence, 2-byte series flag 1, then 24 2-byte point counts with 1 only
        // at channel, then the point, then two sensor blocks.
        List<byte> b = new List<byte>(BitConverter.GetBytes(seq));
        b.AddRange(BitConverter.GetBytes((short)1));
        for (int i = 0; i < 24; i++) b.AddRange(BitConverter.GetBytes((short)(i == channel ? 1 : 0)));
        b.AddRange(point);
        foreach (int sensor in new[] { 0, 1 })
        {
            // Each block has 32 2-byte counts with 1 at the sensor index, time 4000 as 8 bytes, a
            // 2-byte 0, the value (265 for sensor 0, 243 for sensor 1) and an int 1. That is 80
            // bytes per block, so a plain A6 is 2+2+48+52+160 = 264 bytes.
            for (int k = 0; k < 32; k++) b.AddRange(BitConverter.GetBytes((short)(k == sensor ? 1 : 0)));
            b.AddRange(BitConverter.GetBytes(4000L));
            b.AddRange(BitConverter.GetBytes((short)0));
            b.AddRange(BitConverter.GetBytes((short)(sensor == 0 ? 265 : 243)));
            b.AddRange(BitConverter.GetBytes(1));
        }
        return b.ToArray();
    }

    /// <summary>A6的52字节曲线点</summary>
    private static byte[] Point(short cycle, byte step, byte code, byte work, uint stepMs, int v, int i, int e, int r, int t, short temp, uint aph, long time, int no)
    {
        // Cycle takes 2 bytes, then step, code, work and a zero byte, then step time 4. Voltage,
        // current and three more ints take 20, temp 2, aph 4 and time 8. Four zero bytes and the
        // point number 4 make 52 bytes in all.
        List<byte> b = new List<byte>(BitConverter.GetBytes(cycle)) { step, code, work, 0 };
        b.AddRange(BitConverter.GetBytes(stepMs));
        foreach (int x in new[] { v, i, e, r, t }) b.AddRange(BitConverter.GetBytes(x));
        b.AddRange(BitConverter.GetBytes(temp));
        b.AddRange(BitConverter.GetBytes(aph));
        b.AddRange(BitConverter.GetBytes(time));
        b.AddRange(new byte[4]);
        b.AddRange(BitConverter.GetBytes(no));
        return b.ToArray();
    }

    private static byte[] Frame(int code, byte[] payload, bool badBcc = false)
    {
        // A fixed 10-byte header, the code as 2 bytes at offset 10, the payload length as 4 bytes
        // at 12, the payload from 16, then one check byte. A frame is therefore 17 plus the
        // payload length bytes; FakeCabinet.Read parses the same layout.
        List<byte> f = new List<byte> { 0x4C, 0x41, 0xAA, 0xAA, 0, 0, 0, 0, 0, 1 };
        f.AddRange(BitConverter.GetBytes((short)code));
        f.AddRange(BitConverter.GetBytes(payload.Length));
        f.AddRange(payload);
        // The check byte XORs every byte before it. A normal frame ends with the complement of
        // that value, while badBcc writes the plain XOR, which the tests expect the program to
        // drop.
        byte bcc = 0;
        foreach (byte x in f) bcc ^= x;
        f.Add((byte)(badBcc ? bcc : ~bcc));
        return f.ToArray();
    }

    /// <summary>
    /// 停掉第4库位的中位机替身,本测试在其端口上监听;程序连上后执行body(连接、状态变化记录),最后清除工作信息并归还端口
    /// </summary>
    private static void Rule(Action<Device, FakeCabinet, List<DeviceStateEnum>> body)
    {
        StandIns.StartProgram();
        Device d = Slot();
        int manualAuto = d.WorkInfo.Manual_Auto;
        Assert.True(Until(() => d.IsSocketConnected && d.DeviceStates.DeviceState != DeviceStateEnum.离线, 30));
        List<DeviceStateEnum> seen = new List<DeviceStateEnum>();
        WithDevice.delDeviceStateChange h = o => { if (o == d) lock (seen) seen.Add(o.DeviceStates.DeviceState); };
        CabinetStandIn.StopSlot(Port);
        FakeCabinet c = new FakeCabinet();
        try
        {
            Assert.True(c.Accept(15));
            // The program's first 0xA2 is awaited before subscribing, so recorded states start
            // only after the new link is working.
            c.Wait(0xA2);
            WithDevice.EventForDeviceStateChange += h;
            body(d, c, seen);
        }
        finally
        {
            WithDevice.EventForDeviceStateChange -= h;
            d.WorkInfo.Manual_Auto = manualAuto;
            d.ClearDeviceInfo();
            c.Dispose();
            CabinetStandIn.StartSlot(Port);
        }
        Assert.True(Until(() => d.IsSocketConnected && d.DeviceStates.DeviceState == DeviceStateEnum.空闲, 20));
    }

    /// <summary>顶替中位机:接受程序的连接,收其命令帧,发送应答帧</summary>
    private sealed class FakeCabinet
    {
        /// <summary>
        /// Loopback only. ReuseAddress lets it bind the port CabinetStandIn just released.
        /// </summary>
        private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, Port);
        private Socket mClient;
        /// <summary>
        /// Received frames as code and payload, handed from the reader thread to Wait.
        /// </summary>
        private readonly BlockingCollection<KeyValuePair<int, byte[]>> mFrames = new BlockingCollection<KeyValuePair<int, byte[]>>();

        public FakeCabinet()
        {
            mListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            mListener.Start();
        }

        public bool Accept(int seconds)
        {
            // Waits up to the given seconds for one connection; on success, a background thread
            // starts reading it.
            var task = mListener.AcceptSocketAsync();
            if (!task.Wait(seconds * 1000)) return false;
            mClient = task.Result;
            new Thread(Read) { IsBackground = true }.Start();
            return true;
        }

        private void Read()
        {
            List<byte> buf = new List<byte>();
            byte[] bt = new byte[65536];
            // Reading ends when Receive returns 0 or throws, as after Dispose closes the socket.
            // The exception is swallowed so the thread just ends.
            try
            {
                int n;
                while ((n = mClient.Receive(bt)) > 0)
                {
                    buf.AddRange(bt.Take(n));
                    // A frame is complete once 17 plus its length field bytes are buffered. The
                    // inner loop takes every complete frame from one read and leaves a partial one
                    // for the next. The check byte is not verified here.
                    while (buf.Count >= 17 && buf.Count >= 17 + BitConverter.ToInt32(buf.GetRange(12, 4).ToArray(), 0))
                    {
                        int len = BitConverter.ToInt32(buf.GetRange(12, 4).ToArray(), 0);
                        mFrames.Add(new KeyValuePair<int, byte[]>(BitConverter.ToInt16(buf.GetRange(10, 2).ToArray(), 0), buf.GetRange(16, len).ToArray()));
                        buf.RemoveRange(0, 17 + len);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>发送一帧(或几帧于一次写入)</summary>
        public void Send(int code, byte[] payload, bool badBcc = false, params byte[][] more) => mClient.Send(Frame(code, payload, badBcc).Concat(more.SelectMany(o => o)).ToArray());

        /// <summary>等程序发来某功能码的帧,返回其内容</summary>
        public byte[] Wait(int code)
        {
            // Gives up 20 seconds after the call. Frames of other codes taken meanwhile are
            // discarded, so each received frame can satisfy only one Wait.
            DateTime end = DateTime.Now.AddSeconds(20);
            while (mFrames.TryTake(out var f, Math.Max(0, (int)(end - DateTime.Now).TotalMilliseconds)))
                if (f.Key == code) return f.Value;
            throw new TimeoutException("没有收到0x" + code.ToString("X2"));
        }

        public void Dispose()
        {
            // The client may be null if Accept never succeeded. Stopping the listener frees the
            // port for StartSlot.
            mClient?.Close();
            mListener.Stop();
        }
    }
    #endregion
}
