using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_04_00_FlowPara;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位(设备)：设置、连接、状态、工作信息、命令队列和曲线文件
    /// </summary>
    public class Device
    {
        #region 目录与表结构
        public static string WorkInfoDirectory = Application.StartupPath + "\\WorkInfo";
        public static string ChartDataDirectory = Application.StartupPath + "\\ChartData";
        public static string ResultDataDirectory = Application.StartupPath + "\\ResultData";
        public static string HistoryDirectory = Application.StartupPath + "\\History";
        public static string IdleChartDataDirectory = Application.StartupPath + "\\IdleChartData";
        public static string DebugDataDirectory = Application.StartupPath + "\\DebugData";
        public static string SqlitePWD = SqlitePara.DefaultPassword;

        /// <summary>库位列表(设置文件)，batpara为本地屏蔽通道("|"分隔，非0屏蔽)</summary>
        public static TableStruct Tb_DeviceInfo = new TableStruct(TableStruct.Pre_TableName + "DeviceInfo", SystemCls.Cols("indexnumber:i", "listnumber",
            "remotenumber", "resourcetier", "ip", "port:i", "connecttype", "visible:i", "devicetype", "batpara")) { Keys = new List<string> { "indexnumber" } };
        /// <summary>.wi文件的工作信息表</summary>
        public static TableStruct Tb_WorkInfo_Device = new TableStruct("workinfo", SystemCls.Cols("devicelistnumber", "remotenumber", "mindex:i", "controltype:i",
            "man_auto:i", "processname", "flowname", "lotno", "traycode", "batcode", "batpara", "batpolarity", "haveexception", "starttime", "endtime",
            "flowinfo", "flowinfopath", "chartdatapath", "workuid", "processcode:i", "totalcapacity"));
        /// <summary>曲线文件的工作信息表</summary>
        public static TableStruct Tb_WorkInfo_Chart = new TableStruct("workinfo", SystemCls.Cols("DeviceListNumber", "remotenumber", "traycode", "batcode",
            "batpara", "starttime", "endtime", "processname", "flowname", "flowinfo", "lotno", "flowinforemotepath", "havebattemperature:i",
            "havechanneldata:i", "channelindexindevice:i", "workuid"));
        /// <summary>历史流程表(History\historyflow.wi)</summary>
        public static TableStruct Tb_RecoverHistoryFlow = new TableStruct("historyflow", SystemCls.Cols("number:i", "devicelistnumber", "mindex:i",
            "controltype:i", "man_auto:i", "endtime", "processname", "flowname", "lotno", "traycode", "starttime", "flowinfo", "chartdatapath", "batcode",
            "haveexception", "batpara", "batpolarity", "totalcapacity", "savetime", "lowercomputerinfo", "recovertime", "recoverdevicelistnumber",
            "recoverchannelnumber")) { Keys = new List<string> { "number" } };
        #endregion

        #region 设置
        public int IndexNumber;
        public string ListNumber = "", RemoteNumberString = "", ResourceId = "", ResourceTier = "";
        public IPAddress IP = IPAddress.Loopback;
        public int Port;
        /// <summary>"TCP"或"UDP"</summary>
        public string ConnectType = "TCP";
        public bool Visible;
        public DeviceType DeviceType;
        public TraySpec DeviceSpec;
        /// <summary>本地屏蔽通道状态("0"/"1")</summary>
        public string[] ChannelDisenableState;
        #endregion

        #region 状态
        public List<object[]> OrderList = new List<object[]>();
        public DeviceStateCls DeviceStates;
        public WorkInfoCls WorkInfo;
        public Channel[] Channels;
        public DebugReadCls DebugData = new DebugReadCls();
        public FrockCls ReceiveFrockData = new FrockCls();
        public Master_VersionCls Master_Version;
        public bool IsHandleReceiveData, IsOnlyResetDevice, IsSocketConnected, IsManualStartWork, IsContiune, AutoFlowThreadExecute, PlcIOError;
        public LocationStateEnum LocationState, SubLocationState;
        /// <summary>自动流程步骤;每次设置(进入或重入步骤,如下发失败退回重发)时执行次数清零、步骤开始时间重计(超时判断以此为起点)</summary>
        public AutoFlowStepEnum AutoFlowStep
        {
            get => mAutoFlowStep;
            set
            {
                mAutoFlowStep = value;
                AutoFlowExecutedTimes = 0;
                AutoFlowStartTime = DateTime.Now;
            }
        }
        private AutoFlowStepEnum mAutoFlowStep;
        public string AutoFlowInfo = "", UploadWCSException = "", AutoAdjustState = "", DeviceRemoteState = "", DeviceWCSRemoteState = "", LastTrayCode = "";
        public int AutoFlowExecutedTimes;
        public DateTime AutoFlowStartTime = DateTime.Now;
        public float LeakrateVacuumValue;
        public int LeakrateNGFlag;
        /// <summary>下位机升级的允许次数和升级数据</summary>
        public int UpdateLowComputerCount = 3;
        public byte[] UpdateLowComputerByteData;
        /// <summary>安全触发方案</summary>
        public object mSafeTriggerScheme;
        public string[] LastBoardTempChartPoint, LastEnvTempChartPoint;
        /// <summary>各通道(首个电池)最后写入的曲线点,复位时据此补写结束点</summary>
        public string[] LastChartPoint => Enumerable.Range(0, DeviceType.ChannelCount).Select(i => i < Channels.Length ? Channels[i].LastChartPoint[0] : null).ToArray();
        public string LastAirPressureChartPoint = "";
        /// <summary>收到的Debug数据(0x07)和通道Debug数据(0x08)</summary>
        public event Action<Device, DebugDataModel> EventForReceive0x07;
        public event Action<Device, byte[]> EventForReceive0x08;
        private string mIdleDataFile;
        #endregion

        public Device() : this(new DeviceType(), new TraySpec("", 0, 0, "", "")) { }

        public Device(DeviceType deviceType, TraySpec deviceSpec)
        {
            DeviceType = deviceType;
            DeviceSpec = deviceSpec;
            DeviceStates = new DeviceStateCls(deviceType);
            Channels = Enumerable.Range(0, deviceSpec.mTotalCount).Select(i => new Channel(deviceType.BatPerCH, deviceType.TrayCount)).ToArray();
            ChannelDisenableState = Enumerable.Repeat("0", deviceSpec.mTotalCount).ToArray();
            WorkInfo = NewWorkInfo();
            WorkInfo.Manual_Auto = 1;
            InitLastCharts();
        }

        private WorkInfoCls NewWorkInfo() => new WorkInfoCls(DeviceType.TrayCount, DeviceSpec.mTotalCount);

        /// <summary>
        /// 建立本库位的.wi文件(没有时写入空工作、自动模式)并读回工作信息
        /// </summary>
        public void LoadWorkInfo()
        {
            WorkInfoDAO.CreateWiFile(this);
            SQLiteEngine db = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD);
            if (Convert.ToInt32(db.ExecuteScalar("select count(*) from " + Tb_WorkInfo_Device.TableName)) == 0)
                Check(db.ExecuteNoQuery(WorkInfoDAO.GetUpdateForWi(this).ToArray()));
            WorkInfoDAO.Read(this);
        }

        #region 工作
        /// <summary>
        /// 开始工作：写.wi，建立曲线文件(WorkInfo.ChartDataPath)，把下发流程命令A0放入命令队列
        /// </summary>
        /// <returns>数据文件建立失败时false</returns>
        public bool StartWork()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(WorkInfo.ChartDataPath)) throw new Exception("曲线文件路径为空");
                if (WorkInfo.FlowInfo == null) throw new Exception("没有流程");
                if (string.IsNullOrWhiteSpace(WorkInfo.StartTime)) WorkInfo.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                WorkInfo.EndTime = null;
                WorkInfo.Working = true;
                WorkInfo.HaveException = new byte[2];
                InitLastCharts();
                WorkInfoDAO.CreateWiFile(this);
                string res = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD).ExecuteNoQuery(WorkInfoDAO.GetUpdateForWi(this).ToArray());
                if (res != "ok") throw new Exception(res);
                CreateChartData(WorkInfo.ChartDataPath);
                IsManualStartWork = WorkInfo.Manual_Auto == 0;
                List<byte> flow = new List<byte>(BitConverter.GetBytes((short)WorkInfo.FlowInfo.ControlType));
                flow.AddRange(WorkInfo.FlowInfo.Channels ?? Enumerable.Repeat((byte)1, DeviceSpec.mTotalCount).ToArray());
                flow.AddRange(Encoding.UTF8.GetBytes(FlowParaCls.FlowinfoToString(WorkInfo.FlowInfo)));
                OrderList.Add(new object[] { 0xA0, flow.ToArray() });
                SystemCls.RealtimeInfoList.Add("对设备(" + ListNumber + ")下发流程[" + WorkInfo.FlowName + "]");
                return true;
            }
            catch (Exception ex)
            {
                SystemCls.RealtimeInfoList.Add("设备(" + ListNumber + ")创建工作数据失败:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 建立工作的曲线文件：workinfo、chartdataN、featuredataN、板温、环温和气压表
        /// </summary>
        internal void CreateChartData(string path)
        {
            SQLiteEngine db = new SQLiteEngine(path, SqlitePWD);
            db.CreateTable(Tb_WorkInfo_Chart);
            Check(db.ExecuteNoQuery(DataTableSqls(DeviceSpec.mTotalCount, DeviceSpec.mTotalCount + (DeviceType.HaveChannelData ? 1 : 0))));
            Check(db.ExecuteNoQuery("delete from " + Tb_WorkInfo_Chart.TableName));
            Check(db.ExecuteNoQuery("insert into " + Tb_WorkInfo_Chart.TableName + " values(@l,@r,@t,@b,@p,@s,null,@pn,@fn,@f,@lot,@fp,@bt,@cd,0,@u)",
                new SqliteParameter("@l", ListNumber), new SqliteParameter("@r", RemoteNumberString), new SqliteParameter("@t", WorkInfoDAO.Codes(WorkInfo.TrayCode)),
                new SqliteParameter("@b", WorkInfoDAO.Codes(WorkInfo.BatCode)), new SqliteParameter("@p", WorkInfoDAO.Join(WorkInfo.BatPara)),
                new SqliteParameter("@s", WorkInfo.StartTime), new SqliteParameter("@pn", WorkInfo.ProcessName), new SqliteParameter("@fn", WorkInfo.FlowName),
                new SqliteParameter("@f", FlowParaCls.FlowinfoToString(WorkInfo.FlowInfo)), new SqliteParameter("@lot", WorkInfo.LotNo),
                new SqliteParameter("@fp", WorkInfo.FlowInfoPath), new SqliteParameter("@bt", (DevParaCls.NowdataMask & 0x200) != 0 ? 1 : 0),
                new SqliteParameter("@cd", DeviceType.HaveChannelData ? 1 : 0), new SqliteParameter("@u", WorkInfo.WorkUid)));
        }

        /// <summary>
        /// 建立搁置曲线文件(.cht)的表(已建立过的文件跳过)
        /// </summary>
        public void CreateIdleData(string path)
        {
            if (path == mIdleDataFile && FileHelp.FileExist(path)) return;
            Check(new SQLiteEngine(path, SqlitePWD).ExecuteNoQuery(DataTableSqls(Math.Max(DeviceSpec.mTotalCount, DeviceType.ChannelCount), 0)));
            mIdleDataFile = path;
        }

        private string[] DataTableSqls(int chartCount, int featureCount)
        {
            Func<string, int, IEnumerable<string>> tables = (name, n) => Enumerable.Range(1, n).Select(i => name + i);
            return tables("chartdata", chartCount).Concat(tables("featuredata", featureCount)).Concat(tables("boardtemperaturedata", DeviceType.BoardTemperatureCount))
                .Concat(tables("environmenttemperaturedata", DeviceType.EnvironmentTemperatureCount)).Concat(new[] { "airpressuredata" })
                .Select(t => "create table if not exists " + t + " (datainfo TEXT)").ToArray();
        }

        /// <summary>
        /// 清除库位工作信息(channel为0时整个库位，否则该通道，从1开始)，并写入.wi
        /// </summary>
        public void ClearDeviceInfo() => ClearDeviceInfo(0);

        public void ClearDeviceInfo(int channel)
        {
            if (channel <= 0)
            {
                int manualAuto = WorkInfo.Manual_Auto;
                WorkInfo = NewWorkInfo();
                WorkInfo.Manual_Auto = manualAuto;
                foreach (Channel ch in Channels) ch.InitAfterWorkCompleted();
                InitLastCharts();
            }
            else if (channel <= Channels.Length)
            {
                Channels[channel - 1].InitAfterWorkCompleted();
            }
            string res = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD).ExecuteNoQuery(WorkInfoDAO.GetUpdateForWi(this).ToArray());
            if (res != "ok") SystemCls.RealtimeInfoList.Add("设备(" + ListNumber + ")清除工作信息失败:" + res);
        }

        /// <summary>
        /// 清除最后写入的曲线点(新工作开始前)
        /// </summary>
        public void InitLastCharts()
        {
            LastBoardTempChartPoint = new string[32];
            LastEnvTempChartPoint = new string[32];
            LastAirPressureChartPoint = "";
            foreach (Channel ch in Channels) ch.LastChartPoint = new string[ch.BatCount];
        }

        /// <summary>
        /// 断开连接时复位实时数据：离线，温度、IO、通道实时值清零
        /// </summary>
        public void InitDeviceRealtimeData()
        {
            DeviceStates.DeviceState = DeviceStateEnum.离线;
            DeviceStates.DeviceException = DeviceExceptionEnum.NORMAL;
            Array.Clear(DeviceStates.BoardTemperatureValue, 0, DeviceStates.BoardTemperatureValue.Length);
            Array.Clear(DeviceStates.EnvironmentTemperatureValue, 0, DeviceStates.EnvironmentTemperatureValue.Length);
            Array.Clear(DeviceStates.IODisplayValue, 0, DeviceStates.IODisplayValue.Length);
            DeviceStates.AirPressureValue = 0;
            DeviceStates.PLCAlarm = "";
            foreach (Channel ch in Channels) ch.ChannelState = new ChannelStateCls(ch.BatCount);
        }
        #endregion

        #region 命令与事件
        /// <summary>
        /// 发送安全保护参数(0x10)，内容为两个方案的JSON(UTF-8)
        /// </summary>
        public void SendSafeProtectParams(object workParamSetScheme, object safeTriggerScheme)
        {
            string json = JsonConvert.SerializeObject(new { WorkParamSetScheme = workParamSetScheme, SafeTriggerScheme = safeTriggerScheme });
            OrderList.Add(new object[] { 0x10, Encoding.UTF8.GetBytes(json) });
        }

        public void Receive0x07DoEvent(DebugDataModel model) => EventForReceive0x07?.Invoke(this, model);
        public void Receive0x08DoEvent(byte[] data) => EventForReceive0x08?.Invoke(this, data);
        #endregion

        private static void Check(string res) { if (res != "ok") throw new Exception(res); }
    }

    /// <summary>
    /// 自动读取Debug数据的设置
    /// </summary>
    public class DebugReadCls
    {
        public bool IsAutoRead, AutoReadFlag;
        /// <summary>读取的个数</summary>
        public int Count;
        /// <summary>0主板，1旁路板</summary>
        public int Target;
    }
}
