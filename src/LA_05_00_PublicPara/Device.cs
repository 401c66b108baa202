/*
 * Models one storage location: its settings, runtime state, work information and the queue of
 * commands waiting to be sent. The constructor takes a DeviceType and a TraySpec and uses them to
 * size the channel array, the state arrays and a fresh WorkInfo. LoadWorkInfo then makes sure the
 * .wi SQLite file exists and reads it back. StartWork saves the work to .wi, creates the chart
 * database through CreateChartData and DataTableSqls, and queues an A0 flow command.
 * ClearDeviceInfo resets the work in memory and rewrites .wi. Every command shown here is appended
 * to OrderList inside lock(OrderList).
 */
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
        /// <summary>
        /// These folders are built from the executable's startup folder once, when the class is
        /// first used, so they move with the installation.
        /// </summary>
        public static string WorkInfoDirectory = Application.StartupPath + "\\WorkInfo";
        public static string ChartDataDirectory = Application.StartupPath + "\\ChartData";
        public static string ResultDataDirectory = Application.StartupPath + "\\ResultData";
        public static string HistoryDirectory = Application.StartupPath + "\\History";
        public static string IdleChartDataDirectory = Application.StartupPath + "\\IdleChartData";
        public static string DebugDataDirectory = Application.StartupPath + "\\DebugData";
        /// <summary>
        /// Password passed to every SQLiteEngine this class opens: the .wi, chart and idle files.
        /// SystemCls also uses it for the history file.
        /// </summary>
        public static string SqlitePWD = SqlitePara.DefaultPassword;

        /// <summary>库位列表(设置文件)，batpara为本地屏蔽通道("|"分隔，非0屏蔽)</summary>
        public static TableStruct Tb_DeviceInfo = new TableStruct(TableStruct.Pre_TableName + "DeviceInfo", new[]
        {
            SystemCls.IntColumn("indexnumber"), SystemCls.TextColumn("listnumber"), SystemCls.TextColumn("remotenumber"),
            SystemCls.TextColumn("resourcetier"), SystemCls.TextColumn("ip"), SystemCls.IntColumn("port"), SystemCls.TextColumn("connecttype"),
            SystemCls.IntColumn("visible"), SystemCls.TextColumn("devicetype"), SystemCls.TextColumn("batpara")
        }) { Keys = new List<string> { "indexnumber" } };
        /// <summary>.wi文件的工作信息表</summary>
        public static TableStruct Tb_WorkInfo_Device = new TableStruct("workinfo", new[]
        {
            SystemCls.TextColumn("devicelistnumber"), SystemCls.TextColumn("remotenumber"), SystemCls.IntColumn("mindex"),
            SystemCls.IntColumn("controltype"), SystemCls.IntColumn("man_auto"), SystemCls.TextColumn("processname"), SystemCls.TextColumn("flowname"),
            SystemCls.TextColumn("lotno"), SystemCls.TextColumn("traycode"), SystemCls.TextColumn("batcode"), SystemCls.TextColumn("batpara"),
            SystemCls.TextColumn("batpolarity"), SystemCls.TextColumn("haveexception"), SystemCls.TextColumn("starttime"), SystemCls.TextColumn("endtime"),
            SystemCls.TextColumn("flowinfo"), SystemCls.TextColumn("flowinfopath"), SystemCls.TextColumn("chartdatapath"), SystemCls.TextColumn("workuid"),
            SystemCls.IntColumn("processcode"), SystemCls.TextColumn("totalcapacity")
        });
        /// <summary>曲线文件的工作信息表</summary>
        public static TableStruct Tb_WorkInfo_Chart = new TableStruct("workinfo", new[]
        {
            SystemCls.TextColumn("DeviceListNumber"), SystemCls.TextColumn("remotenumber"), SystemCls.TextColumn("traycode"),
            SystemCls.TextColumn("batcode"), SystemCls.TextColumn("batpara"), SystemCls.TextColumn("starttime"), SystemCls.TextColumn("endtime"),
            SystemCls.TextColumn("processname"), SystemCls.TextColumn("flowname"), SystemCls.TextColumn("flowinfo"), SystemCls.TextColumn("lotno"),
            SystemCls.TextColumn("flowinforemotepath"), SystemCls.IntColumn("havebattemperature"), SystemCls.IntColumn("havechanneldata"),
            SystemCls.IntColumn("channelindexindevice"), SystemCls.TextColumn("workuid")
        });
        /// <summary>历史流程表(History\historyflow.wi)</summary>
        public static TableStruct Tb_RecoverHistoryFlow = new TableStruct("historyflow", new[]
        {
            SystemCls.IntColumn("number"), SystemCls.TextColumn("devicelistnumber"), SystemCls.IntColumn("mindex"), SystemCls.IntColumn("controltype"),
            SystemCls.IntColumn("man_auto"), SystemCls.TextColumn("endtime"), SystemCls.TextColumn("processname"), SystemCls.TextColumn("flowname"),
            SystemCls.TextColumn("lotno"), SystemCls.TextColumn("traycode"), SystemCls.TextColumn("starttime"), SystemCls.TextColumn("flowinfo"),
            SystemCls.TextColumn("chartdatapath"), SystemCls.TextColumn("batcode"), SystemCls.TextColumn("haveexception"), SystemCls.TextColumn("batpara"),
            SystemCls.TextColumn("batpolarity"), SystemCls.TextColumn("totalcapacity"), SystemCls.TextColumn("savetime"),
            SystemCls.TextColumn("lowercomputerinfo"), SystemCls.TextColumn("recovertime"), SystemCls.TextColumn("recoverdevicelistnumber"),
            SystemCls.TextColumn("recoverchannelnumber")
        }) { Keys = new List<string> { "number" } };
        #endregion

        #region 设置
        /// <summary>
        /// Value of the indexnumber column; the default seeded list uses 1 to 4.
        /// </summary>
        public int IndexNumber;
        /// <summary>
        /// SystemCls.Init builds RemoteNumberString as ResourceId + "-" + ResourceTier, for example
        /// "3-1".
        /// </summary>
        public string ListNumber = "", RemoteNumberString = "", ResourceId = "", ResourceTier = "";
        /// <summary>
        /// Stays at loopback until SystemCls.Init parses the ip column; IPAddress.Parse throws on a
        /// malformed value, which ends Init.
        /// </summary>
        public IPAddress IP = IPAddress.Loopback;
        public int Port;
        /// <summary>"TCP"或"UDP"</summary>
        public string ConnectType = "TCP";
        public bool Visible;
        /// <summary>
        /// DeviceType and DeviceSpec are fixed at construction and size Channels,
        /// ChannelDisenableState and the DeviceStates arrays; assigning new ones later does not
        /// resize those arrays.
        /// </summary>
        public DeviceType DeviceType;
        public TraySpec DeviceSpec;
        /// <summary>本地屏蔽通道状态("0"/"1")</summary>
        public string[] ChannelDisenableState;
        #endregion

        #region 状态
        /// <summary>待发送命令队列:发送线程取队首,各线程添加命令,都在lock(OrderList)下进行</summary>
        public List<object[]> OrderList = new List<object[]>();
        /// <summary>
        /// Built from the DeviceType, so its temperature arrays have BoardTemperatureCount and
        /// EnvironmentTemperatureCount entries.
        /// </summary>
        public DeviceStateCls DeviceStates;
        /// <summary>
        /// ClearDeviceInfo(0) replaces this object as a whole, so anyone holding the old reference
        /// does not see the reset.
        /// </summary>
        public WorkInfoCls WorkInfo;
        /// <summary>
        /// One entry per tray cell (DeviceSpec.mTotalCount), which may differ from
        /// DeviceType.ChannelCount. LastChartPoint and ClearDeviceInfo both check Channels.Length
        /// before indexing.
        /// </summary>
        public Channel[] Channels;
        public DebugReadCls DebugData = new DebugReadCls();
        public FrockCls ReceiveFrockData = new FrockCls();
        public Master_VersionCls Master_Version;
        /// <summary>正在处理曲线数据(A6)，处理期间不发A6</summary>
        public bool IsHandleReceiveData;
        /// <summary>只复位设备：收到自动复位(A8)应答时只清除此标记</summary>
        public bool IsOnlyResetDevice;
        /// <summary>与中位机的socket是否连接</summary>
        public bool IsSocketConnected;
        /// <summary>本次工作是手动启动的(WorkInfo.Manual_Auto为0)</summary>
        public bool IsManualStartWork;
        /// <summary>不等IO条件，继续自动流程(用后清除)</summary>
        public bool IsContiune;
        /// <summary>上传MES数据的线程正在执行(每个库位只运行一个)</summary>
        public bool AutoFlowThreadExecute;
        /// <summary>PLC的IO信号异常，进入异常处理流程</summary>
        public bool PlcIOError;
        /// <summary>库位状态</summary>
        public LocationStateEnum LocationState;
        /// <summary>库位子状态(设备运行、设备可工作)</summary>
        public LocationStateEnum SubLocationState;
        /// <summary>自动流程步骤;每次设置(进入或重入步骤,如下发失败退回重发)时执行次数清零、步骤开始时间重计(超时判断以此为起点)</summary>
        public AutoFlowStepEnum AutoFlowStep
        {
            get => mAutoFlowStep;
            set
            {
                // The reset below runs on every assignment, even of the current value. Code that
                // only wants to read or compare the step must therefore not write it back, or it
                // restarts the count and the timeout clock.
                mAutoFlowStep = value;
                AutoFlowExecutedTimes = 0;
                AutoFlowStartTime = DateTime.Now;
            }
        }
        private AutoFlowStepEnum mAutoFlowStep;
        /// <summary>上报调度的异常信息</summary>
        public string UploadWCSException = "";
        /// <summary>自动校准状态(校准工装申请成功时为"1")</summary>
        public string AutoAdjustState = "";
        /// <summary>库位在调度的状态(从ini恢复或由调度设置)</summary>
        public string DeviceRemoteState = "";
        /// <summary>最后上报调度的报警内容(相同时不再上报)</summary>
        public string DeviceWCSRemoteState = "";
        /// <summary>最后的托盘码</summary>
        public string LastTrayCode = "";
        /// <summary>
        /// AutoFlowExecutedTimes and AutoFlowStartTime are reset by every AutoFlowStep assignment;
        /// before the first one, the start time is the construction time.
        /// </summary>
        public int AutoFlowExecutedTimes;
        public DateTime AutoFlowStartTime = DateTime.Now;
        /// <summary>自动流程的提示信息</summary>
        public string AutoFlowInfo = "";
        public float LeakrateVacuumValue;
        public int LeakrateNGFlag;
        /// <summary>下位机升级的允许次数</summary>
        public int UpdateLowComputerCount = 3;
        /// <summary>下位机升级数据</summary>
        public byte[] UpdateLowComputerByteData;
        /// <summary>安全触发方案</summary>
        public object mSafeTriggerScheme;
        /// <summary>各板温最后写入的曲线点</summary>
        public string[] LastBoardTempChartPoint;
        /// <summary>各环温最后写入的曲线点</summary>
        public string[] LastEnvTempChartPoint;
        /// <summary>各通道(首个电池)最后写入的曲线点,复位时据此补写结束点</summary>
        public string[] LastChartPoint => Enumerable.Range(0, DeviceType.ChannelCount).Select(i => i < Channels.Length ? Channels[i].LastChartPoint[0] : null).ToArray();
        /// <summary>
        /// Cleared to "" by InitLastCharts, which runs at construction, at StartWork and at a full
        /// clear.
        /// </summary>
        public string LastAirPressureChartPoint = "";
        /// <summary>收到的Debug数据(0x07)和通道Debug数据(0x08)</summary>
        public event Action<Device, DebugDataModel> EventForReceive0x07;
        /// <summary>
        /// Both events are raised through the DoEvent methods below, synchronously on the caller's
        /// thread.
        /// </summary>
        public event Action<Device, byte[]> EventForReceive0x08;
        /// <summary>
        /// Path of the last file CreateIdleData built tables for, so that repeated calls for the
        /// same existing file skip the SQL.
        /// </summary>
        private string mIdleDataFile;
        #endregion

        /// <summary>
        /// The empty TraySpec has zero cells, so a device made this way has empty Channels and
        /// ChannelDisenableState.
        /// </summary>
        public Device() : this(new DeviceType(), new TraySpec("", 0, 0, "", "")) { }

        public Device(DeviceType deviceType, TraySpec deviceSpec)
        {
            DeviceType = deviceType;
            DeviceSpec = deviceSpec;
            DeviceStates = new DeviceStateCls(deviceType);
            // One Channel per tray cell, each sized by the type's BatPerCH and TrayCount.
            Channels = Enumerable.Range(0, deviceSpec.mTotalCount).Select(i => new Channel(deviceType.BatPerCH, deviceType.TrayCount)).ToArray();
            ChannelDisenableState = Enumerable.Repeat("0", deviceSpec.mTotalCount).ToArray();
            // A fresh work defaults to automatic mode (Manual_Auto 1), whereas ClearDeviceInfo
            // keeps whatever mode is current.
            WorkInfo = NewWorkInfo();
            WorkInfo.Manual_Auto = 1;
            // Must come after Channels is built, because it allocates each channel's
            // LastChartPoint.
            InitLastCharts();
        }

        /// <summary>
        /// Sized by tray count and cell count, so every WorkInfo this class creates matches the
        /// device's spec.
        /// </summary>
        private WorkInfoCls NewWorkInfo() => new WorkInfoCls(DeviceType.TrayCount, DeviceSpec.mTotalCount);

        /// <summary>
        /// 建立本库位的.wi文件(没有时写入空工作、自动模式)并读回工作信息
        /// </summary>
        public void LoadWorkInfo()
        {
            // The file and its table are ensured first, so the count query below always has a
            // table to read.
            WorkInfoDAO.CreateWiFile(this);
            SQLiteEngine db = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD);
            // Only an empty table gets the current in-memory work written; an existing row is left
            // as it is and read back. A failed write throws out of LoadWorkInfo and so out of
            // SystemCls.Init.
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
                // A missing chart path or flow stops the method before anything is written; the
                // catch turns it into a realtime message and a false return.
                if (string.IsNullOrWhiteSpace(WorkInfo.ChartDataPath)) throw new Exception("曲线文件路径为空");
                if (WorkInfo.FlowInfo == null) throw new Exception("没有流程");
                // A start time that is already set is kept; only a blank one gets the current
                // time.
                if (string.IsNullOrWhiteSpace(WorkInfo.StartTime)) WorkInfo.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                WorkInfo.EndTime = null;
                WorkInfo.Working = true;
                // Clears both exception bytes for the new work.
                WorkInfo.HaveException = new byte[2];
                // Runs before the .wi write, so the new work starts with no chart points left from
                // the previous one.
                InitLastCharts();
                WorkInfoDAO.CreateWiFile(this);
                // The .wi file is written before the chart file is created. A failure in either
                // step ends in the catch with a false return.
                string res = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD).ExecuteNoQuery(WorkInfoDAO.GetUpdateForWi(this).ToArray());
                if (res != "ok") throw new Exception(res);
                CreateChartData(WorkInfo.ChartDataPath);
                IsManualStartWork = WorkInfo.Manual_Auto == 0;
                // A0 payload layout: ControlType as 2 bytes in the machine's byte order, then one
                // enable byte per channel, then the flow text as UTF-8. With 24 cells and no
                // channel list, that is 2 + 24 bytes followed by the text.
                List<byte> flow = new List<byte>(BitConverter.GetBytes((short)WorkInfo.FlowInfo.ControlType));
                // Without an explicit channel list, all mTotalCount cells are enabled with byte 1.
                flow.AddRange(WorkInfo.FlowInfo.Channels ?? Enumerable.Repeat((byte)1, DeviceSpec.mTotalCount).ToArray());
                flow.AddRange(Encoding.UTF8.GetBytes(FlowParaCls.FlowinfoToString(WorkInfo.FlowInfo)));
                // Queued as {command code, payload}. Sending happens later, so a true return means
                // the command was queued, not that it was delivered.
                lock (OrderList) OrderList.Add(new object[] { 0xA0, flow.ToArray() });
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
            // Failures throw through Check. StartWork catches them; SystemCls.Init calls this
            // without a catch.
            SQLiteEngine db = new SQLiteEngine(path, SqlitePWD);
            db.CreateTable(Tb_WorkInfo_Chart);
            // Creates one chartdata table per cell and one featuredata table per cell, plus one
            // more featuredata table when the type has channel data. For HC24 (24 cells, channel
            // data) that gives chartdata1..24 and featuredata1..25. Existing tables are kept.
            Check(db.ExecuteNoQuery(DataTableSqls(DeviceSpec.mTotalCount, DeviceSpec.mTotalCount + (DeviceType.HaveChannelData ? 1 : 0))));
            // Deleting first leaves exactly one workinfo row even when the path is reused, such as
            // the open-check template.
            Check(db.ExecuteNoQuery("delete from " + Tb_WorkInfo_Chart.TableName));
            // havebattemperature is 1 only when bit 0x200 of NowdataMask is set, and
            // havechanneldata follows the type. endtime is written as null and
            // channelindexindevice as 0.
            Check(db.ExecuteNoQuery("insert into " + Tb_WorkInfo_Chart.TableName + " values(@l,@r,@t,@b,@p,@s,null,@pn,@fn,@f,@lot,@fp,@bt,@cd,0,@u)",
                new SqliteParameter("@l", ListNumber), new SqliteParameter("@r", RemoteNumberString), new SqliteParameter("@t", WorkInfoDAO.CodesToText(WorkInfo.TrayCode)),
                new SqliteParameter("@b", WorkInfoDAO.CodesToText(WorkInfo.BatCode)), new SqliteParameter("@p", WorkInfoDAO.BytesToText(WorkInfo.BatPara)),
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
            // Skips only when the same path was the last one built and the file still exists; a
            // different path or a deleted file gets its tables built again.
            if (path == mIdleDataFile && FileHelp.FileExist(path)) return;
            // Idle files get chart tables for the larger of cell count and channel count, and no
            // featuredata tables. mIdleDataFile is set only after the SQL succeeds, so a failed
            // build is tried again on the next call.
            Check(new SQLiteEngine(path, SqlitePWD).ExecuteNoQuery(DataTableSqls(Math.Max(DeviceSpec.mTotalCount, DeviceType.ChannelCount), 0)));
            mIdleDataFile = path;
        }

        /// <summary>
        /// 建立曲线文件数据表的语句：chartdata、featuredata、板温、环温各表(编号从1开始)和气压表，每个表一列datainfo
        /// </summary>
        private string[] DataTableSqls(int chartCount, int featureCount)
        {
            // For HC24 called with (24, 25), this makes 24 + 25 + 4 board + 2 environment + 1 air
            // pressure = 56 statements.
            List<string> tableNames = new List<string>();
            tableNames.AddRange(NumberedTableNames("chartdata", chartCount));
            tableNames.AddRange(NumberedTableNames("featuredata", featureCount));
            tableNames.AddRange(NumberedTableNames("boardtemperaturedata", DeviceType.BoardTemperatureCount));
            tableNames.AddRange(NumberedTableNames("environmenttemperaturedata", DeviceType.EnvironmentTemperatureCount));
            tableNames.Add("airpressuredata");
            List<string> sqls = new List<string>();
            foreach (string tableName in tableNames)
            {
                // "if not exists" makes the statements repeatable on a file that already has some
                // of the tables.
                sqls.Add("create table if not exists " + tableName + " (datainfo TEXT)");
            }
            return sqls.ToArray();
        }

        /// <summary>
        /// 编号的表名：名称后接1到count
        /// </summary>
        private static IEnumerable<string> NumberedTableNames(string baseName, int count)
        {
            // A count of 0 yields no names; a negative count throws from Enumerable.Range.
            return Enumerable.Range(1, count).Select(number => baseName + number);
        }

        /// <summary>
        /// 清除库位工作信息(channel为0时整个库位，否则该通道，从1开始)，并写入.wi
        /// </summary>
        public void ClearDeviceInfo() => ClearDeviceInfo(0);

        public void ClearDeviceInfo(int channel)
        {
            // Zero or a negative value clears the whole location. The new WorkInfo keeps the
            // current manual/auto mode, every channel is reset, and the last chart points are
            // cleared.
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
                // Channel 3 resets Channels[2] only. A number above Channels.Length changes
                // nothing in memory, but the .wi file is still rewritten below.
                Channels[channel - 1].InitAfterWorkCompleted();
            }
            // A failed write is only reported to RealtimeInfoList, not thrown as in StartWork and
            // LoadWorkInfo.
            string res = new SQLiteEngine(WorkInfoDAO.WiFile(this), SqlitePWD).ExecuteNoQuery(WorkInfoDAO.GetUpdateForWi(this).ToArray());
            if (res != "ok") SystemCls.RealtimeInfoList.Add("设备(" + ListNumber + ")清除工作信息失败:" + res);
        }

        /// <summary>
        /// 清除最后写入的曲线点(新工作开始前)
        /// </summary>
        public void InitLastCharts()
        {
            // Always 32 slots for board and environment temperatures, whatever the type's counts.
            LastBoardTempChartPoint = new string[32];
            LastEnvTempChartPoint = new string[32];
            LastAirPressureChartPoint = "";
            // Each channel's slots match its own battery count.
            foreach (Channel ch in Channels) ch.LastChartPoint = new string[ch.BatCount];
        }

        /// <summary>
        /// 断开连接时复位实时数据：离线，温度、IO、通道实时值清零
        /// </summary>
        public void InitDeviceRealtimeData()
        {
            DeviceStates.DeviceState = DeviceStateEnum.离线;
            DeviceStates.DeviceException = DeviceExceptionEnum.NORMAL;
            // The arrays are cleared in place, not reallocated, so the lengths set from the
            // DeviceType stay.
            Array.Clear(DeviceStates.BoardTemperatureValue, 0, DeviceStates.BoardTemperatureValue.Length);
            Array.Clear(DeviceStates.EnvironmentTemperatureValue, 0, DeviceStates.EnvironmentTemperatureValue.Length);
            Array.Clear(DeviceStates.IODisplayValue, 0, DeviceStates.IODisplayValue.Length);
            DeviceStates.AirPressureValue = 0;
            DeviceStates.PLCAlarm = "";
            // Channel states are replaced with new objects rather than cleared.
            foreach (Channel ch in Channels) ch.ChannelState = new ChannelStateCls(ch.BatCount);
        }
        #endregion

        #region 命令与事件
        /// <summary>
        /// 发送安全保护参数(0x10)，内容为两个方案的JSON(UTF-8)
        /// </summary>
        public void SendSafeProtectParams(object workParamSetScheme, object safeTriggerScheme)
        {
            // The JSON gets two properties, WorkParamSetScheme and SafeTriggerScheme. A scheme
            // held as a string, as SystemCls.Init stores in mSafeTriggerScheme, is serialized as a
            // JSON string value.
            string json = JsonConvert.SerializeObject(new { WorkParamSetScheme = workParamSetScheme, SafeTriggerScheme = safeTriggerScheme });
            // Queued with command code 0x10, in the same way StartWork queues A0.
            lock (OrderList) OrderList.Add(new object[] { 0x10, Encoding.UTF8.GetBytes(json) });
        }

        /// <summary>
        /// With no subscriber the ?. makes these calls do nothing.
        /// </summary>
        public void Receive0x07DoEvent(DebugDataModel model) => EventForReceive0x07?.Invoke(this, model);
        public void Receive0x08DoEvent(byte[] data) => EventForReceive0x08?.Invoke(this, data);
        #endregion

        /// <summary>
        /// Turns the SQLiteEngine status text into an exception: anything other than "ok" throws
        /// with that text as the message.
        /// </summary>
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
