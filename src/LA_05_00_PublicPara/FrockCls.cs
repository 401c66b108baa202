/*
 * Holds one reply to a tooling command: tool type, command text and raw reply bytes. Each Device
 * keeps one in ReceiveFrockData.
 */
using LA_02_10_EnumCls;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 工装命令的回复
    /// </summary>
    public class FrockCls
    {
        public AdjustToolTypeEnum ToolType;
        public string OrderStr = "";
        public byte[] DataBytes;

        public FrockCls() { }
        public FrockCls(AdjustToolTypeEnum toolType, string order, byte[] data) { ToolType = toolType; OrderStr = order; DataBytes = data; }
    }
}
