/*
 * Thin wrappers that turn device events into rows in the shared log database through LogDb. They
 * cover work start and end records, device and channel errors, channel ban records, and a pending
 * maintenance order per location kept in CacheDic. Work rows are keyed by work UID and channel.
 * The tray code column always holds the comma-joined TrayCode list of the work involved.
 */
using System;
using System.Collections.Generic;
using LA_05_00_PublicPara;
using LogFactory.DAO;
using LogFactory.Model;

namespace LogFactory.Controller
{
    /// <summary>
    /// 工作记录：启动时记入，结束时写结束时间（通道号0为整库位）
    /// </summary>
    public static class DeviceInfoController
    {
        public static void LogStartWorkInfo(Device device, WorkInfoCls workInfo)
        {
            // Insert or replace keyed on (WorkUid, 0): restarting the same work UID replaces the
            // whole row, so any EndTime recorded earlier is cleared to NULL.
            LogDb.Execute("insert or replace into WorkInfoLog (WorkUid, Channel, ResourceNumber, TrayCode, ProcessName, FlowName, LotNo, StartTime, ChartDataPath) values (@p0, 0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                workInfo.WorkUid ?? "", device.RemoteNumberString, TrayCodes(workInfo), workInfo.ProcessName, workInfo.FlowName, workInfo.LotNo, workInfo.StartTime, workInfo.ChartDataPath);
        }

        /// <summary>
        /// 写结束时间；该工作(通道)未记入时先按工作信息记入
        /// </summary>
        public static void LogWorkInfoEndTime(WorkInfoCls workInfo, DateTime endTime, int channel = 0)
        {
            // The insert-or-ignore guarantees a row for this (WorkUid, channel) before the update
            // sets EndTime. When the row already exists only EndTime changes, and a row created
            // here has no ResourceNumber.
            LogDb.Execute("insert or ignore into WorkInfoLog (WorkUid, Channel, TrayCode, ProcessName, FlowName, LotNo, StartTime, ChartDataPath) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7);" +
                "update WorkInfoLog set EndTime=@p8 where WorkUid=@p0 and Channel=@p1",
                workInfo.WorkUid ?? "", channel, TrayCodes(workInfo), workInfo.ProcessName, workInfo.FlowName, workInfo.LotNo, workInfo.StartTime, workInfo.ChartDataPath, endTime);
        }

        internal static string TrayCodes(WorkInfoCls workInfo)
        {
            // Null work info or a null TrayCode yields null; otherwise the entries are joined with
            // commas, e.g. codes A and B become "A,B".
            return workInfo?.TrayCode == null ? null : string.Join(",", workInfo.TrayCode);
        }
    }

    /// <summary>
    /// 设备及通道异常记录
    /// </summary>
    public static class DeviceErrorController
    {
        public static void LogDeviceError(Device device, string message, byte errorCode)
        {
            // Channel 0 and battery 0 mark an error of the whole device rather than of one
            // channel.
            Add(device, 0, 0, errorCode, message);
        }

        /// <summary>
        /// 通道异常：channels为通道序号，batIndexs为电池序号(均从0开始)，messages为对应异常信息
        /// </summary>
        public static void LogDeviceErrorList(Device device, List<int> channels, List<int> batIndexs, List<string> messages)
        {
            // The loop runs over batIndexs, so channels and messages must have at least as many
            // entries. Indexes are stored one-based, e.g. channel 2, battery 5 is saved as 3 and
            // 6, with no error code.
            for (int i = 0; i < batIndexs.Count; i++)
            {
                Add(device, channels[i] + 1, batIndexs[i] + 1, null, messages[i]);
            }
        }

        private static void Add(Device device, int channel, int batIndex, object errorCode, string message)
        {
            LogDb.Execute("insert into DeviceError (ResourceNumber, WorkUid, TrayCode, Channel, BatIndex, ErrorCode, Message, LogTime) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                device.RemoteNumberString, device.WorkInfo?.WorkUid, DeviceInfoController.TrayCodes(device.WorkInfo), channel, batIndex, errorCode, message, DateTime.Now);
        }
    }

    /// <summary>
    /// 通道锁定(禁屏)记录
    /// </summary>
    public static class ChannelBanDataController
    {
        public static void LogChannelBanData(Device device, Record_ChannelBan record)
        {
            Domain.ChannelBanDAO.Add(record, device.WorkInfo?.WorkUid, DeviceInfoController.TrayCodes(device.WorkInfo));
        }
    }

    /// <summary>
    /// 库位的未完成维护订单(按库位保存订单号)
    /// </summary>
    public static class MaintainController
    {
        private const string Key = "_MaintainId";

        public static bool Exists(string resourceNumber)
        {
            // Only a non-blank stored order number counts, so saving a blank value makes Exists
            // false.
            return !string.IsNullOrWhiteSpace(CacheDic.GetValue(resourceNumber + Key)?.ToString());
        }

        public static void Save(string resourceNumber, string maintainId)
        {
            CacheDic.AddOrUpdate(resourceNumber + Key, maintainId);
        }
    }
}
