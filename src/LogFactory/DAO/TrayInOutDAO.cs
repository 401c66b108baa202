/*
 * Tracks one TrayInOut row per work UID. Add records the tray's entry, SelectByWorkUid and Update
 * fill in the exit time and counts, and GetCountByTime totals a location's trays over a time
 * window.
 */
using System;
using System.Data;
using LogFactory.Model;

namespace LogFactory.DAO
{
    /// <summary>
    /// 托盘进出记录：启动时记入，上传数据后写出库时间与数量
    /// </summary>
    public class TrayInOutDAO
    {
        /// <summary>
        /// 记入一条托盘进入记录，入库时间为当前时间
        /// </summary>
        public void Add(Record_TrayInOut record)
        {
            // Insert or replace means adding an existing work UID resets the row, which clears any
            // OutTime.
            LogDb.Execute("insert or replace into TrayInOut (WorkUid, ResourceNumber, TrayCode, InTime, StartNum, CompleteNum, OkNum, NgNum) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)",
                record.WorkUid, record.ResourceNumber, record.TrayCode, DateTime.Now, record.StartNum, record.CompleteNum, record.OkNum, record.NgNum);
        }

        public Record_TrayInOut SelectByWorkUid(string workUid)
        {
            DataTable dt = LogDb.Query("select WorkUid, ResourceNumber, TrayCode, OutTime, StartNum, CompleteNum, OkNum, NgNum from TrayInOut where WorkUid=@p0", workUid);
            // Returns null when no row exists for the work UID.
            if (dt.Rows.Count == 0) return null;
            DataRow r = dt.Rows[0];
            // A NULL OutTime reads back as default(DateTime), the same value Update turns into
            // NULL.
            return new Record_TrayInOut
            {
                WorkUid = r[0].ToString(),
                ResourceNumber = r[1].ToString(),
                TrayCode = r[2].ToString(),
                OutTime = LogDb.ToTime(r[3]),
                StartNum = Convert.ToInt32(r[4]),
                CompleteNum = Convert.ToInt32(r[5]),
                OkNum = Convert.ToInt32(r[6]),
                NgNum = Convert.ToInt32(r[7])
            };
        }

        public void Update(Record_TrayInOut record)
        {
            // Writing default(DateTime) stores NULL, which keeps trays not yet out of every output
            // window in GetCountByTime.
            LogDb.Execute("update TrayInOut set ResourceNumber=@p1, TrayCode=@p2, OutTime=@p3, StartNum=@p4, CompleteNum=@p5, OkNum=@p6, NgNum=@p7 where WorkUid=@p0",
                record.WorkUid, record.ResourceNumber, record.TrayCode, record.OutTime == default(DateTime) ? (object)null : record.OutTime,
                record.StartNum, record.CompleteNum, record.OkNum, record.NgNum);
        }

        /// <summary>
        /// 库位在[start,end)内的产量：0=入料托盘数,1=出料托盘数,2=投入电芯数,3=产出电芯数,4=OK数,5=NG数
        /// </summary>
        public int[] GetCountByTime(DateTime start, DateTime end, string resourceNumber)
        {
            // Half-open windows on the stored text times. A tray counts as input by InTime and as
            // output by OutTime independently, so one that entered inside the window and left
            // after it adds to entries 0 and 2 only.
            const string inWin = "InTime>=@p0 and InTime<@p1", outWin = "OutTime>=@p0 and OutTime<@p1";
            // total() yields 0 rather than NULL when nothing matches, so every entry converts to
            // an int, and a location with no trays returns six zeros.
            DataRow r = LogDb.Query("select count(case when " + inWin + " then 1 end), count(case when " + outWin + " then 1 end), " +
                "total(case when " + inWin + " then StartNum end), total(case when " + outWin + " then CompleteNum end), " +
                "total(case when " + outWin + " then OkNum end), total(case when " + outWin + " then NgNum end) from TrayInOut where ResourceNumber=@p2",
                start, end, resourceNumber).Rows[0];
            int[] counts = new int[6];
            for (int i = 0; i < counts.Length; i++) counts[i] = Convert.ToInt32(r[i]);
            return counts;
        }
    }
}
