/*
 * Loads the machine's flow type, batteries per channel, channel count and series flag from the
 * settings INI once, writing a default for each missing key, and converts flow information to and
 * from JSON. CheckFlowInfo normalises the step count and rejects invalid step types and loop
 * settings. Only after every step passes does it record each step's parameters through
 * ParaCompareFun, so that changed values queue for upload. SafeProtect reuses the same INI path.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using Newtonsoft.Json;

namespace LA_04_00_FlowPara
{
    /// <summary>
    /// 流程参数:本机流程类型与通道配置,流程信息的读写与检查
    /// </summary>
    public static class FlowParaCls
    {
        #region 本机配置(set\setting.ini [FlowPara],缺失时写入默认值)
        /// <summary>
        /// Built from the executable's folder, so the settings file follows the program rather than
        /// the working directory.
        /// </summary>
        public static readonly string mSetFile = Application.StartupPath + "\\set\\setting.ini";
        public static FlowTypeEnum FlowType;
        /// <summary>每通道电池数</summary>
        public static int BatPerChannel;
        /// <summary>通道数</summary>
        public static int ChannelCount;
        /// <summary>串联模式</summary>
        public static bool IsSeries;

        /// <summary>
        /// Runs on first use of the class; a value that cannot be parsed throws here and surfaces
        /// as a type initialization failure.
        /// </summary>
        static FlowParaCls()
        {
            // Parsing ignores case, so hr or Hr in the INI both give FlowTypeEnum.HR.
            FlowType = (FlowTypeEnum)Enum.Parse(typeof(FlowTypeEnum), ReadPara("FlowType", FlowTypeEnum.HR.ToString()), true);
            BatPerChannel = int.Parse(ReadPara("BatPerChannel", "1"));
            ChannelCount = int.Parse(ReadPara("ChannelCount", "24"));
            // Only the exact text 1 turns series mode on; any other value, including true, means
            // off.
            IsSeries = ReadPara("IsSeries", "0") == "1";
        }

        private static string ReadPara(string key, string defaultValue)
        {
            // An empty result counts as a missing key, which is then written with its default, so
            // after the first run the INI lists every setting.
            string value = FileHelp.ReadIniFile("FlowPara", key, mSetFile);
            if (value != "") return value;
            FileHelp.WriteIniFile("FlowPara", key, defaultValue, mSetFile);
            return defaultValue;
        }
        #endregion

        #region 流程信息
        /// <summary>
        /// 流程信息(MES下发的流程文件与.wi中保存的均为其JSON)
        /// </summary>
        public class FlowInfoCls
        {
            public string FlowName;
            /// <summary>控制方式:0设备,1通道,2自动流程</summary>
            public int ControlType;
            /// <summary>按通道的启用标志:1启用,0禁用</summary>
            public byte[] Channels;
            public StepParaCls Section2_Steppara = new StepParaCls();

            /// <summary>
            /// A JSON round trip gives a copy that shares no arrays or step objects with the
            /// source, so edits to the clone leave the original intact.
            /// </summary>
            public FlowInfoCls DeepClone()
            {
                return StringToFlowinfo(FlowinfoToString(this));
            }
        }

        public static string FlowinfoToString(FlowInfoCls flowInfo)
        {
            return JsonConvert.SerializeObject(flowInfo);
        }

        /// <summary>
        /// 由字符串还原流程;空字符串得到无工步的流程
        /// </summary>
        public static FlowInfoCls StringToFlowinfo(string json)
        {
            // Blank text yields a default flow whose step section exists but has no step array.
            if (string.IsNullOrWhiteSpace(json)) return new FlowInfoCls();
            FlowInfoCls flowInfo = JsonConvert.DeserializeObject<FlowInfoCls>(json);
            // JSON that omits or nulls the step section still leaves a non-null Section2_Steppara,
            // so callers can read it directly.
            if (flowInfo.Section2_Steppara == null) flowInfo.Section2_Steppara = new StepParaCls();
            return flowInfo;
        }

        /// <summary>
        /// 检查MES流程:null返回null;工步数按工步表修正;工步类型、循环工步不合法时抛出异常;
        /// 通过后各工步参数记入参数比对(变化的上传)
        /// </summary>
        public static FlowInfoCls CheckFlowInfo(FlowInfoCls flowInfo)
        {
            if (flowInfo == null) return null;
            if (flowInfo.Section2_Steppara == null) flowInfo.Section2_Steppara = new StepParaCls();
            StepInfoCls[] steps = flowInfo.Section2_Steppara.StepInfo;
            if (steps == null) return flowInfo;
            // With four steps, a StepNum of 0 or 10 becomes 4, while a StepNum of 2 stays and only
            // the first two steps are checked and recorded.
            if (flowInfo.Section2_Steppara.StepNum <= 0 || flowInfo.Section2_Steppara.StepNum > steps.Length)
            {
                flowInfo.Section2_Steppara.StepNum = steps.Length;
            }
            for (int i = 0; i < flowInfo.Section2_Steppara.StepNum; i++)
            {
                StepInfoCls step = steps[i];
                if (step == null || !Enum.IsDefined(typeof(StepTypeEnum), step.StepType))
                {
                    throw new Exception("工步" + (i + 1) + "类型无效");
                }
                // A loop end needs at least one repeat and a start before itself: at index 3 a
                // start of 0 to 2 passes and 3 fails, and a loop end at index 0 always fails.
                if (step.StepType == StepTypeEnum.循环结束 && (step.WorkTime_Minute < 1 || step.VoltageUpperLimit < 0 || step.VoltageUpperLimit >= i))
                {
                    // Messages number steps from 1, so the start index is shifted by one as well.
                    throw new Exception("工步" + (i + 1) + "循环设置无效(次数" + step.WorkTime_Minute + ",起始工步" + (step.VoltageUpperLimit + 1) + ")");
                }
            }
            // This separate pass runs only once every step has passed, so a rejected flow records
            // no parameters at all.
            for (int i = 0; i < flowInfo.Section2_Steppara.StepNum; i++)
            {
                StepInfoCls step = steps[i];
                string pre = "工步" + (i + 1) + ".";
                // Keys look like 工步1.StepType. The type is recorded as its Chinese description, so
                // a step that switches between alias names of one value counts as unchanged.
                ParaCompareFun.Compare(pre + "StepType", EnumCls.StepTypeChinese(step.StepType), "", "");
                ParaCompareFun.Compare(pre + "WorkTime_Minute", step.WorkTime_Minute.ToString(), "", "");
                ParaCompareFun.Compare(pre + "Current", step.Current.ToString(), "", "");
                ParaCompareFun.Compare(pre + "Voltage", step.Voltage.ToString(), step.VoltageLowerLimit.ToString(), step.VoltageUpperLimit.ToString());
            }
            return flowInfo;
        }
        #endregion
    }

    /// <summary>
    /// 工步参数段
    /// </summary>
    public class StepParaCls
    {
        /// <summary>有效工步数</summary>
        public int StepNum;
        public StepInfoCls[] StepInfo;
    }

    /// <summary>
    /// 一个工步;循环结束工步:WorkTime_Minute为循环次数,VoltageUpperLimit为循环起始工步序号(0起)
    /// </summary>
    public class StepInfoCls
    {
        public StepTypeEnum StepType;
        /// <summary>工步时间(分钟)</summary>
        public int WorkTime_Minute;
        /// <summary>电流(mA,充电/放电工步)</summary>
        public int Current;
        /// <summary>恒压电压(mV)</summary>
        public int Voltage;
        /// <summary>截止电流(mA)</summary>
        public int CutOffCurrent;
        /// <summary>电压上限(mV)</summary>
        public int VoltageUpperLimit;
        /// <summary>电压下限(mV)</summary>
        public int VoltageLowerLimit;
    }
}
