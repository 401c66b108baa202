/*
 * Defines the shared enums for device, channel, battery, step and location states, each tagged
 * with a Chinese Description that EnumCls reads for display. Many of them give one value two
 * names, one Chinese and one English; both carry the same description, so either name displays the
 * same text and compares equal. BatExceptionEnum is a byte of independent bits whose values
 * combine, while the other enums hold single codes.
 */
using System;
using System.ComponentModel;

namespace LA_02_10_EnumCls
{
    /// <summary>
    /// 校准工装类型
    /// </summary>
    public enum AdjustToolTypeEnum
    {
        [Description("其他")] Other = 0,
    }

    /// <summary>
    /// 电池异常(通道数据中每颗电池一个字节,按位表示)
    /// </summary>
    [Flags]
    public enum BatExceptionEnum : byte
    {
        /// <summary>
        /// Marked Flags with None as 0 so GetEnumDescription can split a combined byte into per-bit
        /// descriptions; each member is one distinct bit.
        /// </summary>
        [Description("无异常")] None = 0,
        [Description("电压超上限")] OverVoltage = 0x01,
        [Description("电压超下限")] UnderVoltage = 0x02,
        [Description("电流超限")] OverCurrent = 0x04,
        [Description("温度超上限")] OverTemperature = 0x08,
        [Description("温度超下限")] UnderTemperature = 0x10,
        [Description("容量超限")] OverCapacity = 0x20,
        [Description("接触异常")] ContactError = 0x40,
        [Description("电池反接")] ReverseConnect = 0x80,
    }

    /// <summary>
    /// 通道运行状态(0xA2中每通道第一个字节)
    /// </summary>
    public enum ChannelStateEnum
    {
        [Description("无")] None = 0,
        [Description("通道运行")] ChannelCh_Run = 1,
        [Description("通道NG")] NG = 2,
        [Description("未使用")] NoUse = 3,
    }

    /// <summary>
    /// 设备/通道故障码(0xA2设备故障字节、通道故障字节,0x11安全触发字节)。中英两套名称,同一故障同一值
    /// </summary>
    public enum DeviceExceptionEnum
    {
        [Description("无故障")] 无故障 = 0,
        /// <summary>
        /// Alias of 无故障: both names are the same value, so comparisons by value match either name,
        /// while ToString yields only one of them.
        /// </summary>
        [Description("无故障")] NORMAL = 无故障,
        [Description("消防系统报警")] safe_miss_System = 1,
        [Description("烟感报警")] 烟感报警 = 2,
        [Description("烟感报警")] safe_miss_neg_smoke_sensor = 烟感报警,
        [Description("温感报警")] 温感报警 = 3,
        [Description("气压异常")] 气压异常 = 4,
    }

    /// <summary>
    /// 设备状态(0xA2设备状态字节)。中英两套名称,同一状态同一值
    /// </summary>
    public enum DeviceStateEnum
    {
        [Description("离线")] 离线 = 0,
        [Description("空闲")] 空闲 = 1,
        [Description("空闲")] Device_Idle = 空闲,
        [Description("等待托盘进入")] 等待托盘进入 = 2,
        [Description("等待托盘进入")] Device_Wait = 等待托盘进入,
        [Description("程序正在运行中")] 程序正在运行中 = 3,
        [Description("程序正在运行中")] Device_Run = 程序正在运行中,
        [Description("测堵")] 测堵 = 4,
        [Description("等待启动信号")] 等待启动信号 = 5,
        [Description("压合完毕待启动")] 压合完毕待启动 = 6,
        [Description("压合完毕待启动")] CanWork = 压合完毕待启动,
        [Description("程序启动成功")] 程序启动成功 = 7,
        [Description("充电")] Device_Charge = 8,
        [Description("放电")] Device_Discharge = 9,
        [Description("静置")] Device_Rest = 10,
        [Description("正常暂停")] NormalPauseWork = 11,
        [Description("异常暂停")] ErrorPauseWork = 12,
        [Description("通道运行")] ChannelCh_Run = 13,
        [Description("外部控制")] OutSide_Device = 14,
        [Description("系统异常模式")] SystemExMode = 15,
        [Description("工厂模式")] FactoryMode = 16,
        [Description("等待自动校准")] 等待自动校准 = 17,
    }

    /// <summary>
    /// 流程(工序)类型,描述为版本管控文件中的工序名
    /// </summary>
    public enum FlowTypeEnum
    {
        /// <summary>
        /// FlowParaCls parses this type from settings text while ignoring case, so OCV, HR and Ic
        /// may be written in any case there.
        /// </summary>
        [Description("OCV")] OCV = 0,
        [Description("HR")] HR = 1,
        [Description("IC")] Ic = 2,
    }

    /// <summary>
    /// 库位状态。中英两套名称,同一状态同一值
    /// </summary>
    public enum LocationStateEnum
    {
        [Description("空闲")] Idle = 0,
        [Description("暂停")] 暂停 = 1,
        [Description("暂停")] Pause = 暂停,
        [Description("报警")] Warn = 2,
        [Description("维修中")] 维修中 = 3,
        [Description("预锁定")] 预锁定 = 4,
        [Description("设备运行")] Device_Run = 5,
        [Description("设备可工作")] Device_CanWork = 6,
        [Description("通道运行")] Device_Channel = 7,
        [Description("系统异常")] System_Run = 8,
    }

    /// <summary>
    /// 工步类型(流程工步与曲线数据的工步字节)。中英两套名称,同一类型同一值;
    /// 循环结束(Data):WorkTime_Minute为循环次数,VoltageUpperLimit为循环起始工步序号(0起)
    /// </summary>
    public enum StepTypeEnum
    {
        /// <summary>
        /// No member is 0, so a zero step type fails the Enum.IsDefined check in
        /// FlowParaCls.CheckFlowInfo.
        /// </summary>
        [Description("暂停")] 暂停 = 1,
        [Description("恒流充电")] 恒流充电 = 2,
        [Description("恒流恒压充电")] CC = 3,
        [Description("恒压充电")] 恒压充电 = 4,
        [Description("恒功率充电")] 恒功率充电 = 5,
        [Description("恒流放电")] 恒流放电 = 6,
        [Description("恒功率放电")] 恒功率放电 = 7,
        [Description("恒阻放电")] 恒阻放电 = 8,
        [Description("恒流恒压放电")] Custom = 9,
        [Description("循环结束")] 循环结束 = 10,
        /// <summary>
        /// CheckFlowInfo validates steps with this value as loop ends, whichever of the two names
        /// the data used.
        /// </summary>
        [Description("循环结束")] Data = 循环结束,
        [Description("工步结束")] 工步结束 = 11,
        [Description("工步结束")] Loop = 工步结束,
    }

    /// <summary>
    /// 工步运行状态(与工步类型同一字节:0无工步,工步结束值为退出工作,0xFF为时间戳失效)
    /// </summary>
    public enum WorkStepStateEnum
    {
        [Description("无")] None = 0,
        /// <summary>
        /// Shares the value 11 with StepTypeEnum.工步结束, in line with both enums being read from the
        /// same byte.
        /// </summary>
        [Description("退出工作")] ExitWork = 11,
        /// <summary>
        /// 0xFF is the largest byte value and lies outside the range used by the step types.
        /// </summary>
        [Description("时间戳失效")] AntiNone = 0xFF,
    }
}
