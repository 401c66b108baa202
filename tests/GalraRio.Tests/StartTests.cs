/*
 * Checks that starting the program makes one link per visible slot, points the MES and WCS remotes
 * at the configured URLs, loads the MES process list, and in time connects every visible device
 * and the database.
 */
using System.Linq;
using System.Threading;
using GalraRio;
using LA_05_00_PublicPara;
using Xunit;

/// <summary>
/// 启动：设置和库位列表加载后，每个可见库位一个设备连接，MES、WCS、数据库连接建立
/// </summary>
public class StartTests
{
    [Fact]
    public void StartCreatesTheLinksFromTheSettings()
    {
        var links = StandIns.StartProgram();
        Assert.Equal(SystemCls.AllDevice.Count(d => d.Visible), links.Count);
        Assert.Equal(StandIns.MesUrl, MESCommunication.mCommWithMes.MESParas.HttpURL);
        Assert.Equal(StandIns.WcsUrl, WCSCommunication.mCommWithWCS.WCSParas.HttpURL);
        Assert.Contains(Remote.MesProcesses, p => p.Name == "化成");
        // Connections come up asynchronously, so each one is polled for up to 20 seconds rather
        // than asserted right after start.
        Assert.True(SpinWait.SpinUntil(() => SystemCls.AllDevice.Where(d => d.Visible).All(d => d.IsSocketConnected), 20000));
        Assert.True(SpinWait.SpinUntil(() => CommWithDataBase.Connected, 20000));
    }
}
