namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 设备通讯参数
    /// </summary>
    public static class DevParaCls
    {
        /// <summary>A2/A6请求的实时数据项掩码：电压、电流、容量、功率、能量、分压、电池温度、导通电压、电路电压、电路电流、气压、内阻、板点电压、母线电压</summary>
        public static int NowdataMask = 0x01 | 0x02 | 0x20 | 0x40 | 0x80 | 0x100 | 0x200 | 0x8000 | 0x10000 | 0x20000 | 0x40000 | 0x100000 | 0x200000 | 0x400000;
    }
}
