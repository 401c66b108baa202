/*
 * Tests cover the upload path that turns a slot's chart database into one CSV per cell and then
 * posts each cell's result. Chart and Pt build a throwaway chart file in the program's table
 * layout, so the point-filtering, stop-code and running-capacity tests can call
 * GetCATL_MESDataFlie through CsvRows without a running slot. The full-run test starts the program
 * and drives the slot on port 19002 through a real start. Once every channel logs its last step,
 * it uploads and checks the result CSVs, backup copies, the MES post log, the tray in/out record
 * and the report counters. A cell's post succeeds only if MesStart ran for it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GalraRio;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using LogFactory.Model;
using Mono.Data.Sqlite;
using Xunit;
using static StandIns;

/// <summary>
/// 向MES上传结果:Remote.MES_UploadData由曲线文件生成每个电池的CSV(GetCATL_MESDataFlie),解析后逐个上传,
/// 更新托盘进出记录和报表计数;库位2(端口19002)
/// </summary>
public class ResultUploadTests
{
    private const int Port = 19002;
    /// <summary>
    /// Captured once when the class loads; ReportCount reads the per-lot counters under this date
    /// key.
    /// </summary>
    private static readonly string Day = DateTime.Now.ToString("yyyyMMdd");

    #region 辅助
    /// <summary>
    /// Shared Remote instance that owns both MES_UploadData and GetCATL_MESDataFlie.
    /// </summary>
    private static Remote Wcs => WCSCommunication.mCommWithWCS;

    /// <summary>
    /// Step count equals the number of type bytes, and each byte is cast straight to StepTypeEnum.
    /// For example, Flow("F", 2, 11) gives two steps, where chart step 0 is the type-2 step and
    /// chart step 1 is the type-11 step.
    /// </summary>
    private static FlowParaCls.FlowInfoCls Flow(string name, params byte[] types) => new FlowParaCls.FlowInfoCls
    {
        FlowName = name,
        Section2_Steppara = new StepParaCls { StepNum = types.Length, StepInfo = types.Select(t => new StepInfoCls { StepType = (StepTypeEnum)t }).ToArray() }
    };

    /// <summary>曲线点,字段同WithDevice.AnalyticalCurve:工步|循环|截止码|类型|工步秒|毫秒|电压|电流|能量|电流|容量|温度|能量|真空|累计能量|工作时间|时间|点号</summary>
    private static string Pt(int step, int code, int type, int sec, double cap, int point, int cycle = 1) =>
        $"{step}|{cycle}|{code}|{type}|{sec}|0|3500.0|500|1|500|{cap}|25.5|1|-50|{cap * 3.5}|{sec * 1000}|2024-01-02 10:{point / 60:00}:{point % 60:00}|{point}";

    /// <summary>按程序曲线文件的表结构建立一个曲线文件(每个电池一个chartdata表)</summary>
    private static string Chart(string tray, FlowParaCls.FlowInfoCls flow, params string[][] rows)
    {
        // A GUID in the name gives every call its own chart file.
        string path = Path.Combine(Path.GetTempPath(), "ResultUpload_" + Guid.NewGuid().ToString("N") + ".cht");
        // Opened with the same SQLite password the program uses for its chart files.
        SQLiteEngine db = new SQLiteEngine(path, SystemCls.SqlitePWD);
        db.CreateTable(Device.Tb_WorkInfo_Chart);
        // One chartdataN table per cell, numbered from 1, so three row arrays give chartdata1 to
        // chartdata3.
        db.ExecuteNoQuery(Enumerable.Range(1, rows.Length).Select(i => "create table chartdata" + i + " (datainfo TEXT)").ToArray());
        // Batcode is the cell count followed by colon-joined cell codes, e.g. two arrays for tray
        // T0090 give "2|T0090-01:T0090-02".
        string cells = rows.Length + "|" + string.Join(":", Enumerable.Range(1, rows.Length).Select(i => tray + "-" + i.ToString("00")));
        // The single workinfo row fixes list number 009-009-009, remote number 9-1, process 分容 and
        // lot LOT-UPR. It also stores the flow through FlowinfoToString so step types can be read
        // back, and gives every cell parameter 0.
        Assert.Equal("ok", db.ExecuteNoQuery("insert into workinfo values('009-009-009','9-1',@t,@b,@p,'2024-01-02 10:00:00',null,'分容',@fn,@f,'LOT-UPR','',0,1,0,'')",
            new SqliteParameter("@t", "1|" + tray), new SqliteParameter("@b", cells), new SqliteParameter("@p", string.Join("|", rows.Select(r => "0"))),
            new SqliteParameter("@fn", flow.FlowName), new SqliteParameter("@f", FlowParaCls.FlowinfoToString(flow))));
        // Rows are inserted in array order, and rows[i] fills chartdata(i+1).
        for (int i = 0; i < rows.Length; i++)
            foreach (string r in rows[i]) db.ExecuteNoQuery("insert into chartdata" + (i + 1) + " values(@d)", new SqliteParameter("@d", r));
        return path;
    }

    /// <summary>GetCATL_MESDataFlie生成的第一个电池的CSV数据行(列按逗号分开)</summary>
    private static string[][] CsvRows(string chart)
    {
        // Only the first returned file is read, so even multi-cell charts are checked for cell 1
        // alone.
        string[] files = Wcs.GetCATL_MESDataFlie(chart, out ResultDataCls data, out bool ok, out string err);
        Assert.True(ok, err);
        string[] lines = File.ReadAllLines(files[0]);
        Assert.Equal("CELLNO,STATUS,CYCLICTIME,STEP,CURRENT,VOLTAGE,CAPACITY,ENERGY,STIME,DTIME,TEMP,VACUUM", lines[0]);
        // After the header, the tests read column 0 as the cell, 1 as status, 3 as step, 5 as
        // voltage, 6 as capacity and 9 as DTIME.
        return lines.Skip(1).Select(l => l.Split(',')).ToArray();
    }

    private static int[] ReportCount(string lot)
    {
        string v = FileHelp.ReadIniFile(Day, lot, SystemCls.ReportRecords.ReportFile);
        // An empty value means the lot has no counters yet and reads as {0, 0}. In the full-run
        // test, the first number rises by the OK count and the second by the NG count.
        return v == "" ? new[] { 0, 0 } : v.Split('|').Select(int.Parse).ToArray();
    }

    private static void MesStart(IEnumerable<string> cells, string resource, string process = "分容")
    {
        MESPara p = MESCommunication.mCommWithMes.MESParas;
        // Each cell is started by its own call, which must succeed; cells left out are the ones
        // the upload later reports as failed.
        foreach (string c in cells) Assert.True(MESCommunication.mCommWithMes.MES_Start(p.Site, new[] { c }, process, p.OperationRevision, resource).IsSuccess);
    }
    #endregion

    [Fact]
    public void RunOnSlot2_UploadBuildsCsvPerCell_PostsEach_AndCounts()
    {
        List<WithDevice> links = StandIns.StartProgram();
        Device dev = SystemCls.AllDevice.Single(d => d.Visible && d.Port == Port);
        // Nothing may be queued until the slot is connected and idle.
        Assert.True(Until(() => dev.IsSocketConnected && dev.DeviceStates.DeviceState == DeviceStateEnum.空闲, 30));
        // A random lot suffix gives the report counters a fresh key; the baseline is still read in
        // case it exists.
        string tray = "T0062", lot = "LOT-UP-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        string[] cells = Enumerable.Range(1, 24).Select(i => tray + "-" + i.ToString("00")).ToArray();
        int[] report = ReportCount(lot);
        CabinetStandIn.PutTray(Port, true);
        try
        {
            // 流程:MES替身为化成答的工艺文件(14个工步,末工步为工步结束);手动启动(A0后自动0x12)
            FlowParaCls.FlowInfoCls flow = FlowParaCls.CheckFlowInfo(Newtonsoft.Json.JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(File.ReadAllText(Path.Combine(RepoDirectory, "stubs", "GalraRio.Stubs", "MesProcess", "FORMATION.json"))));
            WorkInfoCls w = dev.WorkInfo;
            w.Manual_Auto = 0;
            w.TrayCode = new[] { tray };
            w.BatCode = cells;
            w.BatPara = new byte[24];
            w.ProcessName = "化成";
            w.LotNo = lot;
            w.FlowInfo = flow;
            w.FlowName = flow.FlowName;
            w.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            w.WorkUid = Guid.NewGuid().ToString();
            // The path is only named here; Remote.StartWork creates the chart database at it,
            // after the directory is ensured.
            w.ChartDataPath = Device.ChartDataDirectory + "\\" + dev.ListNumber + "_" + dev.RemoteNumberString + "_" + tray + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".cht";
            FileHelp.DirectoryExist(Device.ChartDataDirectory, true);
            Assert.True(Remote.StartWork(dev));
            SQLiteEngine chart = new SQLiteEngine(w.ChartDataPath, SystemCls.SqlitePWD);
            // Waits until all 24 chartdata tables hold a point beginning "13|1|0|11". In Pt's
            // field order, that is step 13, cycle 1, stop code 0, type 11.
            Assert.True(Until(() => Enumerable.Range(1, 24).All(i => Convert.ToInt32(chart.ExecuteScalar("select count(*) from chartdata" + i + " where datainfo like '13|1|0|11|%'")) > 0), 150));

            // MES:20个电芯已启动,21-24未启动(MES答失败);工序步为默认的13(Remote.InitProcessStep);托盘进出记录(启动时写入)
            MesStart(cells.Take(20), dev.ResourceId, "化成");
            // Added with StartNum 24; the upload later fills CompleteNum, OkNum, NgNum and OutTime
            // on this same WorkUid.
            LogFactory.Domain.trayInOutDAO.Add(new Record_TrayInOut { WorkUid = w.WorkUid, TrayCode = tray, ResourceNumber = dev.RemoteNumberString, StartNum = 24 });

            Wcs.MES_UploadData(dev);

            DateTime t0 = DateTime.Parse(w.StartTime);
            // Result CSVs sit under yyyyMM, then dd, then the tray folder, all named with the
            // start time. For example, a start of 2024-01-02 10:00:00 gives 202401\02 and
            // *_20240102100000_*.csv.
            string[] csv = Directory.GetFiles(Device.ResultDataDirectory + "\\" + t0.ToString("yyyyMM") + "\\" + t0.ToString("dd") + "\\" + tray, "*_" + t0.ToString("yyyyMMddHHmmss") + "_*.csv");
            Assert.Equal(24, csv.Length);
            string first = csv.Single(f => Path.GetFileName(f).StartsWith(dev.ListNumber + "_2-1_" + tray + "_" + cells[0] + "_1_"));
            string[] lines = File.ReadAllLines(first);
            Assert.Equal("CELLNO,STATUS,CYCLICTIME,STEP,CURRENT,VOLTAGE,CAPACITY,ENERGY,STIME,DTIME,TEMP,VACUUM", lines[0]);
            string[][] rows = lines.Skip(1).Select(l => l.Split(',')).ToArray();
            // Distinct keeps first-seen order, so steps must appear as 1 to 13 in sequence.
            Assert.Equal(Enumerable.Range(1, 13).Select(i => i.ToString()), rows.Select(r => r[3]).Distinct());
            Assert.All(rows, r => Assert.Equal(cells[0], r[0]));
            Assert.Equal("CC", rows[0][1]);
            Assert.Equal("DC", rows.First(r => r[3] == "2")[1]);
            // The first 8 characters of a backup name are the cell code (e.g. T0062-01), so 24
            // distinct prefixes mean one backup per cell.
            string[] baks = Directory.GetFiles(SystemCls.MESCSVFilePath + "\\" + Day + "\\2_1", tray + "-*.csv");
            Assert.Equal(24, baks.Select(f => Path.GetFileName(f).Substring(0, 8)).Distinct().Count());
            // Max picks the greatest name when earlier runs left backups of the same cell; that
            // copy must match the result CSV byte for byte.
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(baks.Where(f => Path.GetFileName(f).StartsWith(cells[0] + "_2_1_01_")).Max()));

            // 每个电芯的上传带着解析结果的参数(化成按老化解析:工步13的起止电压)
            string agEnd = double.Parse(rows.Last(r => r[3] == "13")[5]).ToString();
            string log = FileHelp.LocalPath(CommWithMES.Log_MESLog_Directory + "\\mipostICResult\\[" + DateTime.Now.ToString("yyyy-MM-dd") + "].log");
            // The post for cell 24 appearing means the last cell was attempted, so the log is
            // complete for reading cell 1's line.
            Assert.True(Until(() => StandIns.ReadShared(log).Contains("\"sfc\":\"" + cells[23] + "\""), 10));
            string post = File.ReadAllLines(log).Last(l => l.Contains("\"sfc\":\"" + cells[0] + "\""));
            Assert.Contains("{\"name\":\"AGSTEP\",\"value\":\"13\"", post);
            Assert.Contains("{\"name\":\"AGENDVOLTAGE\",\"value\":\"" + agEnd + "\"", post);
            Assert.Contains("{\"name\":\"CELLNO\",\"value\":\"" + cells[0] + "\"", post);
            Assert.Contains("{\"name\":\"TIERID\",\"value\":\"1\"", post);

            // 4个NG(少于一半):计数、托盘出库记录,转到测试完成待取出
            Record_TrayInOut rec = LogFactory.Domain.trayInOutDAO.SelectByWorkUid(w.WorkUid);
            // 24 completed, 20 OK (the started cells) and 4 NG.
            Assert.Equal(new[] { 24, 20, 4 }, new[] { rec.CompleteNum, rec.OkNum, rec.NgNum });
            Assert.True((DateTime.Now - rec.OutTime).TotalMinutes < 1);
            Assert.Equal(new[] { report[0] + 20, report[1] + 4 }, ReportCount(lot));
            // With fewer than half failed, the slot moves to tray removal and CanUpload ends
            // false.
            Assert.Equal(AutoFlowStepEnum.CmdAGV_Remove, dev.AutoFlowStep);
            Assert.False(Remote.CanUpload);
        }
        finally
        {
            // Cleanup queues a reset-only 0xA8 order and waits for IO input 7 before removing the
            // tray. It then returns the slot to automatic and clears work and fault state, so
            // later tests start from idle.
            dev.IsOnlyResetDevice = true;
            dev.OrderList.Add(new object[] { 0xA8, BitConverter.GetBytes(0) });
            Until(() => dev.DeviceStates.IODisplayValue[7] == 1, 15);
            CabinetStandIn.PutTray(Port, false);
            dev.WorkInfo.Manual_Auto = 1;
            dev.ClearDeviceInfo();
            dev.AutoFlowStep = default(AutoFlowStepEnum);
            dev.UploadWCSException = "";
        }
    }

    [Fact]
    public void ChartRows_ShortOldEndStepAndBaseRowsDropped_NoCodeRowsThinned()
    {
        StandIns.StartProgram();
        // DTIME is expected to be 0, 5, 10, 25 because only these points survive. The short row,
        // the point-2 repeat after point 3 and the thinned 15 s and 20 s points are dropped, as
        // are the cycle-0 row and the type-11 row.
        string chart = Chart("T0090", Flow("F", 2, 11), new[]
        {
            Pt(0, 8, 2, 0, 0, 1), "0|1|0|2",                                   // 少于12字段
            Pt(0, 0, 2, 5, 0.2, 2), Pt(0, 0, 2, 10, 0.4, 3), Pt(0, 0, 2, 4, 0.1, 2), // 点号回退
            Pt(0, 0, 2, 15, 0.6, 4), Pt(0, 0, 2, 20, 0.8, 5),                  // 第4个起无截止码的点抽稀
            Pt(0, 0, 2, 20, 0.8, 6, 0),                                        // 工步0循环0:基础温度模拟
            Pt(0, 2, 2, 25, 1.0, 7), Pt(1, 0, 11, 0, 0, 8),                    // 截止点保留;工步结束的点丢弃
        });
        string[][] rows = CsvRows(chart);
        Assert.Equal(new[] { "0", "5", "10", "25" }, rows.Select(r => r[9]));
        // Chart step 0 is written as step 1, and no row from chart step 1 survives.
        Assert.All(rows, r => Assert.Equal("1", r[3]));
    }

    [Fact]
    public void StopCodes_17And154Dropped_MappedAndUnknownCodesKept()
    {
        StandIns.StartProgram();
        string chart = Chart("T0091", Flow("F", 2, 11), new[]
        {
            Pt(0, 8, 2, 0, 0, 1), Pt(0, 17, 2, 1, 0, 2), Pt(0, 154, 2, 2, 0, 3), Pt(0, 0, 2, 5, 0.2, 4),
            Pt(0, 0, 2, 10, 0.4, 5), Pt(0, 20, 2, 11, 0.5, 6), Pt(0, 0, 2, 15, 0.6, 7), Pt(0, 2, 2, 16, 0.7, 8),
        });
        // Stop codes 17 and 154 (at 1 s and 2 s) are dropped, while codes 8, 20 and 2 keep 0 s, 11
        // s and 16 s. The no-code points at 5 s and 10 s stay, but 15 s falls in the thinned
        // range.
        Assert.Equal(new[] { "0", "5", "10", "11", "16" }, CsvRows(chart).Select(r => r[9]));
    }

    [Fact]
    public void RunningCapacity_AddsOverSameDirectionSteps_ResetsWhenDirectionFlips()
    {
        StandIns.StartProgram();
        string chart = Chart("T0092", Flow("F", 2, 2, 1, 2, 6, 11), new[]
        {
            Pt(0, 0, 2, 5, 0.6, 1), Pt(0, 1, 2, 10, 1.2, 2), Pt(1, 1, 2, 5, 0.8, 3), Pt(2, 1, 1, 5, 0, 4),
            Pt(3, 0, 2, 5, 0.5, 5), Pt(3, 1, 2, 9, 0.9, 6), Pt(4, 3, 6, 5, 0.5, 7),
        });
        string[][] rows = CsvRows(chart);
        // Capacity adds the final capacity of earlier same-direction steps. Step 1 gives 1.2 + 0.8
        // = 2.0, and the type-1 step shown as -- carries 2.0 without resetting. Step 3 gives 2.5
        // and 2.9, then the type-6 DC step restarts at 0.5.
        Assert.Equal(new[] { "0.6", "1.2", "2.0", "2.0", "2.5", "2.9", "0.5" }, rows.Select(r => r[6]));
        Assert.Equal(new[] { "CC", "CC", "CC", "--", "CC", "CC", "DC" }, rows.Select(r => r[1]));
    }

    [Fact]
    public void NgShare_HalfOrMoreFailedRaisesUploadFault_FewerGoesToTrayRemoval()
    {
        StandIns.StartProgram();
        string tray = "T0093";
        string[] cells = { tray + "-01", tray + "-02", tray + "-03" };
        string[] rows = { Pt(0, 8, 2, 0, 0, 1), Pt(0, 1, 2, 5, 0.2, 2) };
        // A bare Device is enough; the cache key below uses the list number that Chart writes into
        // the workinfo row.
        Device dev = new Device();
        dev.RemoteNumberString = "9-1";
        // Three identical row sets, one per cell.
        dev.WorkInfo.ChartDataPath = Chart(tray, Flow("F", 2, 11), rows, rows, rows);
        dev.WorkInfo.ProcessName = "分容";
        dev.WorkInfo.BatCode = cells;
        dev.WorkInfo.WorkUid = Guid.NewGuid().ToString();
        LogFactory.DAO.CacheDic.AddOrUpdate("009-009-009_ProcessStep", "1");
        MesStart(cells.Take(1), "9");

        Wcs.MES_UploadData(dev);
        // 2 of 3 failed, which is at least half, so the fault names channels 2 and 3 and the slot
        // is not sent to removal.
        Assert.Contains("存在上传失败通道:[2],[3],", dev.UploadWCSException);
        Assert.NotEqual(AutoFlowStepEnum.CmdAGV_Remove, dev.AutoFlowStep);

        dev.UploadWCSException = "";
        // With cell 2 started, 1 of 3 fails, fewer than half, so the upload sets no fault text and
        // moves to removal.
        MesStart(cells.Skip(1).Take(1), "9");
        Wcs.MES_UploadData(dev);
        Assert.Equal("", dev.UploadWCSException);
        Assert.Equal(AutoFlowStepEnum.CmdAGV_Remove, dev.AutoFlowStep);
    }
}
