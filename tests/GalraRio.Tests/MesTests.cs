/*
 * Drives CommWithMES through the running program and checks its results, log files and log table;
 * the parser tests need no program. WriteCsv writes four rows, two for step 1 and two for step 2,
 * and Parameters turns a parser result into a name-to-value map. Mes starts the program through
 * StandIns and returns its static CommWithMES, so all MES tests share one instance and its
 * settings. Trays named T… are known to MesStandIn and trays named X… are not. Logging runs on
 * other threads, so the log helpers count lines before a call and then poll for new ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CATL.MES.CellTest;
using GalraRio.PostICResultExService;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using Mono.Data.Sqlite;
using Xunit;

namespace GalraRio.Tests
{
    /// <summary>
    /// MES: the calls of CommWithMES against the MES stand-in, their logs, and the cell result CSV (as Remote.GetCATL_MESDataFlie
    /// writes it) parsed into the MES parameters CommWithMES posts.
    /// </summary>
    public class MesTests
    {
        /// <summary>
        /// Base time of the STIME column; the rows sit 0, 30, 40 and 60 minutes after it.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 10, 0, 0);

        /// <summary>Writes a result CSV: step 1 charges (CC), step 2 discharges (DC); returns its path.</summary>
        private static string WriteCsv(string dir)
        {
            Directory.CreateDirectory(dir);
            string csv = Path.Combine(dir, "1-1-1_1-1_T0001_T0001-01_1_20240101100000_20240101110000.csv");
            // Builds one row in header order: cell, status, cycle 1, step, current 500, voltage,
            // capacity with one decimal, energy, T0 plus minutes, DTIME 1, temperature, and vacuum
            // -80. The time is formatted by DateTime.ToString in the current culture.
            Func<string, int, double, double, double, int, double, string> row = (st, step, v, cap, e, min, temp) =>
                "T0001-01," + st + ",1," + step + ",500," + v + "," + cap.ToString("0.0") + "," + e + "," + T0.AddMinutes(min) + ",1," + temp + ",-80";
            File.WriteAllLines(csv, new[]
            {
                "CELLNO,STATUS,CYCLICTIME,STEP,CURRENT,VOLTAGE,CAPACITY,ENERGY,STIME,DTIME,TEMP,VACUUM",
                row("CC", 1, 3300, 10.0, 33, 0, 25.5), row("CC", 1, 4100, 20.5, 80, 30, 31.2),
                row("DC", 2, 3900, 5.0, 19, 40, 28.0), row("DC", 2, 3600, 12.5, 45, 60, 27.0),
            });
            return csv;
        }

        private static Dictionary<string, object> Parameters(object result)
        {
            // CommWithMES names each MES parameter by the property name without "_"
            return result.GetType().GetProperties().ToDictionary(p => p.Name.Replace("_", ""), p => p.GetValue(result, null));
        }

        [Fact]
        public void ParseICLogFile_TurnsResultCsvIntoParameters_AndBacksItUp()
        {
            string dir = Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N"));
            string csv = WriteCsv(dir), bak = Path.Combine(dir, "bak", "T0001-01_bak.csv"), info = null, type = null;
            Directory.CreateDirectory(Path.GetDirectoryName(bak));
            ICellTestDataInterface parser = new CellTestData();

            // The parser fills info and type through the refs, and type comes back as "CSV".
            Dictionary<string, object> p = Parameters(parser.ParseICLogFile(csv, bak, ref info, ref type));

            Assert.Equal("T0001-01", p["CELLNO"]);
            // From the rows, 20.5 is the last step-1 capacity, 3600 the last voltage and 31.2 the
            // highest temperature. 2 is the number of steps, and 60 the minutes from the first row
            // to the last.
            Assert.Equal(20.5, (double)p["ICCAPACITY"]);
            Assert.Equal(3600.0, (double)p["ICENDVOLTAGE"]);
            Assert.Equal(31.2, (double)p["ICMAXTEMP"]);
            Assert.Equal(2, (int)p["ICSTEPCOUNT"]);
            Assert.Equal(60.0, (double)p["ICTIME"]);
            Assert.Equal("CSV", type);
            // The backup path receives the same text as the source file.
            Assert.Equal(File.ReadAllText(csv), File.ReadAllText(bak));
        }

        [Fact]
        public void ParseDGLogFile_GradesOnlyTheProcessStep()
        {
            string csv = WriteCsv(Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N"))), info = null, type = null;

            // Step 2 is passed as the process step, so only its two rows count. Capacity 12.5 and
            // energy 45 come from the last row, the voltage runs from 3900 to 3600, and 40 to 60
            // minutes gives 20.
            Dictionary<string, object> p = Parameters(new CellTestData().ParseDGLogFile(csv, csv + ".bak", 2, ref info, ref type));

            Assert.Equal(12.5, (double)p["DGCAPACITY"]);
            Assert.Equal(45.0, (double)p["DGENERGY"]);
            Assert.Equal(3900.0, (double)p["DGSTARTVOLTAGE"]);
            Assert.Equal(3600.0, (double)p["DGENDVOLTAGE"]);
            Assert.Equal(20.0, (double)p["DGTIME"]);
        }

        [Fact]
        public void ParseAGLogFile_StepNotInFile_ReturnsNullWithReason()
        {
            string csv = WriteCsv(Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N"))), info = null, type = null;

            // Step 5 has no rows, so there is no result, and info names the step.
            Assert.Null(new CellTestData().ParseAGLogFile(csv, csv + ".bak", 5, ref info, ref type));
            Assert.Contains("5", info);
        }

        #region MES calls
        /// <summary>
        /// A process name and its operation, used together by the calls below.
        /// </summary>
        private const string Proc = "化成复测", Op = "FORMATION_RETEST";

        private static CommWithMES Mes()
        {
            StandIns.StartProgram();
            return MESCommunication.mCommWithMes;
        }

        private static void Fails<T>(ResultMsg<T> r, string message)
        {
            // A null message matches a result whose Message is null.
            Assert.False(r.IsSuccess);
            Assert.Equal(message, r.Message);
        }

        private static string LogFile(string func)
        {
            // Each function writes one file per day, named by the date in brackets, in its own
            // folder under the MES log directory.
            return FileHelp.LocalPath(CommWithMES.Log_MESLog_Directory + "\\" + func + "\\[" + DateTime.Now.ToString("yyyy-MM-dd") + "].log");
        }

        private static string[] ReadLog(string func)
        {
            if (!File.Exists(LogFile(func))) return new string[0];
            return StandIns.ReadShared(LogFile(func)).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private static int LineCount(string func)
        {
            return ReadLog(func).Length;
        }

        /// <summary>The lines of a function's log file of today after the first skip, once one of them holds text.</summary>
        private static string[] LogLines(string func, int skip, string text)
        {
            string[] lines = new string[0];
            // Reads every 100 ms for up to 5 s. On timeout the last read is still returned, so the
            // assertion shows what was logged.
            SpinWait.SpinUntil(() =>
            {
                Thread.Sleep(100);
                lines = ReadLog(func).Skip(skip).ToArray();
                return lines.Any(l => l.Contains(text));
            }, 5000);
            return lines;
        }

        private static ResultDataCls Result(string tray, string remote)
        {
            return new ResultDataCls { DeviceListNumber = "MesTests", RemoteNumber = remote, TrayCodes = new[] { tray }, FlowRemotePath = "flow.json" };
        }

        [Fact]
        public void EveryMesCall_AnswersWithTheStandInsData()
        {
            CommWithMES mes = Mes();
            // Failed calls answer with a message made of a code, an underscore and text, and the
            // unknown-tray text is shared by all the tray calls.
            string site = mes.MESParas.Site, tray = "T0085", bad = "X0085", unknown = "1_托盘[X0085]在MES中不存在";
            Directory.CreateDirectory(MesStandIn.ProcessDirectory);
            string file = Path.Combine(MesStandIn.ProcessDirectory, Op + ".json");
            // An empty JSON file named after the operation lets the process-file calls answer with
            // a path that exists. Their data holds that path before the first $.
            if (!File.Exists(file)) File.WriteAllText(file, "{}");

            ResultMsg<string[]> cells = mes.MES_GetCellListByTrayId(site, tray, "85");
            Assert.True(cells.IsSuccess);
            // 24 cells, the tray code plus -01 to -24.
            Assert.Equal(Enumerable.Range(1, 24).Select(i => tray + "-" + i.ToString("00")), cells.Data);
            Fails(mes.MES_GetCellListByTrayId(site, bad, "85"), unknown);
            ResultMsg<string> hc = mes.MES_GetProcessFilePathByTrayId_HC(site, Proc, "#", "85", tray);
            Assert.True(hc.IsSuccess);
            Assert.Equal(file, hc.Data.Split('$')[0]);
            Fails(mes.MES_GetProcessFilePathByTrayId_HC(site, Proc, "#", "85", bad), unknown);
            ResultMsg<string[]> fr = mes.MES_GetProcessFilePathByTrayId_FR(site, Proc, "#", "85", tray);
            Assert.True(fr.IsSuccess);
            // FR answers the path and the current step, which is "1" until the tray is completed.
            Assert.Equal(new[] { file, "1" }, new[] { fr.Data[0].Split('$')[0], fr.Data[1] });
            Fails(mes.MES_GetProcessFilePathByTrayId_FR(site, Proc, "#", "85", bad), unknown);

            Assert.All(cells.Data, c => Assert.True(mes.MES_Start(site, new[] { c }, Proc, "#", "85").IsSuccess));
            ResultMsg<string> start = mes.MES_Start(site, new[] { bad + "-01" }, Proc, "#", "85");
            Assert.False(start.IsSuccess);
            Assert.Contains("SFC[X0085-01]在站点[" + site + "]不存在", start.Message);
            // The step from FR is put in CacheDic before the results are posted.
            LogFactory.DAO.CacheDic.AddOrUpdate("MesTests_ProcessStep", fr.Data[1]);
            string csv = WriteCsv(Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N")));
            for (int i = 0; i < cells.Data.Length; i++)
            {
                // Each cell is posted with its own index and the same CSV.
                ResultMsg<string> post = mes.MES_mipostICResult(Proc, mes.MESParas, cells.Data[i], i, csv, Result(tray, "85-1"));
                Assert.True(post.IsSuccess, post.Message);
            }
            Fails(mes.MES_mipostICResult(Proc, mes.MESParas, bad + "-01", 0, csv, Result(bad, "85-1")), "1_SFC[X0085-01]不存在");
            ResultMsg<int[]> channels = mes.MES_GetChannelStatus(site, "85", "1");
            Assert.True(channels.IsSuccess);
            Assert.Equal(new[] { 1 }, channels.Data);
            Fails(mes.MES_GetChannelStatus(site, "", "1"), "1_资源号为空");
            ResultMsg<string> done = mes.MES_ctiCompleteProcessLotForEach(site, tray, Op, "#", "85");
            Assert.True(done.IsSuccess);
            // Completion reports all 24 cells, and afterwards FR answers step "2".
            Assert.Equal("0_托盘[T0085]完成24个电芯", done.Message);
            Fails(mes.MES_ctiCompleteProcessLotForEach(site, bad, Op, "#", "85"), unknown);
            Assert.Equal("2", mes.MES_GetProcessFilePathByTrayId_FR(site, Proc, "#", "85", tray).Data[1]);

            // OCV and DG charge are answered from CommWithMES's own simulated answers: none for OCV, the DG charge one
            Fails(mes.MES_GetOCVData(site, cells.Data, "OCV1", "#", "85", tray, "85"), null);
            // Assert.Same shows that the very object held in SimulateDGChargeResponse comes back.
            Assert.Same(mes.SimulateDGChargeResponse, mes.MES_GetDGCharge(site, "3.3", cells.Data[0], 1f));
        }

        [Fact]
        public void MesCalls_LandInTheirLogFilesAndLogTable()
        {
            CommWithMES mes = Mes();
            string site = mes.MESParas.Site;
            // Line counts are taken before the calls, so only lines written by this test are
            // checked.
            int listed = LineCount("getCellListByTrayId"), started = LineCount("start");
            mes.MES_GetCellListByTrayId(site, "T0086", "86");
            mes.MES_GetCellListByTrayId(site, "X0086", "86");
            mes.MES_Start(site, new[] { "T0086-02", "T0086-03" }, Proc, "#", "86");

            string[] lines = LogLines("getCellListByTrayId", listed, "[message：]托盘[X0086]在MES中不存在");
            // Logged values are indented by four spaces and tagged with a full-width colon.
            Assert.Contains("    [sfcList24：]T0086-24", lines);
            Assert.Contains("    [message：]托盘[X0086]在MES中不存在", lines);
            Assert.Contains(LogLines("start", started, "T0086-02"), l => l.StartsWith("[返回参数：]StartSfcResponse") && l.Contains("SFCBO:" + site + ",T0086-02"));
            // Each key is the log type, a space and the tray id, or the cell id for calls logged
            // without a tray.
            string[] expected = { "getCellListByTrayId_Send T0086", "getCellListByTrayId_Receive T0086", "getCellListByTrayId_Send X0086",
                "getCellListByTrayId_Receive X0086", "getCellListByTrayId_ReceiveError X0086", "start_Send T0086-02", "start_Receive T0086-02", "start_Send T0086-03", "start_Receive T0086-03" };
            // nullif turns an empty trayid into null so that ifnull falls back to cellid.
            string sql = "select logtype || ' ' || ifnull(nullif(trayid, ''), cellid) as k, message from " + CommWithMES.Tb_MesLogInfo.TableName
                + " where trayid in ('T0086', 'X0086') or cellid in ('T0086-02', 'T0086-03')";
            System.Data.DataRow[] rows = new System.Data.DataRow[0];
            // 日志线程每50ms写一批：隔一段时间再读，直到各批都已写入
            for (int i = 0; i < 60 && !expected.All(e => rows.Any(r => (string)r["k"] == e)); i++)
            {
                Thread.Sleep(500);
                rows = CommWithMES.SQLiteEngine.ExecuteDataTable(sql).Rows.Cast<System.Data.DataRow>().ToArray();
            }
            // Every expected key must be among the rows, and other rows may be there too.
            Assert.Subset(new HashSet<string>(rows.Select(r => (string)r["k"])), new HashSet<string>(expected));
            Assert.Contains(rows, r => (string)r["k"] == "getCellListByTrayId_ReceiveError X0086" && (string)r["message"] == "托盘[X0086]在MES中不存在");
            Assert.Contains(rows, r => (string)r["k"] == "getCellListByTrayId_Receive T0086" && r["message"].ToString().Contains("T0086-24"));
        }

        [Fact]
        public void MesCall_HostNotAnswering_TriedThreeTimes()
        {
            CommWithMES mes = Mes();
            // Port 0 lets the system pick a free port. The listener accepts and at once closes
            // every connection, counting each attempt.
            TcpListener host = new TcpListener(IPAddress.Loopback, 0);
            host.Start();
            int tries = 0;
            // The thread leaves its loop when Stop makes AcceptTcpClient throw.
            new Thread(() => { try { while (true) using (host.AcceptTcpClient()) Interlocked.Increment(ref tries); } catch (Exception) { } }) { IsBackground = true }.Start();
            string url = mes.MESParas.HttpURL;
            // The shared settings point at the listener until finally puts the URL back.
            mes.MESParas.HttpURL = "http://127.0.0.1:" + ((IPEndPoint)host.LocalEndpoint).Port + "/";
            try
            {
                ResultMsg<string[]> r = mes.MES_GetCellListByTrayId(mes.MESParas.Site, "T0088", "88");
                Assert.False(r.IsSuccess);
                Assert.False(string.IsNullOrEmpty(r.Message));
            }
            finally
            {
                mes.MESParas.HttpURL = url;
                host.Stop();
            }
            // One call tried the host three times before giving up.
            Assert.Equal(3, tries);
        }

        [Fact]
        public void ProcessFile_UnknownProcessName_FailsBeforeAsking()
        {
            CommWithMES mes = Mes();
            ResultMsg<string> r = mes.MES_GetProcessFilePathByTrayId_HC(mes.MESParas.Site, "未知工序", "#", "88", "T0088");
            // A process name with no MES process entry fails with the configuration message and no
            // data.
            Fails(r, "无法找到[未知工序]对应的MES工序参数,请查看配置文件是否正常！");
            Assert.Null(r.Data);
        }

        [Fact]
        public void DGCharge_SendsTheMeasuredOcv()
        {
            CommWithMES mes = Mes();
            int sent = LineCount("miDGChargeMethod");
            mes.MES_GetDGCharge(mes.MESParas.Site, "3.35", "T0089-01", 1f);
            // The measured OCV string is sent as the number 3.35 in the logged request.
            Assert.Contains(LogLines("miDGChargeMethod", sent, "T0089-01"), l => l.StartsWith("[传入参数：]") && l.Contains("\"ocv\":3.35,"));
        }

        [Fact]
        public void PostResult_ParameterTypedByItsValueType()
        {
            CommWithMES mes = Mes();
            LA_02_10_EnumCls.FlowTypeEnum flowType = FlowParaCls.FlowType;
            // FlowType is static, so it is set to Ic for the post and restored in finally.
            FlowParaCls.FlowType = LA_02_10_EnumCls.FlowTypeEnum.Ic;
            int posted = LineCount("mipostICResult");
            try
            {
                // The cell is started before its result is posted.
                mes.MES_Start(mes.MESParas.Site, new[] { "T0087-01" }, Proc, "#", "87");
                string csv = WriteCsv(Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N")));
                Assert.True(mes.MES_mipostICResult(Proc, mes.MESParas, "T0087-01", 0, csv, Result("T0087", "87-1")).IsSuccess);
            }
            finally
            {
                FlowParaCls.FlowType = flowType;
            }
            // The last logged request for the cell is taken after its tag and parsed back into the
            // request type.
            string sent = LogLines("mipostICResult", posted, "T0087-01").Last(l => l.StartsWith("[传入参数：]") && l.Contains("T0087-01"));
            Dictionary<string, ParameterDataType> types = Newtonsoft.Json.JsonConvert.DeserializeObject<mipostICResultEx>(sent.Substring("[传入参数：]".Length))
                .MiPostICResultExRequest.parametricDataArray.ToDictionary(p => p.name, p => p.dataType);
            // Strings are typed TEXT, and double or int values are typed NUMBER.
            Assert.Equal(ParameterDataType.TEXT, types["CELLNO"]);
            Assert.Equal(ParameterDataType.NUMBER, types["ICCAPACITY"]);
            Assert.Equal(ParameterDataType.NUMBER, types["ICSTEPCOUNT"]);
            Assert.Equal(ParameterDataType.TEXT, types["PROCESSLOT"]);
        }
        #endregion
    }
}
