/*
 * Defines the SQLite table layouts for debug data files and the model for one 0x07 debug read.
 * GetTimeArray turns the model's point count, end point and interval into one millisecond
 * timestamp per point.
 */
using System.Collections.Generic;
using LA_02_00_DataAccessLib;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// Debug数据文件(.dbcht)的表结构
    /// </summary>
    public class DebugDataCls
    {
        public static TableStruct Tb_WorkInfo_DebugChart = new TableStruct("workinfo", new[]
        {
            SystemCls.TextColumn("DeviceListNumber"), SystemCls.IntColumn("channelindex"), SystemCls.TextColumn("processname"),
            SystemCls.TextColumn("flowname"), SystemCls.TextColumn("starttime"), SystemCls.TextColumn("endtime"), SystemCls.TextColumn("flowinfo"),
            SystemCls.IntColumn("EndPoint"), SystemCls.IntColumn("time"), SystemCls.IntColumn("TotalPoints"), SystemCls.IntColumn("TotalTypes")
        });
        public static TableStruct Tb_DebugChartData = new TableStruct("chartdata", new[] { SystemCls.TextColumn("datainfo") });
    }

    /// <summary>
    /// 一次读取的Debug数据(0x07)
    /// </summary>
    public class DebugDataModel
    {
        /// <summary>0主板，1旁路板</summary>
        public int Target;
        public int Number, len, EndPoint, time, TotalPoints, TotalTypes;
        /// <summary>[数据类型][点]</summary>
        public int[][] Alldata;
        /// <summary>各点的时间(ms)：最后一点为EndPoint，点间隔为time</summary>
        public long[] TimeArray = new long[0];

        public void GetTimeArray()
        {
            TimeArray = new long[TotalPoints];
            // Counts back from the last point. With EndPoint 10, TotalPoints 3 and time 100 the
            // array is 800, 900, 1000. The cast makes the multiply run in long, so large point
            // numbers times the interval do not wrap in int. A TotalPoints of 0 gives an empty
            // array.
            for (int i = 0; i < TotalPoints; i++) TimeArray[i] = (long)(EndPoint - (TotalPoints - 1 - i)) * time;
        }
    }
}
