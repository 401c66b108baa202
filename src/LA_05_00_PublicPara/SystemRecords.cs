/*
 * Holds small runtime settings and the daily record writers. Operate and NG records go through the
 * shared LogRecordsCls.WriteLine, which appends comma-joined lines to a per-day CSV under the log
 * folder. The report keeps running OK|NG totals per day and per lot in an ini file.
 * ExAutoHandleCls stores tray entry times and makes the automatic-handling decisions: ChannelExCls
 * holds code sets parsed from comma lists, and DeviceExCls checks whether every working channel of
 * a device is in error or marked for reset. Each writer locks its own object, so only calls on the
 * same instance are serialized against each other.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 调试开关
    /// </summary>
    public class DebugCls
    {
        /// <summary>
        /// All flags start false.
        /// </summary>
        public bool LogSendA6, UpMidCompare, UpMidHandle, LogMidTime, StopOpenCheck;
    }

    /// <summary>
    /// Kafka生产者设置：服务器地址、主题和上传间隔(秒)
    /// </summary>
    public class CommonProducerCls
    {
        public string BootstrapServers = "127.0.0.1:19092", Topic_REASON_S = "REASON_S", Topic_LOCK = "LOCK", Topic_OUTPUT = "OUTPUT", Topic_PPM = "PPM",
            Topic_PARAM = "PARAM", Topic_VISION = "VISION", Topic_MAINTAIN = "MAINTAIN";
        /// <summary>
        /// Upload intervals in seconds for the topics that have one; the other topics have no
        /// interval field here.
        /// </summary>
        public long Topic_REASON_S_Time = 60, Topic_PPM_Time = 300, Topic_PARAM_Time = 600;
    }

    /// <summary>
    /// 历史流程恢复中的通道和记录号(-1表示没有)
    /// </summary>
    public class RecoverHistoryFlowCls
    {
        public int ChannelIndex = -1;
        public int number = -1;
    }

    /// <summary>
    /// 操作记录：按天写入 log\operate\yyyyMMdd.csv
    /// </summary>
    public class LogRecordsCls
    {
        /// <summary>
        /// Serializes appends from concurrent callers of this instance so their lines do not
        /// interleave.
        /// </summary>
        private readonly object mLock = new object();

        /// <summary>
        /// 写操作记录(用户,库位号,通道,操作,[远程号,托盘号…])
        /// </summary>
        public void Write_Operate(string userName, string listNumber, string channel, string operate, params string[] extra)
        {
            // The timestamp comes first, then the fixed fields, then the extras in order. Null
            // fields become empty, and commas are replaced with the full-width comma so a field
            // never splits the row: an operate text "a,b" is written as "a，b".
            string line = string.Join(",", new[] { DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), userName, listNumber, channel, operate }
                .Concat(extra).Select(o => (o ?? "").Replace(",", "，")));
            lock (mLock) WriteLine("operate", line);
        }

        /// <summary>
        /// The file name is taken from the current date at each call, so a line written just after
        /// midnight goes into the next day's file.
        /// </summary>
        internal static void WriteLine(string folder, params string[] lines)
        {
            string dir = Application.StartupPath + "\\log\\" + folder;
            FileHelp.DirectoryExist(dir, true);
            FileHelp.WriteCSV(dir + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".csv", lines, FileMode.Append);
        }
    }

    /// <summary>
    /// NG记录：每个NG电池一行，按天写入 log\NGRecords\yyyyMMdd.csv
    /// </summary>
    public class NGRecordsCls
    {
        private readonly object mLock = new object();

        public void WriteTable(string listNumber, string[] ngCodes, bool[] isNG, string[] batPara)
        {
            List<string> lines = new List<string>();
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The loop stops at the shortest of the three arrays, so when their lengths differ the
            // extra tail is skipped rather than throwing.
            for (int i = 0; i < isNG.Length && i < ngCodes.Length && i < batPara.Length; i++)
            {
                // A position is written only when its batPara entry is not "1" and it is flagged
                // NG; the position is 1-based, so index 2 is written as 3.
                if (batPara[i] != "1" && isNG[i]) lines.Add(now + "," + listNumber + "," + (i + 1) + "," + ngCodes[i]);
            }
            // When no position qualifies, nothing is written and no folder is touched.
            if (lines.Count > 0) lock (mLock) LogRecordsCls.WriteLine("NGRecords", lines.ToArray());
        }
    }

    /// <summary>
    /// 产量报表：按天按批次累计OK/NG数，存于 Setting\Report.ini ([yyyyMMdd] 批次=ok|ng)
    /// </summary>
    public class ReportRecordsCls
    {
        private readonly object mLock = new object();
        public string ReportFile => SystemCls.SettingDirectory + "\\Report.ini";

        /// <summary>累计一盘的计数:count为上传/测试的电池总数,ng为其中NG数</summary>
        public void UpdataCount(int count, int ng, string lotNo)
        {
            int ok = count - ng;
            lock (mLock)
            {
                // The date is taken inside the lock, and a blank lot number is counted under the
                // key NoLot.
                string day = DateTime.Now.ToString("yyyyMMdd"), key = string.IsNullOrWhiteSpace(lotNo) ? "NoLot" : lotNo;
                string[] old = FileHelp.ReadIniFile(day, key, ReportFile).Split('|');
                // The stored value has the form "ok|ng". A missing or unparsable part counts as 0,
                // because TryParse sets its out value to 0 on failure. For example, a stored
                // "10|2" plus count 24 and ng 3 is rewritten as "31|5".
                int.TryParse(old[0], out int oldOk);
                int oldNg = 0;
                if (old.Length > 1) int.TryParse(old[1], out oldNg);
                FileHelp.WriteIniFile(day, key, (oldOk + ok) + "|" + (oldNg + ng), ReportFile);
            }
        }
    }

    /// <summary>
    /// 异常自动处理：通道异常自动复位、设备异常自动排出
    /// </summary>
    public class ExAutoHandleCls
    {
        public DeviceExCls deviceEx = new DeviceExCls();
        public ChannelExCls channelEx = new ChannelExCls();
        /// <summary>各库位(AllDevice下标)托盘进入时间</summary>
        public Dictionary<int, DateTime> TrayTimes = new Dictionary<int, DateTime>();

        public void SetTrayTime(int deviceIndex, DateTime time)
        {
            // Locks the dictionary itself and overwrites any earlier time for the same index.
            lock (TrayTimes) TrayTimes[deviceIndex] = time;
        }

        public class DeviceExCls
        {
            /// <summary>
            /// 设备暂停时是否自动排出：工作的通道全部异常，或全部已被自动复位
            /// </summary>
            public bool CheckDeviceException(Device device, int autoResetMask)
            {
                // A channel counts as working unless BatPara exists, covers the channel and holds
                // a nonzero entry for it.
                int working = 0, exCount = 0, resetCount = 0;
                for (int i = 0; i < device.Channels.Length; i++)
                {
                    if (device.WorkInfo.BatPara != null && i < device.WorkInfo.BatPara.Length && device.WorkInfo.BatPara[i] != 0) continue;
                    working++;
                    if (device.Channels[i].ChannelState.ChErr_Status != DeviceExceptionEnum.NORMAL) exCount++;
                    // Only channels 0 to 31 can be in the mask, with bit i for channel i; a mask
                    // of 0b101 marks channels 0 and 2.
                    if (i < 32 && (autoResetMask & (1 << i)) != 0) resetCount++;
                }
                // With 3 working channels, 2 of them in error and all 3 reset bits set, the result
                // is true. With no working channels it is always false.
                return working > 0 && (exCount == working || resetCount == working);
            }
        }

        public class ChannelExCls
        {
            private HashSet<int> mDeviceExCodes = new HashSet<int>(), mBatExCodes = new HashSet<int>();

            /// <summary>设置需自动复位的异常码(逗号分隔)</summary>
            public void SetCodes(string deviceExCodes, string batExCodes)
            {
                // Entries that are not integers, or that are negative, are dropped: "3, x,-1,7"
                // gives {3, 7}. Each call replaces both sets, and an empty or null argument yields
                // an empty set.
                Func<string, HashSet<int>> parse = s => new HashSet<int>(s.Split(',').Select(o => int.TryParse(o.Trim(), out int v) ? v : -1).Where(v => v >= 0));
                mDeviceExCodes = parse(deviceExCodes ?? "");
                mBatExCodes = parse(batExCodes ?? "");
            }

            /// <summary>
            /// The enum value is matched by its numeric value.
            /// </summary>
            public bool CheckSingleDeviceEx(DeviceExceptionEnum ex) => mDeviceExCodes.Contains((int)ex);
            public bool CheckSingleBatEx(BatExceptionEnum ex) => mBatExCodes.Contains((int)ex);
        }
    }
}
