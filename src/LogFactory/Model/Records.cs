/*
 * Plain records passed to the log DAOs, plus Record_ChannelBan, which gathers the ban kinds of one
 * start and derives the combined channel list and bit mask from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LA_05_00_PublicPara;

namespace LogFactory.Model
{
    /// <summary>
    /// 维护类型
    /// </summary>
    public enum MaintainType
    {
        异常
    }

    /// <summary>
    /// 库位维护订单
    /// </summary>
    public class Record_DeviceMaintain
    {
        public string MaintainId;
        public MaintainType maintainType;
        public string ResourceNumber;
        public string ErrorType;
        public string ErrorInfo;
        public int ChannelNumber;
        public DateTime StartTime;
        public DateTime EndTime;
        public DateTime FinishTime;
        public string LogUserId;
        public string FixUserId;
    }

    /// <summary>
    /// 测漏记录
    /// </summary>
    public class Record_Leakrate
    {
        public string ResourceNumber;
        public string TrayCode;
        public DateTime StateTime;
        public float Value;
        public int NGFlag;
        public string Message;
    }

    /// <summary>
    /// 托盘进出记录（入库时间由DAO写入）
    /// </summary>
    public class Record_TrayInOut
    {
        public string WorkUid;
        public string ResourceNumber;
        public string TrayCode;
        /// <summary>
        /// default(DateTime) means the tray is not out yet; TrayInOutDAO stores that as NULL.
        /// </summary>
        public DateTime OutTime;
        public int StartNum;
        public int CompleteNum;
        public int OkNum;
        public int NgNum;
    }

    /// <summary>
    /// 库位一次启动的通道锁定（禁屏）记录
    /// </summary>
    public class Record_ChannelBan
    {
        public string ResourceNumber;
        public List<ChannelBanData> BanDatas = new List<ChannelBanData>();
        /// <summary>
        /// Valid only after RefreshTotal; adding ban kinds does not update it.
        /// </summary>
        private int mTotalMask;

        /// <summary>
        /// 加入一类锁定，空的不加
        /// </summary>
        public void AddChannelBanData(ChannelBanData data)
        {
            // Null or empty ban kinds are dropped, so they never reach the stored JSON.
            if (data?.ChannelList == null || data.ChannelList.Count == 0) return;
            BanDatas.Add(data);
        }

        /// <summary>
        /// 由各类锁定汇总锁定通道掩码：第i位对应通道i+1（1~32）
        /// </summary>
        public void RefreshTotal()
        {
            // Reset first so channels removed since the last refresh do not stay set.
            mTotalMask = 0;
            foreach (int ch in GetTotalChannels())
            {
                // Channels outside 1 to 32 are ignored, e.g. channels {1,3,33} give mask 5.
                // Channel 32 sets the sign bit, which makes the mask negative.
                if (ch >= 1 && ch <= 32) mTotalMask |= 1 << (ch - 1);
            }
        }

        public int GetTotalMask()
        {
            return mTotalMask;
        }

        /// <summary>
        /// 全部锁定通道(从1开始，升序不重复)
        /// </summary>
        public List<int> GetTotalChannels()
        {
            // E.g. ban kinds {3,1} and {1,5} give [1,3,5].
            return BanDatas.SelectMany(o => o.ChannelList).Distinct().OrderBy(o => o).ToList();
        }
    }
}
