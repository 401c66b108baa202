/*
 * Saves a device's work information in a per-device SQLite .wi file and reads it back at startup.
 * CreateWiFile prepares the tables. GetUpdateForWi builds a delete-all followed by one insert for
 * the position row and one for each channel row, and the caller executes these. Read maps the rows
 * back onto device.WorkInfo and the channels by controltype and mindex. Codes and byte arrays are
 * stored as text through paired helpers, whose formats must match in both directions. When an
 * end-time write fails, a message goes to SystemCls.RealtimeInfoList instead of an exception.
 */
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
        private static readonly TableStruct Tb_WorkInfo_Remote = new TableStruct("workinfo_remote", new[]
        {
            SystemCls.TextColumn("processname"), SystemCls.TextColumn("flowname"), SystemCls.TextColumn("lotno"), SystemCls.TextColumn("traycode"),
            SystemCls.TextColumn("batcode"), SystemCls.TextColumn("batpara"), SystemCls.TextColumn("batpolarity"), SystemCls.TextColumn("logintime")
        });

        /// <summary>
        /// One file per device, named by its remote number string.
        /// </summary>
        public static string WiFile(Device device) => Device.WorkInfoDirectory + "\\" + device.RemoteNumberString + ".wi";

        /// <summary>
        /// 建立.wi文件的表(已有时不变)，workinfo_remote没有行时加一行
        /// </summary>
        public static void CreateWiFile(Device device)
        {
            SQLiteEngine db = new SQLiteEngine(WiFile(device), Device.SqlitePWD);
            db.CreateTable(Device.Tb_WorkInfo_Device);
            db.CreateTable(Tb_WorkInfo_Remote);
            // The placeholder row is added only when the table is empty, so repeated calls never
            // add a second row.
            if (Convert.ToInt32(db.ExecuteScalar("select count(*) from " + Tb_WorkInfo_Remote.TableName)) == 0)
                db.ExecuteNoQuery("insert into " + Tb_WorkInfo_Remote.TableName + " (processname) values('')");
        }

        /// <summary>
        /// 写库位结束时间：库位行和未结束的通道行
        /// </summary>
        public static void WriteEndTime(Device device, string endTime)
        {
            // Also fills channel rows whose endtime is null or empty, while channels that already
            // ended keep their own time.
            Check(device, new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteNoQuery("update " + Device.Tb_WorkInfo_Device.TableName +
                " set endtime=@e where controltype=0 or endtime is null or endtime=''", new SqliteParameter("@e", endTime)));
        }

        /// <summary>
        /// 写通道结束时间(channel从1开始)
        /// </summary>
        public static void WriteEndTime(Device device, string endTime, int channel)
        {
            // Matched against mindex, which GetUpdateForWi writes as the 1-based channel number.
            Check(device, new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteNoQuery("update " + Device.Tb_WorkInfo_Device.TableName +
                " set endtime=@e where controltype=1 and mindex=@m", new SqliteParameter("@e", endTime), new SqliteParameter("@m", channel)));
        }

        /// <summary>
        /// 把库位当前工作信息(库位行和各通道行)写入.wi的语句
        /// </summary>
        public static List<string> GetUpdateForWi(Device device)
        {
            // The delete must run before the inserts: the rows are rebuilt in full each time, so
            // running the inserts without it would duplicate them.
            List<string> sqls = new List<string> { "delete from " + Device.Tb_WorkInfo_Device.TableName };
            sqls.Add(Insert(device, device.WorkInfo, 0, 0));
            // Channel i is written with mindex i+1.
            for (int i = 0; i < device.Channels.Length; i++) sqls.Add(Insert(device, device.Channels[i].WorkInfo, 1, i + 1));
            return sqls;
        }

        /// <summary>
        /// 从.wi读回库位和各通道的工作信息(启动时恢复)
        /// </summary>
        public static void Read(Device device)
        {
            DataTable dt = new SQLiteEngine(WiFile(device), Device.SqlitePWD).ExecuteDataTable("select * from " + Device.Tb_WorkInfo_Device.TableName);
            // A null table leaves all work info unchanged.
            if (dt == null)
            {
                return;
            }
            foreach (DataRow row in dt.Rows)
            {
                int mindex = Convert.ToInt32(row["mindex"]);
                WorkInfoCls workInfo = null;
                if (Convert.ToInt32(row["controltype"]) == 0)
                {
                    workInfo = device.WorkInfo;
                }
                else if (mindex >= 1 && mindex <= device.Channels.Length)
                {
                    workInfo = device.Channels[mindex - 1].WorkInfo;
                }
                // Rows that are neither the position row nor a channel within range are skipped.
                if (workInfo == null)
                {
                    continue;
                }
                workInfo.Manual_Auto = Convert.ToInt32(row["man_auto"]);
                workInfo.ProcessName = row["processname"].ToString();
                workInfo.FlowName = row["flowname"].ToString();
                workInfo.LotNo = row["lotno"].ToString();
                workInfo.StartTime = row["starttime"].ToString();
                workInfo.EndTime = row["endtime"] == DBNull.Value ? null : row["endtime"].ToString();
                workInfo.FlowInfoPath = row["flowinfopath"].ToString();
                workInfo.WorkUid = row["workuid"].ToString();
                workInfo.ProcessCode = Convert.ToInt32(row["processcode"]);
                workInfo.ChartDataPath = row["chartdatapath"] == DBNull.Value ? null : row["chartdatapath"].ToString();
                // Working is restored as true only when a chart data path exists and no end time
                // was saved.
                workInfo.Working = !string.IsNullOrEmpty(workInfo.ChartDataPath) && string.IsNullOrEmpty(workInfo.EndTime);
                string[] trayCodes = TextToCodes(row["traycode"].ToString());
                string[] batCodes = TextToCodes(row["batcode"].ToString());
                // Stored tray codes replace the current ones only when the stored count is
                // positive.
                if (trayCodes.Length > 0)
                {
                    workInfo.TrayCode = trayCodes;
                }
                // A stored battery list whose length differs from the current array is ignored, so
                // the array keeps the size it was constructed with.
                if (batCodes.Length == workInfo.BatCode.Length)
                {
                    workInfo.BatCode = batCodes;
                }
                // Empty or unparsable text keeps the existing array.
                workInfo.BatPara = TextToBytes(row["batpara"].ToString(), workInfo.BatPara);
                workInfo.BatPolarity = TextToBytes(row["batpolarity"].ToString(), workInfo.BatPolarity);
                workInfo.HaveException = TextToBytes(row["haveexception"].ToString(), workInfo.HaveException);
                // An empty flowinfo value keeps the current FlowInfo.
                if (!string.IsNullOrEmpty(row["flowinfo"].ToString()))
                {
                    workInfo.FlowInfo = FlowParaCls.StringToFlowinfo(row["flowinfo"].ToString());
                }
            }
        }

        #region 辅助
        /// <summary>
        /// 工作信息的一行(controlType为0库位行，1通道行)的insert语句
        /// </summary>
        private static string Insert(Device device, WorkInfoCls workInfo, int controlType, int mindex)
        {
            // A null FlowInfo is stored as an empty string, not as SQL null.
            string flow = workInfo.FlowInfo == null ? "" : FlowParaCls.FlowinfoToString(workInfo.FlowInfo);
            // A blank end time is stored as SQL null. Read turns it back into null, and the
            // device-wide WriteEndTime then treats the row as not yet ended.
            string endTime = string.IsNullOrWhiteSpace(workInfo.EndTime) ? null : workInfo.EndTime;
            // No column list is given, so the order of the values must match the column order of
            // Device.Tb_WorkInfo_Device. The numbers go in unquoted, and the trailing '0' fills
            // the last column.
            return "insert into " + Device.Tb_WorkInfo_Device.TableName + " values(" + string.Join(",",
                ToSqlText(device.ListNumber), ToSqlText(device.RemoteNumberString), mindex, controlType, workInfo.Manual_Auto,
                ToSqlText(workInfo.ProcessName), ToSqlText(workInfo.FlowName), ToSqlText(workInfo.LotNo),
                ToSqlText(CodesToText(workInfo.TrayCode)), ToSqlText(CodesToText(workInfo.BatCode)),
                ToSqlText(BytesToText(workInfo.BatPara)), ToSqlText(BytesToText(workInfo.BatPolarity)), ToSqlText(BytesToText(workInfo.HaveException)),
                ToSqlText(workInfo.StartTime), ToSqlText(endTime), ToSqlText(flow), ToSqlText(workInfo.FlowInfoPath),
                ToSqlText(workInfo.ChartDataPath), ToSqlText(workInfo.WorkUid), workInfo.ProcessCode, "'0'") + ")";
        }

        /// <summary>
        /// SQL的文本值：单引号加倍，null写为null
        /// </summary>
        private static string ToSqlText(string text)
        {
            if (text == null)
            {
                return "null";
            }
            // For example, a'b becomes 'a''b'.
            return "'" + text.Replace("'", "''") + "'";
        }

        /// <summary>
        /// 码的存储格式"个数|码:码"(null按0个码)
        /// </summary>
        internal static string CodesToText(string[] codes)
        {
            if (codes == null)
            {
                codes = new string[0];
            }
            // For example, {"A1","B2"} becomes "2|A1:B2" and an empty array becomes "0|", which
            // TextToCodes reads back as an empty array.
            return codes.Length + "|" + string.Join(":", codes);
        }

        /// <summary>
        /// 从存储格式"个数|码:码"读回码；没有"|"或个数不是正整数时为空数组
        /// </summary>
        private static string[] TextToCodes(string text)
        {
            if (!text.Contains("|"))
            {
                return new string[0];
            }
            int count;
            // The count only gates the result; the returned length comes from the split, so
            // "2|A1:B2" gives ["A1","B2"].
            if (!int.TryParse(text.Split('|')[0], out count) || count <= 0)
            {
                return new string[0];
            }
            return text.Substring(text.IndexOf('|') + 1).Split(':');
        }

        /// <summary>
        /// 字节数组的存储格式：各字节以"|"分隔，null为空串
        /// </summary>
        internal static string BytesToText(byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }
            // For example, {0,1,0} becomes "0|1|0".
            return string.Join<byte>("|", bytes);
        }

        /// <summary>
        /// 从"|"分隔的文本读回字节数组；为空或有一项不是字节时返回defaultBytes
        /// </summary>
        private static byte[] TextToBytes(string text, byte[] defaultBytes)
        {
            // Empty entries are dropped, so "0||1" gives two bytes.
            string[] parts = text.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return defaultBytes;
            }
            byte[] bytes = new byte[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // A single bad entry, such as "300", discards the whole result.
                if (!byte.TryParse(parts[i], out bytes[i]))
                {
                    return defaultBytes;
                }
            }
            return bytes;
        }

        private static void Check(Device d, string res)
        {
            // Only the exact result "ok" counts as success; anything else is reported with the
            // device's list number.
            if (res != "ok") SystemCls.RealtimeInfoList.Add("设备(" + d.ListNumber + ")写结束时间失败:" + res);
        }
        #endregion
    }
}
