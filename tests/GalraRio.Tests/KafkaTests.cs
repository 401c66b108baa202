/*
 * Runs the program as a child process in a copy of the test output folder and checks the Kafka
 * messages KafkaStandIn receives from it. Before the start, the child gets its own settings file
 * with short upload intervals and four slots. It also gets its own copy of the LogFactory
 * database, holding a channel ban and a tray record for slot 1-1. The messages are then checked
 * per topic: startup state, per-channel locks, PPM and PARAM. A second test checks that
 * ParaCompareFun queues a parameter only when its value is new or changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GalraRio.Stubs;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using LogFactory;
using LogFactory.Model;
using Mono.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// 状态上传Kafka：Remote.Thread_State_S经KafkaController发往Kafka替身
/// </summary>
public class KafkaTests
{
    [Fact]
    public void StartStateLocksThenStatePpmAndParamsReachTheBroker()
    {
        StandIns.Start();
        string dir = Path.Combine(Path.GetTempPath(), "galrario-kafka-" + Guid.NewGuid().ToString("N").Substring(0, 8));
        Directory.CreateDirectory(Path.Combine(dir, "Log"));
        // Everything except the xunit and test assemblies is copied, so the child starts the
        // program from its own folder.
        foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !Path.GetFileName(f).StartsWith("xunit") && !Path.GetFileName(f).StartsWith("GalraRio.Tests")))
            File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
        // Short intervals in the child's system settings (SystemCls.Init keeps rows already there)
        Directory.CreateDirectory(Path.Combine(dir, "Setting"));
        SQLiteEngine set = new SQLiteEngine(Path.Combine(dir, "Setting", "SettingDevice.set"), SystemCls.SqlitePWD);
        set.CreateTable(SystemCls.Tb_SystemPara);
        foreach (string[] p in new[] { new[] { "Kafka_Topic_REASON_S_Time", "3" }, new[] { "Kafka_Topic_PPM_Time", "10" }, new[] { "Kafka_Topic_PARAM_Time", "4" } })
            Assert.Equal("ok", set.ExecuteNoQuery("insert into Tb_SystemPara values(@k,@v)", new SqliteParameter("@k", p[0]), new SqliteParameter("@v", p[1])));
        // The child's own four slots (stand-in ports 19011-19014), so it takes no cabinet link from this process
        set.CreateTable(Device.Tb_DeviceInfo);
        for (int i = 1; i <= 4; i++)
        {
            CabinetStandIn.StartSlot(19010 + i);
            // Each slot gets resource id i, which is used below to keep only the child's messages,
            // and the port of its own cabinet listener.
            Assert.Equal("ok", set.ExecuteNoQuery("insert into " + Device.Tb_DeviceInfo.TableName + " values(@i,@l,@r,'1','127.0.0.1',@p,'TCP',1,'HC24','')",
                new SqliteParameter("@i", i), new SqliteParameter("@l", "001-00" + i + "-001"), new SqliteParameter("@r", i.ToString()), new SqliteParameter("@p", 19010 + i)));
        }
        // Slot 1-1: channels 2 and 5 locked, and a tray of 22 cells put out 25 s on (after the first PPM window opens, however slow the start)
        Record_ChannelBan ban = new Record_ChannelBan { ResourceNumber = "1-1" };
        ChannelBanData data = new ChannelBanData { Message = "MES锁定" };
        data.AddCh(2);
        data.AddCh(5);
        ban.AddChannelBanData(data);
        ban.RefreshTotal();
        Domain.ChannelBanDAO.Add(ban, null, "");
        Record_TrayInOut tray = new Record_TrayInOut { WorkUid = Guid.NewGuid().ToString(), ResourceNumber = "1-1", TrayCode = "T0001", StartNum = 24 };
        Domain.trayInOutDAO.Add(tray);
        DateTime outTime = DateTime.Now.AddSeconds(25);
        tray.OutTime = outTime;
        tray.CompleteNum = 22;
        Domain.trayInOutDAO.Update(tray);
        // The database is copied here, after the ban and the future out time are written, so the
        // child's copy holds both.
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "LogFactory.db"), Path.Combine(dir, "Log", "LogFactory.db"));
        // These records are written after the copy and give this process an empty latest ban for
        // 1-1 and a past out time. Only the child's copy keeps the lock and the future out time.
        Domain.ChannelBanDAO.Add(new Record_ChannelBan { ResourceNumber = "1-1" }, null, "");
        tray.OutTime = DateTime.Now.AddDays(-1);
        Domain.trayInOutDAO.Update(tray);

        // Only messages stamped after this moment count, so messages from earlier runs are
        // ignored.
        DateTime start = DateTime.Now;
        Process child = StandIns.StartProgram(dir, new List<string>());
        // KafkaStandIn adds messages from its own thread, so the list is read under its lock. Each
        // entry is a topic and its JSON, and a one-character resourceId picks out the child's
        // slots.
        Func<List<Tuple<string, JObject>>> got = () =>
        {
            lock (KafkaStandIn.Received)
                return KafkaStandIn.Received.Select(m => Tuple.Create(m[0], JObject.Parse(m[1])))
                    .Where(m => m.Item2["time"] != null && (DateTime)m.Item2["time"] >= start && ((string)m.Item2["resourceId"] ?? "").Length == 1).ToList();
        };
        try
        {
            // Waits up to 90 s for eight PPM messages, a PARAM message and a 1-1 PPM stamped after
            // the out time.
            Assert.True(SpinWait.SpinUntil(() => got().Count(m => m.Item1 == "PPM") >= 8 && got().Any(m => m.Item1 == "PARAM")
                && got().Any(m => m.Item1 == "PPM" && (string)m.Item2["resourceNumber"] == "1-1" && (DateTime)m.Item2["time"] > outTime), 90000));
        }
        finally
        {
            // The child is killed whatever the outcome. A failure to delete its folder, such as a
            // file still held open, is ignored.
            child.Kill();
            child.WaitForExit(5000);
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
        List<Tuple<string, JObject>> all = got();
        string[] slots = { "1-1", "2-1", "3-1", "4-1" };
        Func<string, string, List<JObject>> of = (topic, slot) => all.Where(m => m.Item1 == topic && (string)m.Item2["resourceNumber"] == slot).Select(m => m.Item2).ToList();
        foreach (string slot in slots)
        {
            // A slot's first state message is the startup one, with stateCode 5; a later
            // non-startup message names PT空闲.
            List<JObject> states = of("REASON_S", slot);
            Assert.True((bool)states[0]["startup"]);
            Assert.Equal(5, (int)states[0]["stateCode"]);
            Assert.Contains(states.Skip(1), o => !(bool)o["startup"] && (string)o["stateName"] == "PT空闲");
        }
        // Only 1-1 has a stored ban: one lock message per cell, locked where the mask bit is set
        List<JObject> locks = of("LOCK", "1-1");
        Assert.Equal(Enumerable.Range(1, 24), locks.Select(o => (int)o["channel"]));
        Assert.Equal(new[] { 2, 5 }, locks.Where(o => (bool)o["locked"]).Select(o => (int)o["channel"]));
        Assert.Empty(all.Where(m => m.Item1 == "LOCK" && (string)m.Item2["resourceNumber"] != "1-1"));
        // PPM is the cells put out in the window: 22 on 1-1 in the window holding the out time, else 0
        Assert.Equal(new[] { 22 }, of("PPM", "1-1").Where(o => (int)o["ppm"] != 0).Select(o => (int)o["ppm"]));
        Assert.True((DateTime)of("PPM", "1-1").First(o => (int)o["ppm"] != 0)["time"] > outTime);
        Assert.All(slots.Skip(1).SelectMany(s => of("PPM", s)), o => Assert.Equal(0, (int)o["ppm"]));
        Assert.Contains(all, m => m.Item1 == "PARAM" && (string)m.Item2["resourceId"] == "1" && m.Item2["params"] is JObject);
        // A charging slot is testing, though its location state stays idle during a run
        Device charging = new Device { ResourceId = "KFK", LocationState = LocationStateEnum.Idle };
        charging.DeviceStates.DeviceState = DeviceStateEnum.Device_Charge;
        // This message is sent from this process, not the child, and the KFK resource id picks it
        // out. The test expects stateCode 38 for a charging slot.
        LogFactory.Controller.KafkaController.SendLocationStateChange(charging, false);
        Func<JObject> sent = () =>
        {
            lock (KafkaStandIn.Received) return KafkaStandIn.Received.Select(m => JObject.Parse(m[1])).FirstOrDefault(o => (string)o["resourceId"] == "KFK");
        };
        Assert.True(SpinWait.SpinUntil(() => sent() != null, 10000));
        Assert.Equal(38, (int)sent()["stateCode"]);
    }

    [Fact]
    public void ParaCompare_QueuesOnlyNewOrChangedValues()
    {
        // uploadDic and UploadList are static and shared with other tests, so a random prefix
        // keeps this test's names apart.
        string name = "Kafka." + Guid.NewGuid().ToString("N").Substring(0, 8) + ".";
        ParaCompareFun.Compare(name + "Voltage", "4200", "2500", "4250");
        // Repeating the same value queues nothing. A new name and a changed value each queue one
        // entry, in call order, and uploadDic keeps the last value.
        ParaCompareFun.Compare(name + "Voltage", "4200", "2500", "4250");
        ParaCompareFun.Compare(name + "Current", "1000", "", "");
        ParaCompareFun.Compare(name + "Voltage", "4150", "2500", "4250");
        List<ParaCompare> queued;
        lock (ParaCompareFun.UploadList) queued = ParaCompareFun.UploadList.Where(o => o.paraName.StartsWith(name)).ToList();
        Assert.Equal(new[] { "Voltage=4200", "Current=1000", "Voltage=4150" }, queued.Select(o => o.paraName.Substring(name.Length) + "=" + o.afterValue));
        Assert.Equal("4150", ParaCompareFun.uploadDic[name + "Voltage"]);
    }
}
