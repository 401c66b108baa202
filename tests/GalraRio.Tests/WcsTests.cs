/*
 * Drives the WCS remote that program start creates against WcsStandIn, covering tray-info binding,
 * take-out notices, lock flags, the other JSON requests, logging to function files, the remote log
 * and the log table, and the parsing of tray JSON. Every test reaches the program through Wcs or
 * Slot, which run StandIns.StartProgram first. Tests then seed trays with Reseat or PutTray and
 * restore them in finally blocks. This matters because WcsStandIn's floor records and each
 * device's WorkInfo are shared by every test. Only slots 001-001-001 and 001-001-002 are touched.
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
using LA_05_00_PublicPara;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// WCS的JSON请求(托盘信息、通知取盘、其他请求、WCS日志)及楼层表查询托盘,经启动建立的Remote对WCS替身;只用库位1、2(001-001-001、001-001-002)
/// </summary>
public class WcsTests
{
    /// <summary>
    /// StartProgram is called before every access, so no test depends on another having started the
    /// program first.
    /// </summary>
    private static Remote Wcs { get { StandIns.StartProgram(); return WCSCommunication.mCommWithWCS; } }
    /// <summary>
    /// The list number is built by appending the layer digit, so layer 2 gives 001-001-002; this
    /// only holds for layers 1 to 9, and First throws if no device matches.
    /// </summary>
    private static Device Slot(int layer) { StandIns.StartProgram(); return SystemCls.AllDevice.First(d => d.ListNumber == "001-001-00" + layer); }

    /// <summary>把替身中库位1-1-layer的种子托盘放回(TP1010n,24通道空位,第4n通道假电池)</summary>
    private static void Reseat(int layer)
    {
        // For layer 1 this gives tray TP10101, lot LOT10101 and cells TP10101-01 to TP10101-23.
        // Channel 24 gets a null code, and the last argument 4*layer flags channel 4 (layer 1) or
        // 8 (layer 2).
        string code = "TP1010" + layer;
        WcsStandIn.PutTray(1, 1, layer, 1, code, "LOT1010" + layer, "20", "化成", Enumerable.Range(1, 24).Select(ch => ch == 24 ? null : code + "-" + ch.ToString("00")).ToArray(), 4 * layer);
    }

    /// <summary>
    /// Log lines arrive asynchronously, so a ToArray snapshot of RealtimeInfoList is searched
    /// repeatedly for up to 8 seconds, skipping null entries.
    /// </summary>
    private static bool Logged(string text) => SpinWait.SpinUntil(() => Wcs.RealtimeInfoList.ToArray().Any(l => l != null && l.Contains(text)), 8000);

    /// <summary>执行act,之后恢复库位的工作信息</summary>
    private static void KeepWorkInfo(Device d, Action act)
    {
        WorkInfoCls w = d.WorkInfo;
        // The tuple holds the array references themselves, so a replaced TrayCode array is put
        // back, but edits made inside an existing array are not undone.
        var keep = (w.LotNo, w.TrayCode, w.BatCode, w.BatPara, w.FlowName, w.LoginTime, w.SendTrayOutFlag);
        // The finally block restores the fields even when an assertion inside act throws.
        try { act(); }
        finally { (w.LotNo, w.TrayCode, w.BatCode, w.BatPara, w.FlowName, w.LoginTime, w.SendTrayOutFlag) = keep; }
    }

    [Fact]
    public void AskTrayInfo_BindsTheTrayTheWcsHolds_UnknownLocationStaysUnbound()
    {
        Device d = Slot(1), d2 = Slot(2);
        // Reseating first makes the tray data at 1-1-1 known, whatever earlier tests left there.
        Reseat(1);
        KeepWorkInfo(d, () =>
        {
            Assert.True(SystemCls.AskTrayInfoDoEvent(d.RemoteNumberString));
            Assert.Equal("LOT10101", d.WorkInfo.LotNo);
            Assert.Equal(new[] { "TP10101" }, d.WorkInfo.TrayCode);
            Assert.Equal("化成", d.WorkInfo.FlowName);
            Assert.Equal("TP10101-01", d.WorkInfo.BatCode[0]);
            Assert.Null(d.WorkInfo.BatCode[23]);
            // BatPara is 1 at channel 4 because Reseat(1) flagged it, and 1 at index 23 because
            // channel 24 has no cell code; channels with a cell are 0.
            Assert.Equal(new byte[] { 0, 0, 0, 1 }, d.WorkInfo.BatPara.Take(4));
            Assert.Equal(1, d.WorkInfo.BatPara[23]);
        });
        string listNumber = d2.ListNumber;
        KeepWorkInfo(d2, () =>
        {
            try
            {
                // An unknown location makes the request fail; the WCS message names it as 1-9-9,
                // the list number without leading zeros.
                d2.ListNumber = "001-009-009";
                string[] trays = d2.WorkInfo.TrayCode;
                Assert.False(SystemCls.AskTrayInfoDoEvent(d2.RemoteNumberString));
                // Assert.Same proves that a failed request leaves the existing TrayCode array in
                // place rather than replacing it.
                Assert.Same(trays, d2.WorkInfo.TrayCode);
                Assert.True(Logged("读取WCS库位[001-009-009]托盘信息失败:库位[1-9-9]不存在"));
            }
            finally { d2.ListNumber = listNumber; }
        });
    }

    [Fact]
    public void AskTrayInfo_ATrayOnTier2Only_IsBoundAsTheSlotsTray()
    {
        Device d = Slot(1);
        KeepWorkInfo(d, () =>
        {
            try
            {
                // A single-cell tray is placed on tier 2 of 1-1-1, and the test expects it to be
                // bound as the slot's tray; finally reseats the tier-1 seed.
                WcsStandIn.PutTray(1, 1, 1, 2, "TP10101", "LOT10101", "20", "化成", new[] { "TP10101-01" });
                Assert.True(SystemCls.AskTrayInfoDoEvent(d.RemoteNumberString));
                Assert.Equal(new[] { "TP10101" }, d.WorkInfo.TrayCode);
                Assert.Equal("TP10101-01", d.WorkInfo.BatCode[0]);
            }
            finally { Reseat(1); }
        });
    }

    [Fact]
    public void FloorTableTrayInfo_OfAnUnknownTray_IsAFailedResult()
    {
        // A tray-code query for a code the WCS does not hold gives a failed result carrying the
        // WCS message and null Data.
        ResultMsg<string[]> r = Wcs.RENRIRA_GetTrayInfo("NOPE");
        Assert.False(r.IsSuccess);
        Assert.Equal("托盘[NOPE]不存在", r.Message);
        Assert.Null(r.Data);
    }

    [Fact]
    public void TrayOut_NoticesTheWcs_AndSetsTheFlagWhenAccepted()
    {
        Device d = Slot(2);
        KeepWorkInfo(d, () =>
        {
            try
            {
                // The tray code is what the take-out notice names, and the flag is cleared so the
                // assertion below can only pass if this call sets it.
                d.WorkInfo.TrayCode = new[] { "TP10102" };
                d.WorkInfo.SendTrayOutFlag = false;
                Assert.True(SystemCls.TrayOutDoEvent(d.RemoteNumberString));
                Assert.True(d.WorkInfo.SendTrayOutFlag);
                // An accepted take-out empties the tray code on the floor record.
                Assert.Equal("", WcsStandIn.GetFloor(10102).TrayCode);
                Assert.True(Logged("[WCS]:向WCS发送库位[001-001-002]通知取盘[TP10102]请求"));
            }
            finally { Reseat(2); }
        });
    }

    [Fact]
    public void OtherRequests_AreSentAndTheirAnswersHandled()
    {
        Remote wcs = Wcs;
        Device d2 = Slot(2);
        Reseat(1); Reseat(2);
        try
        {
            // Returns the exchange's log lines and hands back the raw reply text through str.
            List<string> log = wcs.QueryAssembleInfo("TP10101", out string str);
            Assert.Equal("托盘[TP10101]在库位[1-1-1]", (string)JObject.Parse(str)["statusMessage"]);
            Assert.Contains("[函数名称：]queryAssembleInfo", log);

            // A finished-process report for TP10101 sets that floor record's ResourceDone to 1/1.
            Assert.True(wcs.CatlProcessFinished("20", 1, 1, 1, 1, "1", 1, "TP10101").IsSuccess);
            Assert.Equal("1/1", WcsStandIn.GetFloor(10101).ResourceDone);
            // The by-location variant is refused when the named tray is not on that layer.
            ResultMsg<string> refused = wcs.CatlProcessFinishedByLocation("20", 1, 1, 1, 1, "1", 1, "TP99999");
            Assert.False(refused.IsSuccess);
            Assert.Equal("库位[1-1-1]第1层无托盘[TP99999]", refused.Message);

            // The call as a whole succeeds while each location gets its own result in order: false
            // for the unknown tray on layer 1, true for TP10102 on layer 2.
            ResultMsg<bool[]> press = wcs.CatlDisconnectPress(new List<WCSLocationInfo>
            {
                new WCSLocationInfo { Row = 1, Column = 1, Layer = 1, Tier = "1", ContainerCode = "TP99999" },
                new WCSLocationInfo { Row = 1, Column = 1, Layer = 2, Tier = "1", ContainerCode = "TP10102" }
            }, out str);
            Assert.True(press.IsSuccess);
            Assert.Equal(new[] { false, true }, press.Data);

            List<string> locations = null;
            // locations starts null and is filled through ref with the list numbers found in the
            // reply, here 001-001-002.
            wcs.AnalysisAllTrayInfo(JObject.Parse(wcs.HttpGet("inventory", "getTrayInfoByLocation", "row=1&column=1&layer=2")), ref locations);
            Assert.Equal(new[] { "001-001-002" }, locations);

            JObject demo = JObject.Parse(wcs.GetTrayInfo("TP10101"));
            Assert.Equal("0", demo["statusCode"].ToString());
            // The reply lists 24 materials because Reseat passes all 24 channels, including the
            // one with a null code.
            Assert.Equal(24, demo["containers"][0]["materials"].Count());

            // 工装: 空库位的中位机报"等待自动校准" → ParaCls.ReQuestAdjust → RequestAdjust 向WCS预约校准工装
            Remote.mAdjustToolType = "ADJ";
            // Emptying the 1-1-2 floor record leaves the slot without a tray, which the
            // calibration request needs.
            WcsStandIn.SetFloor(10102, "", 0, 0);
            Assert.True(SpinWait.SpinUntil(() => d2.IsSocketConnected, 20000));
            // CabinetStandIn is told to report waiting for automatic calibration; the finally
            // block switches this off again.
            CabinetStandIn.WaitAdjust(19002, true);
            Assert.True(SpinWait.SpinUntil(() => d2.AutoAdjustState == "1", 10000));
            Assert.Equal("ADJ", WcsStandIn.GetFloor(10102).ToolType);
            Assert.True(Logged("[WCS]库位[001-001-002]预约校准工装"));
        }
        finally
        {
            // Every change is undone so that later tests see the seeded trays, no tool type and no
            // pending calibration.
            CabinetStandIn.WaitAdjust(19002, false);
            Remote.mAdjustToolType = null;
            d2.AutoAdjustState = "";
            WcsStandIn.GetFloor(10101).ResourceDone = "";
            WcsStandIn.GetFloor(10102).ToolType = "";
            Reseat(1); Reseat(2);
        }
    }

    [Fact]
    public void AnExchange_IsLoggedToItsFunctionFile_TheRemoteLog_AndTheLogTable()
    {
        Device d = Slot(1);
        // The timestamp is taken before the calls and compared with the time column, so rows from
        // earlier tests are excluded.
        string start = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        try
        {
            Wcs.LockDevice(d.ResourceId, 3, "lock test");
            Wcs.AldetorNoticeTakeOut(1, 1, 1, 1, "TP10101");
            // Each function logs to its own folder, here setLocationLock, with one file per day.
            string file = FileHelp.LocalPath(Remote.Log_WCSLog_Directory + "\\setLocationLock\\[" + DateTime.Now.ToString("yyyy-MM-dd") + "].log");
            Assert.True(SpinWait.SpinUntil(() => StandIns.ReadShared(file).Contains("库位[1-1-1]锁定状态=3"), 5000));
            string remote = FileHelp.LocalPath(Application.StartupPath + "\\log\\remote\\" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            Assert.Contains("[WCS]:出入库锁定[001-001-001]完成=>出入库锁定", File.ReadAllText(remote));
            string[] rows = null;
            // The casts make logtype and location compare as text. The null-conditional chain
            // keeps polling while the query returns null, until at least three rows exist: lock
            // send, lock receive and take-out receive.
            Assert.True(SpinWait.SpinUntil(() => (rows = Remote.SQLiteEngine.ExecuteDataTable("select cast(logtype as text),cast(location as text),message from " + Remote.Tb_WCSLogInfo.TableName + " where time >= @t and (logtype like 'setLocationLock%' or logtype = 'noticeTakeOut_Receive')", new SqliteParameter("@t", start))
                ?.Rows.Cast<System.Data.DataRow>().Select(r => r[0] + "|" + r[1] + "|" + r[2]).ToArray())?.Length >= 3, 5000));
            // The send row stores the request JSON, so the reason passed to LockDevice appears in
            // it.
            Assert.Contains(rows, r => r.StartsWith("setLocationLock_Send|001-001-001|") && r.Contains("\"reason\": \"lock test\""));
            Assert.Contains(rows, r => r.StartsWith("setLocationLock_Receive|001-001-001|") && r.Contains("锁定状态=3"));
            Assert.Contains(rows, r => r.StartsWith("noticeTakeOut_Receive|001-001-001|") && r.Contains("statusMessage"));
        }
        finally { Wcs.LockDevice(d.ResourceId, 0, ""); }
    }

    [Fact]
    public void TrayJson_MapsTiersAndChannels_IsFakeAndEmptyCodesMarkNoCell()
    {
        // Tiers are out of order, tier 5 has no materials, and channels 0 and 25 fall outside the
        // 24 channels. Channel 3 is absent, and one isFake is the string 'False'.
        JObject reply = JObject.Parse(@"{statusCode:0, containers:[
            {tier:2, containerCode:'B', containerType:'HC24', processCode:'21', processName:'化成2', materials:[
                {channel:13, skuCode:'B-13', skuCategory:'L2', isFake:false}, {channel:14, skuCode:'B-14', skuCategory:'L2', isFake:true}]},
            {tier:1, containerCode:'A', containerType:'HC24', processCode:'20', processName:'化成', materials:[
                {channel:1, skuCode:'A-01', skuCategory:'L1', isFake:'False'}, {channel:2, skuCode:'', skuCategory:'L1', isFake:false},
                {channel:0, skuCode:'A-00', skuCategory:'L1', isFake:false}, {channel:25, skuCode:'A-25', skuCategory:'L1', isFake:false}]},
            {tier:5, containerCode:'E', containerType:'HC24', processCode:'20', processName:'化成', materials:[]}]}");
        string pc = "", pn = "", lot = "";
        string[] ids = null, bat = null, login = null, types = null;
        byte[] para = null;
        Wcs.AnalysisTrayInfo(reply, Slot(1), ref pc, ref pn, ref lot, ref ids, ref bat, ref para, ref login, ref types);
        // Process code, name and lot are expected from container B on tier 2, not from tier 1 or
        // the empty tier 5.
        Assert.Equal(("21", "化成2", "L2"), (pc, pn, lot));
        // Tray ids come back ordered by tier: A, B, E.
        Assert.Equal(new[] { "A", "B", "E" }, ids);
        Assert.Equal(24, bat.Length);
        // Channel 2 keeps its empty code, while the absent channel 3 stays null.
        Assert.Equal(new[] { "A-01", "", null }, bat.Take(3));
        Assert.Equal(new[] { "B-13", "B-14" }, bat.Skip(12).Take(2));
        // Only channels 1 and 13 carry a usable cell. Channel 2 has an empty code, channel 14 is
        // fake, and the string 'False' counts as not fake.
        Assert.Equal(new[] { 0, 12 }, Enumerable.Range(0, 24).Where(i => para[i] == 0));
    }

    [Fact]
    public void TrayJson_WithoutStatusCode_LeavesTheOutputsAndLogsTheError()
    {
        // The outputs are seeded so the test can prove that nothing is overwritten when statusCode
        // is missing.
        string pc = "keep", pn = "", lot = "";
        string[] ids = { "OLD" }, bat = null, login = null, types = null;
        byte[] para = null;
        Wcs.AnalysisTrayInfo(JObject.Parse("{statusMessage:'no code', containers:[]}"), Slot(1), ref pc, ref pn, ref lot, ref ids, ref bat, ref para, ref login, ref types);
        Assert.Equal("keep", pc);
        Assert.Equal(new[] { "OLD" }, ids);
        Assert.Null(para);
        // The parser logs the null-reference message instead of throwing.
        Assert.True(Logged("Object reference not set to an instance of an object"));
    }

    [Fact]
    public void LockFlags_ReachTheWcs_AnOutLockRefusesTrayOut_AnInvalidFlagIsRefused()
    {
        Device d = Slot(2);
        Reseat(2);
        KeepWorkInfo(d, () =>
        {
            try
            {
                // Lock flag 2 is logged as an out-lock. While it holds, the take-out below is
                // refused, the tray stays on the floor record and the flag stays false.
                Wcs.LockDevice(d.ResourceId, 2, "维修");
                Assert.Equal(2, WcsStandIn.GetFloor(10102).LockStatus);
                Assert.True(Logged("[WCS]:出入库锁定[001-001-002]完成=>出库锁定"));
                d.WorkInfo.TrayCode = new[] { "TP10102" };
                d.WorkInfo.SendTrayOutFlag = false;
                Assert.False(SystemCls.TrayOutDoEvent(d.RemoteNumberString));
                Assert.False(d.WorkInfo.SendTrayOutFlag);
                Assert.Equal("TP10102", WcsStandIn.GetFloor(10102).TrayCode);
                // Flag 4 is rejected as invalid and the earlier lock 2 stays in force.
                Wcs.LockDevice(d.ResourceId, 4, "");
                Assert.True(Logged("[WCS]:出入库锁定[001-001-002]失败:锁定状态[4]无效"));
                Assert.Equal(2, WcsStandIn.GetFloor(10102).LockStatus);
            }
            finally { Wcs.LockDevice(d.ResourceId, 0, ""); }
            // This runs after the finally block has cleared the lock with flag 0 and before
            // KeepWorkInfo restores the work info.
            Assert.Equal(0, WcsStandIn.GetFloor(10102).LockStatus);
            Assert.True(Logged("[WCS]:出入库锁定[001-001-002]完成=>解除锁定"));
        });
    }
}
