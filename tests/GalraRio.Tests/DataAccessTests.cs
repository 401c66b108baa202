/*
 * Exercises the settings classes and file helpers of the data access library. The first test seeds
 * WCSPara and MESPara, saves changed values and reads them back through fresh instances, so it
 * works on the shared file at WCSPara.Setting_System_File. The other two tests work in a private
 * directory from NewDir. SQLiteEngine reports a failure through its return value rather than by
 * throwing, except when it opens the file without a password.
 */
using System;
using System.IO;
using GalraRio;
using LA_02_00_DataAccessLib;
using Xunit;

public class DataAccessTests
{
    /// <summary>
    /// Each call makes a fresh directory, which keeps parallel tests apart; the directory is left
    /// behind after the test.
    /// </summary>
    private static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "galrario-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void WcsAndMesSettingsAreSeededSavedAndReadBack()
    {
        // Removing the file makes InitPara create and seed it, which the TableExist check and the
        // default MES URL below confirm.
        if (File.Exists(WCSPara.Setting_System_File)) File.Delete(WCSPara.Setting_System_File);
        WCSPara wcs = new WCSPara();
        wcs.InitPara();
        MESPara mes = new MESPara();
        mes.InitPara();
        Assert.True(new SQLiteEngine(WCSPara.Setting_System_File, WCSPara.SqlitePWD).TableExist("Tb_WCSInfo"));
        Assert.Equal("http://mes-server.example:50000/", mes.HttpURL);

        // Only the clone is changed and saved. wcs staying false shows that DeepClone copies, and
        // the reload shows that SavePara wrote the clone's values.
        WCSPara copy = wcs.DeepClone();
        copy.HttpURL = StandIns.WcsUrl;
        copy.IsControl = true;
        Assert.False(wcs.IsControl);
        Assert.True(copy.SavePara());
        mes.Site = "3001";
        mes.DeviceType = "化成";
        Assert.True(mes.SavePara());

        WCSPara wcs2 = new WCSPara();
        wcs2.InitPara();
        MESPara mes2 = new MESPara();
        mes2.InitPara();
        Assert.True(wcs2.IsControl);
        Assert.Equal(copy.HttpURL, wcs2.HttpURL);
        Assert.Equal("3001", mes2.Site);
        Assert.Equal("化成", mes2.DeviceType);
    }

    [Fact]
    public void SQLiteEngine_ErrorsAndPassword()
    {
        string file = Path.Combine(NewDir(), "a.db");
        SQLiteEngine db = new SQLiteEngine(file, "pw1");
        Assert.Equal("ok", db.ExecuteNoQuery("create table t (a INTEGER)"));
        Assert.NotEqual("ok", db.ExecuteNoQuery("insert into nosuchtable values(1)"));
        // The good insert is not kept when the batch fails, so the count stays 0. count(*) comes
        // back as a long, hence 0L.
        Assert.NotEqual("ok", db.ExecuteNoQuery(new[] { "insert into t values(1)", "bad sql" }));
        Assert.Equal(0L, db.ExecuteScalar("select count(*) from t"));
        Assert.Null(db.ExecuteDataTable("select * from nosuchtable"));
        DataTableAssert(db.ExecuteDataTable(new[] { "select * from t", "select * from nosuchtable" }, true));
        Assert.Null(db.ExecuteDataTable(new[] { "select * from t", "select * from nosuchtable" }));
        Assert.Null(new SQLiteEngine(file, "wrong").ExecuteDataTable("select * from t"));
        Assert.Throws<Mono.Data.Sqlite.SqliteException>(() => new SQLiteEngine(file).TableExist("t"));
        // Once the file is deleted, the same engine creates a new database on its next call.
        File.Delete(file);
        Assert.Equal("ok", db.ExecuteNoQuery("create table t (a INTEGER)"));
    }

    private static void DataTableAssert(System.Data.DataTable[] tables)
    {
        Assert.NotNull(tables[0]);
        Assert.Null(tables[1]);
    }

    [Fact]
    public void FileHelp_IniFile()
    {
        string ini = Path.Combine(NewDir(), "set", "setting.ini");
        Assert.Equal("", FileHelp.ReadIniFile("Dispatch", "DebugPrint", ini));
        FileHelp.WriteIniFile("Dispatch", "DebugPrint", "True", ini);
        FileHelp.WriteIniFile("Other", "DebugPrint", "False", ini);
        FileHelp.WriteIniFile("Dispatch", "DebugPrint", "False", ini);
        Assert.Equal("False", FileHelp.ReadIniFile("Dispatch", "DebugPrint", ini));
        Assert.Equal("", FileHelp.ReadIniFile("Dispatch", "Missing", ini));
    }
}
