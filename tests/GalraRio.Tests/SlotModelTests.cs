/*
 * Tests cover the slot list and settings loaded by SystemCls.Init, and Remote.StartWork writing
 * the .wi file and chart database and queuing one order. They also cover end-time and per-channel
 * clear writes. The constructor points the setting, work-info and history paths at a fresh temp
 * root. Dispose restores those paths along with the saved slot list and specs, so each test's Init
 * starts from an empty folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using GalraRio;
using LA_02_00_DataAccessLib;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using Xunit;


/// <summary>
/// 库位模型：设置与库位列表的建立/读回，开始工作(.wi、曲线文件、A0)，结束时间
/// </summary>
public class SlotModelTests : IDisposable
{
    private readonly string mRoot = Path.Combine(Path.GetTempPath(), "slotmodel_" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the real paths before they
    /// are redirected.
    /// </summary>
    private readonly string[] mSaved = { SystemCls.SettingDirectory, SystemCls.Setting_Device_File, Device.WorkInfoDirectory, Device.HistoryDirectory };
    private readonly Device[] mSavedDevices = SystemCls.AllDevice;
    private readonly List<TraySpec> mSavedSpecs = SystemCls.AllDeviceSpecList;

    public SlotModelTests()
    {
        SystemCls.SettingDirectory = mRoot + "\\Setting";
        SystemCls.Setting_Device_File = SystemCls.SettingDirectory + "\\SettingDevice.set";
        Device.WorkInfoDirectory = mRoot + "\\WorkInfo";
        Device.HistoryDirectory = mRoot + "\\History";
    }

    public void Dispose()
    {
        SystemCls.SettingDirectory = mSaved[0]; SystemCls.Setting_Device_File = mSaved[1];
        Device.WorkInfoDirectory = mSaved[2]; Device.HistoryDirectory = mSaved[3];
        SystemCls.AllDevice = mSavedDevices; SystemCls.AllDeviceSpecList = mSavedSpecs;
        // A failed delete is swallowed so cleanup doesn't fail the test.
        try { Directory.Delete(mRoot, true); } catch (IOException) { }
    }

    private static SQLiteEngine Db(string file) => new SQLiteEngine(file, SystemCls.SqlitePWD);

    /// <summary>开始一个工作(如Remote下发流程时)，返回工作的库位</summary>
    private Device StartedSlot()
    {
        // Index 1 of the default list is 001-001-002 with remote number 2-1, hence the 2-1.wi file
        // read later.
        SystemCls.Init();
        Device d = SystemCls.AllDevice[1];
        d.WorkInfo.TrayCode = new[] { "T-01" };
        d.WorkInfo.BatCode = Enumerable.Range(1, 24).Select(i => "C" + i).ToArray();
        // Only index 4 gets parameter 1, which the .wi shows on the row for cell C5.
        d.WorkInfo.BatPara = Enumerable.Range(0, 24).Select(i => (byte)(i == 4 ? 1 : 0)).ToArray();
        d.WorkInfo.LoginTime = new[] { DateTime.Now.ToString() };
        // The quote in LOT'1 checks that a lot containing an apostrophe is stored and read back
        // unchanged.
        d.WorkInfo.ProcessName = "化成"; d.WorkInfo.LotNo = "LOT'1"; d.WorkInfo.FlowName = "F1";
        d.WorkInfo.FlowInfo = new FlowParaCls.FlowInfoCls { FlowName = "F1" };
        d.WorkInfo.ChartDataPath = mRoot + "\\ChartData\\" + d.ListNumber + ".cht";
        // Cleared so that the only queued order comes from StartWork.
        d.OrderList.Clear();
        Assert.True(Remote.StartWork(d));
        return d;
    }

    [Fact]
    public void InitSeedsDefaultSlotListIntoEmptyFolderAndReadsChangesBack()
    {
        SystemCls.Init();
        Assert.Equal(new[] { "001-001-001", "001-001-002", "001-002-001", "001-002-002" }, SystemCls.AllDevice.Select(o => o.ListNumber));
        Assert.Equal(new[] { 19001, 19002, 19003, 19004 }, SystemCls.AllDevice.Select(o => o.Port));
        Device d = SystemCls.AllDevice[2];
        Assert.True(d.Visible && d.ConnectType == "TCP" && d.IP.ToString() == "127.0.0.1" && d.RemoteNumberString == "3-1");
        Assert.Equal(24, d.Channels.Length);
        Assert.Equal(4, d.DeviceStates.BoardTemperatureValue.Length);
        Assert.Same(SystemCls.AllDeviceSpecList.Single(o => o.mName == "HC24"), d.DeviceSpec);
        Assert.Equal("127.0.0.1:19092", SystemCls.CommonProducer.BootstrapServers);
        Assert.Equal(1, d.WorkInfo.Manual_Auto);
        // Edits go straight into SQLite, and the second Init must read them back rather than
        // reseed defaults.
        Db(Device.WorkInfoDirectory + "\\3-1.wi").ExecuteNoQuery("update workinfo set man_auto=0");

        // batpara '0|1' must surface as ChannelDisenableState[1] == "1".
        Db(SystemCls.Setting_Device_File).ExecuteNoQuery("update " + Device.Tb_DeviceInfo.TableName + " set port=19100, visible=0, batpara='0|1' where indexnumber=3");
        Db(SystemCls.Setting_Device_File).ExecuteNoQuery("update Tb_SystemPara set paravalue='120' where paraname='Kafka_Topic_PPM_Time'");
        SystemCls.Init();
        d = SystemCls.AllDevice[2];
        Assert.Equal(4, SystemCls.AllDevice.Length);
        Assert.True(d.Port == 19100 && !d.Visible && d.ChannelDisenableState[1] == "1" && d.WorkInfo.Manual_Auto == 0);
        Assert.Equal(120, SystemCls.CommonProducer.Topic_PPM_Time);
    }

    [Fact]
    public void StartWorkWritesWiAndChartDatabaseAndQueuesFlowDownload()
    {
        Device d = StartedSlot();
        DataTable wi = Db(Device.WorkInfoDirectory + "\\2-1.wi").ExecuteDataTable("select * from workinfo order by controltype, mindex");
        // One slot row plus 24 channel rows. Sorted by controltype then mindex, row N for N ≥ 1 is
        // cell N, e.g. row 5 holds C5 and its parameter 1.
        Assert.Equal(25, wi.Rows.Count);
        Assert.Equal("1|T-01", wi.Rows[0]["traycode"]);
        Assert.Equal("LOT'1", wi.Rows[0]["lotno"]);
        Assert.Equal("1|C5", wi.Rows[5]["batcode"]);
        Assert.Equal("1", wi.Rows[5]["batpara"]);
        Assert.Equal(d.WorkInfo.ChartDataPath, wi.Rows[24]["chartdatapath"]);
        Assert.Equal("1|T-01", Db(Device.WorkInfoDirectory + "\\2-1.wi").ExecuteScalar("select traycode from workinfo_remote"));

        SQLiteEngine chart = Db(d.WorkInfo.ChartDataPath);
        DataTable info = chart.ExecuteDataTable("select * from workinfo");
        Assert.Equal("001-001-002", info.Rows[0]["DeviceListNumber"]);
        // Same count-prefixed, colon-joined format that Chart writes in the upload tests.
        Assert.Equal("24|" + string.Join(":", d.WorkInfo.BatCode), info.Rows[0]["batcode"]);
        Assert.Equal("F1", FlowParaCls.StringToFlowinfo(info.Rows[0]["flowinfo"].ToString()).FlowName);
        // Querying the highest-numbered table of each kind checks that every table was created.
        Assert.NotNull(chart.ExecuteDataTable(new[] { "select * from chartdata24", "select * from featuredata25", "select * from boardtemperaturedata4",
            "select * from environmenttemperaturedata2", "select * from airpressuredata" }));

        // Single proves exactly one order was queued. Its content starts with an Int16 of 2, and
        // the test also fixes the bytes at offsets 5 and 6.
        object[] a0 = d.OrderList.Single();
        byte[] content = (byte[])a0[1];
        Assert.Equal(0xA0, a0[0]);
        Assert.Equal(2, BitConverter.ToInt16(content, 0));
        Assert.Equal(0, content[2 + 4]);
        Assert.Equal(1, content[2 + 3]);
        Assert.True(d.Channels.All(o => o.WorkInfo.Working && o.WorkInfo.ChartDataPath == d.WorkInfo.ChartDataPath));
    }

    [Fact]
    public void StartWorkWithoutChartPathFailsAndQueuesNothing()
    {
        SystemCls.Init();
        Device d = SystemCls.AllDevice[0];
        d.WorkInfo.FlowInfo = new FlowParaCls.FlowInfoCls();
        d.OrderList.Clear();
        // Without a chart path, StartWork returns false before queuing anything.
        Assert.False(d.StartWork());
        Assert.Empty(d.OrderList);
    }

    [Fact]
    public void EndTimeGoesToOneChannelThenToTheSlotAndOpenChannels()
    {
        Device d = StartedSlot();
        string wi = Device.WorkInfoDirectory + "\\2-1.wi";
        // The channel-3 time goes first, then a slot-wide time. The second call updates the slot
        // row and every channel except 3, which keeps 10:00.
        WorkInfoDAO.WriteEndTime(d, "2024-01-01 10:00:00", 3);
        WorkInfoDAO.WriteEndTime(d, "2024-01-01 11:00:00");
        DataTable endTimes = Db(wi).ExecuteDataTable("select controltype, mindex, endtime from workinfo order by controltype, mindex");
        Assert.Equal("2024-01-01 11:00:00", endTimes.Rows[0]["endtime"]);
        Assert.Equal("2024-01-01 10:00:00", endTimes.Rows[3]["endtime"]);
        Assert.All(endTimes.Rows.Cast<DataRow>().Where(r => Convert.ToInt32(r["mindex"]) != 3), r => Assert.Equal("2024-01-01 11:00:00", r["endtime"]));

        // Clearing channel 4 empties only its lot, while channel 5 still reads LOT'1.
        d.ClearDeviceInfo(4);
        Assert.Equal("", Db(wi).ExecuteScalar("select lotno from workinfo where controltype=1 and mindex=4"));
        Assert.Equal("LOT'1", Db(wi).ExecuteScalar("select lotno from workinfo where controltype=1 and mindex=5"));
    }
}
