namespace GalraRio
{
    /// <summary>
    /// MES与自动化通讯
    /// </summary>
    public class MESCommunication
    {
        #region MES静态参数

        /// <summary>
        /// 全程序共用的MES通信实例，启动时赋值，使用前需判空
        /// </summary>
        public static CommWithMES mCommWithMes = null;//MES通信

        #endregion
    }
}
