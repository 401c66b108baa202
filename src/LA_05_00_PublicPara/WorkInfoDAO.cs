using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using LA_02_00_DataAccessLib;
using LA_04_00_FlowPara;
using Mono.Data.Sqlite;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位工作信息文件(.wi)：workinfo表(controltype=0库位行，controltype=1各通道行，mindex为通道号)和workinfo_remote表
    /// </summary>
    public static class WorkInfoDAO
    {
        private static readonly TableStruct Tb_WorkInfo_Remote = new TableStruct("workinfo_remote",
            SystemCls.Cols("processname", "flowname", "lotno", "traycode", "batcode", "batpara", "batpolarity", "logintime"));

        public static string WiFile(Device device) => Device.WorkInfoDirectory + "\\" + device.RemoteNumberString + ".wi";

        /// <summary>
        /// 建立.wi文件的表(已有时不变)，workinfo_remote没有行时加一行
        /// </summary>
        public static void CreateWiFile(Device device)
        {
            SQLiteEngine db = new SQLiteEngine(WiFile(device), Device.SqlitePWD);
            db.CreateTable(Device.Tb_WorkInfo_Device);
            db.CreateTable(Tb_WorkInfo_Remote);
            if (Convert.ToInt32(db.ExecuteScalar("select count(*) from " + Tb_WorkInfo_Remote.TableName)) == 0)
                db.ExecuteNoQuery("insert into " + Tb_WorkInfo_Remote.TableName + " (processname) values('')");
        }

        /// <summary>
        /// 写库位结束时间：库位行和未结束的通道行
        /// </summary>
        public static void WriteEndTime(Device device, string endTime)
        {
            Check(device, new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteNoQuery("update " + Device.Tb_WorkInfo_Device.TableName +
                " set endtime=@e where controltype=0 or endtime is null or endtime=''", new SqliteParameter("@e", endTime)));
        }

        /// <summary>
        /// 写通道结束时间(channel从1开始)
        /// </summary>
        public static void WriteEndTime(Device device, string endTime, int channel)
        {
            Check(device, new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteNoQuery("update " + Device.Tb_WorkInfo_Device.TableName +
                " set endtime=@e where controltype=1 and mindex=@m", new SqliteParameter("@e", endTime), new SqliteParameter("@m", channel)));
        }

        /// <summary>
        /// 把库位当前工作信息(库位行和各通道行)写入.wi的语句
        /// </summary>
        public static List<string> GetUpdateForWi(Device device)
        {
            List<string> sqls = new List<string> { "delete from " + Device.Tb_WorkInfo_Device.TableName };
            sqls.Add(Insert(device, device.WorkInfo, 0, 0));
            for (int i = 0; i < device.Channels.Length; i++) sqls.Add(Insert(device, device.Channels[i].WorkInfo, 1, i + 1));
            return sqls;
        }

        /// <summary>
        /// 从.wi读回库位和各通道的工作信息(启动时恢复)
        /// </summary>
        public static void Read(Device device)
        {
            DataTable dt = new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteDataTable("select * from " + Device.Tb_WorkInfo_Device.TableName);
            if (dt == null) return;
            foreach (DataRow r in dt.Rows)
            {
                int mindex = Convert.ToInt32(r["mindex"]);
                WorkInfoCls w = Convert.ToInt32(r["controltype"]) == 0 ? device.WorkInfo : (mindex >= 1 && mindex <= device.Channels.Length ? device.Channels[mindex - 1].WorkInfo : null);
                if (w == null) continue;
                w.Manual_Auto = Convert.ToInt32(r["man_auto"]);
                w.ProcessName = r["processname"].ToString(); w.FlowName = r["flowname"].ToString(); w.LotNo = r["lotno"].ToString();
                w.StartTime = r["starttime"].ToString(); w.EndTime = r["endtime"] == DBNull.Value ? null : r["endtime"].ToString();
                w.FlowInfoPath = r["flowinfopath"].ToString(); w.WorkUid = r["workuid"].ToString(); w.ProcessCode = Convert.ToInt32(r["processcode"]);
                w.ChartDataPath = r["chartdatapath"] == DBNull.Value ? null : r["chartdatapath"].ToString();
                w.Working = !string.IsNullOrEmpty(w.ChartDataPath) && string.IsNullOrEmpty(w.EndTime);
                string[] tray = Codes(r["traycode"].ToString()), bat = Codes(r["batcode"].ToString());
                if (tray.Length > 0) w.TrayCode = tray;
                if (bat.Length == w.BatCode.Length) w.BatCode = bat;
                w.BatPara = Bytes(r["batpara"].ToString(), w.BatPara);
                w.BatPolarity = Bytes(r["batpolarity"].ToString(), w.BatPolarity);
                w.HaveException = Bytes(r["haveexception"].ToString(), w.HaveException);
                if (!string.IsNullOrEmpty(r["flowinfo"].ToString())) w.FlowInfo = FlowParaCls.StringToFlowinfo(r["flowinfo"].ToString());
            }
        }

        #region 辅助
        private static string Insert(Device d, WorkInfoCls w, int controlType, int mindex)
        {
            string flow = w.FlowInfo == null ? "" : FlowParaCls.FlowinfoToString(w.FlowInfo);
            return "insert into " + Device.Tb_WorkInfo_Device.TableName + " values(" + string.Join(",", Q(d.ListNumber), Q(d.RemoteNumberString), mindex, controlType,
                w.Manual_Auto, Q(w.ProcessName), Q(w.FlowName), Q(w.LotNo), Q(Codes(w.TrayCode)), Q(Codes(w.BatCode)), Q(Join(w.BatPara)), Q(Join(w.BatPolarity)),
                Q(Join(w.HaveException)), Q(w.StartTime), Q(string.IsNullOrWhiteSpace(w.EndTime) ? null : w.EndTime), Q(flow), Q(w.FlowInfoPath),
                Q(w.ChartDataPath), Q(w.WorkUid), w.ProcessCode, "'0'") + ")";
        }

        /// <summary>文本值：单引号加倍，null写为null</summary>
        private static string Q(string s) => s == null ? "null" : "'" + s.Replace("'", "''") + "'";
        /// <summary>码的存储格式"个数|码:码"</summary>
        internal static string Codes(string[] codes) => (codes?.Length ?? 0) + "|" + string.Join(":", codes ?? new string[0]);
        private static string[] Codes(string s) => s.Contains("|") && int.TryParse(s.Split('|')[0], out int n) && n > 0 ? s.Substring(s.IndexOf('|') + 1).Split(':') : new string[0];
        internal static string Join(byte[] b) => b == null ? "" : string.Join<byte>("|", b);
        private static byte[] Bytes(string s, byte[] def)
        {
            string[] p = s.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            return p.Length == 0 || p.Any(o => !byte.TryParse(o, out _)) ? def : p.Select(byte.Parse).ToArray();
        }
        private static void Check(Device d, string res)
        {
            if (res != "ok") SystemCls.RealtimeInfoList.Add("设备(" + d.ListNumber + ")写结束时间失败:" + res);
        }
        #endregion
    }
}
