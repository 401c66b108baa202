/*
 * Shared DAO instances used by the controllers; they keep no per-instance state, so all of them go
 * through LogDb's single engine and lock.
 */
using LogFactory.DAO;

namespace LogFactory
{
    /// <summary>
    /// 各日志DAO的共用实例
    /// </summary>
    public static class Domain
    {
        public static MesProcessDAO mesProcessDAO = new MesProcessDAO();
        public static ChannelBanDAO ChannelBanDAO = new ChannelBanDAO();
        public static TrayInOutDAO trayInOutDAO = new TrayInOutDAO();
        public static LeakrateDAO leakrateDAO = new LeakrateDAO();
        public static DeviceMaintainDAO deviceMaintainDAO = new DeviceMaintainDAO();
        public static PreUpdateDAO PreUpdateDAO = new PreUpdateDAO();
    }
}
