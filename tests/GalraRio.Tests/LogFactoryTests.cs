/*
 * Checks the LogFactory data classes and helpers against their database. The areas covered are
 * channel bans, the MES process list, shell commands, tray in and out records and their counts,
 * maintenance orders, and reading a file with its CRC. The database keeps rows between tests and
 * runs, so each test uses fresh resource numbers and work ids made from GUIDs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LA_05_00_PublicPara;
using LogFactory;
using LogFactory.Controller;
using LogFactory.Model;
using Xunit;

public class LogFactoryTests
{
    private static string NewResource()
    {
        // Gives "R" plus eight hex digits.
        return "R" + Guid.NewGuid().ToString("N").Substring(0, 8);
    }

    [Fact]
    public void ChannelBan_StoredMaskGivesTheChannelLocksSentAtStart()
    {
        Device device = new Device { RemoteNumberString = NewResource() };
        device.WorkInfo = new WorkInfoCls { WorkUid = Guid.NewGuid().ToString(), TrayCode = new[] { "T1" } };
        Assert.Null(Domain.ChannelBanDAO.SelectLastByResourceNumber(device.RemoteNumberString));

        Record_ChannelBan record = new Record_ChannelBan { ResourceNumber = device.RemoteNumberString };
        ChannelBanData mes = new ChannelBanData { Message = "MES锁定" };
        mes.AddCh(1);
        mes.AddCh(3);
        ChannelBanData local = new ChannelBanData { Message = "本地锁定" };
        local.AddCh(3);
        local.AddCh(24);
        // Four entries go in, one without channels and one null, and the stored record holds two.
        // Only entries with channels are kept.
        record.AddChannelBanData(mes);
        record.AddChannelBanData(new ChannelBanData { Message = "无条码锁定" });
        record.AddChannelBanData(null);
        record.AddChannelBanData(local);
        record.RefreshTotal();
        ChannelBanDataController.LogChannelBanData(device, record);

        Record_ChannelBan last = Domain.ChannelBanDAO.SelectLastByResourceNumber(device.RemoteNumberString);
        Assert.Equal(2, last.BanDatas.Count);
        int mask = last.GetTotalMask();
        // Bit i of the mask is channel i + 1, and channel 3, set in both entries, counts once.
        // Channels 1, 3 and 24 give bits 0, 2 and 23, that is 1 + 4 + 8388608 = 8388613.
        Assert.Equal((1 << 0) | (1 << 2) | (1 << 23), mask);
        List<int> locked = Enumerable.Range(0, 24).Where(i => (mask & (1 << i)) != 0).Select(i => i + 1).ToList();
        Assert.Equal(new[] { 1, 3, 24 }, locked);
    }

    [Fact]
    public void MesProcesses_FoundByNameAndByCode()
    {
        List<LA_05_00_PublicPara.Model.MesProcess> processes = Domain.mesProcessDAO.GetMesProcesses();
        // A second read returns as many processes as the first, so reading does not add rows.
        Assert.Equal(processes.Count, Domain.mesProcessDAO.GetMesProcesses().Count);
        LA_05_00_PublicPara.Model.MesProcess hc = processes.FirstOrDefault(o => o.Name == "化成");
        Assert.Equal(20, hc.Code);
        Assert.Equal("FORMATION", hc.Operation);
        Assert.Equal(LA_05_00_PublicPara.Model.MesParseMode.DG, processes.First(o => o.Code == 30).ParseMode);
        // FindAll keeps list order, so the process with code 32 comes before the one with code 34.
        Assert.Equal(new[] { "OCV1", "OCV2" }, processes.FindAll(o => o.Code == 32 || o.Code == 34).Select(o => o.Name).ToArray());
        Assert.Null(processes.FirstOrDefault(o => o.Name == "未知工序"));
    }

    [Fact]
    public void ShellHelper_ReturnsErrorText_OutputInRef()
    {
        string output = null;
        // RunCMD returns the error text and hands standard output back through the ref, without
        // the trailing newline.
        Assert.Equal("", ShellHelper.RunCMD(new List<string> { "echo ok" }, ref output));
        Assert.Equal("ok", output);
        // Error output present is returned even though the exit code is 3, and the double space in
        // standard output is kept.
        Assert.Equal("failed", ShellHelper.RunCMD(new List<string> { "echo \"a  b\"", "echo failed 1>&2", "exit 3" }, ref output));
        Assert.Equal("a  b", output);
        // With no error output, a nonzero exit code becomes "exit code 3", and the output is
        // empty.
        Assert.Equal("exit code 3", ShellHelper.RunCMD(new List<string> { "exit 3" }, ref output));
        Assert.Equal("", output);
    }

    [Fact]
    public void TrayInOut_AddedThenCompletedByWorkUid()
    {
        string workUid = Guid.NewGuid().ToString();
        Assert.Null(Domain.trayInOutDAO.SelectByWorkUid(workUid));
        Domain.trayInOutDAO.Add(new Record_TrayInOut { WorkUid = workUid, TrayCode = "T1", ResourceNumber = "R1", StartNum = 22 });

        Record_TrayInOut model = Domain.trayInOutDAO.SelectByWorkUid(workUid);
        Assert.Equal(22, model.StartNum);
        // OutTime stays at its default until the record is completed.
        Assert.Equal(default(DateTime), model.OutTime);
        // The milliseconds show that the stored out time survives the round trip to the
        // millisecond.
        DateTime outTime = new DateTime(2024, 5, 6, 7, 8, 9, 123);
        model.OutTime = outTime;
        model.CompleteNum = 22;
        model.OkNum = 20;
        model.NgNum = 2;
        Domain.trayInOutDAO.Update(model);

        model = Domain.trayInOutDAO.SelectByWorkUid(workUid);
        Assert.Equal(new object[] { "T1", "R1", outTime, 22, 22, 20, 2 },
            new object[] { model.TrayCode, model.ResourceNumber, model.OutTime, model.StartNum, model.CompleteNum, model.OkNum, model.NgNum });
    }

    [Fact]
    public void GetCountByTime_CountsTraysInAndOutOfTheWindow()
    {
        string resource = NewResource();
        DateTime start = DateTime.Now.AddSeconds(-5);
        foreach (int n in new[] { 20, 24 })
        {
            Domain.trayInOutDAO.Add(new Record_TrayInOut { WorkUid = Guid.NewGuid().ToString(), ResourceNumber = resource, StartNum = n });
        }
        Record_TrayInOut done = new Record_TrayInOut { WorkUid = Guid.NewGuid().ToString(), ResourceNumber = resource, StartNum = 10 };
        Domain.trayInOutDAO.Add(done);
        done.OutTime = DateTime.Now;
        done.CompleteNum = 10;
        done.OkNum = 9;
        done.NgNum = 1;
        Domain.trayInOutDAO.Update(done);

        // The six counts for the window are 3 records, 1 with an out time, 20 + 24 + 10 = 54
        // started, 10 completed, 9 OK and 1 NG. A window ending at start, or an unused resource,
        // gives all zeros.
        Assert.Equal(new[] { 3, 1, 54, 10, 9, 1 }, Domain.trayInOutDAO.GetCountByTime(start, DateTime.Now.AddSeconds(1), resource));
        Assert.Equal(new int[6], Domain.trayInOutDAO.GetCountByTime(start.AddHours(-1), start, resource));
        Assert.Equal(new int[6], Domain.trayInOutDAO.GetCountByTime(start, DateTime.Now.AddSeconds(1), NewResource()));
    }

    [Fact]
    public void Maintain_OneOrderPerResource()
    {
        string resource = NewResource();
        Assert.False(MaintainController.Exists(resource));
        MaintainController.Save(resource, Guid.NewGuid().ToString());
        Assert.True(MaintainController.Exists(resource));
        Assert.False(MaintainController.Exists(NewResource()));
    }

    [Fact]
    public void PreUpdateFile_ReadWithCrc32()
    {
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
        File.WriteAllBytes(file, Encoding.ASCII.GetBytes("123456789"));
        FileCacheCls cache = PreUpdateController.ReadFile(file);
        Assert.Equal(9, cache.FileBytes.Length);
        // This is the CRC-32 check value of the ASCII digits 1 to 9.
        Assert.Equal(0xCBF43926u, cache.CrcValue);
        // A missing file gives null rather than an exception.
        Assert.Null(PreUpdateController.ReadFile(file + ".missing"));
        Assert.Equal(PreUpdateEnum.None, PreUpdateEnum.无更新);
        Assert.Equal(PreUpdateEnum.Saved, PreUpdateEnum.等待预更新);
    }
}
