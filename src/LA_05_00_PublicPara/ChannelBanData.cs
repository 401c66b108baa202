/*
 * Collects the channels locked for one reason, keeping both a list and a bit mask.
 */
using System.Collections.Generic;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 一类通道锁定：原因和锁定的通道(从1开始)
    /// </summary>
    public class ChannelBanData
    {
        public string Message = "";
        public int ChMask;
        public List<int> ChannelList = new List<int>();

        public void AddCh(int channel)
        {
            if (ChannelList.Contains(channel)) return;
            ChannelList.Add(channel);
            // Channel n sets bit n-1, so channel 3 adds 4. Channels outside 1 to 32 are listed but
            // left out of the mask, and channel 32 sets the sign bit.
            if (channel >= 1 && channel <= 32) ChMask |= 1 << (channel - 1);
        }
    }
}
