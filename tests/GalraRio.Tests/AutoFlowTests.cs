using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using GalraRio;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using LogFactory.Model;
using Mono.Data.Sqlite;
using Xunit;

/// <summary>
/// 调度楼层表服务、库位自动流程、启动前检查、预更新与版本检查
/// </summary>
public class AutoFlowTests
{
    /// <summary>
    /// Reads the static field on every use, so it always returns the instance created by the latest
    /// StartProgram.
    /// </summary>
    private static Remote Wcs => WCSCommunication.mCommWithWCS;

    /// <summary>调度楼层表:按库位号读托盘、读电芯、更新库位状态/手自动/托盘状态/测试结果,运行中的程序对WCS替身调用</summary>
    [Fact]
    public void FloorTableCalls_ReadAndUpdateTheWcsFloorTable()
    {
        StandIns.StartProgram();
        Device slot = SystemCls.AllDevice[1];
        string oldState = slot.DeviceRemoteState;
        // Floor ids are row*10000+column*100+layer, so 10102 is row 1, column 1, layer 2: the same
        // slot that UpdateFloorStatus(1, 1, 2, …) addresses below.
        WcsStandIn.SetFloor(10102, "T0043", 20, 0);
        try
        {
            // Data holds one entry per device in SystemCls.AllDevice order, so index 1 is the tray
            // on the slot under test.
            ResultMsg<string[]> all = Wcs.RENRIRA_GetListFormByAll();
            Assert.True(all.IsSuccess);
            Assert.Equal("T0043", all.Data[1]);
            Assert.Equal(Enumerable.Range(1, 24).Select(i => "T0043-" + i.ToString("00")), Wcs.RENRIRA_GetTrayInfo("T0043").Data);
            // Besides the floor row's FloorStatus and GetPutReq, this call also sets the device's
            // DeviceRemoteState, which is checked two lines below.
            Assert.True(Wcs.RENRIRA_UpdateFloorStatus(1, 1, 2, 1, slot.RemoteNumberString).IsSuccess);
            WcsStandIn.Slot row = WcsStandIn.GetFloor(10102);
            Assert.Equal(new[] { 1, 1 }, new[] { row.FloorStatus, row.GetPutReq });
            Assert.Equal("1", slot.DeviceRemoteState);
            // Writes through the Device object instead of explicit coordinates; the same row
            // object reflects the change.
            Wcs.UpdateFloorState(slot, 2);
            Assert.Equal(2, row.FloorStatus);
            Wcs.RENRIRA_UpdateManualAuto(slot.ListNumber, 3, "manual");
            Assert.Equal(3, row.ManualAuto);
            // Puts the row back to 0 right after the check, so later tests find it in that mode.
            Wcs.RENRIRA_UpdateManualAuto(slot.ListNumber, 0, "manual");
            // Stores 83 against tray T0043; the reflected read below must return this same value.
            Assert.True(Wcs.RENRIRA_UpdateLoadStatusForTray(1, 1, 2, "T0043", 83).IsSuccess);
            // Slots 4 to 6 are out parameters; MethodBase.Invoke copies their values back into
            // this array, which is why the array is inspected after the call.
            object[] args = { false, 1, 1, 2, null, 0, 0 };
            typeof(Remote).GetMethod("RENRIRA_GetListFormByID", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Wcs, args);
            Assert.Equal(new object[] { "T0043", 83, 1 }, args.Skip(4));
            Assert.True(Wcs.RENRIRA_UpdateFormResult(1, 1, 2, 1).IsSuccess);
            Assert.Equal(1, row.FormResult);
            // 楼层表里没有的库位、调度不认识的托盘:调用失败,带调度的原因
            ResultMsg<string> none = Wcs.RENRIRA_UpdateFloorStatus(9, 9, 9, 1, "");
            // Coordinates 9, 9, 9 give floor id 9*10000+9*100+9 = 90909, which has no row, so the
            // failure message names that id.
            Assert.Equal("库位[90909]不存在", none.Message);
            Assert.False(Wcs.RENRIRA_GetTrayInfo("NOPE").IsSuccess);
        }
        finally
        {
            // Restores the row to the TP+floor-id tray code that RunProgram's cleanup also uses,
            // then rewrites state 2 and the saved remote state.
            WcsStandIn.SetFloor(10102, "TP10102", 20, 0);
            Wcs.UpdateFloorState(slot, 2);
            slot.DeviceRemoteState = oldState;
        }
    }

    /// <summary>启动前检查与启动:库位2放入托盘,按实时电压/温度检查,启动工作把流程交给库位(压床压合测堵),开路检查模板工作写入曲线文件</summary>
    [Fact]
    public void ChecksAndStartWork_OnTheSlotsLiveValues()
    {
        StandIns.StartProgram();
        Device d = SystemCls.AllDevice[1];
        // Each run gets its own directory for chart files, and the whole directory is deleted in
        // finally.
        string dir = Path.Combine(Path.GetTempPath(), "StartWork_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        CabinetStandIn.PutTray(19002, true);
        try
        {
            // Waits up to 20 s until every channel's first realtime sample exceeds 3000, so the
            // checks below read real values instead of zeros.
            Assert.True(SpinWait.SpinUntil(() => d.Channels.All(c => c.ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Voltage > 3000), 20000));
            // All-zero BatPara shields no channel, so every channel takes part in the checks.
            d.WorkInfo.BatPara = new byte[24];
            Assert.True(Wcs.CheckTempBeforeStart(d, out List<int> hot));
            Assert.Empty(hot);
            ResultMsg<string> vol = Wcs.CheckDeviceVoltage(d);
            Assert.True(vol.IsSuccess, vol.Message);
            // StartWork reads these WorkInfo fields, so all of them are filled before it is
            // called.
            d.WorkInfo.TrayCode = new[] { "T0044" };
            d.WorkInfo.BatCode = Enumerable.Range(1, 24).Select(i => "T0044-" + i.ToString("00")).ToArray();
            d.WorkInfo.LoginTime = new[] { DateTime.Now.ToString() };
            d.WorkInfo.ProcessName = "化成";
            d.WorkInfo.LotNo = "LOT-START";
            d.WorkInfo.FlowInfo = FlowParaCls.StringToFlowinfo("{\"FlowName\":\"START\",\"Section2_Steppara\":{\"StepNum\":1,\"StepInfo\":[{\"StepType\":2,\"WorkTime_Minute\":1,\"Current\":1000,\"VoltageUpperLimit\":4200}]}}");
            d.WorkInfo.ChartDataPath = Path.Combine(dir, "work.cht");
            Assert.True(Remote.StartWork(d));
            // StartWork must hand the working flag and the chart path down to every channel.
            Assert.True(d.Channels.All(c => c.WorkInfo.Working && c.WorkInfo.ChartDataPath == d.WorkInfo.ChartDataPath));
            // The slot may already be past the pressing/leak stage when polled, so either of the
            // two states is accepted.
            Assert.True(SpinWait.SpinUntil(() => d.DeviceStates.DeviceState == DeviceStateEnum.测堵 || d.DeviceStates.DeviceState == DeviceStateEnum.压合完毕待启动, 20000));
            // Queues order 0xA8 with a zero int; the test then expects the slot to reach the
            // running state within 20 s.
            d.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
            Assert.True(SpinWait.SpinUntil(() => d.DeviceStates.DeviceState == DeviceStateEnum.程序正在运行中, 20000));
            d.WorkInfo.ChartDataPath = Path.Combine(dir, "open.cht");
            // StartWorkWithTemplate writes into an existing chart file, so the open-check template
            // is copied to a new path first and the shared template is left untouched.
            File.Copy(FileHelp.LocalPath(SystemCls.OpenCheckTemplateFile), d.WorkInfo.ChartDataPath);
            Assert.True(Wcs.StartWorkWithTemplate(d));
            Assert.Equal(d.ListNumber, new SQLiteEngine(d.WorkInfo.ChartDataPath).ExecuteScalar("select DeviceListNumber from workinfo"));
        }
        finally
        {
            // Clears the chart path before ClearDeviceInfo, removes the tray and deletes the temp
            // directory, so later tests see an empty slot.
            d.WorkInfo.ChartDataPath = null;
            d.ClearDeviceInfo(0);
            CabinetStandIn.PutTray(19002, false);
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// 预更新(库位2):TFTP方式经命令行tftp(stubs/tftp)送到替身的TFTP端口,中位机收完重启,重连后版本时间变化;
    /// IAP方式0x01发送中位机程序并复位,版本时间变化即完成;下位机(板1、3)0x01发送后替身刷写并上报新版本,等到即结束(远在超时之前);再按版本管控文件检查
    /// </summary>
    [Fact]
    public void PreUpdateAndVersionCheck_OnASlot()
    {
        StandIns.StartProgram();
        Device d = SystemCls.AllDevice[1];
        // Pre-update compares version times, so the test waits until the slot has reported a
        // master version time at all.
        Assert.True(SpinWait.SpinUntil(() => !string.IsNullOrEmpty(d.Master_Version?.time), 20000));
        string oldTime = d.Master_Version.time, file = Path.Combine(Path.GetTempPath(), "PreUpdate_" + Guid.NewGuid().ToString("N") + ".bin"), low = file + ".low";
        // The mid-level file starts with the current version plus a random line, so every run
        // sends different content; the low-level file's first line is the version the boards
        // should report.
        File.WriteAllText(file, d.Master_Version.version + "\n" + Guid.NewGuid());
        File.WriteAllText(low, "L2.0.0\n" + Guid.NewGuid());
        PreUpdate(d, new PreUpdate { Resource = d.RemoteNumberString, IsMid = true, Path = file, UpdateMode = PreUpdateModeEnum.TFTP, PreState = PreUpdateEnum.Saved });
        // The TFTP path gives no completion signal; success is the version time changing after
        // reconnect, polled for up to 20 s.
        Assert.True(StandIns.Until(() => !string.IsNullOrEmpty(d.Master_Version?.time) && d.Master_Version.time != oldTime, 20));
        string tftpTime = d.Master_Version.time;
        // The path is passed wrapped in quotes; the IAP call must still find the file, and it
        // returns only once the version time has changed, so the next line asserts immediately.
        PreUpdate(d, new PreUpdate { Resource = d.RemoteNumberString, IsMid = true, Path = "\"" + file + "\"", UpdateMode = PreUpdateModeEnum.IAP, PreState = PreUpdateEnum.Saved });
        Assert.NotEqual(tftpTime, d.Master_Version.time);
        // Keeps the version list from before the board update so unchanged boards can be compared
        // with it afterwards.
        List<Slave_VersionCls> slaves = d.Master_Version.Slave_Version;
        Stopwatch watch = Stopwatch.StartNew();
        // Index is 1-based: boards 1 and 3 end up in Slave_Version[0] and [2], as the check below
        // expects.
        PreUpdate(d, new[] { 1, 3 }.Select(i => new PreUpdate { Resource = d.RemoteNumberString, Index = i, Path = low, UpdateMode = PreUpdateModeEnum.IAP, PreState = PreUpdateEnum.Saved }).ToArray());
        // 固定等待30秒后第一次查版本即结束
        Assert.InRange(watch.Elapsed.TotalSeconds, 30, 45);
        // Only the two updated boards report L2.0.0; boards 2 and 4 keep their old versions.
        Assert.Equal(new[] { "L2.0.0", slaves[1].version, "L2.0.0", slaves[3].version }, d.Master_Version.Slave_Version.Select(s => s.version));
        Assert.NotEqual(slaves[2].time, d.Master_Version.Slave_Version[2].time);
        // A version file built from the versions the slot now reports must pass the check.
        Assert.True(Remote.CheckVersion(VersionFile(d.Master_Version.version, d.Master_Version.PLC.version, d.Master_Version.Slave_Version.Select(s => s.version).Distinct().ToArray()), d));
    }

    /// <summary>库位的一次预更新(Remote.PreUpdateStart,同自动流程起的线程):结束时标志清除,各项回到None</summary>
    private static void PreUpdate(Device d, params PreUpdate[] list)
    {
        // Sets the slot's flag to the already-updated state before the call. Afterwards the flag
        // must read no-update and every item's PreState must be None. The reflected call runs
        // synchronously on the test thread.
        Remote.PreUpdateFlag[d.IndexNumber - 1] = PreUpdateEnum.已经更新;
        typeof(Remote).GetMethod("PreUpdateStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Wcs, new object[] { d.IndexNumber - 1, list.ToList() });
        Assert.Equal(PreUpdateEnum.无更新, Remote.PreUpdateFlag[d.IndexNumber - 1]);
        Assert.All(list, p => Assert.Equal(PreUpdateEnum.None, p.PreState));
    }

    /// <summary>版本管控文件:本区域、拉线、工序(HR)的有效版本</summary>
    private static string VersionFile(string mid, string plc, string[] lows, string area = null)
    {
        // Each call writes a new file. Versions are padded with spaces so the check must compare
        // them trimmed. Area defaults to the configured one; another area leaves no matching rows.
        string file = Path.Combine(Path.GetTempPath(), "Version_" + Guid.NewGuid().ToString("N") + ".json");
        var rows = new[] { "UP-PROG:" + SystemCls.UpVersion, "MI-PROG:" + mid, "PLC-PROG:" + plc }.Concat(lows.Select(v => "LOW-PROG:" + v))
            .Select(v => new { Line = SystemCls.Line, Area = area ?? SystemCls.Area, Process = "HR", ProgramType = v.Split(':')[0], Version = " " + v.Split(':')[1] + " ", IsValid = true }).ToList();
        // A row marked IsValid = false for MI-PROG V9.9.9 makes sure an invalid entry does not
        // count as listed.
        rows.Add(new { Line = SystemCls.Line, Area = SystemCls.Area, Process = "HR", ProgramType = "MI-PROG", Version = "V9.9.9", IsValid = false });
        File.WriteAllText(file, Newtonsoft.Json.JsonConvert.SerializeObject(rows));
        return file;
    }

    /// <summary>
    /// 真实程序(子进程,WCS控制开)在临时目录里运行:设置表(库位列表、系统参数)按sqls写入,prepare可先在目录里备好别的文件;
    /// MES的工艺文件(一个恒流充电工步,到上限电压即止)和版本管控文件;run拿到目录和子进程的输出。
    /// 结束时杀掉子进程,各库位替身无托盘,楼层表行回到托盘TP+楼层号、空闲、自动、无报警
    /// </summary>
    private static void RunProgram(int[] ports, int[] floors, Action<string> prepare, Action<string, List<string>> run, params string[] sqls)
    {
        // Everything the child process needs lives under a fresh directory, and this directory is
        // deleted in finally.
        string dir = Path.Combine(Path.GetTempPath(), "AutoFlow_" + Guid.NewGuid().ToString("N")), mesDir = Path.Combine(dir, "MesProcess");
        string oldMesDir = MesStandIn.ProcessDirectory;
        Directory.CreateDirectory(mesDir);
        Directory.CreateDirectory(Path.Combine(dir, "Setting"));
        // Copies the test output's assemblies, config files and GalraRio.exe, so the child runs
        // the same build from the temp directory.
        foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => f.EndsWith(".dll") || f.EndsWith(".config") || f.EndsWith("GalraRio.exe")))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        // prepare runs before the settings tables are created, so it can add tables or files that
        // the inserts below depend on.
        prepare?.Invoke(dir);
        SQLiteEngine set = new SQLiteEngine(FileHelp.LocalPath(Path.Combine(dir, "Setting", "SettingDevice.set")));
        set.CreateTable(Device.Tb_DeviceInfo);
        set.CreateTable(SystemCls.Tb_SystemPara);
        // Each SQL statement must return "ok"; a failed insert stops the test before the program
        // starts.
        foreach (string sql in sqls) Assert.Equal("ok", set.ExecuteNoQuery(sql));
        File.WriteAllText(Path.Combine(mesDir, "FORMATION.json"), "{\"FlowName\":\"FORMATION\",\"Section2_Steppara\":{\"StepNum\":1,\"StepInfo\":[{\"StepType\":2,\"WorkTime_Minute\":1,\"Current\":5000,\"VoltageUpperLimit\":3400}]}}");
        File.WriteAllText(Path.Combine(mesDir, "Version.json"), "[" + string.Join(",", new[] { "UP-PROG:1.0.0", "MI-PROG:V1.0.0", "PLC-PROG:P1.0.0", "LOW-PROG:L1.0.0" }
            .Select(v => "{\"Line\":\"1\",\"Area\":\"1\",\"Process\":\"HR\",\"ProgramType\":\"" + v.Split(':')[0] + "\",\"Version\":\"" + v.Split(':')[1] + "\",\"IsValid\":true}")) + "]");
        MesStandIn.ProcessDirectory = mesDir;
        List<string> output = new List<string>();
        // The child's output lines are collected into output from another thread, which is why
        // readers lock it.
        Process child = StandIns.StartProgram(dir, output);
        try
        {
            run(dir, output);
        }
        finally
        {
            // Kill is followed by a wait of up to 5 s so the process has exited before its
            // directory is deleted.
            child.Kill();
            child.WaitForExit(5000);
            Directory.Delete(dir, true);
            MesStandIn.ProcessDirectory = oldMesDir;
            foreach (int port in ports) CabinetStandIn.PutTray(port, false);
            foreach (int floor in floors)
            {
                // Each floor row is reset to tray TP+floor id, floor state 2, with the request,
                // answer, start and mode fields set to 0 and no alarm.
                WcsStandIn.SetFloor(floor, "TP" + floor, 20, 0);
                WcsStandIn.Slot row = WcsStandIn.GetFloor(floor);
                row.FloorStatus = 2;
                row.ManualAuto = row.GetPutAns = row.StartMac = 0;
                row.MacAlarm = "";
            }
        }
    }

    /// <summary>
    /// 真实程序(子进程,WCS控制开)带一个库位(1-2-2,楼层10202,中位机替身端口19005):放入托盘后走完自动流程,
    /// 调度取走托盘后复位;复位后的开路检查出错(模板文件没了),库位转手动。心跳使调度看到本机在线
    /// </summary>
    [Fact]
    public void TrayInSlot_GoesThroughTheWholeAutomaticFlow()
    {
        StandIns.Start();
        const int port = 19005, floor = 10202;
        const string tray = "T0042";
        // Port 19005 is used only by this test; the tray is placed before the program starts, so
        // the flow begins as soon as the slot connects.
        CabinetStandIn.StartSlot(port);
        WcsStandIn.SetFloor(floor, tray, 20, 0);
        CabinetStandIn.PutTray(port, true);
        // 库位列表:只有一个库位,连到替身的19005端口,本地屏蔽通道3;电池温度达标后的复判等待1秒
        RunProgram(new[] { port }, new[] { floor }, null, (dir, output) =>
        {
            // Records each distinct floor status in order; LastOrDefault on the empty list gives
            // 0, so the initial 2 is recorded first.
            List<int> floorStates = new List<int>();
            bool taken = false;
            Stopwatch watch = Stopwatch.StartNew();
            WcsStandIn.Slot row = WcsStandIn.GetFloor(floor);
            row.FloorStatus = 2;
            // Polls every 200 ms for at most 240 s; the loop ends early once the tray was taken
            // and the floor status reached 7.
            while (watch.Elapsed.TotalSeconds < 240)
            {
                if (floorStates.LastOrDefault() != row.FloorStatus) floorStates.Add(row.FloorStatus);
                if (taken && row.FloorStatus == 7) break;
                // 调度取走托盘(取盘完成21):托盘离开库位;再拿走开路检查模板,复位后的开路检查出错,库位转手动
                if (!taken && row.GetPutReq == 21)
                {
                    CabinetStandIn.PutTray(port, false);
                    File.Delete(Path.Combine(dir, "Setting", "OpenCheckTemplate.cht"));
                    taken = true;
                }
                Thread.Sleep(200);
            }
            // 转手动时先写楼层状态7,随后写报警
            SpinWait.SpinUntil(() => row.MacAlarm == "未通过开压判断", 5000);
            string log;
            lock (output) log = string.Join("\n", output);
            // The floor statuses must pass through exactly 2, 5, 3, 1, 7, with no repeats and no
            // other values.
            Assert.Equal(new[] { 2, 5, 3, 1, 7 }, floorStates);
            Assert.Contains("托盘条码:T0042工序:化成", log);
            // Channel 3 is missing from the started channels because the slot row's shield field
            // '0|0|1' blocks it.
            Assert.Contains("通知设备启动测试,通道:1,2,4,5,", log);
            Assert.Contains("[4-1]通道[24],电池条码[T0042-24]向MES上传数据成功", log);
            Assert.Contains("库位[4-1]下发复位设备指令", log);
            // 允许取盘(1)后小车取走托盘(21);转手动时取放应答回到0
            Assert.Equal(new object[] { "", 21, 0, 2, 3, "未通过开压判断", "PC01" }, new object[] { row.TrayCode, row.GetPutReq, row.GetPutAns, row.StartMac, row.ManualAuto, row.MacAlarm, row.LivePc });
            Assert.True(DateTime.Now - row.LiveTime < TimeSpan.FromSeconds(10));
        }, "insert into " + Device.Tb_DeviceInfo.TableName + " values(1,'001-002-002','4','1','127.0.0.1',19005,'TCP',1,'HC24','0|0|1')",
            "insert into Tb_SystemPara values('AllBatTempOKWaitTime','1')");
    }

    /// <summary>
    /// 自动流程取托盘信息(真实程序,两个库位,HR):库位3-1(楼层10201,类型HC24X屏蔽通道2,选中的库位)的工序代码21不在工序表里,
    /// 照样转到托盘确认,报MES工序参数找不到;库位4-1(楼层10202)MES只有23个电芯,缺的通道24不启用,与调度的条码一致即启动,
    /// 屏蔽按库位自己的类型HC24(通道2照样启动)
    /// </summary>
    [Fact]
    public void TrayInfo_ProcessNotInTable_FewerMesCells_OwnTypeSpec()
    {
        StandIns.Start();
        // Cell 24 is null, so MES knows only 23 cells for tray T0045 and channel 24 must stay
        // unused.
        string[] cells = Enumerable.Range(1, 24).Select(i => i < 24 ? "T0045-" + i.ToString("00") : null).ToArray();
        MesStandIn.PutTray("T0045", cells);
        WcsStandIn.PutTray(1, 2, 2, 1, "T0045", "LOT45", "20", "化成", cells);
        // Floor 10201 gets process code 21, while the MesProcess table created in prepare holds
        // only code 20.
        WcsStandIn.SetFloor(10201, "T0046", 21, 0);
        // 中位机替身端口19006、19007:替身上启动的测试在本例结束后还在运行,不用整个自动流程那例的19005
        foreach (int port in new[] { 19006, 19007 })
        {
            CabinetStandIn.StartSlot(port);
            CabinetStandIn.PutTray(port, true);
        }
        // The device-type table definition is private, so it is read by reflection and used both
        // to create the table and to name it in the insert.
        TableStruct types = (TableStruct)typeof(SystemCls).GetField("Tb_DeviceType", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        RunProgram(new[] { 19006, 19007 }, new[] { 10202, 10201 }, dir =>
        {
            // 工序表只有化成(20)
            Assert.Equal("ok", new SQLiteEngine(FileHelp.LocalPath(Path.Combine(dir, "Log", "LogFactory.db"))).ExecuteNoQuery(new[] {
                "create table MesProcess (Code INTEGER primary key, Name TEXT, Mode INTEGER, Operation TEXT, ParseMode INTEGER)", "insert into MesProcess values(20,'化成',0,'FORMATION',0)" }));
            // Creates the device-type table in the settings file before RunProgram creates the
            // device and system tables in the same file.
            new SQLiteEngine(FileHelp.LocalPath(Path.Combine(dir, "Setting", "SettingDevice.set"))).CreateTable(types);
        }, (dir, output) =>
        {
            // The expected start line lists channels 1 to 23 followed by ';', which rules out
            // channel 24.
            string start = "[BCS]:库位[4-1]通知设备启动测试,通道:" + string.Concat(Enumerable.Range(1, 23).Select(c => c + ",")), noProcess = "无法找到[化成复测]对应的MES工序参数";
            // Both log lines must appear within 150 s; output is read under its lock.
            Assert.True(StandIns.Until(() => { lock (output) return output.Any(l => l.Contains(start + ";")) && output.Any(l => l.Contains(noProcess)); }, 150));
        }, "insert into " + types.TableName + " values('HC24',24,1,24,1,4,2,4,0,1,'32',24,'',''),('HC24X',24,1,24,1,4,2,4,0,1,'32',24,'','1|0')",
            "insert into " + Device.Tb_DeviceInfo.TableName + " values(1,'001-002-001','3','1','127.0.0.1',19007,'TCP',1,'HC24X',''),(2,'001-002-002','4','1','127.0.0.1',19006,'TCP',1,'HC24','')",
            "insert into Tb_SystemPara values('AllBatTempOKWaitTime','1')");
    }

    /// <summary>调度楼层表行按库位号 行*10000+列*100+层 对应到库位;无此行为null,库位号解析不了为""</summary>
    [Fact]
    public void FloorId_FromRowColumnLayer()
    {
        StandIns.StartProgram();
        Device[] saved = SystemCls.AllDevice;
        try
        {
            SystemCls.AllDevice = new[] { "001-002-001", "1-2-2", "9-9-9", "x-1" }.Select(l => new Device { ListNumber = l }).ToArray();
            ResultMsg<string[]> all = Wcs.RENRIRA_GetListFormByAll();
            Assert.Equal(new[] { WcsStandIn.GetFloor(10201).TrayCode, WcsStandIn.GetFloor(10202).TrayCode, null, "" }, all.Data);
        }
        finally
        {
            SystemCls.AllDevice = saved;
        }
    }

    /// <summary>锁定通道:无条码、MES锁定、本地屏蔽各记一类(空的不记),汇总掩码为其并集</summary>
    [Fact]
    public void LockedChannels_MesAndLocalBansMerge()
    {
        Record_ChannelBan ban = new Record_ChannelBan();
        // The last, empty set is not recorded. Channel 5 appears twice and merges, giving bits 23,
        // 1, 4 and 6 (bit = channel - 1).
        int[][] kinds = { new[] { 24 }, new[] { 2, 5 }, new[] { 5, 7 }, new int[0] };
        foreach (int[] chs in kinds)
        {
            ChannelBanData data = new ChannelBanData();
            foreach (int ch in chs) data.AddCh(ch);
            ban.AddChannelBanData(data);
        }
        ban.RefreshTotal();
        Assert.Equal(3, ban.BanDatas.Count);
        Assert.Equal((1 << 23) | (1 << 1) | (1 << 4) | (1 << 6), ban.GetTotalMask());
    }

    /// <summary>
    /// Builds a standalone 24-channel device that no connection uses; every channel's first
    /// realtime sample gets the given values, with voltage truncated to int.
    /// </summary>
    private static Device Slot(float temp, float vol, float line, float port)
    {
        Device d = new Device(new DeviceType { Name = "T", ChannelCount = 24, TotalBatCount = 24 }, new TraySpec("T", 24, 24, "", ""));
        foreach (Channel c in d.Channels)
        {
            BatRealtimeDataCls r = c.ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0];
            r.BatTemperatureValue = temp; r.Voltage = (int)vol; r.LineVoltage = line; r.BoardPointVoltage = port;
        }
        return d;
    }

    /// <summary>启动前温度:上下限含边界;屏蔽通道不查;超限通道按序号列出</summary>
    [Fact]
    public void TemperatureLimits_BeforeStart()
    {
        StandIns.StartProgram();
        // Limits are 10 to 45 and inclusive: every channel starts at exactly 10 and passes.
        SystemCls.BeforeRunBatTemp_Low = 10; SystemCls.BeforeRunBatTemp_UP = 45;
        Device d = Slot(10, 0, 0, 0);
        Bat(d, 1).BatTemperatureValue = 45.1f;
        Bat(d, 2).BatTemperatureValue = 60;
        // Index 2 is far over the limit but shielded through BatPara, so it is left out of errs.
        d.WorkInfo.BatPara[2] = 1;
        Bat(d, 5).BatTemperatureValue = 9.9f;
        Assert.False(Wcs.CheckTempBeforeStart(d, out List<int> errs));
        // Only indexes 1 (45.1) and 5 (9.9) fail, listed in ascending order.
        Assert.Equal(new[] { 1, 5 }, errs);
    }

    /// <summary>
    /// Zero-based channel index into Channels; returns that channel's first realtime sample.
    /// </summary>
    private static BatRealtimeDataCls Bat(Device d, int ch) => d.Channels[ch].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0];

    /// <summary>启动前电压:采样、端口、极耳、极耳-采样压差各有上下限,报第一个超限的电池</summary>
    [Fact]
    public void VoltageLimits_BeforeStart()
    {
        StandIns.StartProgram();
        SystemCls.BeforeRunBatVol_Low = 1500; SystemCls.BeforeRunBatVol_UP = 4500; SystemCls.BeforeRunPortVol_Low = 0; SystemCls.BeforeRunPortVol_UP = 60000;
        SystemCls.BeforeRunLineVol_Low = 0; SystemCls.BeforeRunLineVol_UP = 5000; SystemCls.BeforeRunDiffVol_Low = -200; SystemCls.BeforeRunDiffVol_UP = 200;
        SystemCls.BeforeRunDiffSum_Low = -500; SystemCls.BeforeRunDiffSum_UP = 500;
        // Line voltage 3600 minus sample 3500 gives a difference of 100, inside ±200, so every
        // check passes.
        Device d = Slot(25, 3500, 3600, 3500);
        Assert.True(Wcs.CheckDeviceVoltage(d).IsSuccess);
        // 3701 - 3500 = 201 exceeds 200 on index 3; the message numbers batteries from 1, so it
        // names battery 4.
        Bat(d, 3).LineVoltage = 3701;
        Bat(d, 7).Voltage = 1499;
        Assert.Equal("(极耳-采样)压差超限,电池[4]:3701 - 3500 = 201mv", Wcs.CheckDeviceVoltage(d).Message);
        // Shielding index 3 makes the sample voltage of 1499 (below 1500) on index 7 the first
        // failure, reported as battery 8.
        d.WorkInfo.BatPara[3] = 1;
        Assert.Equal("开始前采样电压超限,电池[8]:1499mv", Wcs.CheckDeviceVoltage(d).Message);
    }

    /// <summary>版本检查:上位机、中位机、PLC、各下位机版本都要在本区域本工序的有效(IsValid)版本里(去空格比较)</summary>
    [Fact]
    public void VersionCheck_EveryProgramMustBeListed()
    {
        // A bare Device is enough: CheckVersion only reads the version objects and the file.
        Device d = new Device { Master_Version = new Master_VersionCls { version = "V1", PLC = new PLC_VersionCls { version = "P1" } } };
        d.Master_Version.Slave_Version.AddRange(new[] { "L1", "L2" }.Select(v => new Slave_VersionCls { version = v }));
        Assert.True(Remote.CheckVersion(VersionFile("V1", "P1", new[] { "L1", "L2" }), d));
        // L2 is missing from the file, so the check fails.
        Assert.False(Remote.CheckVersion(VersionFile("V1", "P1", new[] { "L1" }), d));
        d.Master_Version.version = "V9.9.9";
        // V9.9.9 appears only in the row marked invalid, so it does not count as listed.
        Assert.False(Remote.CheckVersion(VersionFile("V1", "P1", new[] { "L1", "L2" }), d));
        // With every row in area X, no row matches this area, and the reason is stored in
        // UploadWCSException.
        Assert.False(Remote.CheckVersion(VersionFile("V1", "P1", new[] { "L1", "L2" }, "X"), d));
        Assert.StartsWith("版本文件没有属于区域", d.UploadWCSException);
    }
}
