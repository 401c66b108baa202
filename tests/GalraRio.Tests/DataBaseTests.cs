/*
 * Checks three things: how CommWithDataBase turns a tray reply into per-cell outputs and database
 * rows, how its connection probe reports a lost server, and how DataBasePara seeds and reads its
 * settings. The constructor starts StandIns and, once per process, installs a DataBasePara as the
 * static settings. Update passes the instance fields by ref to UpdateTrayInfo. Tray and Cell build
 * its JSON in the loose form JObject.Parse accepts, with unquoted names and single quotes. Scalar
 * returns null when no row matched, which is how the tests show a cell was not saved.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalraRio;
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// Talks to the SQL Server stand-in on 127.0.0.1:14330, where the seeded database settings point.
/// </summary>
public class DataBaseTests
{
    /// <summary>
    /// These fields receive the outputs of UpdateTrayInfo. xUnit makes a new instance for each
    /// test, so every test starts from these values.
    /// </summary>
    private string mFlow = "", mLot = "";
    private string[] mTrays = null, mCodes = null, mLogin = null, mTypes = null;
    private byte[] mPara = null;

    public DataBaseTests()
    {
        StandIns.Start();
        // DataBasePara is static and shared by every test in the process, so it is set only while
        // it is still null.
        if (CommWithDataBase.DataBasePara == null)
        {
            DataBasePara para = new DataBasePara();
            para.InitPara();
            CommWithDataBase.DataBasePara = para;
        }
    }

    private void Update(string json, Device slot)
    {
        CommWithDataBase.UpdateTrayInfo(JObject.Parse(json), slot, ref mFlow, ref mLot, ref mTrays, ref mCodes, ref mPara, ref mLogin, ref mTypes);
    }

    private static string Tray(int tier, string code, string materials)
    {
        return "{tier:" + tier + ",containerCode:'" + code + "',containerType:'HC24',processName:'化成',materials:[" + materials + "]}";
    }

    private static string Cell(int channel, string code, bool fake)
    {
        // bool.ToString gives "True" or "False", which must be lowered to be JSON literals.
        return "{channel:" + channel + ",skuCode:'" + code + "',skuCategory:'LOT-A',isFake:" + fake.ToString().ToLower() + "}";
    }

    private static object Scalar(string sql)
    {
        return CommWithDataBase.DataBasePara.SQLServerEngine.ExecuteScalar(sql);
    }

    [Fact]
    public void ProbeKeepsConnectedAndTrayReplySavesCellsAndReadsBackLoginTime()
    {
        if (SystemCls.AllDevice.Length == 0) SystemCls.Init();
        CommWithDataBase.Init();
        Assert.True(SpinWait.SpinUntil(() => CommWithDataBase.Connected, 20000));

        Device slot = SystemCls.AllDevice[0];
        // Channel 3 of tier 1 lands at index 2 of the codes. It is saved with battery position 3
        // and with the slot's list number as device address.
        Update("{statusCode:0,containers:[" + Tray(1, "SQL-T1", Cell(3, "SQL-C3", false)) + "]}", slot);
        Assert.Equal("化成", mFlow);
        Assert.Equal("LOT-A", mLot);
        Assert.Equal("SQL-T1", mTrays[0]);
        Assert.Equal("SQL-C3", mCodes[2]);
        Assert.True(DateTime.TryParse(mLogin[0], out DateTime login) && (DateTime.Now - login).TotalMinutes < 5);
        Assert.Equal(3, Convert.ToInt32(Scalar("select batterypos from BatInfoN_BackUp where BatCode = 'SQL-C3'")));
        Assert.Equal(slot.ListNumber, Scalar("select devaddr from BatInfoN where BatCode = 'SQL-C3'"));

        SQLServerEngine engine = CommWithDataBase.DataBasePara.SQLServerEngine;
        // An engine pointed at a port where nothing answers makes the probe drop Connected and log
        // a line starting with the failure text. The working engine is put back in finally so
        // later tests can still reach the database.
        CommWithDataBase.DataBasePara.SQLServerEngine = new SQLServerEngine("127.0.0.1,1", "x", "x", "x");
        try
        {
            Assert.True(SpinWait.SpinUntil(() => !CommWithDataBase.Connected && CommWithDataBase.RealtimeInfoList.ToArray().Any(l => l.StartsWith("数据库连接失败[")), 30000));
        }
        finally
        {
            CommWithDataBase.DataBasePara.SQLServerEngine = engine;
        }
    }

    [Fact]
    public void TierAndChannelGiveTheCellIndex_FakeCellsStayEmptyAndUnsaved()
    {
        // Two trays share 24 channels, 12 each, so the index is (tier - 1) * 12 + channel - 1.
        // Tier 2 channel 3 gives 14, channel 4 gives 15, and tier 1 channel 1 gives 0.
        Device slot = new Device(new DeviceType { Name = "HC24x2", ChannelCount = 24, TrayCount = 2 }, new TraySpec("HC24x2", 24, 24, "", ""));
        mLot = "KEEP";
        Update("{statusCode:0,containers:[" + Tray(2, "IDX-T2", Cell(3, "IDX-C15", false) + "," + Cell(4, "IDX-F16", true)) + "," + Tray(1, "IDX-T1", Cell(1, "IDX-C1", false)) + "]}", slot);
        // Trays are ordered by tier even though tier 2 comes first in the reply.
        Assert.Equal(new[] { "IDX-T1", "IDX-T2" }, mTrays);
        Assert.Equal("IDX-C15", mCodes[14]);
        Assert.Equal("IDX-F16", mCodes[15]);
        // Only the two real cells have a zero byte; the fake cell and every empty position are
        // nonzero. The fake cell's code is kept but not saved.
        Assert.Equal(new[] { 0, 14 }, Enumerable.Range(0, 24).Where(i => mPara[i] == 0));
        // A lot already held is kept rather than replaced by the cells' skuCategory.
        Assert.Equal("KEEP", mLot);
        Assert.Null(Scalar("select batcode from BatInfoN where BatCode = 'IDX-F16'"));
        Assert.NotNull(mLogin[0]);
        Assert.NotNull(mLogin[1]);
    }

    [Fact]
    public void NonZeroStatusCodeLeavesEveryOutputAsItWas()
    {
        mTrays = new[] { "OLD" };
        mCodes = new string[24];
        mPara = new byte[24];
        // The original references are kept so that Assert.Same can show a non-zero statusCode
        // assigns no new arrays.
        string[] trays = mTrays, codes = mCodes;
        byte[] para = mPara;
        Update("{statusCode:1,containers:[" + Tray(1, "ERR-T1", Cell(1, "ERR-C1", false)) + "]}", new Device(new DeviceType { ChannelCount = 24 }, new TraySpec("HC24", 24, 24, "", "")));
        Assert.Same(trays, mTrays);
        Assert.Same(codes, mCodes);
        Assert.Same(para, mPara);
        Assert.Equal("", mFlow);
        Assert.Null(Scalar("select batcode from BatInfoN where BatCode = 'ERR-C1'"));
    }

    [Fact]
    public void BadTierSavesNothingAndEmptyReplyIsLoggedToTheDatabaseLog()
    {
        Device slot = new Device(new DeviceType { ChannelCount = 24 }, new TraySpec("HC24", 24, 24, "", "")) { ListNumber = "9-9-9" };
        // The second tray's tier is not a number, and because of it not even the valid first
        // tray's cell is saved.
        Update("{statusCode:0,containers:[" + Tray(1, "BAD-T1", Cell(1, "BAD-C1", false)) + ",{tier:'x',containerCode:'BAD-T2',containerType:'',processName:'',materials:[]}]}", slot);
        Assert.Null(Scalar("select batcode from BatInfoN where BatCode = 'BAD-C1'"));

        Update("{statusCode:0,containers:[]}", slot);
        // An empty container list is logged in two places: to RealtimeInfoList, followed by ";",
        // and to the day's file under log\database.
        string line = "[DataBase]:读取库位[9-9-9]组盘信息:返回值中无托盘信息";
        Assert.Contains(CommWithDataBase.RealtimeInfoList.ToArray(), l => l.StartsWith(line + ";"));
        string log = System.Windows.Forms.Application.StartupPath + "\\log\\database\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        Assert.Contains(line, File.ReadAllText(log));
    }

    [Fact]
    public void SettingsAreSeededWhenMissingAndReadBack()
    {
        if (File.Exists(SystemCls.Setting_DataBase_File)) File.Delete(SystemCls.Setting_DataBase_File);
        DataBasePara para = new DataBasePara();
        para.InitPara();
        Assert.Equal("127.0.0.1,14330", para.Server);
        Assert.Equal(1, para.SqlMode);
        Assert.True(para.SQLServerEngine.ConnectTest());

        try
        {
            // The cast makes 0 pick the (string, object) constructor; a bare literal 0 converts to
            // DbType and would pick the (string, DbType) overload. Writing the row directly shows
            // that InitPara reads an existing file instead of reseeding it.
            new SQLiteEngine(SystemCls.Setting_DataBase_File, SystemCls.SqlitePWD).ExecuteNoQuery("update Tb_DataBaseInfo set SqlMode = @m, Server = @s",
                new SqliteParameter("@m", (object)0), new SqliteParameter("@s", "127.0.0.1,1"));
            DataBasePara read = new DataBasePara();
            read.InitPara();
            Assert.Equal(0, read.SqlMode);
            Assert.Equal("127.0.0.1,1", read.Server);
        }
        finally
        {
            File.Delete(SystemCls.Setting_DataBase_File);
        }
    }
}
