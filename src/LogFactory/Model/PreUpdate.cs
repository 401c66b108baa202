namespace LogFactory.Model
{
    /// <summary>
    /// 预更新状态；两套名称（中文/英文）对应同一状态值
    /// </summary>
    public enum PreUpdateEnum
    {
        无更新 = 0,
        None = 无更新,
        等待预更新 = 1,
        Saved = 等待预更新,
        已经更新 = 2,
        Updated = 已经更新
    }

    /// <summary>
    /// 预更新方式
    /// </summary>
    public enum PreUpdateModeEnum
    {
        IAP,
        TFTP
    }

    /// <summary>
    /// 一条预更新（中位机或下位机的程序文件）
    /// </summary>
    public class PreUpdate
    {
        /// <summary>
        /// 等待版本变化的超时(秒)
        /// </summary>
        public static double TimeOut = 300;
        /// <summary>
        /// 库位号
        /// </summary>
        public string Resource;
        /// <summary>
        /// true:中位机，false:下位机
        /// </summary>
        public bool IsMid;
        /// <summary>
        /// 下位机序号(从1开始)
        /// </summary>
        public int Index;
        public string Path;
        public PreUpdateModeEnum UpdateMode;
        public PreUpdateEnum PreState;
    }

    /// <summary>
    /// 读入的程序文件及其CRC32
    /// </summary>
    public class FileCacheCls
    {
        public byte[] FileBytes;
        public uint CrcValue;
    }
}
