/*
 * Holds the auto-adjust switch and lets a device raise an adjustment request to whoever subscribed
 * to ReQuestAdjustEvent.
 */
using System;
using LA_05_00_PublicPara;

namespace LA_08_00_AdjustComm
{
    /// <summary>
    /// 校准通讯参数
    /// </summary>
    public static class ParaCls
    {
        /// <summary>
        /// 自动校准开启
        /// </summary>
        public static bool AutoAdjustFlag;

        /// <summary>
        /// 设备请求校准
        /// </summary>
        public static event Action<Device> ReQuestAdjustEvent;

        /// <summary>
        /// 发出设备的校准请求;无订阅者时返回false
        /// </summary>
        public static bool ReQuestAdjust(Device device)
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            Action<Device> handler = ReQuestAdjustEvent;
            if (handler == null) return false;
            handler(device);
            return true;
        }
    }
}
