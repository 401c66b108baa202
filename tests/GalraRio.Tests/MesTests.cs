using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CATL.MES.CellTest;
using Xunit;

namespace GalraRio.Tests
{
    /// <summary>
    /// MES: the cell result CSV (as Remote.GetCATL_MESDataFlie writes it) parsed into the MES parameters CommWithMES posts.
    /// </summary>
    public class MesTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 1, 1, 10, 0, 0);

        /// <summary>Writes a result CSV: step 1 charges (CC), step 2 discharges (DC); returns its path.</summary>
        private static string WriteCsv(string dir)
        {
            Directory.CreateDirectory(dir);
            string csv = Path.Combine(dir, "1-1-1_1-1_T0001_T0001-01_1_20240101100000_20240101110000.csv");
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

            Dictionary<string, object> p = Parameters(parser.ParseICLogFile(csv, bak, ref info, ref type));

            Assert.Equal("T0001-01", p["CELLNO"]);
            Assert.Equal(20.5, (double)p["ICCAPACITY"]);
            Assert.Equal(3600.0, (double)p["ICENDVOLTAGE"]);
            Assert.Equal(31.2, (double)p["ICMAXTEMP"]);
            Assert.Equal(2, (int)p["ICSTEPCOUNT"]);
            Assert.Equal(60.0, (double)p["ICTIME"]);
            Assert.Equal("CSV", type);
            Assert.Equal(File.ReadAllText(csv), File.ReadAllText(bak));
        }

        [Fact]
        public void ParseDGLogFile_GradesOnlyTheProcessStep()
        {
            string csv = WriteCsv(Path.Combine(Path.GetTempPath(), "MesTests_" + Guid.NewGuid().ToString("N"))), info = null, type = null;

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

            Assert.Null(new CellTestData().ParseAGLogFile(csv, csv + ".bak", 5, ref info, ref type));
            Assert.Contains("5", info);
        }
    }
}
