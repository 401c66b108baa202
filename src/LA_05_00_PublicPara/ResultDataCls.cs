/*
 * Containers for the results of one work read back from a chart file: work-level fields,
 * per-battery arrays, and a battery-by-step grid of step results.
 */
using LA_04_00_FlowPara;
using LA_02_10_EnumCls;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 从曲线文件读出的一次工作的结果数据
    /// </summary>
    public class ResultDataCls
    {
        public string DeviceListNumber, StartTime, EndTime, ProcessName, LotNo, FlowRemotePath, RemoteNumber;
        public string[] TrayCodes, BatCode, BatPara, NGCode, T1Vol, T2Vol, T3Vol, DeltaV1, DeltaV2;
        public FlowParaCls.FlowInfoCls Flow;
        public int BatCount, ChannelIndexInDevice;
        public byte HaveBatTemp;
        public bool HaveChannelData;
        public bool[] ISNG;
        /// <summary>[电池,工步]的工步结果</summary>
        public StepResultStruct[,] StepResultData;
    }

    /// <summary>
    /// 一个电池一个工步的结果(值类型:结果数组按元素直接赋值)
    /// </summary>
    public struct StepResultStruct
    {
        /// <summary>
        /// All measured values are held as text, so readers format and parse them; StopCode alone
        /// stays a raw byte.
        /// </summary>
        public string EndCode, ConsCCap, ConsCTime, ConsVTime, ConsVCap, EndC, EndI, EndTime, EndV, Energy, Temperature, StartV, StartI, StartTemp,
            StartTime, ConsCEng, AverageV, EndTemp, MidV;
        public byte StopCode;
        public bool T1Limit, T2Limit, T3Limit, ConsVPoint;
        public int OriginalStepNum, CycleNum;
        public StepTypeEnum StepType;
    }
}
