/*
 * Tracks the last value seen for each named parameter and queues a record, with the given limits,
 * whenever a value is new or differs. uploadDic holds the snapshot and UploadList the pending
 * changes.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LA_04_00_FlowPara
{
    /// <summary>
    /// 一条变化的参数
    /// </summary>
    public class ParaCompare
    {
        public string paraName;
        public string afterValue;
        public string lowLimit;
        public string upLimit;
    }

    /// <summary>
    /// 参数比对:uploadDic为当前参数快照,UploadList为待上传的变化
    /// </summary>
    public static class ParaCompareFun
    {
        public static Queue<ParaCompare> UploadList = new Queue<ParaCompare>();
        public static ConcurrentDictionary<string, string> uploadDic = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// 记入参数当前值;与快照不同(或首次出现)时加入待上传
        /// </summary>
        public static void Compare(string paraName, string value, string lowLimit, string upLimit)
        {
            // The queue object serves as the lock, making the lookup, the enqueue and the snapshot
            // update one step: calling with A=1 twice queues once, and a later A=2 queues again.
            lock (UploadList)
            {
                string old;
                if (!uploadDic.TryGetValue(paraName, out old) || old != value)
                {
                    UploadList.Enqueue(new ParaCompare() { paraName = paraName, afterValue = value, lowLimit = lowLimit, upLimit = upLimit });
                }
                uploadDic[paraName] = value;
            }
        }
    }
}
