// Replaces the outside MES log-parser library CATL.MES.CellTest: parses a cell's result CSV (as Remote.GetCATL_MESDataFlie writes it).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace CATL.MES.CellTest
{
    /// <summary>
    /// 解析单个电芯的CSV结果文件(CELLNO,STATUS,CYCLICTIME,STEP,CURRENT,VOLTAGE,CAPACITY,ENERGY,STIME,DTIME,TEMP,VACUUM)
    /// </summary>
    public class CellTestData : ICellTestDataInterface
    {
        #region 解析
        /// <summary>
        /// 化成(IC): 整个文件的充电容量、末端电压、最高温度、工步数和测试时长
        /// </summary>
        public object ParseICLogFile(string logFile, string bakFile, ref string parseInfo, ref string fileType)
        {
            List<CellRow> rows = ReadRows(logFile, bakFile, ref parseInfo, ref fileType);
            if (rows == null) return null;
            List<CellRow> charge = rows.Where(o => o.Status == "CC").ToList();
            return new ICCellResult
            {
                CELL_NO = rows[0].CellNo,
                IC_CAPACITY = charge.Count > 0 ? charge.Max(o => o.Capacity) : 0,
                IC_END_VOLTAGE = rows[rows.Count - 1].Voltage,
                IC_MAX_TEMP = rows.Max(o => o.Temp),
                IC_STEP_COUNT = rows.Select(o => o.Step).Distinct().Count(),
                IC_TIME = Minutes(rows),
            };
        }

        /// <summary>
        /// 分容(DG): 工步processStep的容量、能量、起止电压、最高温度和时长
        /// </summary>
        public object ParseDGLogFile(string logFile, string bakFile, int processStep, ref string parseInfo, ref string fileType)
        {
            List<CellRow> rows = StepRows(logFile, bakFile, processStep, ref parseInfo, ref fileType);
            if (rows == null) return null;
            return new DGCellResult
            {
                CELL_NO = rows[0].CellNo,
                DG_STEP = processStep,
                DG_CAPACITY = rows.Max(o => o.Capacity),
                DG_ENERGY = rows.Max(o => o.Energy),
                DG_START_VOLTAGE = rows[0].Voltage,
                DG_END_VOLTAGE = rows[rows.Count - 1].Voltage,
                DG_MAX_TEMP = rows.Max(o => o.Temp),
                DG_TIME = Minutes(rows),
            };
        }

        /// <summary>
        /// 老化(AG): 工步processStep的起止电压、压降、时长和K值(压降/小时)
        /// </summary>
        public object ParseAGLogFile(string logFile, string bakFile, int processStep, ref string parseInfo, ref string fileType)
        {
            List<CellRow> rows = StepRows(logFile, bakFile, processStep, ref parseInfo, ref fileType);
            if (rows == null) return null;
            double drop = rows[0].Voltage - rows[rows.Count - 1].Voltage;
            double minutes = Minutes(rows);
            return new AGCellResult
            {
                CELL_NO = rows[0].CellNo,
                AG_STEP = processStep,
                AG_START_VOLTAGE = rows[0].Voltage,
                AG_END_VOLTAGE = rows[rows.Count - 1].Voltage,
                AG_VOLTAGE_DROP = drop,
                AG_TIME = minutes,
                AG_K = minutes > 0 ? Math.Round(drop * 60 / minutes, 4) : 0,
            };
        }
        #endregion

        #region 读文件
        private class CellRow
        {
            public string CellNo, Status;
            public int Step;
            public double Voltage, Capacity, Energy, Temp;
            public DateTime? Time;
        }

        private static List<CellRow> StepRows(string logFile, string bakFile, int processStep, ref string parseInfo, ref string fileType)
        {
            List<CellRow> rows = ReadRows(logFile, bakFile, ref parseInfo, ref fileType);
            if (rows == null) return null;
            rows = rows.Where(o => o.Step == processStep).ToList();
            if (rows.Count == 0)
            {
                parseInfo = "文件[" + logFile + "]中无工步[" + processStep + "]的数据";
                return null;
            }
            return rows;
        }

        /// <summary>
        /// 读CSV的数据行并备份文件; 失败时parseInfo写原因并返回null
        /// </summary>
        private static List<CellRow> ReadRows(string logFile, string bakFile, ref string parseInfo, ref string fileType)
        {
            try
            {
                if (string.IsNullOrEmpty(logFile) || !File.Exists(logFile))
                {
                    parseInfo = "文件[" + logFile + "]不存在";
                    return null;
                }
                fileType = Path.GetExtension(logFile).TrimStart('.').ToUpper();
                string[] lines = File.ReadAllLines(logFile, Encoding.UTF8);
                if (lines.Length < 2)
                {
                    parseInfo = "文件[" + logFile + "]无数据";
                    return null;
                }
                string[] head = lines[0].Split(',').Select(o => o.Trim().ToUpper()).ToArray();
                Func<string, int> col = name =>
                {
                    int idx = Array.IndexOf(head, name);
                    if (idx < 0) throw new InvalidDataException("缺少列" + name);
                    return idx;
                };
                int cCell = col("CELLNO"), cStatus = col("STATUS"), cStep = col("STEP"), cVol = col("VOLTAGE"),
                    cCap = col("CAPACITY"), cEnergy = col("ENERGY"), cTime = col("STIME"), cTemp = col("TEMP");
                List<CellRow> rows = new List<CellRow>();
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] f = lines[i].Split(',');
                    if (f.Length < head.Length) continue;
                    DateTime t;
                    rows.Add(new CellRow
                    {
                        CellNo = f[cCell],
                        Status = f[cStatus],
                        Step = (int)Num(f[cStep]),
                        Voltage = Num(f[cVol]),
                        Capacity = Num(f[cCap]),
                        Energy = Num(f[cEnergy]),
                        Temp = Num(f[cTemp]),
                        Time = DateTime.TryParse(f[cTime], out t) || DateTime.TryParse(f[cTime], CultureInfo.InvariantCulture, DateTimeStyles.None, out t) ? t : (DateTime?)null,
                    });
                }
                if (rows.Count == 0)
                {
                    parseInfo = "文件[" + logFile + "]无有效数据行";
                    return null;
                }
                if (!string.IsNullOrEmpty(bakFile))
                {
                    File.Copy(logFile, bakFile, true);
                }
                parseInfo = "解析完成:" + rows.Count + "行";
                return rows;
            }
            catch (Exception ex)
            {
                parseInfo = "解析文件[" + logFile + "]出错:" + ex.Message;
                return null;
            }
        }

        private static double Num(string s)
        {
            double d;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        private static double Minutes(List<CellRow> rows)
        {
            List<DateTime> times = rows.Where(o => o.Time.HasValue).Select(o => o.Time.Value).ToList();
            return times.Count < 2 ? 0 : Math.Round((times.Max() - times.Min()).TotalMinutes, 2);
        }
        #endregion
    }

    #region 解析结果(公共属性即MES参数, 属性名去掉"_"后为参数名)
    public class ICCellResult
    {
        public string CELL_NO { get; set; }
        public double IC_CAPACITY { get; set; }
        public double IC_END_VOLTAGE { get; set; }
        public double IC_MAX_TEMP { get; set; }
        public int IC_STEP_COUNT { get; set; }
        public double IC_TIME { get; set; }
    }

    public class DGCellResult
    {
        public string CELL_NO { get; set; }
        public int DG_STEP { get; set; }
        public double DG_CAPACITY { get; set; }
        public double DG_ENERGY { get; set; }
        public double DG_START_VOLTAGE { get; set; }
        public double DG_END_VOLTAGE { get; set; }
        public double DG_MAX_TEMP { get; set; }
        public double DG_TIME { get; set; }
    }

    public class AGCellResult
    {
        public string CELL_NO { get; set; }
        public int AG_STEP { get; set; }
        public double AG_START_VOLTAGE { get; set; }
        public double AG_END_VOLTAGE { get; set; }
        public double AG_VOLTAGE_DROP { get; set; }
        public double AG_TIME { get; set; }
        public double AG_K { get; set; }
    }
    #endregion
}
