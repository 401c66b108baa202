/*
 * Holds the live state of one location: its state, exception, temperatures, IO, PLC values and
 * per-battery realtime data for the current step. The DeviceType constructor sizes the temperature
 * arrays and creates one BatRealtimeDataCls per battery (TotalBatCount).
 * Device.InitDeviceRealtimeData later zeroes these arrays in place.
 */
using System.Linq;
using LA_02_10_EnumCls;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位设备状态：状态、异常、温度、IO和PLC
    /// </summary>
    public class DeviceStateCls
    {
        /// <summary>待发送的IO控制(1为动作)</summary>
        public byte[] IOControlValue = new byte[16];
        public DeviceStateEnum DeviceState = DeviceStateEnum.离线;
        public DeviceExceptionEnum DeviceException = DeviceExceptionEnum.NORMAL;
        public DeviceWorkStepStateCls DeviceWorkStepState;
        public float[] BoardTemperatureValue, EnvironmentTemperatureValue;
        /// <summary>
        /// Always 32 IO display points, independent of the type's IO setting.
        /// </summary>
        public int[] IODisplayValue = new int[32];
        public byte[] BoardTemperatureState;
        public short PLCStatus;
        public float AirPressureValue;
        public string PLCAlarm = "";

        /// <summary>
        /// The default type has zero counts, so all sized arrays start empty.
        /// </summary>
        public DeviceStateCls() : this(new DeviceType()) { }

        public DeviceStateCls(DeviceType deviceType)
        {
            BoardTemperatureValue = new float[deviceType.BoardTemperatureCount];
            EnvironmentTemperatureValue = new float[deviceType.EnvironmentTemperatureCount];
            BoardTemperatureState = new byte[deviceType.BoardTemperatureCount];
            DeviceWorkStepState = new DeviceWorkStepStateCls { Bat_RealtimeDatas = Enumerable.Range(0, deviceType.TotalBatCount).Select(i => new BatRealtimeDataCls()).ToArray() };
        }
    }

    /// <summary>
    /// 设备工步状态(非串联时)
    /// </summary>
    public class DeviceWorkStepStateCls
    {
        public short Worktime_MS, CyclyNo;
        public int Worktime_S;
        public byte StepNo;
        public WorkStepStateEnum WorkStepState;
        public BatRealtimeDataCls[] Bat_RealtimeDatas = new BatRealtimeDataCls[0];
    }
}
