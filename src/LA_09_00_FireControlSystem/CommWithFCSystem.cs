/*
 * Keeps a process-wide record of fire-control alarm and start writes per location number, stamping
 * each with the time it was written and logging it under the FireControl folder. The shared
 * instance is built on first use of the class, and its constructor loads the location start index
 * from the settings file.
 */
using System;
using System.Collections.Concurrent;
using LA_02_00_DataAccessLib;
using LA_04_00_FlowPara;

namespace LA_09_00_FireControlSystem
{
    /// <summary>
    /// 与消防系统的连接:按消防库位编号记录写入的报警与启动状态,每次写入记日志
    /// </summary>
    public class CommWithFCSystem
    {
        public static CommWithFCSystem mCommWithFCSystem = new CommWithFCSystem();

        /// <summary>
        /// 本机库位在消防系统中的起始编号(set\setting.ini [FireControl] LocationStartIndex,缺失时写入0)
        /// </summary>
        public int FCLocationStartIndex;
        /// <summary>消防库位编号 => 报警写入时间</summary>
        public readonly ConcurrentDictionary<int, DateTime> LocationAlarmStatus = new ConcurrentDictionary<int, DateTime>();
        /// <summary>消防库位编号 => 启动写入时间</summary>
        public readonly ConcurrentDictionary<int, DateTime> LocationStart = new ConcurrentDictionary<int, DateTime>();

        public CommWithFCSystem()
        {
            string value = FileHelp.ReadIniFile("FireControl", "LocationStartIndex", FlowParaCls.mSetFile);
            // An empty read is treated as missing: 0 is written back so the key exists next time.
            if (value == "")
            {
                value = "0";
                FileHelp.WriteIniFile("FireControl", "LocationStartIndex", value, FlowParaCls.mSetFile);
            }
            // A non-numeric value in the file makes int.Parse throw here, which fails creation of
            // the shared instance.
            FCLocationStartIndex = int.Parse(value);
        }

        /// <summary>
        /// 写库位报警状态
        /// </summary>
        public void WriteLocationAlarmStatus(int index)
        {
            LogFactory.LogHelper.LogInfoFolder("消防库位[" + index + "]写入报警状态", "FireControl");
            // The indexer overwrites, so repeated writes for one location keep only the latest
            // time.
            LocationAlarmStatus[index] = DateTime.Now;
        }

        /// <summary>
        /// 写库位启动(消防启动)
        /// </summary>
        public void WriteLocationStart(int index)
        {
            LogFactory.LogHelper.LogInfoFolder("消防库位[" + index + "]写入启动", "FireControl");
            LocationStart[index] = DateTime.Now;
        }
    }
}
