/*
 * Writes leak-rate results, maintenance orders and pre-update states to the shared log database,
 * one statement per call through LogDb.
 */
using System;
using LogFactory.Model;

namespace LogFactory.DAO
{
    /// <summary>
    /// 测漏记录
    /// </summary>
    public class LeakrateDAO
    {
        public void Add(Record_Leakrate record)
        {
            // Each call appends a new row; the table assigns the id.
            LogDb.Execute("insert into Leakrate (ResourceNumber, TrayCode, StateTime, Value, NGFlag, Message) values (@p0, @p1, @p2, @p3, @p4, @p5)",
                record.ResourceNumber, record.TrayCode, record.StateTime, record.Value, record.NGFlag, record.Message);
        }
    }

    /// <summary>
    /// 库位维护订单
    /// </summary>
    public class DeviceMaintainDAO
    {
        public void Add(Record_DeviceMaintain record)
        {
            // MaintainId is the primary key, so saving the same order twice fails and LogDb
            // throws. maintainType is stored as its enum name.
            LogDb.Execute("insert into DeviceMaintain (MaintainId, ResourceNumber, MaintainType, ErrorType, ErrorInfo, ChannelNumber, StartTime, EndTime, FinishTime, LogUserId, FixUserId) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                record.MaintainId, record.ResourceNumber, record.maintainType, record.ErrorType, record.ErrorInfo, record.ChannelNumber,
                record.StartTime, record.EndTime, record.FinishTime, record.LogUserId, record.FixUserId);
        }
    }

    /// <summary>
    /// 预更新状态：按库位、中位机/下位机及序号保存最新状态
    /// </summary>
    public class PreUpdateDAO
    {
        public void Update(PreUpdate record)
        {
            // Replace on the key (Resource, IsMid, Idx) keeps only the latest state per location,
            // level and index. IsMid is stored as 1 or 0, and UpdateTime is the moment of writing.
            LogDb.Execute("insert or replace into PreUpdate (Resource, IsMid, Idx, Path, UpdateMode, PreState, UpdateTime) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                record.Resource, record.IsMid, record.Index, record.Path, record.UpdateMode, record.PreState, DateTime.Now);
        }
    }
}
