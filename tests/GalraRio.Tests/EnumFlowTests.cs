/*
 * Checks enum aliases and texts, flow parsing and checking in FlowParaCls, and the packages
 * SubpackageService hands out. Several enums give one state both a Chinese and an English name
 * with the same value, so Assert.Equal on two members passes only when their values match.
 * CheckFlowInfo validates a flow and also feeds changed step parameters into the static
 * ParaCompareFun queue and dictionary. Other tests touch those too, so the queue is drained before
 * a change is measured.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalraRio.Service;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using LA_05_00_PublicPara;
using Newtonsoft.Json;
using Xunit;

public class EnumFlowTests
{
    /// <summary>
    /// StepNum is 0 while StepInfo holds five steps, and CheckFlowInfo sets it to 5. Raising the
    /// VoltageUpperLimit of the type-10 step from 1 to 3 makes the loop check reject the flow.
    /// </summary>
    private const string MesFlowFile = "{\"FlowName\":\"HC_Flow\",\"Section2_Steppara\":{\"StepNum\":0,\"StepInfo\":[" +
        "{\"StepType\":1,\"WorkTime_Minute\":1}," +
        "{\"StepType\":2,\"WorkTime_Minute\":30,\"Current\":12345,\"VoltageUpperLimit\":4200,\"VoltageLowerLimit\":2500}," +
        "{\"StepType\":6,\"WorkTime_Minute\":20,\"Current\":1000,\"VoltageLowerLimit\":2800}," +
        "{\"StepType\":10,\"WorkTime_Minute\":2,\"VoltageUpperLimit\":1}," +
        "{\"StepType\":11}]}}";

    [Fact]
    public void TwoVocabularyNamesOfOneStateShareOneValue()
    {
        Assert.Equal(DeviceStateEnum.空闲, DeviceStateEnum.Device_Idle);
        Assert.Equal(DeviceStateEnum.等待托盘进入, DeviceStateEnum.Device_Wait);
        Assert.Equal(DeviceStateEnum.程序正在运行中, DeviceStateEnum.Device_Run);
        Assert.Equal(DeviceStateEnum.压合完毕待启动, DeviceStateEnum.CanWork);
        // A new enum value is 0, so 离线 is the zero member of DeviceStateEnum and Idle is the zero
        // member of LocationStateEnum.
        Assert.Equal(DeviceStateEnum.离线, new DeviceStateEnum());
        Assert.Equal(LocationStateEnum.暂停, LocationStateEnum.Pause);
        Assert.Equal(LocationStateEnum.Idle, new LocationStateEnum());
        Assert.Equal(DeviceExceptionEnum.无故障, DeviceExceptionEnum.NORMAL);
        Assert.Equal(DeviceExceptionEnum.烟感报警, DeviceExceptionEnum.safe_miss_neg_smoke_sensor);
        Assert.Equal(StepTypeEnum.循环结束, StepTypeEnum.Data);
        Assert.Equal(StepTypeEnum.工步结束, StepTypeEnum.Loop);
        Assert.Equal((int)StepTypeEnum.工步结束, (int)WorkStepStateEnum.ExitWork);
        Assert.Equal(AutoFlowStepEnum.非工作准备状态, AutoFlowStepEnum.NoControl);
        Assert.Equal(AutoFlowStepEnum.下发流程, AutoFlowStepEnum.Send_Process);
        Assert.Equal(AutoFlowStepEnum.压合完成待启动, AutoFlowStepEnum.Leakrate);
        Assert.Equal(AutoFlowStepEnum.启动完成未下发启动, AutoFlowStepEnum.Start_Confirm);
        Assert.Equal(AutoFlowStepEnum.程序启动成功, AutoFlowStepEnum.Work);
        Assert.Equal(AutoFlowStepEnum.上传数据, AutoFlowStepEnum.SetAutoOut);
        Assert.Equal(AutoFlowStepEnum.测试完成待取出, AutoFlowStepEnum.CmdAGV_Remove);
        // Remote tells the stage by order: starting steps lie in [托盘进入, 程序启动成功), removal from 取盘前通知绝缘复测 on
        Assert.True(AutoFlowStepEnum.开路检查 < AutoFlowStepEnum.托盘进入 && AutoFlowStepEnum.启动完成待确认 < AutoFlowStepEnum.程序启动成功);
        Assert.True(AutoFlowStepEnum.托盘异常取出 < AutoFlowStepEnum.取盘前通知绝缘复测 && AutoFlowStepEnum.托盘取走完打开夹具 > AutoFlowStepEnum.取盘前通知绝缘复测);
    }

    [Fact]
    public void MesFlowFileRoundTripsThroughTheWiStringAndDeepCloneIsIndependent()
    {
        FlowParaCls.FlowInfoCls flow = FlowParaCls.CheckFlowInfo(JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(MesFlowFile));
        Assert.Equal(5, flow.Section2_Steppara.StepNum);
        // Changing a nested step and Channels on the clone leaves the original alone, so DeepClone
        // copies the step list too.
        FlowParaCls.FlowInfoCls clone = flow.DeepClone();
        clone.Section2_Steppara.StepInfo[1].Current = 1;
        clone.Channels = new byte[] { 1, 0 };
        Assert.Equal(12345, flow.Section2_Steppara.StepInfo[1].Current);
        Assert.Null(flow.Channels);

        // The string form keeps FlowName, Channels and the step types, with types 10 and 11 coming
        // back as Data and Loop. An empty string gives a flow with StepNum 0 rather than null.
        FlowParaCls.FlowInfoCls back = FlowParaCls.StringToFlowinfo(FlowParaCls.FlowinfoToString(clone));
        Assert.Equal("HC_Flow", back.FlowName);
        Assert.Equal(new byte[] { 1, 0 }, back.Channels);
        Assert.Equal(new[] { StepTypeEnum.暂停, StepTypeEnum.恒流充电, StepTypeEnum.恒流放电, StepTypeEnum.Data, StepTypeEnum.Loop },
            back.Section2_Steppara.StepInfo.Select(s => s.StepType).ToArray());
        Assert.Equal(4200, back.Section2_Steppara.StepInfo[1].VoltageUpperLimit);
        Assert.Equal(0, FlowParaCls.StringToFlowinfo("").Section2_Steppara.StepNum);
    }

    [Fact]
    public void CheckFlowInfoRejectsABadLoopAndQueuesOnlyChangedParameters()
    {
        FlowParaCls.FlowInfoCls bad = JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(MesFlowFile.Replace("\"VoltageUpperLimit\":1}", "\"VoltageUpperLimit\":3}"));
        // Assert.Throws<Exception> matches only the exact type, so the check must throw a plain
        // Exception.
        Assert.Contains("循环设置无效", Assert.Throws<Exception>(() => FlowParaCls.CheckFlowInfo(bad)).Message);
        Assert.Null(FlowParaCls.CheckFlowInfo(null));

        FlowParaCls.CheckFlowInfo(JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(MesFlowFile));
        // The queue is static and shared, so it is emptied under its lock. The first CheckFlowInfo
        // call stores the original values, and the drain throws away whatever that call queued.
        Func<List<ParaCompare>> drain = () => { var l = new List<ParaCompare>(); lock (ParaCompareFun.UploadList) while (ParaCompareFun.UploadList.Count > 0) l.Add(ParaCompareFun.UploadList.Dequeue()); return l; };
        drain();
        FlowParaCls.CheckFlowInfo(JsonConvert.DeserializeObject<FlowParaCls.FlowInfoCls>(MesFlowFile.Replace("12345", "12346")));
        // Only Current of step 2 changed, from 12345 to 12346, so exactly one entry for that step
        // is queued. Its name is 工步, the 1-based step number, a dot and the property.
        ParaCompare change = Assert.Single(drain(), p => p.paraName.StartsWith("工步2."));
        Assert.Equal("工步2.Current", change.paraName);
        Assert.Equal("12346", change.afterValue);
        Assert.Equal("12346", ParaCompareFun.uploadDic["工步2.Current"]);
    }

    [Fact]
    public void EnumTextsComeFromDescriptionsAndCoverEveryCabinetByte()
    {
        Assert.Equal("压合完毕待启动", EnumCls.GetEnumDescription(DeviceStateEnum.CanWork));
        Assert.Equal("烟感报警", EnumCls.GetEnumDescription<DeviceExceptionEnum>((DeviceExceptionEnum)2));
        // A byte with no enum member gets the fallback text with its value in hex.
        Assert.Equal("未知故障(0x30)", EnumCls.DeviceExceptionChinese((DeviceExceptionEnum)0x30));
        Assert.Equal("电压超上限|温度超上限", EnumCls.BatExceptionChinese(BatExceptionEnum.OverVoltage | BatExceptionEnum.OverTemperature));
        // (BatExceptionEnum)0x09 sets the same two flags as the combination above, so both texts
        // list the same pair joined by |.
        Assert.Equal("OverVoltage|OverTemperature", EnumCls.BatExceptionEnglish((BatExceptionEnum)0x09));
        Assert.Equal(256, EnumCls.BatExceptionEnumDic.Count);
        Assert.Equal("恒流恒压放电", EnumCls.StepTypeChinese(StepTypeEnum.Custom));
        // Index 3 of each stop-code entry is "1" for codes 181 to 183 and "0" for code 1.
        Assert.All(new[] { 181, 182, 183 }, c => Assert.Equal("1", EnumCls.BatStopCodeEnumDic[c][3]));
        Assert.Equal("0", EnumCls.BatStopCodeEnumDic[1][3]);
    }

    [Fact]
    public void SegmentedDownloadHandsOutTheRequestedPackageOfTheSlotData()
    {
        if (SystemCls.AllDevice.Length == 0) SystemCls.Init();
        Device device = SystemCls.AllDevice[1];
        device.UpdateLowComputerByteData = Enumerable.Range(0, 2500).Select(i => (byte)i).ToArray();
        // 2500 bytes split into 1024-byte packages numbered from 1, holding 1024, 1024 and 452
        // bytes. Package 3 starts at byte 2048, after an 8-byte header of two ints that are both 3
        // here because package 3 is also the last. Package 4 does not exist, so it gives null.
        object[] order = SubpackageService.GetOrder(device.IndexNumber, 0x42, 3);
        byte[] content = (byte[])order[1];
        Assert.Equal(0x42, order[0]);
        Assert.Equal(3, BitConverter.ToInt32(content, 0));
        Assert.Equal(3, BitConverter.ToInt32(content, 4));
        Assert.Equal(device.UpdateLowComputerByteData.Skip(2048).ToArray(), content.Skip(8).ToArray());
        Assert.Null(SubpackageService.GetOrder(device.IndexNumber, 0x42, 4));
        device.UpdateLowComputerByteData = null;
    }
}
