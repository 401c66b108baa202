/*
 * Holds the working state kept for a storage position and for each of its channels, which
 * WorkInfoDAO saves to and restores from the .wi file. The constructor sizes the tray and battery
 * arrays. Codes are filled with empty strings and the byte arrays with 0, so every battery
 * position starts as having a battery.
 */
using System.Linq;
using LA_04_00_FlowPara;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位或通道的工作信息
    /// </summary>
    public class WorkInfoCls
    {
        public string ChartDataPath, EndTime, ProcessName = "", LotNo = "", FlowName = "", StartTime = "", FlowInfoPath = "", WorkUid = "";
        /// <summary>[0]设备/通道异常，[1..]电池异常</summary>
        public byte[] HaveException = new byte[2];
        public bool Working, SendTrayOutFlag;
        public string[] TrayCode, BatCode, LoginTime;
        /// <summary>每个电池位：0有电池，1屏蔽/无电池</summary>
        public byte[] BatPara, BatPolarity;
        public FlowParaCls.FlowInfoCls FlowInfo;
        public int ProcessCode;
        /// <summary>0手动，1自动</summary>
        public int Manual_Auto;

        /// <summary>
        /// Gives one tray slot and no battery slots.
        /// </summary>
        public WorkInfoCls() : this(1, 0) { }

        public WorkInfoCls(int trayCount, int batCount)
        {
            TrayCode = Enumerable.Repeat("", trayCount).ToArray();
            LoginTime = Enumerable.Repeat("", trayCount).ToArray();
            BatCode = Enumerable.Repeat("", batCount).ToArray();
            BatPara = new byte[batCount];
            BatPolarity = new byte[batCount];
        }
    }
}
