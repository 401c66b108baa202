/*
 * Holds the program-wide settings and global objects, which Init loads once from the
 * SettingDevice.set SQLite file. Init first fills in any missing tables and parameters with
 * defaults. It then reads the parameters into static fields through ApplyParas and the Read
 * helpers, builds a DeviceType and TraySpec pair from each type row, and creates one Device per
 * location row, each of which loads its .wi file. All state is static and replaced by Init, so
 * Init must run before anything reads AllDevice or the parameters. The events let other code
 * answer tray and screen-refresh requests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using Mono.Data.Sqlite;
using Newtonsoft.Json;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 系统全局参数：设置与路径、库位列表、全局事件和记录
    /// </summary>
    public static class SystemCls
    {
        #region 路径与设置文件
        /// <summary>
        /// Every path here is built from the startup folder when the class is first used.
        /// </summary>
        public static string SettingDirectory = Application.StartupPath + "\\Setting";
        /// <summary>库位设置文件(库位列表、库位类型、系统参数)</summary>
        public static string Setting_Device_File = SettingDirectory + "\\SettingDevice.set";
        public static string Setting_DataBase_File = SettingDirectory + "\\SettingDataBase.set";
        /// <summary>
        /// Chart file that Init builds from the first location when it is missing.
        /// </summary>
        public static string OpenCheckTemplateFile = SettingDirectory + "\\OpenCheckTemplate.cht";
        public static string OpenCheckDataDir = Application.StartupPath + "\\OpenCheckData";
        public static string MESCSVFilePath = Application.StartupPath + "\\MESCSV";
        public static string SqlitePWD = SqlitePara.DefaultPassword;
        #endregion

        #region 库位与全局对象
        /// <summary>
        /// Empty until Init. Entries follow indexnumber order, so when the numbering has gaps,
        /// AllDevice[n - 1] is not necessarily location n.
        /// </summary>
        public static Device[] AllDevice = new Device[0];
        /// <summary>
        /// Rebuilt by Init with one spec per device type, named after the type.
        /// </summary>
        public static List<TraySpec> AllDeviceSpecList = new List<TraySpec>();
        /// <summary>界面实时信息</summary>
        public static List<string> RealtimeInfoList = new List<string>();
        /// <summary>
        /// ApplyParas replaces Debug and CommonProducer; the record objects below are created once
        /// and kept for the whole run.
        /// </summary>
        public static DebugCls Debug = new DebugCls();
        public static CommonProducerCls CommonProducer = new CommonProducerCls();
        public static LogRecordsCls LogRecords = new LogRecordsCls();
        public static NGRecordsCls NGRecords = new NGRecordsCls();
        public static ReportRecordsCls ReportRecords = new ReportRecordsCls();
        public static RecoverHistoryFlowCls RecoverHistoryFlow = new RecoverHistoryFlowCls();
        public static ExAutoHandleCls exAutoHandleCls = new ExAutoHandleCls();
        /// <summary>批量写曲线时的语句参数(无参数)</summary>
        public static object dataPara = null;
        #endregion

        #region 系统参数(Tb_SystemPara)
        /// <summary>
        /// Filled by ApplyParas: a missing text gives "", a missing number gives 0 and a missing
        /// flag gives false.
        /// </summary>
        public static string UI_Language, PCID, UpVersion, Line, Area;
        public static bool SendTimeStampEnabled, OutOfTempAuto, MesPreLock, SendOrderWithCrc_0x01;
        public static long PcMidDiff;
        /// <summary>
        /// SelectedDeviceIndexNumber starts at 1, and ApplyParas keeps it at least 1.
        /// </summary>
        public static int VoltageRate, MaxLockedChannelCount, BeforeRunBatTemp_Low, BeforeRunBatTemp_UP, OutOfTempChCount,
            MesPreLock_chCount, SelectedDeviceIndexNumber = 1, MaxMesStartError;
        public static double AllBatTempOKWaitTime;
        public static float BeforeRunBatVol_Low, BeforeRunBatVol_UP, BeforeRunPortVol_Low, BeforeRunPortVol_UP, BeforeRunLineVol_Low,
            BeforeRunLineVol_UP, BeforeRunDiffVol_Low, BeforeRunDiffVol_UP, BeforeRunDiffSum_Low, BeforeRunDiffSum_UP;
        /// <summary>
        /// Default alarm names, numbered 1 to 64.
        /// </summary>
        public static string[] PlcAlarmArr = Enumerable.Range(1, 64).Select(i => "PLC报警" + i).ToArray();

        /// <summary>系统参数表：参数名和参数值</summary>
        public static readonly TableStruct Tb_SystemPara = new TableStruct(TableStruct.Pre_TableName + "SystemPara",
            new[] { TextColumn("paraname"), TextColumn("paravalue") }) { Keys = new List<string> { "paraname" } };
        /// <summary>库位类型表</summary>
        private static readonly TableStruct Tb_DeviceType = new TableStruct(TableStruct.Pre_TableName + "DeviceType", new[]
        {
            TextColumn("name"), IntColumn("channelcount"), IntColumn("batperch"), IntColumn("totalbatcount"), IntColumn("traycount"),
            IntColumn("boardtemperaturecount"), IntColumn("environmenttemperaturecount"), IntColumn("boardcount"), IntColumn("controltype"),
            IntColumn("havechanneldata"), TextColumn("io"), IntColumn("powerchannelcount"), TextColumn("cellmapping"), TextColumn("cellenable")
        }) { Keys = new List<string> { "name" } };

        /// <summary>系统参数的默认值(设置表缺少时写入)</summary>
        private static readonly string[,] DefaultParas = {
            { "UI_Language", "cn" }, { "PCID", "PC01" }, { "UpVersion", "1.0.0" }, { "Line", "1" }, { "Area", "1" },
            { "SendTimeStampEnabled", "1" }, { "OutOfTempAuto", "0" }, { "MesPreLock", "0" }, { "SendOrderWithCrc_0x01", "0" },
            { "PcMidDiff", "3000" }, { "VoltageRate", "1" }, { "MaxLockedChannelCount", "24" }, { "BeforeRunBatTemp_Low", "10" },
            { "BeforeRunBatTemp_UP", "45" }, { "OutOfTempChCount", "5" }, { "MesPreLock_chCount", "24" }, { "SelectedDeviceIndexNumber", "1" },
            { "MaxMesStartError", "3" }, { "AllBatTempOKWaitTime", "10" },
            { "BeforeRunBatVol_Low", "1500" }, { "BeforeRunBatVol_UP", "4500" }, { "BeforeRunPortVol_Low", "0" }, { "BeforeRunPortVol_UP", "60000" },
            { "BeforeRunLineVol_Low", "0" }, { "BeforeRunLineVol_UP", "5000" }, { "BeforeRunDiffVol_Low", "-200" }, { "BeforeRunDiffVol_UP", "200" },
            { "BeforeRunDiffSum_Low", "-500" }, { "BeforeRunDiffSum_UP", "500" },
            { "Kafka_BootstrapServers", "127.0.0.1:19092" }, { "Kafka_Topic_REASON_S", "REASON_S" }, { "Kafka_Topic_LOCK", "LOCK" },
            { "Kafka_Topic_OUTPUT", "OUTPUT" }, { "Kafka_Topic_PPM", "PPM" }, { "Kafka_Topic_PARAM", "PARAM" }, { "Kafka_Topic_VISION", "VISION" },
            { "Kafka_Topic_MAINTAIN", "MAINTAIN" }, { "Kafka_Topic_REASON_S_Time", "60" },
            { "Kafka_Topic_PPM_Time", "300" }, { "Kafka_Topic_PARAM_Time", "600" },
            { "Debug_LogSendA6", "0" }, { "Debug_UpMidCompare", "0" }, { "Debug_UpMidHandle", "0" }, { "Debug_LogMidTime", "0" }, { "Debug_StopOpenCheck", "0" },
            { "AutoReset_DeviceEx", "" }, { "AutoReset_BatEx", "" } };
        #endregion

        #region 事件
        /// <summary>
        /// These are Func events: with several subscribers, TrayOutDoEvent and AskTrayInfoDoEvent
        /// see only the last handler's return value, and false when there is none.
        /// </summary>
        public static event Func<string, bool> EventForTrayOut;
        public static event Func<string, bool> EventForAskTrayInfo;
        /// <summary>库位界面刷新(参数为库位序号)</summary>
        public static event Action<int> EventForSystemForm;

        /// <summary>通知调度取出库位托盘(参数为库位远程号RemoteNumberString)</summary>
        public static bool TrayOutDoEvent(string remoteNumber) => EventForTrayOut != null && EventForTrayOut(remoteNumber);
        /// <summary>向调度请求库位托盘信息(参数为库位远程号RemoteNumberString)</summary>
        public static bool AskTrayInfoDoEvent(string remoteNumber) => EventForAskTrayInfo != null && EventForAskTrayInfo(remoteNumber);
        /// <summary>
        /// Does nothing when no form has subscribed.
        /// </summary>
        public static void SystemFormDoEvent(int indexNumber) => EventForSystemForm?.Invoke(indexNumber);
        #endregion

        #region 加载
        /// <summary>
        /// 加载设置：设置表不存在时按默认值建立，然后读回系统参数、库位类型和库位列表，建立AllDevice
        /// </summary>
        public static void Init()
        {
            // Makes sure the Setting folder exists before the SQLite file is opened in it.
            FileHelp.DirectoryExist(SettingDirectory, true);
            SQLiteEngine db = new SQLiteEngine(Setting_Device_File, SqlitePWD);
            // Seeding runs on every start but only fills gaps, so values edited in the file
            // survive.
            SeedTables(db);
            Dictionary<string, string> p = new Dictionary<string, string>();
            DataTable dt = db.ExecuteDataTable("select paraname,paravalue from " + Tb_SystemPara.TableName);
            // A null table means the read failed, and Init stops rather than run with every
            // parameter at zero.
            if (dt == null) throw new Exception("读取系统参数失败:" + Setting_Device_File);
            foreach (DataRow r in dt.Rows) p[r[0].ToString()] = r[1].ToString();
            ApplyParas(p);

            List<DeviceType> types = new List<DeviceType>();
            // Replaced rather than cleared, so calling Init again does not pile up specs.
            AllDeviceSpecList = new List<TraySpec>();
            foreach (DataRow r in db.ExecuteDataTable("select * from " + Tb_DeviceType.TableName).Rows)
            {
                // BatPerCH and TrayCount are clamped to at least 1; any other numeric column that
                // is empty or not an integer becomes 0 through ToInt.
                DeviceType t = new DeviceType
                {
                    Name = r["name"].ToString(), ChannelCount = ToInt(r["channelcount"]), BatPerCH = Math.Max(1, ToInt(r["batperch"])),
                    TotalBatCount = ToInt(r["totalbatcount"]), TrayCount = Math.Max(1, ToInt(r["traycount"])),
                    BoardTemperatureCount = ToInt(r["boardtemperaturecount"]), EnvironmentTemperatureCount = ToInt(r["environmenttemperaturecount"]),
                    BoardCount = ToInt(r["boardcount"]), ControlType = ToInt(r["controltype"]), HaveChannelData = ToInt(r["havechanneldata"]) == 1,
                    IO = r["io"].ToString()
                };
                types.Add(t);
                // The spec uses TotalBatCount as its cell count, so each Device gets one Channel
                // per battery. The default HC24 row gives 24 cells, 24 power channels, mapping
                // 1..24 and every cell enabled.
                AllDeviceSpecList.Add(new TraySpec(t.Name, t.TotalBatCount, ToInt(r["powerchannelcount"]), r["cellmapping"].ToString(), r["cellenable"].ToString()));
            }
            // 安全触发方案(set\setting.ini [SafeProtect])各库位相同,读一次
            string safeTriggerScheme = LA_04_00_FlowPara.SafeProtect.ReadScheme("SafeTriggerScheme");
            List<Device> devices = new List<Device>();
            foreach (DataRow r in db.ExecuteDataTable("select * from " + Device.Tb_DeviceInfo.TableName + " order by indexnumber").Rows)
            {
                // Types are matched by exact name. The First call below cannot fail for a matched
                // type, because every type added a spec with the same name.
                DeviceType t = types.FirstOrDefault(o => o.Name == r["devicetype"].ToString());
                if (t == null) throw new Exception("库位" + r["listnumber"] + "的类型[" + r["devicetype"] + "]不存在");
                Device d = new Device(t, AllDeviceSpecList.First(o => o.mName == t.Name))
                {
                    IndexNumber = ToInt(r["indexnumber"]), ListNumber = r["listnumber"].ToString(), ResourceId = r["remotenumber"].ToString(),
                    ResourceTier = r["resourcetier"].ToString(), IP = IPAddress.Parse(r["ip"].ToString()), Port = ToInt(r["port"]),
                    ConnectType = r["connecttype"].ToString().ToUpper(), Visible = ToInt(r["visible"]) == 1,
                    mSafeTriggerScheme = safeTriggerScheme
                };
                d.RemoteNumberString = d.ResourceId + "-" + d.ResourceTier;
                // Empty segments are dropped before the entries are copied by position, so "1||1"
                // marks the first two channels.
                string[] ban = r["batpara"].ToString().Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < d.ChannelDisenableState.Length && i < ban.Length; i++) d.ChannelDisenableState[i] = ban[i];
                // Each device creates or reads its .wi file before the next one is built; a
                // failure there throws out of Init.
                d.LoadWorkInfo();
                devices.Add(d);
            }
            // Assigned only after every row has loaded, so an Init that throws leaves the previous
            // array in place, although the parameters have already been applied.
            AllDevice = devices.ToArray();
            // 开路检查模板(空曲线文件,库位类型同首个库位)缺少时建立
            if (devices.Count > 0 && !FileHelp.FileExist(OpenCheckTemplateFile)) devices[0].CreateChartData(OpenCheckTemplateFile);
            // Creates the recovery history table when it is missing.
            new SQLiteEngine(Device.HistoryDirectory + "\\historyflow.wi", Device.SqlitePWD).CreateTable(Device.Tb_RecoverHistoryFlow);
        }

        /// <summary>
        /// 设置表缺少时建立并写入默认值(默认库位列表：4个可见库位，类型HC24)
        /// </summary>
        private static void SeedTables(SQLiteEngine db)
        {
            db.CreateTable(Tb_SystemPara);
            // Builds one SELECT per default and joins them with UNION ALL, such as "select @k0 as
            // k,@v0 as v union all select @k1 as k,@v1 as v ...". Names and values are bound as
            // parameters, not pasted into the text.
            string values = string.Join(" union all ", Enumerable.Range(0, DefaultParas.GetLength(0)).Select(i => "select @k" + i + " as k,@v" + i + " as v"));
            SqliteParameter[] ps = Enumerable.Range(0, DefaultParas.GetLength(0))
                .SelectMany(i => new[] { new SqliteParameter("@k" + i, DefaultParas[i, 0]), new SqliteParameter("@v" + i, DefaultParas[i, 1]) }).ToArray();
            // Inserts only names that are not yet in the table. Existing values are never
            // overwritten, and a parameter newly added to DefaultParas appears on the next start.
            Check(db.ExecuteNoQuery("insert into " + Tb_SystemPara.TableName + " select k,v from (" + values + ") where k not in (select paraname from " + Tb_SystemPara.TableName + ")", ps));
            // The type and location tables are seeded only when the table itself is missing; a
            // table that exists but is empty stays empty.
            if (!db.TableExist(Tb_DeviceType.TableName))
            {
                db.CreateTable(Tb_DeviceType);
                Check(db.ExecuteNoQuery("insert into " + Tb_DeviceType.TableName + " values('HC24',24,1,24,1,4,2,4,0,1,'32',24,'','')"));
            }
            if (!db.TableExist(Device.Tb_DeviceInfo.TableName))
            {
                db.CreateTable(Device.Tb_DeviceInfo);
                // Four locations with indexnumber 1 to 4, remote numbers "1" to "4", tier "1" and
                // ports 19001 to 19004.
                string[] listNumbers = { "001-001-001", "001-001-002", "001-002-001", "001-002-002" };
                for (int i = 0; i < listNumbers.Length; i++)
                {
                    Check(db.ExecuteNoQuery("insert into " + Device.Tb_DeviceInfo.TableName + " values(@i,@l,@r,'1','127.0.0.1',@p,'TCP',1,'HC24','')",
                        new SqliteParameter("@i", i + 1), new SqliteParameter("@l", listNumbers[i]), new SqliteParameter("@r", (i + 1).ToString()), new SqliteParameter("@p", 19001 + i)));
                }
            }
        }

        /// <summary>
        /// 把设置表读出的参数(参数名→参数值)写入系统参数、Kafka设置、调试开关和自动复位的异常码；缺少的参数按空值处理
        /// </summary>
        private static void ApplyParas(Dictionary<string, string> paras)
        {
            // Every field is reassigned, so a parameter deleted from the table becomes empty or
            // zero instead of keeping its earlier value.
            UI_Language = ReadText(paras, "UI_Language");
            PCID = ReadText(paras, "PCID");
            UpVersion = ReadText(paras, "UpVersion");
            Line = ReadText(paras, "Line");
            Area = ReadText(paras, "Area");
            SendTimeStampEnabled = ReadBool(paras, "SendTimeStampEnabled");
            OutOfTempAuto = ReadBool(paras, "OutOfTempAuto");
            MesPreLock = ReadBool(paras, "MesPreLock");
            SendOrderWithCrc_0x01 = ReadBool(paras, "SendOrderWithCrc_0x01");
            PcMidDiff = ReadInt(paras, "PcMidDiff");
            VoltageRate = ReadInt(paras, "VoltageRate");
            MaxLockedChannelCount = ReadInt(paras, "MaxLockedChannelCount");
            BeforeRunBatTemp_Low = ReadInt(paras, "BeforeRunBatTemp_Low");
            BeforeRunBatTemp_UP = ReadInt(paras, "BeforeRunBatTemp_UP");
            OutOfTempChCount = ReadInt(paras, "OutOfTempChCount");
            MesPreLock_chCount = ReadInt(paras, "MesPreLock_chCount");
            // Clamped so that a missing or zero value still selects the first location.
            SelectedDeviceIndexNumber = Math.Max(1, ReadInt(paras, "SelectedDeviceIndexNumber"));
            MaxMesStartError = ReadInt(paras, "MaxMesStartError");
            AllBatTempOKWaitTime = ReadFloat(paras, "AllBatTempOKWaitTime");
            BeforeRunBatVol_Low = ReadFloat(paras, "BeforeRunBatVol_Low");
            BeforeRunBatVol_UP = ReadFloat(paras, "BeforeRunBatVol_UP");
            BeforeRunPortVol_Low = ReadFloat(paras, "BeforeRunPortVol_Low");
            BeforeRunPortVol_UP = ReadFloat(paras, "BeforeRunPortVol_UP");
            BeforeRunLineVol_Low = ReadFloat(paras, "BeforeRunLineVol_Low");
            BeforeRunLineVol_UP = ReadFloat(paras, "BeforeRunLineVol_UP");
            BeforeRunDiffVol_Low = ReadFloat(paras, "BeforeRunDiffVol_Low");
            BeforeRunDiffVol_UP = ReadFloat(paras, "BeforeRunDiffVol_UP");
            BeforeRunDiffSum_Low = ReadFloat(paras, "BeforeRunDiffSum_Low");
            BeforeRunDiffSum_UP = ReadFloat(paras, "BeforeRunDiffSum_UP");
            // New objects are created, so code holding the earlier CommonProducer or Debug keeps
            // the old settings.
            CommonProducer = new CommonProducerCls
            {
                BootstrapServers = ReadText(paras, "Kafka_BootstrapServers"),
                Topic_REASON_S = ReadText(paras, "Kafka_Topic_REASON_S"),
                Topic_LOCK = ReadText(paras, "Kafka_Topic_LOCK"),
                Topic_OUTPUT = ReadText(paras, "Kafka_Topic_OUTPUT"),
                Topic_PPM = ReadText(paras, "Kafka_Topic_PPM"),
                Topic_PARAM = ReadText(paras, "Kafka_Topic_PARAM"),
                Topic_VISION = ReadText(paras, "Kafka_Topic_VISION"),
                Topic_MAINTAIN = ReadText(paras, "Kafka_Topic_MAINTAIN"),
                Topic_REASON_S_Time = ReadInt(paras, "Kafka_Topic_REASON_S_Time"),
                Topic_PPM_Time = ReadInt(paras, "Kafka_Topic_PPM_Time"),
                Topic_PARAM_Time = ReadInt(paras, "Kafka_Topic_PARAM_Time")
            };
            Debug = new DebugCls
            {
                LogSendA6 = ReadBool(paras, "Debug_LogSendA6"),
                UpMidCompare = ReadBool(paras, "Debug_UpMidCompare"),
                UpMidHandle = ReadBool(paras, "Debug_UpMidHandle"),
                LogMidTime = ReadBool(paras, "Debug_LogMidTime"),
                StopOpenCheck = ReadBool(paras, "Debug_StopOpenCheck")
            };
            // The exAutoHandleCls object itself is kept; only its channel exception codes are
            // reset from the two text parameters.
            exAutoHandleCls.channelEx.SetCodes(ReadText(paras, "AutoReset_DeviceEx"), ReadText(paras, "AutoReset_BatEx"));
        }

        /// <summary>
        /// 参数的文本值，没有该参数时为空串
        /// </summary>
        private static string ReadText(Dictionary<string, string> paras, string paraName)
        {
            string paraValue;
            // A missing name gives "" rather than null, so callers can use string methods on the
            // result.
            if (paras.TryGetValue(paraName, out paraValue))
            {
                return paraValue;
            }
            return "";
        }

        /// <summary>
        /// 参数的开关值："1"或"true"(不分大小写)为true，其余为false
        /// </summary>
        private static bool ReadBool(Dictionary<string, string> paras, string paraName)
        {
            string paraValue = ReadText(paras, paraName);
            // Example: "1", "True" and "TRUE" give true; "yes", "0" and "" give false.
            return paraValue == "1" || paraValue.ToLower() == "true";
        }

        /// <summary>
        /// 参数的数值，不能转换时为0
        /// </summary>
        private static float ReadFloat(Dictionary<string, string> paras, string paraName)
        {
            float paraValue;
            // float.TryParse uses the current culture, so "1.5" parses only where "." is the
            // decimal separator.
            if (float.TryParse(ReadText(paras, paraName), out paraValue))
            {
                return paraValue;
            }
            return 0;
        }

        /// <summary>
        /// 参数的整数值：数值去掉小数部分，不能转换时为0
        /// </summary>
        private static int ReadInt(Dictionary<string, string> paras, string paraName)
        {
            // Truncates toward zero: "2.9" gives 2 and "-1.5" gives -1. Because the value passes
            // through float, integers above 16777216 can lose their last digits.
            return (int)ReadFloat(paras, paraName);
        }
        #endregion

        /// <summary>
        /// 读版本管控文件(JSON数组：Version/Process/IsValid/ProgramType/Line/Area)，读不到或解析失败返回null
        /// </summary>
        public static List<Model.ProgramVersion> GetVersionsFromPath(string path)
        {
            try
            {
                // A missing file returns null without a message; a read or JSON error logs to
                // RealtimeInfoList and also returns null. A file holding only JSON null also gives
                // null.
                if (!FileHelp.FileExist(path)) return null;
                return JsonConvert.DeserializeObject<List<Model.ProgramVersion>>(FileHelp.ReadTxtFile(path));
            }
            catch (Exception ex)
            {
                RealtimeInfoList.Add("解析版本文件失败:" + path + " " + ex.Message);
                return null;
            }
        }

        #region 辅助
        /// <summary>
        /// 文本列的定义
        /// </summary>
        internal static ColumnStruct TextColumn(string columnName)
        {
            // Internal, so the table definitions in Device and DebugDataCls can share it.
            return new ColumnStruct { columnName = columnName, columnType = ColumnType.Text };
        }

        /// <summary>
        /// 整数列的定义
        /// </summary>
        internal static ColumnStruct IntColumn(string columnName)
        {
            return new ColumnStruct { columnName = columnName, columnType = ColumnType.Int };
        }

        /// <summary>
        /// 表格单元的整数值，不能转换时为0
        /// </summary>
        private static int ToInt(object cellValue)
        {
            int value;
            // Null cells and DBNull both end as 0, since neither gives a parsable string; unlike
            // ReadInt, "2.5" does not parse here and also gives 0.
            if (int.TryParse(cellValue?.ToString(), out value))
            {
                return value;
            }
            return 0;
        }

        /// <summary>
        /// Any SQLiteEngine result other than "ok" becomes an exception with that text, which ends
        /// SeedTables and therefore Init.
        /// </summary>
        private static void Check(string res) { if (res != "ok") throw new Exception(res); }
        #endregion
    }
}
