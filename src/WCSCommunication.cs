/*
 * Holds the one shared Remote instance, which starts null, for WCS communication.
 */
using CATL.MES.CellTest;

namespace GalraRio
{
    /// <summary>
    /// WCS与自动化通讯
    /// </summary>
    public class WCSCommunication
    {
        #region WCS静态参数

        public static Remote mCommWithWCS = null;//WCS通信          

        #endregion
    }
}
