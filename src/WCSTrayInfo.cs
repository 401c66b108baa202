/*
 * Plain data holders for WCS replies: the tray grouping of a storage location, a location with its
 * tray code, and a location's device status parsed from WCS JSON.
 */
using Newtonsoft.Json.Linq;

namespace GalraRio
{
    /// <summary>
    /// WCS返回的库位组盘信息
    /// </summary>
    public class WCSTrayInfo
    {
        public string mProcessCode;//工序代码
        public string mProcessName;//工序名称
        public string mLotNoString;//批次号
        public string[] mTrayIDArr;//托盘条码
        public string[] mTrayType;//托盘类型
        public string[] mBatCode;//电池条码
        public byte[] mBatPara;//电池参数(0-有电池,1-无电池)
        public string[] mLoginTimeArr;//组盘时间
    }

    /// <summary>
    /// WCS库位信息(申请分离机取放)
    /// </summary>
    public class WCSLocationInfo
    {
        public int Row;//巷道
        public int Column;//列
        public int Layer;//层
        public string Tier;//排
        public string ContainerCode;//托盘码
    }

    /// <summary>
    /// WCS库位设备状态(按WCS的JSON字段命名)
    /// </summary>
    public class WCSLocationStatus
    {
        public string row;
        public string column;
        public string layer;
        /// <summary>
        /// tier, deviceStatus and statusType are JToken, so each accepts whatever JSON type WCS
        /// sends, whether string, number or object.
        /// </summary>
        public JToken tier;
        public JToken deviceStatus;
        public JToken statusType;
    }
}
