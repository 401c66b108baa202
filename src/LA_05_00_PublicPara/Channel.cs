/*
 * Holds one channel's runtime data: per-battery arrays sized from the battery count, a work-info
 * record and the last chart point for each battery. The constructor and InitAfterWorkCompleted
 * build the same fresh set of objects, so a reset matches constructing a new channel with the same
 * counts. The per-battery state arrays always have at least one element.
 */
using System.Linq;
using LA_02_10_EnumCls;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位中的一个通道：工作信息、状态和最后曲线点
    /// </summary>
    public class Channel
    {
        /// <summary>通道内电池数</summary>
        public int BatCount;
        public WorkInfoCls WorkInfo;
        public ChannelStateCls ChannelState;
        /// <summary>每个电池最后写入的曲线点</summary>
        public string[] LastChartPoint;
        /// <summary>
        /// Kept only so the reset can rebuild WorkInfo with the same tray count.
        /// </summary>
        private readonly int mTrayCount;

        public Channel(int batCount, int trayCount)
        {
            BatCount = batCount;
            mTrayCount = trayCount;
            ChannelState = new ChannelStateCls(batCount);
            LastChartPoint = new string[batCount];
            // HaveException gets one more slot than there are batteries.
            WorkInfo = new WorkInfoCls(trayCount, batCount) { HaveException = new byte[batCount + 1] };
        }

        /// <summary>
        /// 上次工作结束后为新工作复位：新的工作信息，清除状态和最后曲线点
        /// </summary>
        public void InitAfterWorkCompleted()
        {
            // Fresh objects replace the old ones; a caller still holding the earlier WorkInfo,
            // state or array keeps seeing the previous work's data.
            WorkInfo = new WorkInfoCls(mTrayCount, BatCount) { HaveException = new byte[BatCount + 1] };
            ChannelState = new ChannelStateCls(BatCount);
            LastChartPoint = new string[BatCount];
        }
    }

    /// <summary>
    /// 通道状态
    /// </summary>
    public class ChannelStateCls
    {
        public ChannelStateEnum ChRun_Status;
        /// <summary>
        /// Starts as NORMAL, so a channel reads as fault-free until data sets a fault.
        /// </summary>
        public DeviceExceptionEnum ChErr_Status = DeviceExceptionEnum.NORMAL;
        public BatExceptionEnum ChannelException;
        public ChWorkStepStateCls Ch_WorkStepState;
        public ChRealtimeDataCls CH_RealtimeData = new ChRealtimeDataCls();
        /// <summary>当前工步结果</summary>
        public string ChannelCurStepState = "";

        /// <summary>
        /// The parameterless form sizes the per-battery arrays for one battery.
        /// </summary>
        public ChannelStateCls() : this(1) { }
        public ChannelStateCls(int batCount) { Ch_WorkStepState = new ChWorkStepStateCls(batCount); }
    }

    /// <summary>
    /// 通道实时数据
    /// </summary>
    public class ChRealtimeDataCls
    {
        public int Voltage;
        public float Current, Capacity, Power, Energy, SubVoltage, LineVoltage, CircuitVoltage, CircuitRes, AirPressure;
    }

    /// <summary>
    /// 通道工步状态及其电池的实时数据
    /// </summary>
    public class ChWorkStepStateCls
    {
        public short CyclyNo;
        public byte StepNo;
        public WorkStepStateEnum WorkStepState;
        public short Worktime_MS;
        public int Worktime_S;
        public BatExceptionEnum[] BatException;
        public BatRealtimeDataCls[] Bat_RealtimeDatas;

        public ChWorkStepStateCls(int batCount)
        {
            // A battery count of 0 still gives one slot, so index 0 is always valid;
            // LastChartPoint, by contrast, keeps exactly batCount entries.
            BatException = new BatExceptionEnum[System.Math.Max(1, batCount)];
            // One separate object per slot, so writing one battery's data never affects another.
            Bat_RealtimeDatas = Enumerable.Range(0, BatException.Length).Select(i => new BatRealtimeDataCls()).ToArray();
        }
    }

    /// <summary>
    /// 电池实时数据
    /// </summary>
    public class BatRealtimeDataCls
    {
        public byte BatTemperatureState;
        public int Voltage;
        public float Current, Capacity, Power, Energy, SubVoltage, BatTemperatureValue, LineVoltage, CircuitVoltage, CircuitRes, AirPressure,
            Resistance, BoardPointVoltage, BusVoltage;
    }
}
