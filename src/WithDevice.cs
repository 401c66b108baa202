using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Net.Sockets;
using LA_05_00_PublicPara;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using System.Data;
using LA_04_00_FlowPara;
using LA_02_03_UserManagement;
using System.Windows.Forms;
using System.Threading.Tasks;
using LA_09_00_FireControlSystem;

namespace GalraRio
{
    /// <summary>
    /// WithDevice
    /// </summary>
    public class WithDevice
    {
        #region 全局变量和外部事件
        public delegate void delFCAlarm(string message);

        /// <summary>
        /// 委托设备状态变化
        /// </summary>
        /// <param name="device"></param>
        public delegate void delDeviceStateChange(Device device);
        public static event delFCAlarm EventForFCAlarm;
        public static void FCAlarmDoEvent(string message)
        {
            if (EventForFCAlarm != null)
            {
                EventForFCAlarm(message);
            }
        }
        /// <summary>
        /// 设备状态变化事件
        /// </summary>
        public static event delDeviceStateChange EventForDeviceStateChange;

        /// <summary>
        /// 设备状态变化操作
        /// </summary>
        /// <param name="device"></param>
        public static void DeviceStateChangeDoEvent(Device device)
        {
            if (EventForDeviceStateChange != null)
            {
                EventForDeviceStateChange(device);
            }
        }
        /// <summary>
        /// socket对象
        /// </summary>
        private Socket mSocket;

        /// <summary>
        /// 设备对象
        /// </summary>
        private Device mDevice;

        /// <summary>
        /// 设备的序号,用于方便查询
        /// </summary>
        private readonly int mDeviceindex;

        /// <summary>
        /// 相同ip时连接次数统计
        /// </summary>
        private int mConnectCount = 0;

        /// <summary>
        /// 发送命令头字节,固定为"LA"
        /// </summary>
        private readonly byte[] SendOrderHeadBytes = new byte[4] { 0x4C, 0x41, 0x55, 0x55 };

        /// <summary>
        /// 接收命令头字节,固定为"LA"
        /// </summary>
        private readonly byte[] ReceiveOrderHeadBytes = new byte[4] { 0x4C, 0x41, 0xAA, 0xAA };

        /// <summary>
        /// 文件正在写入的标记
        /// </summary>
        private int mLogrecording = 0;
        /// <summary>
        /// 打印错误日志消息的标志
        /// </summary>
        private bool mDebugPrint = false;

        /// <summary>
        /// 是否连接成功
        /// </summary>
        private bool mISConnectedSuccess = false;

        /// <summary>
        /// 查询版本
        /// </summary>
        private bool mQueryVersion = false;

        /// <summary>
        /// 是否发送时间戳了
        /// </summary>
        private bool mIsNeedSendTimestamp = true;
        /// <summary>
        /// 更新下位机的次数
        /// </summary>
        private int UpdateLowComputerCount = 1;

        private int plcAlarm_last_int = 0;
        private short plcAlarm_last_short = 0;

        /// <summary>
        /// 上次收到A2时的电脑时间
        /// </summary>
        private DateTime lastRecePCTime = DateTime.Now;

        /// <summary>
        /// 上次收到A2时的中位机时间
        /// </summary>
        private long lastMidTime = 0;

        /// <summary>
        /// 基准电脑时间
        /// </summary>
        private DateTime baseRecePCTime = DateTime.Now;

        /// <summary>
        /// 基准中位机时间
        /// </summary>
        private long baseMidTime = 0;

        /// <summary>
        /// 接收A6延时指标
        /// </summary>
        private int receiveDelay = 0;

        /// <summary>
        /// 自动外排标志
        /// </summary>
        private bool autoExOutFlag = false;

        /// <summary>
        /// 自动复位通道数
        /// </summary>
        private int autoResetChCount = 0;

        /// <summary>
        /// 禁止通道总数
        /// </summary>
        private int curBanChCount = 0;


        /// <summary>
        /// 发送的自动复位通道掩码
        /// </summary>
        private int autoResetMask = 0;

        /// <summary>
        /// 写磁盘错误次数
        /// </summary>
        private int writeDiskErrorCount = 0;

        /// <summary>
        /// 上中位机时间差过大的连续次数
        /// </summary>
        private int pcMidDiffCount = 0;

        private int lastError = 0;
        #endregion

        #region 流程往来
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="Device"></param>
        public WithDevice(Device Device)
        {
            mDevice = Device;
            mDeviceindex = mDevice.IndexNumber;
            receiveDelay = (((mDeviceindex) % receiveGroup) * (150 / receiveGroup));
            if (mDevice.Visible) //如果不是"不在用"的设备才开线程
            {
                mDevice.OrderList = new List<object[]>();
                mConnectCount = 0;
                InitSimulatePointIndex();
                Thread sendThread = new Thread(new ThreadStart(Thread_Send));
                sendThread.Start();
                Thread ReceiveThread = new Thread(new ThreadStart(Thread_Receive));
                ReceiveThread.Start();
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~WithDevice()
        {
            try
            {
                if (mSocket.Connected)
                {
                    mSocket.Close();
                }
                mSocket.Dispose();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 命令操作

        /// <summary>
        /// 线程发送
        /// </summary>

        private void Thread_Send()
        {
            int offlineRefreshCount = 0;
            int safeTriggerTicks = 2;
            int statusTicks = 10;
            int curveTicks = 30;
            int timestampTicks = 200;
            while (true)
            {
                try
                {
                    if (mSocket != null && mSocket.Connected && mISConnectedSuccess)
                    {
                        offlineRefreshCount = 1;
                        try
                        {
                            //查询下位机版本信息
                            if ((!mQueryVersion))
                            {
                                mQueryVersion = true;
                                lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0xB2, null });
                                //发送安全保护配置项
                                mDevice.SendSafeProtectParams(LA_04_00_FlowPara.SafeProtect.mSelectedWorkParamSetScheme, mDevice.mSafeTriggerScheme);
                            }
                            object[] obj = null;
                            statusTicks++;
                            curveTicks++;
                            safeTriggerTicks++;
                            //发送时间戳
                            if (SystemCls.SendTimeStampEnabled)
                            {
                                if (mIsNeedSendTimestamp)
                                {
                                    timestampTicks++;
                                    if (timestampTicks >= 200)
                                    {
                                        List<byte> sendData = new List<byte>(8);
                                        DateTime timeStampBase = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));// 当地相对于1970的时间 ，1970 用起止时间
                                        long timeSeconds = (long)(DateTime.Now - timeStampBase).TotalSeconds;
                                        sendData.AddRange(BitConverter.GetBytes(timeSeconds));
                                        obj = new object[] { 0x09, sendData.ToArray() };
                                        lock (this.mDevice.OrderList)
                                        if (!this.mDevice.OrderList.Exists(o => o != null && o.Length != 0 && Equals(o[0], obj[0])))
                                        {
                                            this.mDevice.OrderList.Add(obj);
                                        }
                                        timestampTicks = 0;
                                    }
                                }
                            }
                            //sa2每5次一次
                            if (safeTriggerTicks >= 5)
                            {
                                obj = new object[] { 0x11, null };
                                lock (this.mDevice.OrderList)
                                if (!this.mDevice.OrderList.Exists(o => o != null && o.Length != 0 && Equals(o[0], obj[0])))
                                {
                                    this.mDevice.OrderList.Add(obj);
                                }
                                safeTriggerTicks = 0;
                            }
                            //sa3每23次一次
                            else if (statusTicks >= 23)
                            {
                                statusTicks = 0;
                                obj = new object[4];
                                obj[0] = 0xA2;
                                obj[1] = BitConverter.GetBytes((Int16)(mDevice.DeviceType.HaveChannelData ? 1 : 0));
                                obj[2] = BitConverter.GetBytes((Int16)1);
                                obj[3] = BitConverter.GetBytes(LA_05_00_PublicPara.DevParaCls.NowdataMask);
                                lock (mDevice.OrderList)
                                if (!mDevice.OrderList.Exists(o => o != null && o.Length != 0 && Equals(o[0], obj[0])))
                                {
                                    mDevice.OrderList.Add(obj);
                                }
                            }

                            //sa6
                            if (curveTicks >= 150)
                            {
                                if (!mDevice.IsHandleReceiveData) //处理曲线数据线程中不发A6
                                {
                                    if (writeDiskErrorCount < 3)//连续3次写入磁盘数据库失败后，通知PLC暂停，这时中位机不需要再进行其他写磁盘操作了，
                                    {
                                        if (receiveDelay < 0)
                                        {
                                            curveTicks = 0;
                                            obj = new object[3];
                                            obj[0] = 0xA6;
                                            obj[1] = BitConverter.GetBytes((Int16)(mDevice.DeviceType.HaveChannelData ? 1 : 0));
                                            obj[2] = BitConverter.GetBytes((Int16)1);
                                            lock (mDevice.OrderList)
                                            if (!mDevice.OrderList.Exists(o => o != null && o.Length != 0 && Equals(o[0], obj[0])))
                                            {
                                                mDevice.OrderList.Add(obj);
                                                if (SystemCls.Debug.LogSendA6)
                                                    this.Log_DebugRecord("" + "\t," + mDeviceindex + "\t," + DateTime.Now.ToString("HH:mm:ss.fff") + "" + "\t", 0, false, "ReceiveA6");
                                            }
                                        }
                                        else
                                        {
                                            receiveDelay--;
                                        }
                                    }
                                }
                            }
                            //头板io数据
                            if (mDevice.DeviceStates.IOControlValue.Count(o => o == 0x01) >= 1)
                            {
                                byte[] temp = new byte[16];
                                for (int i = 0; i < mDevice.DeviceStates.IOControlValue.Length; i++)
                                {
                                    temp[i] = Convert.ToByte(mDevice.DeviceStates.IOControlValue[i]);
                                    mDevice.DeviceStates.IOControlValue[i] = 0;
                                }
                                obj = new object[] { 0xAA, temp };
                                lock (mDevice.OrderList) mDevice.OrderList.Add(obj);
                            }
                            //读写操作
                            if (mDevice.OrderList.Count > 0)
                            {
                                lock (mDevice.OrderList) obj = mDevice.OrderList[0];
                                if (obj == null)
                                {
                                    lock (mDevice.OrderList) mDevice.OrderList.Remove(null);
                                    continue;
                                }
                                byte[] SendByte = CompleteSendBytes(obj);
                                mSocket.Send(SendByte);//发送
                                lock (mDevice.OrderList) mDevice.OrderList.Remove(obj);//发送期间队首可能已插入其他命令,移除的是已发送的这一条
                                if (mDebugPrint)
                                {
                                    Log_Record("[send]" + ByteToString16(SendByte), mDeviceindex, false);
                                }

                                int orderFlag = Convert.ToInt32(obj[0]);
                                //发送启动成功或者保存历史流程时，恢复写磁盘错误计数
                                if (0xA8 == orderFlag || 0xB0 == orderFlag)
                                {
                                    writeDiskErrorCount = 0;
                                    pcMidDiffCount = 0;
                                }
                                if (orderFlag == 0xa8) //自动复位
                                {
                                    mDevice.DebugData.IsAutoRead = false;
                                    if (mDevice.IsOnlyResetDevice)
                                    {
                                        mDevice.IsOnlyResetDevice = false;
                                    }
                                    else
                                    {
                                        UInt64 chMask = 0;
                                        if (BitConverter.ToInt32((byte[])obj[1], 0) == 1)
                                        {
                                            if (obj[2] != null)
                                            {
                                                chMask = BitConverter.ToUInt64((byte[])obj[2], 0);
                                            }
                                        }
                                        if (chMask == 0)
                                        {
                                            if (!string.IsNullOrWhiteSpace(mDevice.WorkInfo.ChartDataPath))
                                            {
                                                if (mDevice.DeviceStates.DeviceState != DeviceStateEnum.ChannelCh_Run &&
                                                                         mDevice.DeviceStates.DeviceState != DeviceStateEnum.Device_Run &&
                                                                         mDevice.DeviceStates.DeviceState != DeviceStateEnum.SystemExMode &&
                                                                         mDevice.DeviceStates.DeviceState != DeviceStateEnum.OutSide_Device &&
                                                                         mDevice.DeviceStates.DeviceState != DeviceStateEnum.FactoryMode)
                                                {
                                                    string endTime = DateTime.Now.ToString();
                                                    if (string.IsNullOrWhiteSpace(mDevice.WorkInfo.EndTime))
                                                    {
                                                        mDevice.WorkInfo.EndTime = endTime;
                                                    }
                                                    //记载工作记录
                                                    DateTime dtEnd;
                                                    if (!DateTime.TryParse(mDevice.WorkInfo.EndTime, out dtEnd))
                                                    {
                                                        dtEnd = DateTime.Now;
                                                    }
                                                    LogFactory.Controller.DeviceInfoController.LogWorkInfoEndTime(mDevice.WorkInfo, dtEnd);
                                                    WorkInfoDAO.WriteEndTime(mDevice, endTime);
                                                    ResetWhileWork(mDevice.WorkInfo.ChartDataPath);
                                                }
                                            }
                                            mDevice.ClearDeviceInfo();
                                            mDevice.DeviceStates = new DeviceStateCls(mDevice.DeviceType);
                                            Thread.Sleep(3000);
                                        }
                                        else
                                        {
                                            for (int i = 0; i < mDevice.Channels.Length; i++)
                                            {
                                                if (chMask != 0)
                                                {
                                                    if (((long)chMask & ((long)1 << (mDevice.DeviceSpec.mSetCellMappingIndex[i] - 1))) == 0)
                                                    {
                                                        continue;
                                                    }
                                                }
                                                WorkInfoCls channelWorkInfo = mDevice.Channels[i].WorkInfo;
                                                if (!string.IsNullOrWhiteSpace(channelWorkInfo.ChartDataPath))
                                                {
                                                    if (mDevice.Channels[i].ChannelState.ChRun_Status != ChannelStateEnum.ChannelCh_Run &&
                                                        mDevice.Channels[i].ChannelState.ChRun_Status != ChannelStateEnum.NoUse &&
                                                        mDevice.Channels[i].ChannelState.ChRun_Status != ChannelStateEnum.None)
                                                    {
                                                        string endTime = DateTime.Now.ToString();
                                                        if (string.IsNullOrWhiteSpace(channelWorkInfo.EndTime))
                                                        {
                                                            channelWorkInfo.EndTime = endTime;
                                                        }
                                                        //记载工作记录
                                                        DateTime dtEnd;
                                                        if (!DateTime.TryParse(channelWorkInfo.EndTime, out dtEnd))
                                                        {
                                                            dtEnd = DateTime.Now;
                                                        }
                                                        LogFactory.Controller.DeviceInfoController.LogWorkInfoEndTime(mDevice.Channels[i].WorkInfo, dtEnd, i + 1);
                                                        WorkInfoDAO.WriteEndTime(mDevice, endTime, i + 1);
                                                        ResetWhileWork(channelWorkInfo.ChartDataPath, i + 1);
                                                    }
                                                }
                                            }

                                        }
                                    }

                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            if (!ex.Message.Contains("远程主机强迫关闭了一个现有的连接"))
                                Log_Record("[send_error]" + ex.Message + ex.StackTrace, mDeviceindex, true);
                        }
                    }
                    else  //暂时不管socket的释放问题和网线拔插问题
                    {
                        try
                        {
                            mQueryVersion = false;
                            mIsNeedSendTimestamp = true;
                            //连续发送5次用以刷新设备显示定时数据
                            if (offlineRefreshCount < 5)
                            {
                                mDevice.InitDeviceRealtimeData();
                                offlineRefreshCount++;
                            }
                            mDevice.DeviceStates.IOControlValue = new byte[mDevice.DeviceStates.IOControlValue.Length];
                            if (offlineRefreshCount < 5)
                                DeviceStateChangeDoEvent(mDevice);
                            mSocket?.Close();
                            if (mDevice.ConnectType == "UDP")
                            {
                                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                            }
                            else
                            { mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); }
                            mSocket.SendTimeout = 3000;
                            mSocket.ReceiveTimeout = 7000;
                            mSocket.Connect(mDevice.IP, mDevice.Port);
                            object[] temp = new object[4];
                            temp[0] = 0xA2;
                            temp[1] = BitConverter.GetBytes((Int16)(mDevice.DeviceType.HaveChannelData ? 1 : 0));
                            temp[2] = BitConverter.GetBytes((Int16)1);
                            temp[3] = BitConverter.GetBytes(LA_05_00_PublicPara.DevParaCls.NowdataMask);
                            byte[] SendByte = CompleteSendBytes(temp);
                            mSocket.Send(SendByte);//发送
                        }
                        catch (Exception)
                        {
                            mSocket.Dispose();
                        }
                        finally
                        {
                            Thread.Sleep(2000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log_DebugRecord(ex.Message + ex.StackTrace, mDeviceindex, true, "A2Send");
                }
                finally
                {
                    if (mSocket != null)
                    {
                        mDevice.IsSocketConnected = mSocket.Connected;
                    }
                    else
                    {
                        mDevice.IsSocketConnected = false;
                    }
                    Thread.Sleep(100);
                }
            }//end while
        }

        /// <summary>
        /// 线程接收
        /// </summary>
        private void Thread_Receive()
        {
            int functioncode = 0;
            //数据片
            List<byte> dataSection = new List<byte>();
            while (true)
            {
                try
                {
                    if (mSocket != null && mSocket.Connected)
                    {
                        mSocket.ReceiveBufferSize = 262144;
                        byte[] bt = new byte[262144];
                        int length = mSocket.Receive(bt);
                        if (length <= 0)
                        {
                            mSocket.Close();
                            mSocket.Dispose();
                            continue;
                        }
                        mISConnectedSuccess = true;
                        byte[] dataByte = new byte[length];
                        Array.Copy(bt, dataByte, length);
                        byte[] unparsed;
                        if (dataSection.Count > 0)
                        {
                            dataSection.AddRange(dataByte);
                            unparsed = dataSection.ToArray();
                        }
                        else
                        {
                            unparsed = dataByte;
                        }
                        if (mDebugPrint)
                        {
                            Log_Record("[receive]" + "<length><" + dataByte.Length.ToString("D8") + ">" + ByteToString16(dataByte), mDeviceindex, false);
                        }
                        //恢复数据中分析到的前后两条指令数据
                        bool hasNextFrame = false;
                        do
                        {
                            hasNextFrame = false;
                            //沾包,拆包处理
                            if (unparsed.Length < 16)
                            {
                                //帧头不全,继续新一次接收
                                dataSection = unparsed.ToList();
                                continue;
                            }
                            for (int i = 0; i < ReceiveOrderHeadBytes.Length; i++)
                            {
                                if (ReceiveOrderHeadBytes[i] != unparsed[i])
                                {
                                    throw new Exception("<headerror>");
                                }
                            }
                            bt = new byte[4];
                            Array.Copy(unparsed, 12, bt, 0, 4);
                            int lengthOfData = BitConverter.ToInt32(bt, 0);
                            if (unparsed.Length < (lengthOfData + 17))
                            {
                                //继续新一次接收
                                dataSection = unparsed.ToList();
                                continue;
                            }
                            //组合成符合处理函数的格式
                            byte[] frame;
                            if (unparsed.Length == (lengthOfData + 17))
                            {
                                frame = unparsed;
                                dataSection.Clear();
                            }
                            else
                            {
                                hasNextFrame = true;
                                frame = new byte[lengthOfData + 17];
                                Array.Copy(unparsed, frame, lengthOfData + 17);
                                dataSection.Clear();
                                byte[] rest = new byte[unparsed.Length - lengthOfData - 17];
                                Array.Copy(unparsed, lengthOfData + 17, rest, 0, unparsed.Length - lengthOfData - 17);
                                unparsed = rest;
                            }
                            bt = new byte[2];
                            Array.Copy(frame, 10, bt, 0, 2);
                            functioncode = BitConverter.ToInt16(bt, 0);
                            if (lengthOfData == 1)
                            {
                                bt = new byte[1];
                                bt[0] = frame[16];
                                if (bt[0] == 0xa5) //0xa5操作失败
                                {
                                    throw new Exception("<operatefailure>");
                                }
                            }
                            bt = new byte[lengthOfData + 17];
                            Array.Copy(frame, 0, bt, 0, lengthOfData + 17);
                            if (!BCCCheck(bt))
                            {
                                Log_Record("[BCC_error]" + "<FunctionCode:" + functioncode + ">", mDevice.IndexNumber, true);
                                continue;
                            }
                            byte[] dataContent = new byte[lengthOfData];
                            Array.Copy(frame, 16, dataContent, 0, lengthOfData);
                            string userName = UserManageCls.GetLoginUserName();
                            string trayCode = string.Empty;
                            if (mDevice.WorkInfo != null && mDevice.WorkInfo.TrayCode != null)
                            {
                                trayCode = mDevice.WorkInfo.TrayCode[0];
                            }
                            switch (functioncode)
                            {
                                case 0x01://0xa1 下位机升级命令返回
                                    if (dataContent[0] == 0xaa)
                                    {
                                        if (UpdateLowComputerCount < mDevice.UpdateLowComputerCount && mDevice.UpdateLowComputerByteData != null)//判断是否已经更新次数，如果没有则发送升级命令
                                        {
                                            lock (mDevice.OrderList) mDevice.OrderList.Add(new object[] { 0x01, mDevice.UpdateLowComputerByteData });
                                            UpdateLowComputerCount++;
                                        }
                                        else//如果已经更新次数，则表示下位机程序指令升级失败
                                        {
                                            SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")update monitor failure" : "设备(" + mDevice.ListNumber + ")更新下位机程序失败");
                                            mDevice.UpdateLowComputerByteData = null;
                                            UpdateLowComputerCount = 0x01;
                                        }
                                    }
                                    else
                                    {
                                        SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")update monitor success" : "设备(" + mDevice.ListNumber + ")更新下位机程序成功");
                                        mDevice.UpdateLowComputerByteData = null;
                                        UpdateLowComputerCount = 0x01;
                                    }
                                    break;
                                case 0x02://工况模拟开始
                                    if (dataContent[0] == 0xaa)
                                    {
                                        SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")WorkingSimulation send failure" : "设备(" + mDevice.ListNumber + ")工况模拟参数发送失败");
                                    }
                                    break;

                                case 0x03://设备保存历史流程
                                    try
                                    {
                                        int index = 0;
                                        int channelIndex = BitConverter.ToInt32(dataContent, index);
                                        index += 4;
                                        string flowType = "";
                                        for (int i = 4; i < dataContent.Length; i++)
                                        {
                                            flowType += dataContent[i] + "|";
                                        }
                                        flowType = flowType.Substring(0, flowType.Length - 1);
                                        SQLiteEngine db = new SQLiteEngine(Device.WorkInfoDirectory + "\\" + mDevice.RemoteNumberString + ".wi");//指定数据库名称
                                        DataTable tempdt = db.ExecuteDataTable("select * from  " + LA_05_00_PublicPara.Device.Tb_WorkInfo_Device.TableName + " where controltype=1 and mindex=" + (channelIndex + 1));

                                        if (tempdt == null || tempdt.Rows.Count <= 0)
                                        {
                                            throw new Exception(SystemCls.UI_Language == "en" ? "Failed to query database" : "查询数据库失败");
                                        }
                                        string sql = "insert into  " + Device.Tb_RecoverHistoryFlow.TableName + " (devicelistnumber,mindex,controltype,man_auto,endtime,processname,flowname,lotno,traycode,starttime,flowinfo,chartdatapath,batcode,haveexception,batpara,batpolarity,totalcapacity,savetime,lowercomputerinfo,recovertime,recoverdevicelistnumber,recoverchannelnumber) values ('"
                                            + SqlText(mDevice.ListNumber) + "'," + (channelIndex + 1) + "," + tempdt.Rows[0]["controltype"] + "," + tempdt.Rows[0]["man_auto"] + ",'"
                                            + SqlText(tempdt.Rows[0]["endtime"]) + "','" + SqlText(tempdt.Rows[0]["processname"]) + "','"
                                            + SqlText(tempdt.Rows[0]["flowname"]) + "','" + SqlText(tempdt.Rows[0]["lotno"]) + "','"
                                            + SqlText(tempdt.Rows[0]["traycode"]) + "','" + SqlText(tempdt.Rows[0]["starttime"]) + "','"
                                            + SqlText(tempdt.Rows[0]["flowinfo"]) + "','" + SqlText(tempdt.Rows[0]["chartdatapath"]) + "','"
                                            + SqlText(tempdt.Rows[0]["batcode"].ToString().Split(new char[] { '|' })[1]) + "','"
                                            + SqlText(tempdt.Rows[0]["haveexception"]) + "','"
                                            + SqlText(tempdt.Rows[0]["batpara"]) + "','"
                                            + SqlText(tempdt.Rows[0]["batpolarity"]) + "','"
                                            + SqlText(tempdt.Rows[0]["totalcapacity"]) + "','"
                                            + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','" + flowType + "',null,null,null)";
                                        SQLiteEngine db_cht = new SQLiteEngine(Device.HistoryDirectory + "\\" + "historyflow.wi");//指定数据库名称
                                        db_cht.ExecuteNoQuery(sql);

                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, (channelIndex + 1).ToString(), SystemCls.UI_Language == "en" ? "Historical process saved successfully" : "保存历史流程成功");
                                        string msg;
                                        msg = (channelIndex + 1) + "#";
                                        msg = string.Format(SystemCls.UI_Language == "en" ? "Device({0}) [{1}]Channel save history process successfully" : "对设备({0}) [{1}]通道进行保存历史流程操作成功", this.mDevice.ListNumber, msg);
                                        SystemCls.RealtimeInfoList.Add(msg);
                                        mDevice.ClearDeviceInfo(channelIndex + 1);

                                    }
                                    catch (Exception ex)
                                    {
                                        Log_Record("[receive_error_0x03]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Save history process failure" : "保存历史流程失败");
                                        string msg = string.Format(SystemCls.UI_Language == "en" ? "Device({0})save history process failure" : "对设备({0})进行保存历史流程操作失败", this.mDevice.ListNumber);
                                        SystemCls.RealtimeInfoList.Add(msg);
                                    }
                                    break;
                                case 0x04://设备恢复历史流程
                                    try
                                    {
                                        if (dataContent[0] == 0x55)
                                        {
                                            SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, SystemCls.RecoverHistoryFlow.ChannelIndex.ToString(), SystemCls.UI_Language == "en" ? "Restore historical process success" : "恢复历史流程(返回成功)");
                                            if (SystemCls.RecoverHistoryFlow.ChannelIndex != -1 && SystemCls.RecoverHistoryFlow.number != -1)
                                            {
                                                string traceCode = mDevice.Channels[SystemCls.RecoverHistoryFlow.ChannelIndex - 1].WorkInfo.TrayCode.Length + "|"
                                                                 + string.Join(":", mDevice.Channels[SystemCls.RecoverHistoryFlow.ChannelIndex - 1].WorkInfo.TrayCode);
                                                string sql = "update " + Device.Tb_WorkInfo_Chart.TableName + " set devicelistnumber='"
                                                    + SqlText(this.mDevice.ListNumber) + "',traycode='" + SqlText(traceCode) + "'";
                                                SQLiteEngine db = new SQLiteEngine(mDevice.Channels[SystemCls.RecoverHistoryFlow.ChannelIndex - 1].WorkInfo.ChartDataPath);
                                                db.ExecuteNoQuery(sql);
                                                sql = "update " + LA_05_00_PublicPara.Device.Tb_RecoverHistoryFlow.TableName
                                                     + " set recovertime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                                                     + "',recoverdevicelistnumber='" + SqlText(this.mDevice.ListNumber)
                                                     + "',recoverchannelnumber='" + SystemCls.RecoverHistoryFlow.ChannelIndex
                                                     + "#' where controltype=1 and number=" + SystemCls.RecoverHistoryFlow.number;
                                                SQLiteEngine db_cht = new SQLiteEngine(Device.HistoryDirectory + "\\" + "historyflow.wi");//指定数据库名称
                                                db_cht.ExecuteNoQuery(sql);
                                                SystemCls.RecoverHistoryFlow.ChannelIndex = -1;
                                                SystemCls.RecoverHistoryFlow.number = -1;

                                            }
                                        }
                                        else
                                        {
                                            SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, SystemCls.RecoverHistoryFlow.ChannelIndex.ToString(), SystemCls.UI_Language == "en" ? "Restore historical process failure" : "恢复历史流程(返回失败)");
                                            SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Deivce(" + this.mDevice.ListNumber + ")restore historical process failure" : "设备(" + this.mDevice.ListNumber + ")恢复历史流程返回失败");
                                            SystemCls.RecoverHistoryFlow.ChannelIndex = -1;
                                            SystemCls.RecoverHistoryFlow.number = -1;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SystemCls.RecoverHistoryFlow.ChannelIndex = -1;
                                        SystemCls.RecoverHistoryFlow.number = -1;
                                        Log_Record("[receive_error_0x04]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                    }
                                    break;
                                case 0x07://请求Debug数据
                                    {
                                        if (dataContent.Length == 4)
                                        {
                                            int Target = BitConverter.ToInt32(dataContent, 0);
                                            SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, (Target + 1).ToString(), "读取Debug数据失败", this.mDevice.RemoteNumberString, trayCode);
                                            SystemCls.RealtimeInfoList.Add(DateTime.Now + " 读取设备(" + mDevice.ListNumber + ")Debug数据失败");
                                        }
                                        else
                                        {
                                            byte[] newByte_0x07 = new byte[dataContent.Length];
                                            dataContent.CopyTo(newByte_0x07, 0);
                                            Thread thread = new Thread(() => Thread_HandleReceiveDebugData(newByte_0x07));
                                            thread.Start();
                                        }
                                    }
                                    break;
                                case 0x08://通道Debug数据
                                    {
                                        byte[] newByte = new byte[dataContent.Length];
                                        dataContent.CopyTo(newByte, 0);
                                        mDevice.Receive0x08DoEvent(newByte);
                                    }
                                    break;
                                //设备确认WCS下发时间戳
                                case 0x09:
                                    if (dataContent[0] == 0x55)
                                    {
                                        mIsNeedSendTimestamp = false;
                                    }
                                    else
                                    {
                                        mIsNeedSendTimestamp = true;
                                    }
                                    break;
                                case 0x10://0xb0
                                    if (dataContent[0] != 0x55)
                                    {
                                        SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")send safe protect failure" : "设备(" + mDevice.ListNumber + ")发送安全保护参数返回失败");
                                    }
                                    break;
                                case 0x11://14新增SA2获取安全触发内容
                                    {
                                        if (mDevice.LocationState == LocationStateEnum.Pause) //用户暂停设备时，不处理14,保证库位图一直为暂停
                                        {
                                            break;
                                        }
                                        if (dataContent == null || dataContent.Length < 12) break;
                                        int index = 0x01;
                                        DeviceExceptionEnum errorCode = (DeviceExceptionEnum)dataContent[index];
                                        if (lastError != dataContent[index])
                                        {
                                            lastError = dataContent[index];
                                            string msg = " 设备(" + mDevice.RemoteNumberString + ")触发=>" + EnumCls.GetEnumDescription<DeviceExceptionEnum>(errorCode);
                                            LA_05_00_PublicPara.SystemCls.RealtimeInfoList.Add(msg);
                                            LogFactory.LogHelper.LogInfoFolder(msg, "SafeTrigger");

                                        }
                                        if (CommWithFCSystem.mCommWithFCSystem != null)
                                        {
                                            int locationStartIndex = CommWithFCSystem.mCommWithFCSystem.FCLocationStartIndex;
                                            int indexInFC = locationStartIndex + mDevice.IndexNumber - 1;//消防系统库位编号(0是起始编号)
                                            if (errorCode == DeviceExceptionEnum.safe_miss_System)
                                            {
                                                CommWithFCSystem.mCommWithFCSystem.WriteLocationAlarmStatus(indexInFC);
                                            }
                                            else if (errorCode == DeviceExceptionEnum.safe_miss_neg_smoke_sensor)
                                            {
                                                CommWithFCSystem.mCommWithFCSystem.WriteLocationStart(indexInFC);
                                            }
                                        }
                                    }
                                    break;

                                case 0x12://SA6 00通知设备启动测试
                                    {
                                        if (dataContent[0] == 0x55)
                                        {
                                            autoExOutFlag = false;
                                            autoResetChCount = 0;
                                            autoResetMask = 0;
                                            this.curBanChCount = this.mDevice.WorkInfo.BatPara.Count(o => o == 0x01);
                                            SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Send process success" : "通知设备启动测试(返回成功)", this.mDevice.RemoteNumberString, trayCode);
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.Work;
                                        }
                                        else
                                        {
                                            SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Send start failure" : "通知设备启动测试(返回失败)", this.mDevice.RemoteNumberString, trayCode);
                                            SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.RemoteNumberString + ")send start failure" : "设备(" + mDevice.RemoteNumberString + ")通知设备启动测试失败");
                                            mDevice.UploadWCSException = "[BCS]:设备[" + mDevice.RemoteNumberString + "]通知设备启动测试失败";
                                        }
                                    }
                                    break;
                                case 0x13://SA6 01启动开盖逻辑
                                    {
                                        if (dataContent.Length >= 4)
                                        {
                                            int isOpen = BitConverter.ToInt32(dataContent, 0);
                                            Remote.OpenCheckState[mDevice.IndexNumber - 1] = isOpen;
                                            Console.WriteLine($"{DateTime.Now}  收到返回,当前状态：{isOpen}");
                                        }
                                    }
                                    break;
                                case 0x16://搁置曲线数据
                                    try
                                    {
                                        int chartPointCount = 0;
                                        int boardPointCount = 0;
                                        int envPointCount = 0;
                                        int airPointCount = 0;
                                        bool[] isChannelWriteSuccess = new bool[mDevice.Channels.Length];
                                        bool[] isBoardWriteSuccess = new bool[32];
                                        bool[] isEnvWriteSuccess = new bool[32];
                                        bool isAirWriteSuccess = false;
                                        short pointCount = 0;
                                        int pos;
                                        string chartPoint = "";
                                        int index = 0;
                                        string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                                        List<string>[] channelSql = new List<string>[mDevice.DeviceSpec.mTotalCount];
                                        for (int k = 0; k < channelSql.Length; k++)
                                        {
                                            channelSql[k] = new List<string>();
                                        }
                                        int onePointSize = 48;
                                        short[] dataLen = new short[mDevice.DeviceType.TotalBatCount];
                                        int[] dataStart = new int[mDevice.DeviceType.TotalBatCount];
                                        pointCount = 0;
                                        for (int k = 0; k < mDevice.DeviceType.TotalBatCount; k++)
                                        {
                                            dataLen[k] = BitConverter.ToInt16(dataContent, index + 2 * k);
                                            dataStart[k] = pointCount * onePointSize;
                                            pointCount += dataLen[k];
                                        }
                                        index += mDevice.DeviceType.TotalBatCount * 2;
                                        for (int ch = 0; ch < mDevice.Channels.Length; ch++)
                                        {
                                            int indexInDevice = mDevice.DeviceSpec.mSetCellMappingIndex[ch];
                                            pos = index + dataStart[indexInDevice - 1];
                                            for (int j = 0; j < dataLen[indexInDevice - 1]; j++)
                                            {
                                                int curbytepos = pos + j * onePointSize;
                                                if (AnalyticalIdleCurve(dataContent, curbytepos, ref chartPoint, mDevice.Channels[ch].LastChartPoint[0], nowTime))
                                                {
                                                    mDevice.Channels[ch].LastChartPoint[0] = chartPoint;
                                                    channelSql[ch].Add("insert into chartdata" + (ch + 1).ToString() + " values('" + chartPoint + "')");
                                                    chartPointCount++;
                                                }
                                            }
                                        }
                                        index += pointCount * onePointSize;
                                        //板温
                                        onePointSize = 16;
                                        pointCount = 0;
                                        dataLen = new short[32];
                                        dataStart = new int[32];
                                        for (int k = 0; k < 32; k++)
                                        {
                                            dataLen[k] = BitConverter.ToInt16(dataContent, index + 2 * k);
                                            dataStart[k] = pointCount * onePointSize;
                                            pointCount += dataLen[k];
                                        }
                                        index += 64;
                                        List<string>[] boardSql = new List<string>[32];
                                        for (int k = 0; k < boardSql.Length; k++)
                                        {
                                            boardSql[k] = new List<string>();
                                        }
                                        for (int k = 0; k < 32; k++)
                                        {
                                            if (!(k < mDevice.DeviceType.BoardTemperatureCount))
                                            {
                                                break;
                                            }
                                            pos = index + dataStart[k];
                                            for (int j = 0; j < dataLen[k]; j++)
                                            {
                                                int curbytepos = pos + j * onePointSize;
                                                int pointNo = 0;
                                                chartPoint = BitConverter.ToInt64(dataContent, curbytepos).ToString() + "|";
                                                curbytepos += sizeof(Int64);
                                                curbytepos += sizeof(Int16); //工步序号 暂时没用
                                                chartPoint = chartPoint + ((float)(BitConverter.ToInt16(dataContent, curbytepos) * 0.1)).ToString("0.0") + "|";
                                                curbytepos += sizeof(Int16);
                                                pointNo = BitConverter.ToInt32(dataContent, curbytepos);
                                                chartPoint += pointNo.ToString();
                                                if (string.IsNullOrEmpty(mDevice.LastBoardTempChartPoint[k]) || int.Parse(mDevice.LastBoardTempChartPoint[k].Split('|')[mDevice.LastBoardTempChartPoint[k].Split('|').Length - 1]) < pointNo)
                                                {
                                                    mDevice.LastBoardTempChartPoint[k] = chartPoint;
                                                    boardSql[k].Add("insert into boardtemperaturedata" + (k + 1) + " values('" + chartPoint + "')");
                                                    boardPointCount++;
                                                }
                                            }
                                        }
                                        index += pointCount * onePointSize;
                                        //环温
                                        List<string>[] envSql = new List<string>[32];
                                        for (int k = 0; k < envSql.Length; k++)
                                        {
                                            envSql[k] = new List<string>();
                                        }
                                        onePointSize = 16;
                                        pointCount = 0;
                                        for (int k = 0; k < 32; k++)
                                        {
                                            dataLen[k] = BitConverter.ToInt16(dataContent, index + 2 * k);
                                            dataStart[k] = pointCount * onePointSize;
                                            pointCount += dataLen[k];
                                        }
                                        index += 64;
                                        for (int k = 0; k < 32; k++)
                                        {
                                            if (!(k < mDevice.DeviceType.EnvironmentTemperatureCount))
                                            {
                                                continue;
                                            }
                                            pos = index + dataStart[k];
                                            for (int j = 0; j < dataLen[k]; j++)
                                            {
                                                int curbytepos = pos + j * onePointSize;
                                                int pointNo = 0;
                                                chartPoint = BitConverter.ToInt64(dataContent, curbytepos).ToString() + "|";
                                                curbytepos += sizeof(Int64);
                                                curbytepos += sizeof(Int16); //工步序号 暂时没用
                                                chartPoint = chartPoint + ((float)(BitConverter.ToInt16(dataContent, curbytepos) * 0.1)).ToString("0.0") + "|";
                                                curbytepos += sizeof(Int16);
                                                pointNo = BitConverter.ToInt32(dataContent, curbytepos);
                                                chartPoint += pointNo.ToString();
                                                if (string.IsNullOrEmpty(mDevice.LastEnvTempChartPoint[k]) || int.Parse(mDevice.LastEnvTempChartPoint[k].Split('|')[mDevice.LastEnvTempChartPoint[k].Split('|').Length - 1]) < pointNo)
                                                {
                                                    mDevice.LastEnvTempChartPoint[k] = chartPoint;
                                                    envSql[k].Add("insert into environmenttemperaturedata" + (k + 1) + " values('" + chartPoint + "')");
                                                    envPointCount++;
                                                }
                                            }
                                        }
                                        index += pointCount * onePointSize;
                                        //气压
                                        List<string> airSql = new List<string>();
                                        if (FlowParaCls.FlowType == FlowTypeEnum.OCV)
                                        {
                                            pos = index;
                                            pointCount = BitConverter.ToInt16(dataContent, index);
                                            airPointCount = pointCount;
                                            pos += 2;
                                            for (int j = 0; j < pointCount; j++)
                                            {
                                                int pointNo = 0;
                                                chartPoint = BitConverter.ToInt64(dataContent, pos).ToString() + "|";
                                                pos += sizeof(Int64);
                                                pos += sizeof(Int16); //工步序号 暂时没用
                                                chartPoint = chartPoint + ((float)(BitConverter.ToInt16(dataContent, pos) * 0.1)).ToString("0.0") + "|";
                                                pos += sizeof(Int16);
                                                chartPoint = chartPoint + nowTime + "|";
                                                pointNo = BitConverter.ToInt32(dataContent, pos);
                                                chartPoint += pointNo.ToString();
                                                pos += sizeof(Int32);
                                                if (!string.IsNullOrEmpty(mDevice.LastAirPressureChartPoint))
                                                {
                                                    string[] split = mDevice.LastAirPressureChartPoint.Split(new char[] { '|' });
                                                    if (int.Parse(split[split.Length - 1]) < pointNo)
                                                    {
                                                        airSql.Add("insert into airpressuredata values('" + chartPoint + "')");
                                                        mDevice.LastAirPressureChartPoint = chartPoint;
                                                    }
                                                }
                                                else
                                                {
                                                    airSql.Add("insert into airpressuredata values('" + chartPoint + "')");
                                                    mDevice.LastAirPressureChartPoint = chartPoint;
                                                }
                                            }
                                        }
                                        string filepath = Device.IdleChartDataDirectory + "\\" + this.mDevice.IndexNumber + "_" + DateTime.Now.ToString("yyyyMMdd") + ".cht";
                                        string dbResult = string.Empty;
                                        if (!(chartPointCount <= 0 && boardPointCount <= 0 && envPointCount <= 0) || airPointCount > 0)
                                        {
                                            mDevice.CreateIdleData(filepath);
                                            SQLiteEngine db2 = new SQLiteEngine(filepath);
                                            for (int i2 = 0; i2 < channelSql.Length; i2++)
                                            {
                                                if (channelSql[i2] == null || channelSql[i2].Count < 1) continue;
                                                dbResult = db2.ExecuteNoQuery(channelSql[i2].ToArray());
                                                if (dbResult == "ok")
                                                {
                                                    isChannelWriteSuccess[i2] = true;
                                                }
                                            }
                                            for (int i2 = 0; i2 < boardSql.Length; i2++)
                                            {
                                                if (boardSql[i2] == null || boardSql[i2].Count < 1) continue;
                                                dbResult = db2.ExecuteNoQuery(boardSql[i2].ToArray());
                                                if (dbResult == "ok")
                                                {
                                                    isBoardWriteSuccess[i2] = true;
                                                }
                                            }
                                            for (int i2 = 0; i2 < envSql.Length; i2++)
                                            {
                                                if (envSql[i2] == null || envSql[i2].Count < 1) continue;
                                                dbResult = db2.ExecuteNoQuery(envSql[i2].ToArray());
                                                if (dbResult == "ok")
                                                {
                                                    isEnvWriteSuccess[i2] = true;
                                                }
                                            }
                                            if (airSql.Count > 0)
                                            {
                                                dbResult = db2.ExecuteNoQuery(airSql.ToArray());
                                                if (dbResult == "ok")
                                                {
                                                    isAirWriteSuccess = true;
                                                }
                                            }
                                        }
                                        if (isChannelWriteSuccess.Count(o => o) > 0 || isBoardWriteSuccess.Count(o => o) > 0 || isEnvWriteSuccess.Count(o => o) > 0 || isAirWriteSuccess)
                                        {
                                            object[] ackOrder = new object[] { 0x17, null };
                                            lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(ackOrder);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log_Record("[receive_error_0xa6]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                    }
                                    break;
                                case 0x17:
                                    break;
                                case 0x1B://0x1b
                                    mDevice.ReceiveFrockData.OrderStr = "0x1b";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0x20://0x20
                                    mDevice.ReceiveFrockData.OrderStr = "0x20";
                                    mDevice.ReceiveFrockData.DataBytes = frame;
                                    break;
                                case 0x3A://0x3a
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "修改设备PLC IP和层号", this.mDevice.RemoteNumberString);
                                    break;
                                case 0x42://0x42
                                    if (dataContent.Length >= 4)
                                    {
                                        int index = BitConverter.ToInt32(dataContent, 0);
                                        if (index != 0)
                                        {
                                            //执行剩余数据下发
                                            object[] o = Service.SubpackageService.GetOrder(mDeviceindex, 0x42, index);
                                            if (o != null)
                                            {
                                                lock (mDevice.OrderList) mDevice.OrderList.Add(o);
                                            }
                                        }
                                    }
                                    break;
                                case 0xA0://0xa0:从PC下发流程
                                    if (dataContent[0] == 0x55)
                                    {
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Send process success" : "发送流程(返回成功)", this.mDevice.RemoteNumberString, trayCode);
                                        mDevice.AutoFlowInfo = string.Empty;
                                        if (mDevice.AutoFlowStep == AutoFlowStepEnum.Send_Process)
                                        {
                                            if (FlowParaCls.FlowType == FlowTypeEnum.OCV)
                                            {
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.NoControl;// 无需操作，PLC托盘为1时，自动启动
                                            }
                                            else
                                            {
                                                Thread.Sleep(5000);
                                                //分容无需在 托盘号为1时，PLC自动启动
                                                mDevice.AutoFlowStep = AutoFlowStepEnum.Start_Confirm;
                                            }
                                        }
                                        if (this.mDevice.IsManualStartWork)
                                        {
                                            Task task = new Task(() =>
                                            {
                                                int second = FlowParaCls.FlowType == FlowTypeEnum.OCV ? 300 : 20;
                                                while (second-- > 0)
                                                {
                                                    if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.CanWork)
                                                    {
                                                        byte[] chMapping = new byte[mDevice.DeviceSpec.mPowerChannelCount];
                                                        for (int i = 0; i < mDevice.DeviceSpec.mPowerChannelCount; i++)
                                                        {
                                                            chMapping[i] = 2; //4.6新流程禁止标志从﻿0x0002变为﻿0x00等,表示该通道有电池
                                                        }
                                                        for (int i = 0; i < mDevice.WorkInfo.BatPara.Length; i++)
                                                        {
                                                            int chIndex = mDevice.DeviceSpec.mSetCellMappingIndex[i] - 1;
                                                            chMapping[chIndex] = mDevice.WorkInfo.BatPara[i];
                                                        }
                                                        object[] objSend = new object[2];
                                                        objSend[0] = 0x12;
                                                        objSend[1] = chMapping;
                                                        lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(objSend);
                                                        SystemCls.RealtimeInfoList.Add(" 对设备(" + this.mDevice.RemoteNumberString + ")发送启动信号操作");
                                                        SystemCls.LogRecords.Write_Operate(UserManageCls.GetLoginUserName(), this.mDevice.ListNumber, "", "发送启动信号操作", this.mDevice.RemoteNumberString, mDevice.ResourceTier);
                                                        return;
                                                    }
                                                    Thread.Sleep(1000);
                                                }
                                            });
                                            task.Start();
                                        }
                                        this.mDevice.IsManualStartWork = false;
                                    }
                                    else
                                    {
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Send process fail" : "发送流程(返回失败)", this.mDevice.RemoteNumberString, trayCode);
                                        SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")send process failure" : "设备(" + mDevice.ListNumber + ")发送流程返回失败");
                                        //自动模式下，下发异常
                                        if (mDevice.WorkInfo.Manual_Auto == 1)
                                        {
                                            mDevice.AutoFlowStep = AutoFlowStepEnum.Send_Process;
                                            mDevice.UploadWCSException = "[BCS]:下发流程到设备[" + this.mDevice.RemoteNumberString + "]失败";
                                        }
                                    }
                                    break;
                                case 0xA1://0xa1工步切换
                                    if (dataContent[0] == 0x55)
                                    {
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Switch step success" : "工步切换(返回成功)", this.mDevice.RemoteNumberString, trayCode);
                                    }
                                    else
                                    {
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", SystemCls.UI_Language == "en" ? "Switch step failure" : "工步切换(返回失败)", this.mDevice.RemoteNumberString, trayCode);
                                        SystemCls.RealtimeInfoList.Add(SystemCls.UI_Language == "en" ? "Device(" + mDevice.ListNumber + ")switch step failure" : "设备(" + mDevice.ListNumber + ")工步切换返回失败");
                                    }
                                    break;
                                case 0xa2:
                                    #region 0xa2
                                    try
                                    {
                                        if (SystemCls.Debug.UpMidCompare)
                                        {
                                            byte[] serverStartTime = new byte[8];
                                            Array.Copy(frame, 4, serverStartTime, 2, 6);
                                            serverStartTime = serverStartTime.Reverse().ToArray();
                                            long midTime = BitConverter.ToInt64(serverStartTime, 0);
                                            DateTime pcTime = DateTime.Now;
                                            long pc_midDiff = 0;
                                            long midDiff = 0;
                                            long diff = 0;
                                            if (this.lastMidTime != 0)
                                            {
                                                //更新之前这个last就是base
                                                if (midTime < this.lastMidTime)
                                                {
                                                    this.baseMidTime = midTime;
                                                    this.baseRecePCTime = pcTime;
                                                }
                                                else
                                                {
                                                    pc_midDiff = (long)pcTime.Subtract(baseRecePCTime).TotalMilliseconds;
                                                    midDiff = midTime - this.baseMidTime;
                                                    diff = Math.Abs(pc_midDiff - midDiff);
                                                    if (diff > SystemCls.PcMidDiff)
                                                    {
                                                        this.pcMidDiffCount++;
                                                        if (this.pcMidDiffCount == 3 && SystemCls.Debug.UpMidHandle)
                                                        {
                                                            Thread.Sleep(100);
                                                            lock (this.mDevice.OrderList) this.mDevice.OrderList.Insert(0, new object[] { 0xA9, BitConverter.GetBytes(0) });
                                                            string str = mDevice.RemoteNumberString + " 时间对比差距过大，暂停库位";
                                                            mDevice.AutoFlowInfo = str;
                                                        }
                                                        else if (this.pcMidDiffCount == 3)
                                                        {
                                                            string pLog = $"\t,{pcTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}\t,{midTime}\t,{pc_midDiff},{midDiff},{diff},连续多次时间差过大";
                                                            Log_DebugRecord(pLog, mDeviceindex, false, "MidTime\\Error");
                                                        }

                                                    }
                                                    else
                                                    {
                                                        this.pcMidDiffCount = 0;
                                                    }
                                                }
                                            }
                                            else//第一次发送设定基准
                                            {
                                                this.baseMidTime = midTime;
                                                this.baseRecePCTime = pcTime;
                                            }
                                            if (SystemCls.Debug.LogMidTime)
                                            {
                                                string castLog;
                                                if (this.lastMidTime != 0)
                                                {
                                                    castLog = $"\t,{pcTime.ToString("yyyy-MM-dd HH:mm:ss.fff")}\t,{midTime}\t,{pc_midDiff},{midDiff},{diff}";
                                                }
                                                else
                                                {
                                                    castLog = $"\t,电脑时间,中位机相对时间,电脑时间差(ms),中位机时间差(ms),上中时间差(ms)";
                                                }
                                                Log_DebugRecord(castLog, mDeviceindex, false, "MidTime");
                                            }
                                            lastMidTime = midTime;
                                            lastRecePCTime = pcTime;
                                        }

                                        //首先处理数据
                                        SQLiteEngine dbwork = new SQLiteEngine(Device.WorkInfoDirectory + "\\" + mDevice.RemoteNumberString + ".wi");
                                        int i = 0;
                                        bool IsSeries = BitConverter.ToInt16(dataContent, i) == 1;
                                        i += 2;
                                        bool IsOCV = BitConverter.ToInt16(dataContent, i) == 1;
                                        i += 2;
                                        int mask = BitConverter.ToInt32(dataContent, i);
                                        if (mask != LA_05_00_PublicPara.DevParaCls.NowdataMask)
                                        {
                                            Log_Record(SystemCls.UI_Language == "en" ? "[receive_error_0xa2]:Mask error" : "[receive_error_0xa2]:需求码不对", mDevice.IndexNumber, true);
                                            break;
                                        }
                                        i += 4;
                                        DeviceStateEnum deviceState = this.mDevice.DeviceStates.DeviceState; //发送变化事件
                                        this.mDevice.DeviceStates.DeviceState = (DeviceStateEnum)dataContent[i];
                                        i++;
                                        if (deviceState != this.mDevice.DeviceStates.DeviceState)
                                        {
                                            DeviceStateChangeDoEvent(mDevice);
                                            if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.等待自动校准) LA_08_00_AdjustComm.ParaCls.ReQuestAdjust(mDevice);
                                            if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.ErrorPauseWork ||
                                                mDevice.DeviceStates.DeviceState == DeviceStateEnum.NormalPauseWork)
                                            {
                                                if (!this.autoExOutFlag)
                                                {
                                                    //发送复位失败
                                                    if (SystemCls.exAutoHandleCls.deviceEx.CheckDeviceException(this.mDevice, this.autoResetMask))
                                                    {
                                                        this.autoExOutFlag = true;
                                                        new Task(() =>
                                                        {
                                                            Thread.Sleep(1000 * 16);
                                                            this.mDevice.AutoFlowInfo = " 满足条件[设备暂停且全部通道异常]或[所有通道被自动复位了]，=> 自动排出";
                                                            this.mDevice.AutoFlowStep = AutoFlowStepEnum.SetAutoOut;
                                                        }).Start();
                                                    }
                                                }
                                            }
                                        }
                                        if (mDevice.LocationState == LocationStateEnum.Idle)
                                        {
                                            if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Charge ||
                                                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Discharge ||
                                                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Rest ||
                                                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Run)
                                            {
                                                if (mDevice.SubLocationState != LocationStateEnum.Device_Run)
                                                {
                                                    mDevice.SubLocationState = LocationStateEnum.Device_Run;
                                                    LA_02_10_EnumCls.EnumCls.EnumChangedLocationState();
                                                }
                                            }
                                            else if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Idle ||
                                                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Wait)
                                            {
                                                if (mDevice.SubLocationState != LocationStateEnum.Device_CanWork)
                                                {
                                                    mDevice.SubLocationState = LocationStateEnum.Device_CanWork;
                                                    LA_02_10_EnumCls.EnumCls.EnumChangedLocationState();
                                                }
                                            }
                                            else if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.OutSide_Device ||
                                                                        mDevice.DeviceStates.DeviceState == DeviceStateEnum.ChannelCh_Run)
                                            {
                                                if (mDevice.SubLocationState != LocationStateEnum.Device_Channel)
                                                {
                                                    mDevice.SubLocationState = LocationStateEnum.Device_Channel;
                                                    LA_02_10_EnumCls.EnumCls.EnumChangedLocationState();
                                                }
                                            }
                                        }

                                        DeviceExceptionEnum deviceExceptionCode = (DeviceExceptionEnum)dataContent[i];
                                        if (dataContent[i] != 0 && mDevice.DeviceStates.DeviceException != deviceExceptionCode)
                                        {
                                            if (dataContent[i] == 0x30)
                                            {
                                                if (mDevice.WorkInfo.HaveException[0] == 1)
                                                {
                                                    mDevice.WorkInfo.HaveException[0] = 0;
                                                    dbwork.ExecuteNoQuery("update workinfo set haveexception='" + string.Join<byte>("|", mDevice.WorkInfo.HaveException) + "' where controltype=0");
                                                }
                                            }
                                            else
                                            {
                                                if (mDevice.WorkInfo.HaveException[0] == 0)
                                                {
                                                    mDevice.WorkInfo.HaveException[0] = 1;
                                                    dbwork.ExecuteNoQuery("update workinfo set haveexception='" + string.Join<byte>("|", mDevice.WorkInfo.HaveException) + "' where controltype=0");
                                                }
                                                string strMessage = SystemCls.UI_Language == "en" ? EnumCls.DeviceExceptionEnglish(deviceExceptionCode) : EnumCls.DeviceExceptionChinese(deviceExceptionCode);
                                                LogFactory.Controller.DeviceErrorController.LogDeviceError(mDevice, strMessage, dataContent[i]);
                                            }
                                        }
                                        mDevice.DeviceStates.DeviceException = deviceExceptionCode;
                                        i++;
                                        if (this.mDevice.LocationState != LocationStateEnum.Warn)
                                        {
                                            if (mDevice.DeviceStates.DeviceException != DeviceExceptionEnum.NORMAL)
                                            {
                                                if (this.mDevice.SubLocationState != LocationStateEnum.System_Run)
                                                {
                                                    this.mDevice.SubLocationState = LocationStateEnum.System_Run;
                                                    LA_02_10_EnumCls.EnumCls.EnumChangedLocationState();
                                                }
                                            }
                                        }
                                        i += 2;
                                        Int64 workTime = BitConverter.ToInt64(dataContent, i);

                                        mDevice.DeviceStates.DeviceWorkStepState.Worktime_MS = (short)(workTime % 1000);
                                        mDevice.DeviceStates.DeviceWorkStepState.Worktime_S = (int)(workTime / 1000);
                                        i += 8;
                                        if (!IsSeries)
                                        {
                                            mDevice.DeviceStates.DeviceWorkStepState.StepNo = dataContent[i];
                                            i++;
                                            mDevice.DeviceStates.DeviceWorkStepState.CyclyNo = BitConverter.ToInt16(dataContent, i);
                                            i += 2;
                                            mDevice.DeviceStates.DeviceWorkStepState.WorkStepState = (WorkStepStateEnum)dataContent[i];
                                            i++;

                                            i += 16;
                                        }

                                        for (int index = 0; index < 32; index++)
                                        {
                                            if (index < mDevice.DeviceType.BoardTemperatureCount)
                                            {
                                                mDevice.DeviceStates.BoardTemperatureValue[index] = (float)(BitConverter.ToInt16(dataContent, i + index * 2) * 0.1);
                                            }
                                        }
                                        i += 64;
                                        for (int index = 0; index < 32; index++)
                                        {
                                            if (index < mDevice.DeviceType.EnvironmentTemperatureCount)
                                            {
                                                mDevice.DeviceStates.EnvironmentTemperatureValue[index] = (float)(BitConverter.ToInt16(dataContent, i + index * 2) * 0.1);
                                            }
                                        }
                                        i += 64;
                                        int oneChWorkLen = 37 + LA_04_00_FlowPara.FlowParaCls.BatPerChannel;
                                        int Channelcount = FlowParaCls.ChannelCount;//转换为实际通道数
                                        int batPerChannel = FlowParaCls.BatPerChannel;//转换为实际通道数
                                        if (IsSeries)
                                        {
                                            bool isChStateExcepthion = false;
                                            List<int> exCHIndex = new List<int>();
                                            List<string> exceptionMessage = new List<string>();

                                            List<int> channelIndexs = new List<int>();
                                            for (int ch = 0; ch < Channelcount; ch++)
                                            {
                                                for (int j = 0; j < batPerChannel; j++)
                                                {
                                                    int index = ch * batPerChannel + j;
                                                    int chindex = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                    int pos = i + ((ch) * oneChWorkLen);

                                                    WorkInfoCls channelWorkInfo = mDevice.Channels[chindex].WorkInfo;
                                                    ChannelStateCls channelState = mDevice.Channels[chindex].ChannelState;
                                                    channelState.ChRun_Status = (ChannelStateEnum)dataContent[pos];
                                                    pos++;
                                                    DeviceExceptionEnum errorCode = (DeviceExceptionEnum)dataContent[pos];
                                                    if (errorCode != channelState.ChErr_Status)
                                                    {
                                                        if (errorCode != DeviceExceptionEnum.NORMAL)
                                                        {

                                                            if (channelWorkInfo.HaveException[0] == 0)
                                                            {
                                                                channelWorkInfo.HaveException[0] = 1;
                                                                channelIndexs.Add(ch);
                                                                exCHIndex.Add(chindex);

                                                                string strMessage = SystemCls.UI_Language == "en" ? EnumCls.DeviceExceptionEnglish(errorCode) : EnumCls.DeviceExceptionChinese(errorCode);
                                                                exceptionMessage.Add(strMessage);
                                                                if ((this.autoResetMask & (1 << ch)) == 0)
                                                                {
                                                                    if (SystemCls.exAutoHandleCls.channelEx.CheckSingleDeviceEx(errorCode))
                                                                    {
                                                                        isChStateExcepthion = true;
                                                                        this.mDevice.AutoFlowInfo = string.Format(" 通道[{0:D2}]  自动复位 <== [ {1} ] ", ch + 1, strMessage);
                                                                        this.autoResetMask |= (1 << ch);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        channelState.ChErr_Status = errorCode;
                                                    }
                                                    pos++;
                                                    channelState.Ch_WorkStepState.CyclyNo = BitConverter.ToInt16(dataContent, pos);
                                                    pos += 2;
                                                    channelState.Ch_WorkStepState.StepNo = dataContent[pos];
                                                    pos++;
                                                    channelState.Ch_WorkStepState.WorkStepState = (WorkStepStateEnum)dataContent[pos];
                                                    if (channelState.Ch_WorkStepState.WorkStepState == WorkStepStateEnum.None || channelState.Ch_WorkStepState.WorkStepState == WorkStepStateEnum.AntiNone)
                                                    {
                                                        channelWorkInfo.Working = false;
                                                    }
                                                    else
                                                    {
                                                        channelWorkInfo.Working = true;
                                                    }
                                                    pos++;
                                                    if (channelState.Ch_WorkStepState.WorkStepState == WorkStepStateEnum.AntiNone)
                                                    {
                                                        mIsNeedSendTimestamp = true;
                                                    }
                                                    pos += 2;
                                                    UInt32 stepWorkTime = BitConverter.ToUInt32(dataContent, pos);
                                                    channelState.Ch_WorkStepState.Worktime_MS = (short)(stepWorkTime % 1000);
                                                    channelState.Ch_WorkStepState.Worktime_S = (int)(stepWorkTime / 1000);
                                                    pos += 4;
                                                    channelState.ChannelException = (BatExceptionEnum)dataContent[pos];
                                                    pos++;
                                                    //electic
                                                    BatExceptionEnum batException = (BatExceptionEnum)dataContent[pos + j];
                                                    if (channelWorkInfo.HaveException[1] == 0 && dataContent[pos + j] != 0 && channelState.Ch_WorkStepState.BatException[0] != batException)
                                                    {
                                                        channelWorkInfo.HaveException[1] = 1;
                                                        channelIndexs.Add(ch);
                                                        exCHIndex.Add(j + ch * 12);
                                                        string strMessage = SystemCls.UI_Language == "en" ? EnumCls.BatExceptionEnglish(batException) : EnumCls.BatExceptionChinese(batException);
                                                        exceptionMessage.Add(strMessage);
                                                        if ((this.autoResetMask & (1 << ch)) == 0)
                                                        {
                                                            if (SystemCls.exAutoHandleCls.channelEx.CheckSingleBatEx(batException))
                                                            {
                                                                isChStateExcepthion = true;
                                                                this.mDevice.AutoFlowInfo = string.Format(" 通道[{0:D2}]  自动复位 <== [ {1} ] ", ch + 1, strMessage);
                                                                this.autoResetMask |= (1 << ch);
                                                            }
                                                        }
                                                    }
                                                    channelState.Ch_WorkStepState.BatException[0] = (BatExceptionEnum)dataContent[pos + j];
                                                    if (exCHIndex.Count > 0)
                                                    {
                                                        string sql = "update " + LA_05_00_PublicPara.Device.Tb_WorkInfo_Device.TableName + " set haveexception='" + string.Join<byte>("|", channelWorkInfo.HaveException) + "'";
                                                        sql += " where controltype=1 and mindex=" + (chindex + 1);
                                                        dbwork.ExecuteNoQuery(sql);
                                                    }
                                                }//batpercn
                                            }
                                            if (exCHIndex.Count > 0)
                                            {
                                                LogFactory.Controller.DeviceErrorController.LogDeviceErrorList(mDevice, channelIndexs, exCHIndex, exceptionMessage);
                                            }
                                            if (isChStateExcepthion)
                                            {
                                                byte[] highWord = BitConverter.GetBytes((ulong)this.autoResetMask);
                                                lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(new object[] { 0xa8, BitConverter.GetBytes(1), highWord });
                                            }
                                        }
                                        i += Channelcount * oneChWorkLen;
                                        //backadio
                                        string[] ioSpec = mDevice.DeviceType.IO.Split(new char[1] { '}' });
                                        mask = int.Parse(ioSpec[0].Split(new char[1] { '|' })[0]);
                                        if (mask > 32) mask = 32;
                                        for (int index = 0; index < mask; index++)
                                        {
                                            mDevice.DeviceStates.IODisplayValue[index] = dataContent[i + index];
                                        }
                                        i = i + 32;
                                        i += 28;
                                        for (int boardIndex = 0; boardIndex < mDevice.DeviceType.BoardTemperatureCount; boardIndex++)
                                        {
                                            mDevice.DeviceStates.BoardTemperatureState[boardIndex] = dataContent[i + boardIndex];
                                        }
                                        i += 32;

                                        if (mDevice.DeviceType.ControlType == 0)//一拖一
                                        {
                                            for (int batIndex = 0; batIndex < mDevice.DeviceType.TotalBatCount; batIndex++)
                                            {
                                                mDevice.DeviceStates.DeviceWorkStepState.Bat_RealtimeDatas[batIndex].BatTemperatureState = dataContent[i++];
                                            }
                                        }
                                        else//一拖多
                                        {
                                            for (int chIndex = 0; chIndex < mDevice.DeviceType.ChannelCount; chIndex++)
                                            {
                                                for (int batIndex = 0; batIndex < mDevice.DeviceType.BatPerCH; batIndex++)
                                                {
                                                    mDevice.Channels[chIndex].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[batIndex].BatTemperatureState = dataContent[i++];
                                                }
                                            }
                                        }
                                        //实时数据
                                        int blockStart = i;
                                        for (int j = 0; j < 32; j++)
                                        {
                                            if (((1 << j) > LA_05_00_PublicPara.DevParaCls.NowdataMask))
                                                break;
                                            mask = ((1 << j) & LA_05_00_PublicPara.DevParaCls.NowdataMask);
                                            switch (mask)
                                            {

                                                case 0x01: //电压
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.Voltage = BitConverter.ToInt32(dataContent, i) * SystemCls.VoltageRate;
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Voltage = BitConverter.ToInt32(dataContent, batPos) * SystemCls.VoltageRate;
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;

                                                case 0x02: //电流
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.Current = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Current = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x20: //容量
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.Capacity = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Capacity = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x40: //向上位机发送的是功率
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.Power = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Power = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x80:// 能量
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.Energy = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Energy = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x100://分压
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.SubVoltage = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].SubVoltage = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x200://电池温度
                                                    {
                                                        i = blockStart;
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BatTemperatureValue = (float)(BitConverter.ToInt16(dataContent, i) * 0.1);
                                                                i = i + 2;
                                                            }
                                                        }
                                                        blockStart += Channelcount * batPerChannel * 2;
                                                    }
                                                    break;
                                                case 0x8000://导通电压
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.LineVoltage = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].LineVoltage = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x10000://电路电压
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.CircuitVoltage = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);

                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].CircuitVoltage = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x20000://电路电流
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.CircuitRes = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].CircuitRes = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x40000://气压
                                                    {
                                                        int batPos = blockStart + (Channelcount * 4); //bat2
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                i = blockStart + index * 4;
                                                                mDevice.Channels[index].ChannelState.CH_RealtimeData.AirPressure = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].AirPressure = (float)(BitConverter.ToInt32(dataContent, batPos) * 0.1);
                                                                batPos += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * 4;
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x100000://内阻
                                                    {
                                                        i = blockStart;
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].Resistance = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                i += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x200000://板点电压
                                                    {
                                                        i = blockStart;
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BoardPointVoltage = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                i += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                                case 0x400000://母线电压
                                                    {
                                                        i = blockStart;
                                                        for (int ch = 0; ch < Channelcount; ch++)
                                                        {
                                                            for (int bat = 0; bat < batPerChannel; bat++)
                                                            {
                                                                int index = ch * batPerChannel + bat;
                                                                index = mDevice.DeviceSpec.mSetCellMappingIndex[index] - 1;
                                                                mDevice.Channels[index].ChannelState.Ch_WorkStepState.Bat_RealtimeDatas[0].BusVoltage = (float)(BitConverter.ToInt32(dataContent, i) * 0.1);
                                                                i += 4;
                                                            }
                                                        }
                                                        blockStart += Channelcount * batPerChannel * 4;
                                                    }
                                                    break;
                                            }

                                        }
                                        i = blockStart;
                                        if (i + 2 <= dataContent.Length)
                                        {
                                            mDevice.DeviceStates.PLCStatus = BitConverter.ToInt16(dataContent, i);
                                            i += 2;
                                        }

                                        string pLCAlarm = "";
                                        bool haveAlarm = false;
                                        if (i + 2 <= dataContent.Length)
                                        {
                                            short plcAlarmShort = BitConverter.ToInt16(dataContent, i);
                                            if (plcAlarmShort != this.plcAlarm_last_short)
                                            {
                                                if (plcAlarmShort != 0)
                                                {
                                                    for (int j = 0; j < 16; j++)
                                                    {
                                                        if ((plcAlarmShort & (1 << j)) != 0)
                                                        {
                                                            pLCAlarm += SystemCls.PlcAlarmArr[j + 32] + "|";
                                                        }
                                                    }
                                                }
                                                haveAlarm = true;
                                                this.plcAlarm_last_short = plcAlarmShort;
                                            }
                                            i += 2;
                                        }

                                        if (FlowParaCls.FlowType == FlowTypeEnum.OCV) //仅化成要气压
                                        {
                                            if (i + 4 <= dataContent.Length)
                                            {
                                                mDevice.DeviceStates.AirPressureValue = (float)(BitConverter.ToInt32(dataContent, i) * 0.1); //气压
                                            }
                                        }
                                        i += 4;

                                        if (i + 4 <= dataContent.Length)
                                        {
                                            int plcAlarmInt = BitConverter.ToInt32(dataContent, i);
                                            if (plcAlarmInt != this.plcAlarm_last_int)
                                            {
                                                if (plcAlarmInt != 0)
                                                {
                                                    for (int j = 0; j < 32; j++)
                                                    {
                                                        if ((plcAlarmInt & (1 << j)) != 0)
                                                        {
                                                            pLCAlarm += SystemCls.PlcAlarmArr[j] + "|";
                                                        }
                                                    }
                                                }
                                                haveAlarm = true;
                                                this.plcAlarm_last_int = plcAlarmInt;
                                            }
                                        }
                                        if (haveAlarm)
                                            mDevice.DeviceStates.PLCAlarm = pLCAlarm;
                                    }
                                    catch (Exception ex)
                                    {
                                        Log_Record("[receive_error_0xa2]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                    }
                                    #endregion
                                    break;
                                case 0xa3:
                                    break;
                                case 0xA5:
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "清除报警", this.mDevice.RemoteNumberString, trayCode);
                                    break;

                                case 0xA6:
                                    #region 解析
                                    {
                                        this.mDevice.IsHandleReceiveData = true;
                                        byte[] newByte = new byte[dataContent.Length];
                                        dataContent.CopyTo(newByte, 0);
                                        Task task2 = new Task(() =>
                                            {
                                                Thread_HandleReceiveCurveData(newByte);
                                            });
                                        task2.Start();
                                    }
                                    break;
                                #endregion
                                case 0xA7://0xa7
                                    break;
                                case 0x19://读漏率
                                    try
                                    {
                                        int index = 0;
                                        this.mDevice.LeakrateVacuumValue = BitConverter.ToInt32(dataContent, index) / 10.0f;
                                        index += 4;
                                        this.mDevice.LeakrateNGFlag = BitConverter.ToInt16(dataContent, index);

                                        SystemCls.SystemFormDoEvent(mDevice.IndexNumber);
                                        if (this.mDevice.WorkInfo != null && this.mDevice.WorkInfo.TrayCode != null && this.mDevice.WorkInfo.TrayCode.Length > 0)
                                        {
                                            LogFactory.Model.Record_Leakrate oRecord = new LogFactory.Model.Record_Leakrate()
                                            {
                                                ResourceNumber = this.mDevice.RemoteNumberString,
                                                NGFlag = this.mDevice.LeakrateNGFlag,
                                                StateTime = DateTime.Now,
                                                Value = this.mDevice.LeakrateVacuumValue,
                                            };
                                            switch (this.mDevice.LeakrateNGFlag)
                                            {
                                                case 0:
                                                    oRecord.Message = "测漏成功";
                                                    break;
                                                case 1:
                                                    oRecord.Message = "漏率超限";
                                                    break;
                                                case 2:
                                                    oRecord.Message = "抽真空到设定值失败";
                                                    break;
                                                default:
                                                    oRecord.Message = "数据无效";
                                                    break;
                                            }
                                            oRecord.TrayCode = this.mDevice.WorkInfo.TrayCode[0];
                                            LogFactory.Domain.leakrateDAO.Add(oRecord);
                                        }
                                        if (this.mDevice.LeakrateNGFlag == 0)
                                        {
                                            if (this.mDevice.AutoFlowStep == AutoFlowStepEnum.Leakrate)
                                            {
                                                this.mDevice.AutoFlowInfo = "[BCS]:设备[" + this.mDevice.RemoteNumberString + "]测漏成功，漏率 = " + this.mDevice.LeakrateVacuumValue.ToString();
                                                this.mDevice.AutoFlowStep = AutoFlowStepEnum.Start_Confirm;
                                            }
                                        }
                                        else
                                        {
                                            if (this.mDevice.LeakrateNGFlag == -1)
                                            {
                                                this.mDevice.UploadWCSException = "[BCS]:设备[" + this.mDevice.RemoteNumberString + "]测漏率数据无效";
                                            }
                                            else if (this.mDevice.LeakrateNGFlag == 1)
                                            {
                                                this.mDevice.UploadWCSException = "[BCS]:设备[" + this.mDevice.RemoteNumberString + "]漏率数据超限，漏率 = " + this.mDevice.LeakrateVacuumValue.ToString();
                                            }
                                            else if (this.mDevice.LeakrateNGFlag == 2)
                                            {
                                                this.mDevice.UploadWCSException = "[BCS]:设备[" + this.mDevice.RemoteNumberString + "]测漏抽真空到设定值失败";
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        this.mDevice.UploadWCSException = "[BCS]:设备[" + this.mDevice.RemoteNumberString + "]读取漏率数据失败";
                                        Log_Record("[receive_error_0x19]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                    }
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "读取漏率数据", this.mDevice.RemoteNumberString, trayCode);
                                    break;
                                case 0x1c:
                                    {
                                        string str = Encoding.Default.GetString(dataContent);
                                        string logPath = Application.StartupPath + "\\log";
                                        FileHelp.DirectoryExist(logPath, true);
                                        logPath += "\\midlog";
                                        FileHelp.DirectoryExist(logPath, true);
                                        logPath += "\\" + mDevice.ListNumber;
                                        FileHelp.DirectoryExist(logPath, true);
                                        using (StreamWriter sw = new StreamWriter(logPath + "\\" + DateTime.Now.Date.ToString("yyyyMMdd") + ".log", true))
                                        {
                                            sw.WriteLine(str);
                                        }
                                    }
                                    break;
                                case 0xA8://自动复位
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "复位", this.mDevice.RemoteNumberString, trayCode);
                                    break;
                                case 0xA9://自动暂停
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "暂停", this.mDevice.RemoteNumberString, trayCode);
                                    break;

                                case 0xaa:
                                    //升级下位机
                                    break;
                                case 0xac://修改IP
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "修改设备IP", this.mDevice.RemoteNumberString);
                                    break;

                                case 0xad:
                                    mDevice.ReceiveFrockData.OrderStr = "0xad";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;


                                case 0xaf://0xaf手动屏蔽射灯报警
                                    SystemCls.LogRecords.Write_Operate(userName, mDevice.ListNumber, "", "屏蔽报警", mDevice.RemoteNumberString, trayCode);
                                    break;

                                case 0xB0://
                                    SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "接续工作", this.mDevice.RemoteNumberString, trayCode);
                                    break;
                                case 0xB1://安全triger句柄
                                    break;
                                case 0xB2://查询下位机固件版本
                                    try
                                    {
                                        string json = Encoding.ASCII.GetString(dataContent);
                                        //↓清除异常字符,以免影响json解析
                                        json = json.Replace('\0', ' ');
                                        json = json.Replace('\t', ' ');
                                        json = json.Replace('\n', ' ');
                                        json = json.Replace('\r', ' ');
                                        mDevice.Master_Version = Newtonsoft.Json.JsonConvert.DeserializeObject<Master_VersionCls>(json);
                                        if (mDevice.Master_Version != null)
                                        {
                                            mDevice.Master_Version.version = mDevice.Master_Version.version.Trim();
                                            if (mDevice.Master_Version.Slave_Version?.Count > 0)
                                            {
                                                for (int i = 0; i < mDevice.Master_Version.Slave_Version.Count; i++)
                                                {
                                                    mDevice.Master_Version.Slave_Version[i].version = mDevice.Master_Version.Slave_Version[i].version.Trim();
                                                }
                                            }
                                        }
                                        for (int i = 0; i < mDevice.DeviceType.BoardCount - mDevice.Master_Version.Slave_Version.Count; i++)
                                        {
                                            mDevice.Master_Version.Slave_Version.Add(new Slave_VersionCls
                                            {
                                                index = "",
                                                type_v = "",
                                                version = "",
                                                time = "",
                                            });
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Log_Record("[receive_error_0xb2]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                                    }
                                    break;
                                case 0xB7://复位并暂停指令 功能保留 不再使用 用A8替代
                                    break;
                                case 0xbf://通知继续复位
                                    if (mDevice.AutoFlowStep == AutoFlowStepEnum.Leakrate)
                                    {
                                        mDevice.AutoFlowStep = AutoFlowStepEnum.NoControl;
                                    }
                                    break;
                                case 0xC0://暂存
                                    break;
                                case 0xc1:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc1";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc2:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc2";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc3:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc3";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc4:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc4";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;

                                case 0xc6:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc6";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc7:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc7";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc8:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc8";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xc9:
                                    mDevice.ReceiveFrockData.OrderStr = "0xc9";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xca:
                                    mDevice.ReceiveFrockData.OrderStr = "0xca";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xcc:
                                    mDevice.ReceiveFrockData.OrderStr = "0xcc";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xcd:
                                    mDevice.ReceiveFrockData.OrderStr = "0xcd";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xCF:
                                    if (frame[16] != 0)
                                    {
                                        SystemCls.RealtimeInfoList.Add("设备(" + mDevice.ListNumber + ")温度校准失败;" + DateTime.Now.ToString());
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "温度校准失败", this.mDevice.RemoteNumberString, "");
                                    }
                                    else
                                    {
                                        SystemCls.RealtimeInfoList.Add("设备(" + mDevice.ListNumber + ")温度校准成功;" + DateTime.Now.ToString());
                                        SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, "", "温度校准成功", this.mDevice.RemoteNumberString, "");
                                    }
                                    break;
                                case 0xe0:
                                    mDevice.ReceiveFrockData.OrderStr = "0xe0";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xe1:
                                    mDevice.ReceiveFrockData.OrderStr = "0xe1";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf0:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf0";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf1:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf1";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf2:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf2";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf3:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf3";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf5:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf5";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf6:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf6";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf4:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf4";
                                    mDevice.ReceiveFrockData.DataBytes = dataContent;
                                    break;
                                case 0xf7:
                                    mDevice.ReceiveFrockData.OrderStr = "0xf7";
                                    mDevice.ReceiveFrockData.DataBytes = frame;
                                    break;

                            }
                        } while (hasNextFrame);
                    }
                }
                catch (Exception ex)
                {
                    if ((ex.Message.Contains("中止了一个已建立的连接") || ex.Message.Contains("主机没有反应") || ex.Message.Contains("强迫关闭了一个现有的连接")))
                    {
                        mSocket.Close();
                        mSocket.Dispose();
                        mISConnectedSuccess = false;
                    }
                    //clear datasection
                    dataSection.Clear();
                }
                finally
                {
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// 线程接收：溢出数据
        /// </summary>
        /// <param name="dataByte"></param>
        public void Thread_HandleReceiveCurveData(byte[] dataByte)
        {
            short pointCount = 0;
            try
            {
                //接收数据
                bool isNEWPOINT = false;
                bool[] isChannelWriteSuccess = new bool[mDevice.Channels.Length];

                int[] datastartindex;  //每个数据的起始位置
                int pos = 0;
                string tempstring = "";
                int i = 0;
                short curseq = BitConverter.ToInt16(dataByte, i);
                i += 2;
                bool IsSeries = BitConverter.ToInt16(dataByte, i) == 1;
                i += 2;


                List<string>[] firstsql = new List<string>[mDevice.DeviceSpec.mTotalCount];
                datastartindex = new int[mDevice.DeviceSpec.mTotalCount];

                int oneChdatasize;
                for (int ii = 0; ii < firstsql.Length; ii++)
                {
                    firstsql[ii] = new List<string>();
                }
                //步骤数据内容
                oneChdatasize = 52;
                if (FlowParaCls.IsSeries)
                    oneChdatasize = 56;
                short[] datalen = new short[mDevice.DeviceType.TotalBatCount];
                datastartindex = new int[mDevice.DeviceType.TotalBatCount];
                pointCount = 0;
                if (dataByte.Length < (i + mDevice.DeviceType.TotalBatCount * 2))
                {
                    return;
                }
                for (int chindex = 0; chindex < mDevice.DeviceType.TotalBatCount; chindex++)
                {
                    datalen[chindex] = BitConverter.ToInt16(dataByte, i + 2 * chindex);
                    datastartindex[chindex] = pointCount * oneChdatasize;
                    pointCount += datalen[chindex];
                }
                i += mDevice.DeviceType.TotalBatCount * 2;

                SQLiteEngine dbwork = new SQLiteEngine(Device.WorkInfoDirectory + "\\" + mDevice.RemoteNumberString + ".wi");
                //处理步骤数据信息
                UInt64 workEndIndexInDevice = 0;  //停止通道在设备中的索引
                List<string> ar = new List<string>();
                string[] lastPoints = new string[mDevice.Channels.Length];
                for (int chindex = 0; chindex < mDevice.Channels.Length; chindex++)
                {
                    lastPoints[chindex] = mDevice.Channels[chindex].LastChartPoint[0];
                    //支持数据数量和电池数量不一致
                    int indexInDeviceRes = mDevice.DeviceSpec.mSetCellMappingIndex[chindex];
                    pos = i + datastartindex[indexInDeviceRes - 1];
                    for (int j = 0; j < datalen[indexInDeviceRes - 1]; j++)
                    {
                        int curbytepos = pos + j * oneChdatasize;
                        //解析数据
                        bool isNEWPOINT2 = false;
                        string stepResult = AnalyticalCurve(dataByte, curbytepos, ref tempstring, mDevice.Channels[chindex].LastChartPoint[0], mDevice.Channels[chindex].WorkInfo.StartTime, out isNEWPOINT2);
                        if (isNEWPOINT2)
                        {
                            isNEWPOINT = true;
                        }
                        if (!string.IsNullOrEmpty(tempstring))
                        {
                            mDevice.Channels[chindex].LastChartPoint[0] = tempstring;
                            if (mDevice.WorkInfo.ChartDataPath != null)
                            {
                                if (mDevice.WorkInfo.ChartDataPath == mDevice.Channels[chindex].WorkInfo.ChartDataPath)
                                {
                                    firstsql[chindex].Add("insert into chartdata" + (chindex + 1).ToString() + " values('" + tempstring + "')");
                                    if (!string.IsNullOrEmpty(stepResult))
                                    {
                                        firstsql[chindex].Add("insert into featuredata" + (chindex + 1).ToString() + " values('" + tempstring + "')");

                                        mDevice.Channels[chindex].ChannelState.ChannelCurStepState = stepResult;
                                    }
                                }
                                else
                                {
                                    firstsql[chindex].Add("insert into chartdata1" + " values('" + tempstring + "')");
                                    if (!string.IsNullOrEmpty(stepResult))
                                    {
                                        firstsql[chindex].Add("insert into featuredata1" + " values('" + tempstring + "')");

                                        mDevice.Channels[chindex].ChannelState.ChannelCurStepState = stepResult;
                                    }
                                }
                            }
                            else
                            {
                                firstsql[chindex].Add("insert into chartdata1" + " values('" + tempstring + "')");
                                if (!string.IsNullOrEmpty(stepResult))
                                {
                                    firstsql[chindex].Add("insert into featuredata1" + " values('" + tempstring + "')");

                                    mDevice.Channels[chindex].ChannelState.ChannelCurStepState = stepResult;
                                }
                            }
                        }
                    }
                    //设置工作结束
                    if (mDevice.Channels[chindex].ChannelState.ChRun_Status == ChannelStateEnum.NG)//可优化为复位设备
                    {
                        string[] existStr = mDevice.Channels[chindex].LastChartPoint[0].Split(new char[] { '|' });
                        byte exitindex = 0;
                        if (existStr.Length >= 17 && byte.TryParse(existStr[3], out exitindex))//不含工步序号
                        {
                            WorkStepStateEnum ws = (WorkStepStateEnum)byte.Parse(existStr[3]);
                            if (ws == WorkStepStateEnum.ExitWork || !isChannelWriteSuccess[chindex])
                            {
                                string endTime = DateTime.Now.ToString();
                                // 更新工作时间
                                Channel channel = mDevice.Channels[chindex];
                                if (string.IsNullOrWhiteSpace(channel.WorkInfo.EndTime))
                                    channel.WorkInfo.EndTime = endTime;
                                ar.Add("update  " + Device.Tb_WorkInfo_Device.TableName + " set endtime='" + endTime + "'" + " where endtime is null" + " and controltype=1 and mindex=" + (chindex + 1));
                                firstsql[chindex].Add("update workinfo set endtime='" + endTime + "'" + " where endtime is null");
                                int location = mDevice.DeviceSpec.mSetCellMappingIndex[chindex] - 1;
                                workEndIndexInDevice = workEndIndexInDevice | ((UInt64)1 << (location / FlowParaCls.BatPerChannel));
                                channel.WorkInfo.Working = false; //设置通道工作完成停止界面闪烁
                                //记载工作记录
                                DateTime dtEnd;
                                if (!DateTime.TryParse(channel.WorkInfo.EndTime, out dtEnd))
                                {
                                    dtEnd = DateTime.Now;
                                }
                                LogFactory.Controller.DeviceInfoController.LogWorkInfoEndTime(mDevice.Channels[chindex].WorkInfo, dtEnd, location + 1);
                            }
                        }
                    }
                }
                //工步温度
                i += pointCount * oneChdatasize;
                datalen = new short[32];
                datastartindex = new int[32];
                oneChdatasize = 16;
                pointCount = 0;
                for (int chindex = 0; chindex < 32; chindex++)
                {
                    datalen[chindex] = BitConverter.ToInt16(dataByte, i + 2 * chindex);
                    datastartindex[chindex] = pointCount * oneChdatasize;
                    pointCount += datalen[chindex];
                }
                i += 64;
                List<string> Board_sql = new List<string>();
                pos = i;
                for (int ii = 0; ii < 32; ii++)
                {
                    if (!(ii < mDevice.DeviceType.BoardTemperatureCount))
                        break;
                    pos = i + datastartindex[ii];
                    for (int j = 0; j < datalen[ii]; j++)
                    {
                        int curbytepos = pos + j * oneChdatasize;
                        int pointNo = 0;
                        tempstring = BitConverter.ToInt64(dataByte, curbytepos).ToString() + "|";
                        curbytepos += sizeof(Int64);
                        curbytepos += sizeof(Int16); //工步序号 暂时没用
                        tempstring = tempstring + ((float)(BitConverter.ToInt16(dataByte, curbytepos) * 0.1)).ToString("0.0") + "|";
                        curbytepos += sizeof(Int16);

                        pointNo = BitConverter.ToInt32(dataByte, curbytepos);
                        tempstring += pointNo.ToString();
                        curbytepos += sizeof(Int32);
                        if (string.IsNullOrEmpty(mDevice.LastBoardTempChartPoint[ii]) || int.Parse(mDevice.LastBoardTempChartPoint[ii].Split('|')[mDevice.LastBoardTempChartPoint[ii].Split('|').Length - 1]) < pointNo)
                        {
                            mDevice.LastBoardTempChartPoint[ii] = tempstring;
                            Board_sql.Add("insert into boardtemperaturedata" + (ii + 1) + " values('" + tempstring + "')");
                        }
                    }
                }
                i += pointCount * oneChdatasize;
                List<string> Environment_sql = new List<string>();
                oneChdatasize = 16;
                pointCount = 0;
                for (int chindex = 0; chindex < 32; chindex++)
                {
                    datalen[chindex] = BitConverter.ToInt16(dataByte, i + 2 * chindex);
                    datastartindex[chindex] = pointCount * oneChdatasize;
                    pointCount += datalen[chindex];
                }
                i += 64;
                pos = i;
                for (int ii = 0; ii < 32; ii++)
                {
                    if (!(ii < mDevice.DeviceType.EnvironmentTemperatureCount))
                    {
                        break;
                    }
                    pos = i + datastartindex[ii];
                    for (int j = 0; j < datalen[ii]; j++)
                    {
                        int curbytepos = pos + j * oneChdatasize;
                        //点位不为0
                        int pointNo = 0;
                        tempstring = BitConverter.ToInt64(dataByte, curbytepos).ToString() + "|";
                        curbytepos += sizeof(Int64);
                        curbytepos += sizeof(Int16); //工步序号 暂时没用
                        tempstring = tempstring + ((float)(BitConverter.ToInt16(dataByte, curbytepos) * 0.1)).ToString("0.0") + "|";
                        curbytepos += sizeof(Int16);

                        pointNo = BitConverter.ToInt32(dataByte, curbytepos);
                        tempstring += pointNo.ToString();
                        curbytepos += sizeof(Int32);
                        if (string.IsNullOrEmpty(mDevice.LastEnvTempChartPoint[ii]) || int.Parse(mDevice.LastEnvTempChartPoint[ii].Split('|')[mDevice.LastEnvTempChartPoint[ii].Split('|').Length - 1]) < pointNo)
                        {
                            mDevice.LastEnvTempChartPoint[ii] = tempstring;

                            Environment_sql.Add("insert into environmenttemperaturedata" + (ii + 1) + " values('" + tempstring + "')");
                        }
                    }
                }
                i += pointCount * oneChdatasize;

                bool isBoardWrite = false;
                bool isEnvWrite = false;
                string dbResult = string.Empty;
                bool isWriteError = false;
                for (int i2 = 0; i2 < firstsql.Length; i2++)
                {
                    if (firstsql[i2] == null || firstsql[i2].Count < 1) continue;
                    if (mDevice.Channels[i2].WorkInfo.ChartDataPath == null) continue;
                    SQLiteEngine db2 = new SQLiteEngine(mDevice.Channels[i2].WorkInfo.ChartDataPath);
                    dbResult = db2.ExecuteNoQuery(firstsql[i2].ToArray(), SystemCls.dataPara);
                    if (dbResult == "ok")
                    {
                        isChannelWriteSuccess[i2] = true;
                    }
                    else
                    {
                        isWriteError = true;
                    }
                    if (mDevice.WorkInfo.ChartDataPath != mDevice.Channels[i2].WorkInfo.ChartDataPath)
                    {
                        if (Board_sql.Count > 0)
                        {
                            dbResult = db2.ExecuteNoQuery(Board_sql.ToArray(), SystemCls.dataPara);
                        }
                        if (Environment_sql.Count > 0)
                        {
                            dbResult = db2.ExecuteNoQuery(Environment_sql.ToArray(), SystemCls.dataPara);
                        }
                    }
                    else
                    {
                        if (!isBoardWrite && Board_sql.Count > 0)
                        {
                            dbResult = db2.ExecuteNoQuery(Board_sql.ToArray(), SystemCls.dataPara);
                            if (dbResult == "ok")
                            {
                                isBoardWrite = true;
                            }
                        }
                        if (!isEnvWrite && Environment_sql.Count > 0)
                        {
                            dbResult = db2.ExecuteNoQuery(Environment_sql.ToArray(), SystemCls.dataPara);
                            if (dbResult == "ok")
                            {
                                isEnvWrite = true;
                            }
                        }
                    }
                }
                if (ar.Count > 0)
                {
                    dbwork.ExecuteNoQuery(ar.ToArray(), SystemCls.dataPara);
                }
                if (dataByte.Length > 180 && !isNEWPOINT && !isWriteError)
                {
                    byte[] curseqByte = BitConverter.GetBytes(curseq);
                    object[] obj = new object[] { 0xA7, curseqByte };
                    lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(obj);
                    writeDiskErrorCount = 0;
                }
                //写磁盘失败
                if (isWriteError)
                {
                    for (int i2 = 0; i2 < lastPoints.Length; i2++)
                    {
                        mDevice.Channels[i2].LastChartPoint[0] = lastPoints[i2];
                    }
                    writeDiskErrorCount++;
                    string msg = string.Format("库位{0}|次数{1}|信息:写磁盘失败", mDevice.RemoteNumberString, writeDiskErrorCount);
                    LogFactory.LogHelper.LogInfoFolder(msg, "DiskError", "D:\\GalmeZo\\");
                    if (writeDiskErrorCount >= 3)
                    {
                        Thread.Sleep(100);
                        lock (this.mDevice.OrderList) this.mDevice.OrderList.Insert(0, new object[] { 0xA9, BitConverter.GetBytes(0) });
                        msg = "连续多次写入数据库失败，暂停库位，请检查磁盘是否正确！";
                        mDevice.AutoFlowInfo = msg;
                        msg = string.Format("库位{0}|次数{1}|信息:", mDevice.RemoteNumberString, writeDiskErrorCount) + msg;
                        LogFactory.LogHelper.LogInfoFolder(msg, "DiskError", "D:\\GalmeZo\\");
                    }
                }
                if (mDevice.DeviceStates.DeviceState == DeviceStateEnum.Device_Run && mDevice.AutoFlowStep == AutoFlowStepEnum.Work)
                {
                    mDevice.AutoFlowInfo = "检测到设备处于等待汽缸打开状态，工作结束，上传数据";
                    mDevice.AutoFlowStep = AutoFlowStepEnum.SetAutoOut;
                }

                if (this.mDevice.DeviceStates.DeviceState == DeviceStateEnum.ChannelCh_Run)
                {
                    if (this.mDevice.DebugData.AutoReadFlag && (!mDevice.DebugData.IsAutoRead))
                    {
                        mDevice.DebugData.IsAutoRead = true;
                        for (int i2 = 0; i2 < this.mDevice.DebugData.Count; i2++)
                        {
                            List<byte> orderByte = new List<byte>();
                            orderByte.AddRange(BitConverter.GetBytes(mDevice.DebugData.Target));
                            orderByte.AddRange(BitConverter.GetBytes(i2));
                            lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(new object[] { 0x07, orderByte.ToArray() });
                        }
                    }
                }
                if (workEndIndexInDevice != 0)
                {
                    Thread.Sleep(100);

                    byte[] highWord = BitConverter.GetBytes(workEndIndexInDevice);
                    object[] o = new object[] { 0xb1, BitConverter.GetBytes(1), highWord };
                    lock (this.mDevice.OrderList) this.mDevice.OrderList.Add(o);
                }


            }
            catch (Exception ex)
            {
                Log_Record("[receive_error_0xa6]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
            }
            finally
            {
                this.mDevice.IsHandleReceiveData = false;
            }
        }


        /// <summary>
        /// 分析曲线数据
        /// </summary>
        /// <param name="dataByte">原始数据</param>
        /// <param name="mCurbytepos">开始位置</param>
        /// <param name="NewChartPoint">生成的序列Log</param>
        /// <param name="LastChartPoint">上次的序列Log</param>
        /// <param name="StartTime">开始时间</param>
        /// <param name="errorFlag">是否成功</param>
        /// <returns></returns>
        private string AnalyticalCurve(byte[] dataByte, int mCurbytepos, ref string NewChartPoint, string LastChartPoint, string StartTime, out bool errorFlag)
        {
            errorFlag = false;
            try
            {
                int startIndex = mCurbytepos;
                //显示数据
                float tepC, tepR, tepT, tepsum, tep工步时间, tepAph, tepReserved, tepEnergy;
                float LimitedTemp_code = 0;
                //六个字符表示时分秒，无空格
                string timert = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                long tepTime = 0;
                byte transtype = 0;
                int point = 0;
                Int16 tepIndex = BitConverter.ToInt16(dataByte, mCurbytepos);
                mCurbytepos += sizeof(Int16);
                byte tepStepNo = dataByte[mCurbytepos];
                mCurbytepos += sizeof(byte);
                transtype = dataByte[mCurbytepos];
                mCurbytepos += sizeof(byte);
                WorkStepStateEnum tepWorkState = (WorkStepStateEnum)dataByte[mCurbytepos];
                mCurbytepos += sizeof(byte);
                mCurbytepos += sizeof(byte);
                //   工步时间            
                UInt32 tepSubWorkTime = BitConverter.ToUInt32(dataByte, mCurbytepos);
                mCurbytepos += sizeof(UInt32);
                float tepV = BitConverter.ToInt32(dataByte, mCurbytepos) * SystemCls.VoltageRate;
                mCurbytepos += sizeof(Int32);
                tepC = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int32);
                tepEnergy = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int32);
                if (FlowParaCls.IsSeries)
                {
                    LimitedTemp_code = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                    mCurbytepos += sizeof(Int32);
                }

                tepR = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int32);
                tepT = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int32);
                tep工步时间 = BitConverter.ToInt16(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int16);
                tepAph = BitConverter.ToUInt32(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(UInt32);
                tepTime = BitConverter.ToInt64(dataByte, mCurbytepos);
                mCurbytepos += sizeof(Int64);
                tepReserved = BitConverter.ToInt16(dataByte, mCurbytepos) * 0.1f;
                mCurbytepos += sizeof(Int16);
                mCurbytepos += sizeof(Int16);
                point = BitConverter.ToInt32(dataByte, mCurbytepos);
                mCurbytepos += sizeof(Int32);

                tepsum = tepV * tepT / 1000;

                NewChartPoint = tepStepNo + "|";
                NewChartPoint += tepIndex + "|";
                NewChartPoint += transtype + "|";
                NewChartPoint += (byte)tepWorkState + "|";
                NewChartPoint += (tepSubWorkTime / 1000) + "|" + (tepSubWorkTime % 1000) + "|";
                NewChartPoint += tepV.ToString("0.0") + "|";
                NewChartPoint += tepC + "|";
                NewChartPoint += tepEnergy + "|";
                NewChartPoint += tepR + "|";
                NewChartPoint += tepT + "|";
                NewChartPoint += tep工步时间 + "|";
                NewChartPoint += tepAph + "|";
                NewChartPoint += tepReserved + "|";

                bool isnew = false;
                if (!string.IsNullOrWhiteSpace(LastChartPoint))
                {
                    string[] split = LastChartPoint.Split(new char[] { '|' });
                    int lastPoint = int.Parse(split[split.Length - 1]);
                    if (point > lastPoint + 14400)
                    {
                        byte[] tepByte = new byte[mCurbytepos - startIndex];
                        Array.Copy(dataByte, startIndex, tepByte, 0, mCurbytepos - startIndex);
                        string msg = string.Format("[receive_error_AnalyticalCurve] [StepNo:{0}] [Point:{1}] {2}", tepStepNo, point, ToHexString(tepByte));
                        this.Log_DebugRecord(msg, mDeviceindex, true);
                        NewChartPoint = string.Empty;
                        return string.Empty;
                    }
                    if (lastPoint < point)
                    {
                        if (byte.Parse(split[0]) != tepStepNo)//换了步
                        {
                            if (tepT == 0)
                                tepsum = 0;
                        }
                        else
                        {
                            tepsum = float.Parse(split[14])
                            + (tepV + float.Parse(split[6])) / 2 / 1000f * (tepT - float.Parse(split[10]));
                        }
                        NewChartPoint = NewChartPoint + tepsum.ToString("0.0") + "|";
                        if (FlowParaCls.IsSeries) NewChartPoint = NewChartPoint + LimitedTemp_code + "|";
                        NewChartPoint = NewChartPoint + tepTime + "|";
                        NewChartPoint = NewChartPoint + timert + "|";
                        NewChartPoint = NewChartPoint + point;
                        isnew = true;
                    }
                    else
                    {
                        NewChartPoint = string.Empty;
                    }
                }
                else
                {
                    NewChartPoint = NewChartPoint + tepsum.ToString("0.0") + "|";
                    if (FlowParaCls.IsSeries) NewChartPoint = NewChartPoint + LimitedTemp_code + "|";
                    NewChartPoint = NewChartPoint + tepTime + "|";
                    NewChartPoint = NewChartPoint + timert + "|";
                    NewChartPoint = NewChartPoint + point;
                    isnew = true;
                }

                if (!isnew || transtype == 0) return string.Empty;
                string TMResult = string.Empty;

                switch (transtype)
                {
                    case 1:
                        TMResult = "|时间到";
                        break;
                    case 2:
                        TMResult = "|上限电压到";
                        break;
                    case 3:
                        TMResult = "|下限电压到";
                        break;
                    case 5:
                        TMResult = "|终止电流到";
                        break;
                    case 6:
                        TMResult = "|终止容量到";
                        break;

                }

                return tepStepNo + TMResult + "|" + tepIndex;
            }
            catch (Exception ex)
            {
                Log_Record("[receive_error_AnalyticalCurve]" + ex.Message + "|" + ex.StackTrace + "|" + NewChartPoint, mDeviceindex, true);
                NewChartPoint = string.Empty;
                return string.Empty;
            }
        }

        /// <summary>
        /// 分析搁置曲线数据
        /// </summary>
        /// <param name="dataByte">原始数据</param>
        /// <param name="mCurbytepos">开始位置</param>
        /// <param name="NewChartPoint">生成的序列Log</param>
        /// <param name="LastChartPoint">上次的序列Log</param>
        /// <param name="nowtime">系统当前时间</param>
        /// <returns></returns>
        private bool AnalyticalIdleCurve(byte[] dataByte, int mCurbytepos, ref string NewChartPoint, string LastChartPoint, string nowtime)
        {
            try
            {
                //显示数据
                float 电流, 能量, 总电阻, 温度, 功率, Hz, 累计值;
                //六个字符表示时分秒，无空格
                string timert = nowtime;
                byte tepStepNo = 0;
                Int64 tepTime = 0;
                byte tepIndex = 0;
                int tepPoint = 0;
                tepStepNo = dataByte[mCurbytepos];
                NewChartPoint = tepStepNo + "|";

                mCurbytepos += sizeof(byte);
                NewChartPoint = NewChartPoint + BitConverter.ToInt16(dataByte, mCurbytepos) + "|";
                Int16 Index = BitConverter.ToInt16(dataByte, mCurbytepos);
                mCurbytepos += sizeof(Int16);

                NewChartPoint = NewChartPoint + dataByte[mCurbytepos] + "|";
                tepIndex = dataByte[mCurbytepos];
                mCurbytepos += sizeof(byte);
                WorkStepStateEnum workstate = (WorkStepStateEnum)dataByte[mCurbytepos];
                NewChartPoint = NewChartPoint + dataByte[mCurbytepos] + "|";
                mCurbytepos += sizeof(byte);
                mCurbytepos += sizeof(byte);
                UInt32 subworktime = BitConverter.ToUInt32(dataByte, mCurbytepos);
                NewChartPoint = NewChartPoint + (subworktime / 1000) + "|" + (subworktime % 1000) + "|";
                mCurbytepos += sizeof(UInt32);

                float 电压 = BitConverter.ToInt32(dataByte, mCurbytepos) * SystemCls.VoltageRate;
                NewChartPoint = NewChartPoint + 电压.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int32);

                电流 = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + 电流.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int32);
                能量 = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + 能量.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int32);
                总电阻 = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + 总电阻.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int32);
                温度 = BitConverter.ToInt32(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + 温度.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int32);
                功率 = BitConverter.ToInt16(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + 功率.ToString("0.0") + "|";
                mCurbytepos += sizeof(Int16);

                Hz = BitConverter.ToUInt32(dataByte, mCurbytepos) * 0.1f;
                NewChartPoint = NewChartPoint + Hz.ToString("0.0") + "|";
                mCurbytepos += sizeof(UInt32);
                累计值 = 电压 * 温度 / 1000;
                NewChartPoint = NewChartPoint + 累计值.ToString("0.0") + "|";
                tepTime = BitConverter.ToInt64(dataByte, mCurbytepos);
                NewChartPoint = NewChartPoint + tepTime + "|";
                NewChartPoint = NewChartPoint + timert + "|";
                mCurbytepos += sizeof(Int64);
                tepPoint = BitConverter.ToInt32(dataByte, mCurbytepos);
                NewChartPoint = NewChartPoint + tepPoint;
                mCurbytepos += sizeof(Int32);
                bool isnew = false;
                if (!string.IsNullOrWhiteSpace(LastChartPoint))
                {
                    string[] split = LastChartPoint.Split(new char[] { '|' });
                    if (int.Parse(split[split.Length - 1]) < tepPoint)
                    {
                        isnew = true;
                    }
                    else
                    {
                        isnew = false;
                        NewChartPoint = string.Empty;
                    }
                }
                else
                {
                    isnew = true;
                }
                return isnew;
            }
            catch (Exception ex)
            {
                Log_Record("[receive_error_AnalyticalCurve]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                return false;
            }
        }

        /// <summary>
        /// 处理Debug数据
        /// </summary>
        /// <param name="dataByte"></param>
        public void Thread_HandleReceiveDebugData(byte[] dataByte)
        {
            try
            {
                DebugDataModel mDebugDataModel = new DebugDataModel();
                int i = 0;
                int Target = BitConverter.ToInt32(dataByte, i);
                string BoardLocationInfo = Target == 0 ? "MainBorad" : "ByPass";
                mDebugDataModel.Target = Target;
                i += 4;
                int Number = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.Number = Number;
                i += 4;
                int length = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.len = length;
                i += 4;
                int EndPoint = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.EndPoint = EndPoint;
                i += 4;
                int time = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.time = time;
                i += 4;
                int TotalPoints = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.TotalPoints = TotalPoints;
                i += 4;
                int TotalTypes = BitConverter.ToInt32(dataByte, i);
                mDebugDataModel.TotalTypes = TotalTypes;
                i += 4;
                string temp;

                List<string> firstsql = new List<string>();
                //获取的数据

                mDebugDataModel.Alldata = new int[TotalTypes][];
                for (int pointIndex = 0; pointIndex < TotalPoints; pointIndex++)
                {
                    temp = "";
                    for (int typeIndex = 0; typeIndex < TotalTypes; typeIndex++)
                    {
                        if (mDebugDataModel.Alldata[typeIndex] == null)
                        {
                            mDebugDataModel.Alldata[typeIndex] = new int[TotalPoints];
                        }
                        int value = BitConverter.ToInt32(dataByte, i);
                        mDebugDataModel.Alldata[typeIndex][pointIndex] = value;
                        temp = temp + value + "|";
                        i += 4;
                    }
                    temp = temp.Remove(temp.Length - 1);
                    firstsql.Add("insert into chartdata" + " values('" + temp + "')");
                }
                mDebugDataModel.GetTimeArray();
                this.mDevice.Receive0x07DoEvent(mDebugDataModel);
                string flowinfo = ""; //保存其他信息到数据库
                string processName = "";
                string flowName = "";
                string startTime = "";
                string endTime = "";
                if (this.mDevice.WorkInfo != null)
                {
                    processName = this.mDevice.WorkInfo.ProcessName == null ? "" : this.mDevice.WorkInfo.ProcessName;
                    flowName = this.mDevice.WorkInfo.FlowName == null ? "" : this.mDevice.WorkInfo.FlowName;
                    startTime = this.mDevice.WorkInfo.StartTime == null ? "" : this.mDevice.WorkInfo.StartTime;
                    endTime = this.mDevice.WorkInfo.EndTime == null ? "" : this.mDevice.WorkInfo.EndTime;
                    if (this.mDevice.WorkInfo.FlowInfo != null)
                    {
                        flowinfo = FlowParaCls.FlowinfoToString(this.mDevice.WorkInfo.FlowInfo);
                    }

                }
                string sql = "insert into " + DebugDataCls.Tb_WorkInfo_DebugChart.TableName +
                    " (DeviceListNumber,channelindex,processname,flowname,starttime,endtime,flowinfo,EndPoint,time,TotalPoints,TotalTypes)" +
"values('" + SqlText(mDevice.ListNumber) + "'," + (Number + 1) + ",'" + SqlText(processName) + "','" + SqlText(flowName) + "','" + SqlText(startTime) + "','" + SqlText(endTime) + "','" + SqlText(flowinfo) + "'," + EndPoint + "," + time + "," + TotalPoints + "," + TotalTypes + ")";


                DateTime now = DateTime.Now;
                string filefolder = Device.DebugDataDirectory + "\\" + now.ToString("yyyyMM");
                FileHelp.DirectoryExist(filefolder, true);
                filefolder = filefolder + "\\" + now.Day.ToString("00");
                FileHelp.DirectoryExist(filefolder, true);
                filefolder = filefolder + "\\" + this.mDevice.ListNumber;
                FileHelp.DirectoryExist(filefolder, true);
                string filepath = filefolder + "\\" + this.mDevice.ListNumber + "_" + BoardLocationInfo + "_" + (Number + 1).ToString() + "_" + now.ToString("yyyyMMddHHmmss") + ".dbcht";
                SQLiteEngine db2 = new SQLiteEngine(filepath);
                db2.CreateTable(DebugDataCls.Tb_WorkInfo_DebugChart);
                db2.CreateTable(DebugDataCls.Tb_DebugChartData);
                if (db2.ExecuteNoQuery(sql) != "ok")
                {
                    throw new Exception("写Debug数据文件workinfo失败:" + sql);
                }
                if (db2.ExecuteNoQuery(firstsql.ToArray(), SystemCls.dataPara) != "ok")
                {
                    throw new Exception("写Debug数据文件chartdata失败");
                }
                string userName = "";
                if (UserManageCls.mUserLoginInfo != null && UserManageCls.mUserLoginInfo.logedUser != null)
                {
                    userName = UserManageCls.mUserLoginInfo.logedUser.Name;
                }
                SystemCls.LogRecords.Write_Operate(userName, this.mDevice.ListNumber, (Number + 1).ToString(), "读取" + BoardLocationInfo + "Debug数据成功,序号[" + Number + "]", this.mDevice.RemoteNumberString);
                SystemCls.RealtimeInfoList.Add(DateTime.Now.ToString() + " 读取设备(" + mDevice.ListNumber + ")第" + (Number + 1) + "个" + BoardLocationInfo + "的Debug数据成功");

            }
            catch (Exception ex)
            {
                Log_Record("[receive_error_0x07]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
            }
        }

        #endregion

        #region  基础功能
        /// <summary>
        /// 构建下发的字符数组
        /// </summary>
        /// <param name="obj">command,argument</param>
        /// <returns></returns>
        private byte[] CompleteSendBytes(object[] obj)
        {
            int Len = 0;
            for (int i = 1; i < obj.Length; i++)
            {
                if (obj[i] == null) continue;
                Len += ((byte[])obj[i]).Length;
            }
            byte[] Content = new byte[Len];
            int position = 0;
            for (int i = 1; i < obj.Length; i++)
            {
                if (obj[i] == null) continue;
                byte[] temp = (byte[])obj[i];
                Array.Copy(temp, 0, Content, position, temp.Length);
                position = position + temp.Length;
            }
            byte[] SendBytes;
            if (obj[1] == null)
            {
                SendBytes = new byte[SendOrderHeadBytes.Length + 6 + 2 + 4 + 1];
            }
            else
            {
                SendBytes = new byte[SendOrderHeadBytes.Length + 6 + 2 + 4 + Content.Length + 1];
            }
            Array.Copy(SendOrderHeadBytes, 0, SendBytes, 0, SendOrderHeadBytes.Length);
            SendBytes[SendOrderHeadBytes.Length] = Convert.ToByte(DateTime.Now.Year.ToString().Substring(2, 2), 16);
            SendBytes[SendOrderHeadBytes.Length + 1] = Convert.ToByte(DateTime.Now.Month.ToString(), 16);
            SendBytes[SendOrderHeadBytes.Length + 2] = Convert.ToByte(DateTime.Now.Day.ToString(), 16);
            SendBytes[SendOrderHeadBytes.Length + 3] = Convert.ToByte(DateTime.Now.Hour.ToString(), 16);
            SendBytes[SendOrderHeadBytes.Length + 4] = Convert.ToByte(DateTime.Now.Minute.ToString(), 16);
            SendBytes[SendOrderHeadBytes.Length + 5] = Convert.ToByte(DateTime.Now.Second.ToString(), 16);
            SendBytes[SendOrderHeadBytes.Length + 6] = BitConverter.GetBytes(Convert.ToInt16(obj[0]))[0];
            SendBytes[SendOrderHeadBytes.Length + 7] = BitConverter.GetBytes(Convert.ToInt16(obj[0]))[1];
            SendBytes[SendOrderHeadBytes.Length + 12] = 0;
            if (Content != null)
            {
                SendBytes[SendOrderHeadBytes.Length + 8] = BitConverter.GetBytes(Content.Length)[0];
                SendBytes[SendOrderHeadBytes.Length + 9] = BitConverter.GetBytes(Content.Length)[1];
                SendBytes[SendOrderHeadBytes.Length + 10] = BitConverter.GetBytes(Content.Length)[2];
                SendBytes[SendOrderHeadBytes.Length + 11] = BitConverter.GetBytes(Content.Length)[3];
                Array.Copy(Content, 0, SendBytes, SendOrderHeadBytes.Length + 6 + 2 + 4, Content.Length);
            }
            byte t = 0;
            foreach (byte b in SendBytes)
            {
                t ^= b;
            }
            SendBytes[SendBytes.Length - 1] = (byte)~t;
            return SendBytes;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Log"></param>
        private void Log_Record(string Log, int Deviceindex, bool ISError)
        {
            while (true)
            {
                if (Interlocked.Exchange(ref mLogrecording, 1) == 1)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    FileStream fs = null;
                    try
                    {
                        string Path = Application.StartupPath + "\\log\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        Path += "lowercomputer\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        Path += Deviceindex + "\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        if (ISError)
                        {
                            fs = new FileStream(Path + "\\" + DateTime.Now.ToString("yyyMMdd") + "_Error.log", FileMode.Append);
                        }
                        else
                        {
                            fs = new FileStream(Path + "\\" + DateTime.Now.ToString("yyyMMdd") + ".log", FileMode.Append);
                        }
                        StreamWriter sw = new StreamWriter(fs);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + ":" + DateTime.Now.Millisecond.ToString() + "=>" + Log);
                        sw.Close();
                        fs.Close();
                    }
                    finally
                    {
                        fs?.Close();
                        mLogrecording = 0;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="Log"></param>
        private void Log_DebugRecord(string Log, int Deviceindex, bool ISError, string subFolder = "")
        {
            while (true)
            {
                if (Interlocked.Exchange(ref mLogrecording, 1) == 1)
                {
                    Thread.Sleep(100);
                }
                else
                {
                    FileStream fs = null;
                    try
                    {
                        string Path = Application.StartupPath + "\\log\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        Path += "debug\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        if (subFolder != null)
                        {
                            Path += subFolder + "\\";
                            LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        }

                        Path += Deviceindex + "\\";
                        LA_02_00_DataAccessLib.FileHelp.DirectoryExist(Path, true);
                        if (ISError)
                        {
                            fs = new FileStream(Path + "\\" + DateTime.Now.ToString("yyyMMdd") + "_Error.log", FileMode.Append);
                        }
                        else
                        {
                            fs = new FileStream(Path + "\\" + DateTime.Now.ToString("yyyMMdd") + ".log", FileMode.Append);
                        }
                        StreamWriter sw = new StreamWriter(fs);
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss") + ":" + DateTime.Now.Millisecond.ToString() + "=>" + Log);
                        sw.Close();
                        fs.Close();
                    }
                    finally
                    {
                        fs?.Close();
                        mLogrecording = 0;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// 字符数组转换为字符串
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        private static string ToHexString(byte[] b)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < b.Length; i++)
            {
                sb.AppendFormat("{0} ", Convert.ToString(b[i], 16).PadLeft(2, '0'));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 字节数组转换为字符串
        /// </summary>
        /// <param name="mbyte"></param>
        /// <returns></returns>
        private string ByteToString16(byte[] mbyte)
        {
            if (mbyte.Length == 0)
            {
                return "";
            }
            return BitConverter.ToString(mbyte, 0).Replace("-", ",");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        public static long ByteToLong(byte[] buf, bool asc = true)
        {
            if (buf == null)
            {
                throw new Exception("byte array is null");
            }

            if (buf.Length > 8)
            {
                throw new Exception("byte array size>8");
            }
            long value = 0;
            if (asc)
            {
                for (int i = buf.Length - 1; i >= 0; i--)
                {
                    value <<= 8;
                    value |= (buf[i] & 0xFF);
                }
            }
            else
            {
                for (int i = 0; i < buf.Length; i++)
                {
                    value <<= 8;
                    value |= (buf[i] & 0xFF);
                }
            }
            return value;
        }
        public static int[] BytesToInts(byte[] src, int offset = 0)
        {
            int[] value = new int[src.Length / 4];
            for (int i = 0; i < src.Length / 4; i++)
            {
                int v = ((src[offset] & 0xFF)
                        | ((src[offset + 1] & 0xFF) << 8)
                        | ((src[offset + 2] & 0xFF) << 16)
                        | ((src[offset + 3] & 0xFF) << 24));
                value[i] = v;
                offset += 4;
            }
            return value;
        }
        private void GetDebugPrint()
        {
            if (!FileHelp.FileExist(Application.StartupPath + "\\debugprint.dat"))
            {
                return;
            }
            string temp = FileHelp.ReadDatFile_FirstLine(Application.StartupPath + "\\debugprint.dat");
            if (string.IsNullOrEmpty(temp))
            {
                return;
            }
            if (temp == "1")
            {
                mDebugPrint = true;
            }
        }
        #endregion

        #region 分析结果
        /// <summary>
        /// 生成工步结果数据
        /// </summary>
        /// <param name="mFilepath"></param>
        /// <returns></returns>
        private ResultDataCls StepResultData(string mFilepath, bool ManReset)
        {
            try
            {
                string tempstring;
                string outstring;
                int stepcount = 0;
                if (mFilepath == "")
                {
                    return null;
                }
                ResultDataCls ResultData = new ResultDataCls();
                SQLiteEngine sqlitehelper = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                DataTable dt = sqlitehelper.ExecuteDataTable("select * from workinfo limit 0, 1");//
                if (dt == null || !(dt.Rows.Count > 0))
                {
                    if (dt == null)
                    {
                        throw new Exception(SystemCls.UI_Language == "en" ? "workinfo no content" : "workinfo无内容");
                    }
                }
                ResultData.DeviceListNumber = dt.Rows[0]["DeviceListNumber"].ToString();
                ResultData.TrayCodes = dt.Rows[0]["traycode"].ToString().Split(new char[] { '|' })[1].Split(new char[1] { ':' });
                ResultData.StartTime = dt.Rows[0]["starttime"].ToString();
                if (dt.Rows[0]["endtime"] != null)
                {
                    ResultData.EndTime = dt.Rows[0]["endtime"].ToString();
                }
                ResultData.ProcessName = dt.Rows[0]["processname"].ToString();
                ResultData.Flow = FlowParaCls.StringToFlowinfo(dt.Rows[0]["flowinfo"].ToString());
                ResultData.Flow.FlowName = dt.Rows[0]["flowname"].ToString();
                ResultData.LotNo = dt.Rows[0]["lotno"].ToString();
                ResultData.BatCount = int.Parse(dt.Rows[0]["batcode"].ToString().Split(new char[] { '|' })[0]);
                ResultData.BatCode = new string[ResultData.BatCount];
                if (dt.Rows[0]["batcode"].ToString().Split(new char[] { '|' }).Length == 2)
                {
                    if (dt.Rows[0]["batcode"].ToString().Split(new char[] { '|' })[1].Split(new char[1] { ':' }).Length == ResultData.BatCount)
                    {
                        ResultData.BatCode = dt.Rows[0]["batcode"].ToString().Split(new char[] { '|' })[1].Split(new char[1] { ':' });
                    }
                }

                ResultData.BatPara = dt.Rows[0]["batpara"].ToString().Split(new char[] { '|' });
                ResultData.RemoteNumber = dt.Rows[0]["remotenumber"].ToString();
                ResultData.HaveBatTemp = byte.Parse(dt.Rows[0]["havebattemperature"].ToString());
                if (dt.Columns.Contains("havechanneldata"))
                {
                    if (dt.Rows[0]["havechanneldata"] != null)
                        ResultData.HaveChannelData = dt.Rows[0]["havechanneldata"].ToString() == "1";
                }
                int.TryParse(dt.Rows[0]["channelindexindevice"].ToString(), out ResultData.ChannelIndexInDevice);
                DateTime starttime = DateTime.Parse(ResultData.StartTime);
                tempstring = LA_05_00_PublicPara.Device.ResultDataDirectory + "\\" + ResultData.Flow.FlowName;
                FileHelp.DirectoryExist(tempstring, true);
                tempstring = tempstring + "\\" + ResultData.LotNo;
                FileHelp.DirectoryExist(tempstring, true);
                tempstring = tempstring + "\\" + ResultData.DeviceListNumber;
                FileHelp.DirectoryExist(tempstring, true);
                tempstring = tempstring + "\\" + ResultData.TrayCodes[0];
                FileHelp.DirectoryExist(tempstring, true);
                DateTime s的开始时间, s的结束时间;
                string ss的开始时间 = "", ss的结束时间 = "";
                if (DateTime.TryParse(ResultData.StartTime, out s的开始时间))
                {
                    ss的开始时间 = s的开始时间.ToString("yyyyMMddHHmmss");
                }
                if (DateTime.TryParse(ResultData.EndTime, out s的结束时间))
                {
                    ss的结束时间 = s的结束时间.ToString("yyyyMMddHHmmss");
                }
                tempstring += "\\StepData_" + ResultData.DeviceListNumber + "_" + ResultData.Flow.FlowName + "_" + ResultData.LotNo + "_" + ResultData.TrayCodes[0] + "_" + ss的开始时间 + "_" + ss的结束时间 + ".csv";

                if (LA_02_00_DataAccessLib.FileHelp.FileExist(tempstring))
                {
                    LA_02_00_DataAccessLib.FileHelp.DeleteFile(tempstring);
                }


                List<string> csvRows = new List<string>();


                outstring = "序号,电池编号,等级名,设备编号,托盘编号,工作时间,NG信息,";//ok+ng+flowlength
                string step_sql = "";
                for (int i = 0; i < ResultData.Flow.Section2_Steppara.StepNum; i++)
                {
                    if (ResultData.Flow.Section2_Steppara.StepInfo[i].StepType == StepTypeEnum.Loop)//循环跳过本身
                    {
                        stepcount++;
                        break;
                    }
                    else if (ResultData.Flow.Section2_Steppara.StepInfo[i].StepType == StepTypeEnum.Data)//循环
                    {
                        for (int j = 0; j < ResultData.Flow.Section2_Steppara.StepInfo[i].WorkTime_Minute; j++)
                        {
                            for (int o = ResultData.Flow.Section2_Steppara.StepInfo[i].VoltageUpperLimit; o < i; o++)
                            {

                                step_sql = (j + 1).ToString() + "-" + (o + 1).ToString();
                                stepcount++;
                                if (ResultData.Flow.Section2_Steppara.StepInfo[o].StepType == StepTypeEnum.Custom)//放电
                                {
                                    outstring = outstring + "状态(" + step_sql + "),开始电压(" + step_sql + "),开始电流(" + step_sql + "),结束电压(" + step_sql + "),结束电流(" + step_sql + "),恒流容量(" + step_sql + "),恒流能量(" + step_sql + "),结束容量(" + step_sql + "),结束能量(" + step_sql + "),结束温度(" + step_sql + "),开始时间(" + step_sql + "),结束时间(" + step_sql + "),恒流时间(" + step_sql + "),恒压时间(" + step_sql + "),平均电压(" + step_sql + "),中值电压(" + step_sql + "),结束恒流比(" + step_sql + "),";
                                }
                                else
                                {
                                    outstring = outstring + "状态(" + step_sql + "),开始电压(" + step_sql + "),开始电流(" + step_sql + "),结束电压(" + step_sql + "),结束电流(" + step_sql + "),恒流容量(" + step_sql + "),恒流能量(" + step_sql + "),结束容量(" + step_sql + "),结束能量(" + step_sql + "),结束温度(" + step_sql + "),开始时间(" + step_sql + "),结束时间(" + step_sql + "),平均电压(" + step_sql + "),中值电压(" + step_sql + "),";
                                }

                            }
                        }


                    }
                    else
                    {
                        if (ResultData.Flow.Section2_Steppara.StepInfo[i].StepType == StepTypeEnum.Custom)//放电
                        {
                            step_sql = "0-" + (i + 1).ToString();
                            stepcount++;
                            outstring = outstring + "状态(" + step_sql + "),开始电压(" + step_sql + "),开始电流(" + step_sql + "),结束电压(" + step_sql + "),结束电流(" + step_sql + "),恒流容量(" + step_sql + "),恒流能量(" + step_sql + "),结束容量(" + step_sql + "),结束能量(" + step_sql + "),结束温度(" + step_sql + "),开始时间(" + step_sql + "),结束时间(" + step_sql + "),恒流时间(" + step_sql + "),恒压时间(" + step_sql + "),平均电压(" + step_sql + "),中值电压(" + step_sql + "),结束恒流比(" + step_sql + "),";
                        }
                        else
                        {
                            step_sql = "0-" + (i + 1).ToString();
                            stepcount++;
                            outstring = outstring + "状态(" + step_sql + "),开始电压(" + step_sql + "),开始电流(" + step_sql + "),结束电压(" + step_sql + "),结束电流(" + step_sql + "),恒流容量(" + step_sql + "),恒流能量(" + step_sql + "),结束容量(" + step_sql + "),结束能量(" + step_sql + "),结束温度(" + step_sql + "),开始时间(" + step_sql + "),结束时间(" + step_sql + "),平均电压(" + step_sql + "),中值电压(" + step_sql + "),";
                        }
                    }
                }

                csvRows.Add(outstring);
                int okngnumber = ResultData.HaveChannelData ? ResultData.BatCount + 1 : ResultData.BatCount;
                string featureRow = "";
                List<string> featureQueries = new List<string>();
                for (int i = 0; i < okngnumber; i++)//ok
                {
                    featureQueries.Add("select datainfo from featuredata" + (i + 1) + " order by rowid");
                }
                DataTable[] featureTables = sqlitehelper.ExecuteDataTable(featureQueries.ToArray());
                string[] response = new string[okngnumber];
                ResultData.NGCode = new string[okngnumber];
                ResultData.ISNG = new bool[okngnumber];


                ResultData.T1Vol = new string[okngnumber];
                ResultData.T2Vol = new string[okngnumber];
                ResultData.T3Vol = new string[okngnumber];
                ResultData.StepResultData = new StepResultStruct[okngnumber, stepcount];
                byte[] T1TestConditionEx = new byte[okngnumber];
                bool[] T1StopCodeExAarr = new bool[stepcount];
                for (int j = 0; j < okngnumber; j++)
                {
                    ResultData.T1Vol[j] = "";
                    ResultData.T2Vol[j] = "";
                    ResultData.T3Vol[j] = "";
                    if (ResultData.HaveChannelData)
                    {
                        response[j] = j == 0 ? "0,," : (j + "," + ResultData.BatCode[j - 1] + ",");
                    }
                    else
                        response[j] = (j + 1) + "," + ResultData.BatCode[j] + ",";
                    if (ResultData.TrayCodes.Length > 1)
                    {
                        int batsPerTray = ResultData.BatCount / ResultData.TrayCodes.Length;
                        int group = j / batsPerTray;
                        response[j] += ",[" + ResultData.DeviceListNumber + "]," + ResultData.TrayCodes[group] + "\t," + ResultData.StartTime + "\t,";
                    }
                    else
                    {
                        response[j] += ",[" + ResultData.DeviceListNumber + "]," + ResultData.TrayCodes[0] + "\t," + ResultData.StartTime + "\t,";
                    }
                    for (int i = 0; i < stepcount; i++)//ok
                    {
                        ResultData.StepResultData[j, i].EndCode = "";
                        ResultData.StepResultData[j, i].ConsCCap = "";
                        ResultData.StepResultData[j, i].ConsCTime = "";
                        ResultData.StepResultData[j, i].ConsVTime = "";
                        ResultData.StepResultData[j, i].ConsVCap = "";
                        ResultData.StepResultData[j, i].EndC = "";
                        ResultData.StepResultData[j, i].EndI = "";
                        ResultData.StepResultData[j, i].EndTime = "";
                        ResultData.StepResultData[j, i].EndV = "";
                        ResultData.StepResultData[j, i].StopCode = 0;
                        ResultData.StepResultData[j, i].Energy = "";
                        ResultData.StepResultData[j, i].Temperature = "";
                        ResultData.StepResultData[j, i].T1Limit = false;
                        ResultData.StepResultData[j, i].T2Limit = false;
                        ResultData.StepResultData[j, i].T3Limit = false;
                    }
                    int firststep = 0, secondstep = 1;
                    float tepbeginenergy = 0;
                    float tepbegintemp = 0;
                    int allstepcount = 0;
                    for (int k = 0; k < featureTables[j].Rows.Count; k++)
                    {

                        //              步骤排序 
                        featureRow = featureTables[j].Rows[k][0].ToString();

                        string[] str = featureRow.Split(new char[] { '|' });
                        if (firststep > int.Parse(str[0]))
                        {
                            continue;
                        }
                        else
                        {
                            if (secondstep > int.Parse(str[1]))
                            {
                                continue;
                            }
                            else if (str.Length > 10)  //ok
                            {
                                if (k != 0)
                                {
                                    if ((firststep != int.Parse(str[0])) || (!(secondstep == int.Parse(str[1]))))
                                    {
                                        allstepcount++;
                                        firststep = int.Parse(str[0]);
                                        secondstep = int.Parse(str[1]);


                                        int tepT1TestConditionEx = byte.Parse(str[2]);

                                        int tepstep = int.Parse(str[3]);

                                        int tepSecond = int.Parse(str[4]);
                                        int teptime = int.Parse(str[5]);
                                        float tepstart = float.Parse(str[6]);
                                        float tepstart1 = float.Parse(str[8]);
                                        float tepstart2 = float.Parse(str[9]);
                                        tepbegintemp = float.Parse(str[10]);
                                        if (str.Length > 12)
                                            tepbeginenergy = float.Parse(str[12]);
                                        ResultData.StepResultData[j, allstepcount].StartV = tepstart.ToString("0.0");
                                        ResultData.StepResultData[j, allstepcount].StartI = tepstart1.ToString("0.0");
                                        ResultData.StepResultData[j, allstepcount].StartTemp = tepbegintemp.ToString("0.0");
                                    }
                                }
                                firststep = int.Parse(str[0]);
                                secondstep = int.Parse(str[1]);


                                byte tepT1TestConditionEx2 = byte.Parse(str[2]);
                                int tepstep2 = int.Parse(str[3]);
                                int tepSecond2 = int.Parse(str[4]);
                                int teptime2 = int.Parse(str[5]);

                                float tep工步时间 = float.Parse(str[7]);
                                float tepstart3 = float.Parse(str[6]);
                                float tepstart4 = float.Parse(str[8]);
                                float tepstart5 = float.Parse(str[9]);
                                if (str.Length > 12)
                                    tepbeginenergy = float.Parse(str[12]);
                                if (firststep < ResultData.Flow.Section2_Steppara.StepNum && ResultData.StepResultData[j, allstepcount].EndCode == "")
                                {
                                    ResultData.StepResultData[j, allstepcount].OriginalStepNum = firststep + 1;
                                    ResultData.StepResultData[j, allstepcount].CycleNum = secondstep;
                                    ResultData.StepResultData[j, allstepcount].StepType = (StepTypeEnum)tepstep2;
                                    switch (tepT1TestConditionEx2)
                                    {
                                        case 4:
                                        case 7:
                                            break;
                                        case 8:
                                            ResultData.StepResultData[j, allstepcount].StartTime = (tepSecond2 + teptime2 / 1000f).ToString();
                                            ResultData.StepResultData[j, allstepcount].StartV = tepstart3.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].StartI = tepstart4.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].StartTemp = tepbegintemp.ToString("0.0");
                                            break;
                                        case 22:
                                        case 23:
                                        case 24:
                                        case 37:
                                        case 52:
                                        case 53:
                                        case 99:
                                        case 180:
                                        case 184:
                                            break;
                                        case 171:
                                            ResultData.T1Vol[j] = tepstart3.ToString("0.0");
                                            break;
                                        case 172:
                                            ResultData.T2Vol[j] = tepstart3.ToString("0.0");
                                            break;
                                        case 173:
                                            ResultData.T3Vol[j] = tepstart3.ToString("0.0");
                                            break;
                                        case 181:
                                            ResultData.T1Vol[j] = tepstart3.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].T1Limit = true;
                                            break;
                                        case 182:
                                            ResultData.T2Vol[j] = tepstart3.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].T2Limit = true;
                                            break;
                                        case 183:
                                            ResultData.T3Vol[j] = tepstart3.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].T3Limit = true;
                                            break;
                                        case 20:
                                            ResultData.StepResultData[j, allstepcount].ConsCCap = tepstart5.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].ConsCTime = (tepSecond2 + teptime2 / 1000f).ToString();
                                            ResultData.StepResultData[j, allstepcount].ConsCEng = tepbeginenergy.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].ConsVPoint = true;
                                            break;
                                        default:
                                            if (tepT1TestConditionEx2 == 160 || tepT1TestConditionEx2 == 161)
                                            {
                                                ResultData.T1Vol[j] = tepstart3.ToString("0.0");
                                            }
                                            else if (tepT1TestConditionEx2 == 162 || tepT1TestConditionEx2 == 163)
                                            {
                                                ResultData.T2Vol[j] = tepstart3.ToString("0.0");
                                            }
                                            else if (tepT1TestConditionEx2 == 164 || tepT1TestConditionEx2 == 165)
                                            {
                                                ResultData.T3Vol[j] = tepstart3.ToString("0.0");
                                            }

                                            ResultData.StepResultData[j, allstepcount].EndV = tepstart3.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].EndI = tepstart4.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].EndC = tepstart5.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].EndTime = (tepSecond2 + teptime2 / 1000f).ToString();
                                            ResultData.StepResultData[j, allstepcount].Energy = tepbeginenergy.ToString("0.0");
                                            ResultData.StepResultData[j, allstepcount].Temperature = tepbegintemp.ToString("0.0");
                                            if (!ResultData.StepResultData[j, allstepcount].ConsVPoint)
                                            {
                                                ResultData.StepResultData[j, allstepcount].ConsCCap = tepstart5.ToString("0.0");
                                                ResultData.StepResultData[j, allstepcount].ConsCEng = tepbeginenergy.ToString("0.0");
                                                ResultData.StepResultData[j, allstepcount].ConsCTime = (tepSecond2 + teptime2 / 1000f).ToString();
                                            }
                                            else
                                            {
                                                ResultData.StepResultData[j, allstepcount].ConsVTime = (float.Parse(ResultData.StepResultData[j, allstepcount].EndTime) - float.Parse(ResultData.StepResultData[j, allstepcount].ConsCTime)).ToString();
                                                ResultData.StepResultData[j, allstepcount].ConsVCap = (float.Parse(ResultData.StepResultData[j, allstepcount].EndC) - float.Parse(ResultData.StepResultData[j, allstepcount].ConsCCap)).ToString("0.0");
                                            }
                                            if (EnumCls.BatStopCodeEnumDic.ContainsKey(tepT1TestConditionEx2))
                                            {
                                                if (EnumCls.BatStopCodeEnumDic[tepT1TestConditionEx2][3].ToString() != "1")
                                                {
                                                    if (ResultData.StepResultData[j, allstepcount].T1Limit || ResultData.StepResultData[j, allstepcount].T2Limit || ResultData.StepResultData[j, allstepcount].T3Limit)
                                                    {
                                                        if (ResultData.StepResultData[j, allstepcount].T1Limit)
                                                        {
                                                            ResultData.StepResultData[j, allstepcount].EndCode = EnumCls.BatStopCodeEnumDic[181][0].ToString();
                                                        }
                                                        else if (ResultData.StepResultData[j, allstepcount].T2Limit)
                                                        {
                                                            ResultData.StepResultData[j, allstepcount].EndCode = EnumCls.BatStopCodeEnumDic[182][0].ToString();
                                                        }
                                                        else
                                                        {
                                                            ResultData.StepResultData[j, allstepcount].EndCode = EnumCls.BatStopCodeEnumDic[183][0].ToString();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ResultData.StepResultData[j, allstepcount].EndCode = EnumCls.BatStopCodeEnumDic[tepT1TestConditionEx2][0].ToString();
                                                    }
                                                }
                                                else
                                                {
                                                    ResultData.StepResultData[j, allstepcount].EndCode = EnumCls.BatStopCodeEnumDic[tepT1TestConditionEx2][0].ToString();
                                                }
                                            }
                                            else
                                            {
                                                ResultData.StepResultData[j, allstepcount].EndCode = tepT1TestConditionEx2.ToString();
                                            }
                                            break;
                                    }
                                    ResultData.StepResultData[j, allstepcount].StopCode = tepT1TestConditionEx2;
                                    if (ResultData.StepResultData[j, allstepcount].EndC != "" && ResultData.StepResultData[j, allstepcount].Energy != "")
                                    {
                                        float tepC = float.Parse(ResultData.StepResultData[j, allstepcount].EndC);
                                        float tepEng = float.Parse(ResultData.StepResultData[j, allstepcount].Energy);
                                        if (tepC != 0)
                                        {
                                            ResultData.StepResultData[j, allstepcount].AverageV = (tepEng / tepC * 1000).ToString("0.0");
                                        }
                                    }
                                }
                            }
                        }
                    }


                    int temcount = -1;
                    string loopstepstr = "";
                    for (int jj = 0; jj < ResultData.Flow.Section2_Steppara.StepNum - 1; jj++)//ok
                    {
                        if (ResultData.Flow.Section2_Steppara.StepInfo[jj].StepType == StepTypeEnum.Data) //循环
                        {
                            for (int w = 0; w < ResultData.Flow.Section2_Steppara.StepInfo[jj].WorkTime_Minute; w++)
                            {
                                for (int o = ResultData.Flow.Section2_Steppara.StepInfo[jj].VoltageUpperLimit; o < jj; o++)
                                {
                                    temcount++;
                                    string startmsstr = "";
                                    string endmsstr = "";
                                    int mstemp;
                                    if (int.TryParse(ResultData.StepResultData[j, temcount].StartTime, out mstemp))
                                    {
                                        startmsstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString("00") + ":" + (mstemp % 3600 % 60).ToString("00");
                                    }

                                    if (int.TryParse(ResultData.StepResultData[j, temcount].EndTime, out mstemp))
                                    {
                                        endmsstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString("00") + ":" + (mstemp % 3600 % 60).ToString("00");
                                    }
                                    if (ResultData.Flow.Section2_Steppara.StepInfo[o].StepType == StepTypeEnum.Custom)//放电
                                    {
                                        //恒流
                                        string consCstr = "";
                                        string consVstr = "";
                                        string lsml = "";
                                        if (int.TryParse(ResultData.StepResultData[j, temcount].ConsCTime, out mstemp))
                                        {
                                            consCstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString("00") + ":" + (mstemp % 3600 % 60).ToString("00");
                                        }
                                        if (int.TryParse(ResultData.StepResultData[j, temcount].ConsVTime, out mstemp))
                                        {
                                            consVstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString("00") + ":" + (mstemp % 3600 % 60).ToString("00");
                                        }
                                        float tmpFloat, tmpFloat2;
                                        if (float.TryParse(ResultData.StepResultData[j, temcount].ConsCCap, out tmpFloat) && float.TryParse(ResultData.StepResultData[j, temcount].EndC, out tmpFloat2))
                                        {
                                            if (tmpFloat2 != 0)
                                            {
                                                lsml = (tmpFloat / tmpFloat2).ToString("0.00");
                                            }
                                        }

                                        loopstepstr += EnumCls.StepTypeChinese(ResultData.Flow.Section2_Steppara.StepInfo[o].StepType) + "," + ResultData.StepResultData[j, temcount].StartV + ","
                                            + ResultData.StepResultData[j, temcount].StartI + "," + ResultData.StepResultData[j, temcount].EndV + "," + ResultData.StepResultData[j, temcount].EndI + ","
                                            + ResultData.StepResultData[j, temcount].ConsCCap + "," + ResultData.StepResultData[j, temcount].ConsCEng + "," + ResultData.StepResultData[j, temcount].EndC + "," + ResultData.StepResultData[j, temcount].Energy + ","
                                            + ResultData.StepResultData[j, temcount].EndTemp + "," + startmsstr + "," + endmsstr + "," + consCstr + "," + consVstr + "," +
                                            ResultData.StepResultData[j, temcount].AverageV + "," + ResultData.StepResultData[j, temcount].MidV + "," + lsml + ",";
                                    }
                                    else
                                    {
                                        loopstepstr += EnumCls.StepTypeChinese(ResultData.Flow.Section2_Steppara.StepInfo[o].StepType) + "," + ResultData.StepResultData[j, temcount].StartV + ","
                                            + ResultData.StepResultData[j, temcount].StartI + "," + ResultData.StepResultData[j, temcount].EndV + "," + ResultData.StepResultData[j, temcount].EndI + ","
                                            + ResultData.StepResultData[j, temcount].ConsCCap + "," + ResultData.StepResultData[j, temcount].ConsCEng + "," + ResultData.StepResultData[j, temcount].EndC + "," + ResultData.StepResultData[j, temcount].Energy + ","
                                            + ResultData.StepResultData[j, temcount].EndTemp + "," + startmsstr + "," + endmsstr + "," +
                                            ResultData.StepResultData[j, temcount].AverageV + "," + ResultData.StepResultData[j, temcount].MidV + ",";
                                    }

                                    if (ResultData.StepResultData[j, temcount].EndCode != "")
                                    {
                                        ResultData.NGCode[j] = ResultData.StepResultData[j, temcount].EndCode;
                                        T1TestConditionEx[j] = ResultData.StepResultData[j, temcount].StopCode;
                                    }
                                }
                            }
                        }
                        else
                        {
                            temcount++;
                            string startmsstr = "";
                            string endmsstr = "";
                            int mstemp;
                            if (int.TryParse(ResultData.StepResultData[j, temcount].StartTime, out mstemp))
                            {
                                startmsstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString() + ":" + (mstemp % 3600 % 60).ToString();
                            }

                            if (int.TryParse(ResultData.StepResultData[j, temcount].EndTime, out mstemp))
                            {
                                endmsstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString() + ":" + (mstemp % 3600 % 60).ToString();
                            }
                            if (ResultData.Flow.Section2_Steppara.StepInfo[jj].StepType == StepTypeEnum.Custom)//放电
                            {
                                //恒流
                                string consCstr = "";
                                string consVstr = "";
                                string lsml = "";
                                if (int.TryParse(ResultData.StepResultData[j, temcount].ConsCTime, out mstemp))
                                {
                                    consCstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString() + ":" + (mstemp % 3600 % 60).ToString();
                                }
                                if (int.TryParse(ResultData.StepResultData[j, temcount].ConsVTime, out mstemp))
                                {
                                    consVstr = (mstemp / 3600) + ":" + (mstemp % 3600 / 60).ToString() + ":" + (mstemp % 3600 % 60).ToString();
                                }
                                float tmpFloat, tmpFloat2;
                                if (float.TryParse(ResultData.StepResultData[j, temcount].ConsCCap, out tmpFloat) && float.TryParse(ResultData.StepResultData[j, temcount].EndC, out tmpFloat2))
                                {
                                    if (tmpFloat2 != 0)
                                    {
                                        lsml = (tmpFloat / tmpFloat2).ToString("0.00");
                                    }
                                }
                                loopstepstr += EnumCls.StepTypeChinese(ResultData.Flow.Section2_Steppara.StepInfo[jj].StepType) + "," + ResultData.StepResultData[j, temcount].StartV + ","
                                            + ResultData.StepResultData[j, temcount].StartI + "," + ResultData.StepResultData[j, temcount].EndV + "," + ResultData.StepResultData[j, temcount].EndI + ","
                                            + ResultData.StepResultData[j, temcount].ConsCCap + "," + ResultData.StepResultData[j, temcount].ConsCEng + "," + ResultData.StepResultData[j, temcount].EndC + "," + ResultData.StepResultData[j, temcount].Energy + "," + ResultData.StepResultData[j, temcount].EndTemp + "," + startmsstr + "," + endmsstr + "," + consCstr + "," + consVstr + "," +
                                            ResultData.StepResultData[j, temcount].AverageV + "," + ResultData.StepResultData[j, temcount].MidV + "," + lsml + ",";
                            }
                            else
                            {
                                loopstepstr += EnumCls.StepTypeChinese(ResultData.Flow.Section2_Steppara.StepInfo[jj].StepType) + "," + ResultData.StepResultData[j, temcount].StartV + ","
                                            + ResultData.StepResultData[j, temcount].StartI + "," + ResultData.StepResultData[j, temcount].EndV + "," + ResultData.StepResultData[j, temcount].EndI + ","
                                            + ResultData.StepResultData[j, temcount].ConsCCap + "," + ResultData.StepResultData[j, temcount].ConsCEng + "," + ResultData.StepResultData[j, temcount].EndC + "," + ResultData.StepResultData[j, temcount].Energy + "," + ResultData.StepResultData[j, temcount].EndTemp + "," + startmsstr + "," + endmsstr + "," +
                                            ResultData.StepResultData[j, temcount].AverageV + "," + ResultData.StepResultData[j, temcount].MidV + ",";

                            }
                            if (ResultData.StepResultData[j, temcount].EndCode != "")
                            {
                                ResultData.NGCode[j] = ResultData.StepResultData[j, temcount].EndCode;
                                T1TestConditionEx[j] = ResultData.StepResultData[j, temcount].StopCode;
                            }
                        }
                    }

                    float tmpt1Vol, tmpt2Vol, tmpt3Vol;
                    if (float.TryParse(ResultData.T1Vol[j], out tmpt1Vol) && float.TryParse(ResultData.T2Vol[j], out tmpt2Vol))
                    {
                        ResultData.DeltaV1[j] = (tmpt1Vol - tmpt2Vol).ToString("0.0");
                    }
                    if (float.TryParse(ResultData.T2Vol[j], out tmpt2Vol) && float.TryParse(ResultData.T3Vol[j], out tmpt3Vol))
                    {
                        ResultData.DeltaV2[j] = (tmpt2Vol - tmpt3Vol).ToString("0.0");
                    }
                    if (EnumCls.BatStopCodeEnumDic.ContainsKey(T1TestConditionEx[j]))
                    {
                        if (EnumCls.BatStopCodeEnumDic[T1TestConditionEx[j]][3].ToString() == "1")
                        {
                            ResultData.ISNG[j] = true;
                        }
                        else
                        {
                            ResultData.ISNG[j] = false;
                        }
                    }

                    response[j] = response[j] + ResultData.NGCode[j] + "," + loopstepstr;

                    csvRows.Add(response[j]);
                }
                if (!ManReset)
                {
                    SystemCls.NGRecords.WriteTable(ResultData.DeviceListNumber, ResultData.NGCode, ResultData.ISNG, ResultData.BatPara);
                    int ok = 0, ng = 0;
                    for (int bat = 0; bat < ResultData.BatPara.Length; bat++)
                    {
                        if (ResultData.BatPara[bat] != "1")
                        {
                            ok++;
                            if (ResultData.ISNG[bat])
                            {
                                ng++;
                            }
                        }
                    }
                    SystemCls.ReportRecords.UpdataCount(ok, ng, ResultData.LotNo);
                }
                return ResultData;
            }
            catch (Exception ex)
            {
                Log_Record("[生成结果数据时出错:]" + ex.Message + "|" + ex.StackTrace, mDeviceindex, true);
                return null;
            }
        }

        /// <summary>
        /// 复位后生成数据
        /// </summary>
        /// <param name="mFilepath">电池数据文件</param>
        private void ResetWhileWork(string mFilepath, int mChannelIndex = 0)
        {
            try
            {
                if (mFilepath == "")
                {
                    return;
                }
                List<string> lt = new List<string>();
                if (mChannelIndex == 0)
                {
                    for (int i = 0; i < mDevice.DeviceType.ChannelCount; i++)
                    {
                        if (!string.IsNullOrEmpty(mDevice.LastChartPoint[i]))
                        {
                            string[] str = mDevice.LastChartPoint[i].Split(new char[] { '|' });
                            if (str.Length > 2)
                            {
                                str[2] = String.Format("{0}", 13);
                            }
                            lt.Add("insert into featuredata" + (i + 1) + " values('" + string.Join("|", str) + "')");
                            lt.Add("insert into chartdata" + (i + 1) + " values('" + string.Join("|", str) + "')");
                        }
                    }
                    if (lt.Count > 0)
                    {
                        lt.Add("update workinfo set endtime='" + DateTime.Now.ToString() + "'");
                        SQLiteEngine db = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                        db.ExecuteNoQuery(lt.ToArray());
                        StepResultData(mFilepath, true);
                    }
                }
                else
                {

                    if (mDevice.WorkInfo.ChartDataPath == mDevice.Channels[mChannelIndex - 1].WorkInfo.ChartDataPath)
                    {
                        //只处理对应的通道位置
                        string[] temp = mDevice.Channels[mChannelIndex - 1].LastChartPoint;
                        for (int i = 0, len = temp.Length; i < len; i++)
                        {
                            if (temp[i] != null)
                            {
                                string[] str = temp[i].Split(new char[] { '|' });
                                if (str.Length > 2)
                                {
                                    str[2] = String.Format("{0}", 13);
                                }
                                lt.Add("insert into featuredata" + mChannelIndex + " values('" + string.Join("|", str) + "')");
                                lt.Add("insert into chartdata" + (mChannelIndex) + " values('" + string.Join("|", str) + "')");
                            }
                        }
                        if (lt.Count > 0)
                        {
                            SQLiteEngine db = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                            db.ExecuteNoQuery(lt.ToArray());
                        }
                    }
                    else
                    {
                        //只处理对应的通道位置
                        string[] temp = mDevice.Channels[mChannelIndex - 1].LastChartPoint;
                        for (int i = 0, len = temp.Length; i < len; i++)
                        {
                            if (temp[i] != null)
                            {
                                string[] str = temp[i].Split(new char[] { '|' });
                                if (str.Length > 2)
                                {
                                    str[2] = String.Format("{0}", 13);
                                }
                                lt.Add("insert into featuredata" + (i + 1) + " values('" + string.Join("|", str) + "')");
                                lt.Add("insert into chartdata" + (i + 1) + " values('" + string.Join("|", str) + "')");
                            }
                        }
                        if (lt.Count > 0)
                        {
                            lt.Add("update workinfo set endtime='" + DateTime.Now.ToString() + "'");
                            SQLiteEngine db = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                            db.ExecuteNoQuery(lt.ToArray());
                            StepResultData(mFilepath, true);
                        }

                    }
                }

            }
            catch (Exception ex)
            {
                Log_Record("[工作时复位生成结果出错:]" + ex.Message, mDeviceindex, true);
            }
        }

        /// <summary>
        /// 校验字符数组
        /// </summary>
        /// <param name="mByte">字符数组</param>
        /// <returns>是否校验通过</returns>
        private bool BCCCheck(byte[] mByte)
        {
            var tolcheck = (byte)0;
            for (int i = 0; i < mByte.Length - 1; i++)
            {
                tolcheck ^= mByte[i];
            }

            if (mByte[mByte.Length - 1] == (byte)~tolcheck)
            {
                return true;
            }
            return false;
        }


        #endregion

        #region 外部使用借口 导出
        /// <summary>
        /// 设备操作使用
        /// </summary>
        /// <param name="device"></param>
        /// <param name="order"></param>
        /// <param name="msg"></param>
        /// <param name="res"></param>
        /// <returns></returns>
        public static bool WaitOrderReceive(Device device, string order, out string msg, out byte[] res, int timeout = 5)
        {
            device.ReceiveFrockData = new FrockCls(AdjustToolTypeEnum.Other, order, null);
            Thread.Sleep(1000);
            int tmpTimeout = timeout;
            while (timeout-- > 0)
            {
                if (device.ReceiveFrockData.OrderStr == order && device.ReceiveFrockData.DataBytes != null)
                {
                    msg = "";
                    res = device.ReceiveFrockData.DataBytes.ToArray();
                    return true;
                }
                Thread.Sleep(1000);
            }
            res = null;
            msg = "超时无回复(" + tmpTimeout + "s)";
            return false;
        }

        /// <summary>
        /// 添加至OrderList之前判断是否已存在队列中
        /// </summary>
        /// <param name="obj"></param>
        public static void AddUniqueOrder(Device device, object[] obj)
        {
            lock (device.OrderList) if (!device.OrderList.Exists(o => System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(o, obj))) device.OrderList.Add(obj);
        }
        public static int mSimulatePointIndex = 0;
        private void InitSimulatePointIndex()
        {
            string filepath = Device.IdleChartDataDirectory + "\\" + this.mDevice.IndexNumber + "_" + DateTime.Now.ToString("yyyyMMdd") + ".cht";
            if (!FileHelp.FileExist(filepath))
            {
                mSimulatePointIndex = 0;
                return;
            }
            string sql = "select count(datainfo) from chartdata1";

            SQLiteEngine sqlitehelper = new SQLiteEngine(filepath, Device.SqlitePWD);
            object obj = sqlitehelper.ExecuteScalar(sql);
            if (obj == null)
            {
                mSimulatePointIndex = 0;
                return;
            }
            int.TryParse(obj.ToString(), out mSimulatePointIndex);
        }

        /// <summary>
        /// 生成模拟搁置数据，用于下线测试
        /// </summary>
        private void GenerateSimulateIdleData()
        {
            bool[] isChannelWriteSuccess = new bool[mDevice.Channels.Length];
            //30个通道，32个板温，32 个环温，电流电压那些，包括0号单体
            bool[] isTempWriteSuccess = new bool[32];
            bool[] isEvtWriteSuccess = new bool[32];
            string tempstring = string.Empty;


            mSimulatePointIndex++;
            List<string>[] firstsql = new List<string>[mDevice.DeviceType.ChannelCount];
            //组合通道sql
            for (int i = 0; i < firstsql.Length; i++)
            {
                firstsql[i] = new List<string>();
            }
            string nowTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            for (int chindex = 0; chindex < mDevice.DeviceType.ChannelCount; chindex++)
            {

                float 电压 = 3200 + chindex * 0.1f;
                float 电流 = 1000.1f + chindex * 0.1f;
                float 气压 = 24.5f + chindex * 0.1f;
                byte 流程步骤类型 = 0;
                long 工步工作点 = mSimulatePointIndex * 1000;
                int 搁置点 = mSimulatePointIndex;

                tempstring = 电压.ToString("0.0") + "|" + 电流.ToString("0.0") + "|" + 气压.ToString("0.0") + "|" + 流程步骤类型.ToString() + "|" + 工步工作点.ToString() + "|" + nowTime + "|" + 搁置点.ToString();
                firstsql[chindex].Add("insert into chartdata" + (chindex + 1).ToString() + " values('" + tempstring + "')");
            }
            List<string>[] TempBoardField2sql = new List<string>[32];
            //组合板端温度sql
            for (int i = 0; i < TempBoardField2sql.Length; i++)
            {
                TempBoardField2sql[i] = new List<string>();
            }
            for (int index = 0; index < 32; index++)
            {
                if (!(index < mDevice.DeviceType.BoardTemperatureCount))
                {
                    break;
                }
                tempstring = (mSimulatePointIndex * 1000).ToString() + "|";
                tempstring = tempstring + ((float)(24 + index * 0.1)).ToString("0.0") + "|";
                tempstring = tempstring + nowTime + "|";
                tempstring += mSimulatePointIndex.ToString();
                TempBoardField2sql[index].Add("insert into boardtemperaturedata" + (index + 1) + " values('" + tempstring + "')");
            }
            //组合环境温度sql
            List<string>[] TempField2sql = new List<string>[32];
            for (int i = 0; i < TempField2sql.Length; i++)
            {
                TempField2sql[i] = new List<string>();
            }
            for (int index = 0; index < 32; index++)
            {
                if (!(index < mDevice.DeviceType.EnvironmentTemperatureCount))
                {
                    break;
                }
                tempstring = (mSimulatePointIndex * 1000).ToString() + "|";
                tempstring = tempstring + ((float)(24 + index * 0.1)).ToString("0.0") + "|";
                tempstring = tempstring + nowTime + "|";
                tempstring += mSimulatePointIndex.ToString();
                TempField2sql[index].Add("insert into environmenttemperaturedata" + (index + 1) + " values('" + tempstring + "')");
            }
            List<string> AIRField_sql = new List<string>();
            if (FlowParaCls.FlowType == FlowTypeEnum.OCV)
            {
                tempstring = (mSimulatePointIndex * 1000).ToString() + "|";
                tempstring = tempstring + 1.5f.ToString("0.0") + "|";
                tempstring = tempstring + nowTime + "|";
                tempstring += mSimulatePointIndex.ToString();
                AIRField_sql.Add("insert into airpressuredata values('" + tempstring + "')");
            }
            string filepath = Device.IdleChartDataDirectory + "\\" + this.mDevice.IndexNumber + "_" + DateTime.Now.ToString("yyyyMMdd") + ".cht";
            string dbResult = string.Empty;
            if (!(firstsql.Length == 0 && TempBoardField2sql.Length == 0 && TempField2sql.Length == 0) || AIRField_sql.Count > 0)
            {
                mDevice.CreateIdleData(filepath);

                SQLiteEngine db2 = new SQLiteEngine(filepath, Device.SqlitePWD);
                for (int i2 = 0; i2 < firstsql.Length; i2++)
                {
                    if (firstsql[i2] == null || firstsql[i2].Count < 1) continue;
                    dbResult = db2.ExecuteNoQuery(firstsql[i2].ToArray());
                    if (dbResult == "ok")
                    {
                        isChannelWriteSuccess[i2] = true;
                    }
                }

                for (int i2 = 0; i2 < TempBoardField2sql.Length; i2++)
                {
                    if (TempBoardField2sql[i2] == null || TempBoardField2sql[i2].Count < 1) continue;
                    dbResult = db2.ExecuteNoQuery(TempBoardField2sql[i2].ToArray());
                    if (dbResult == "ok")
                    {
                        isTempWriteSuccess[i2] = true;
                    }
                }
                for (int i2 = 0; i2 < TempField2sql.Length; i2++)
                {
                    if (TempField2sql[i2] == null || TempField2sql[i2].Count < 1) continue;
                    dbResult = db2.ExecuteNoQuery(TempField2sql[i2].ToArray());
                    if (dbResult == "ok")
                    {
                        isEvtWriteSuccess[i2] = true;
                    }
                }
                if (AIRField_sql.Count > 0)
                {
                    dbResult = db2.ExecuteNoQuery(AIRField_sql.ToArray());
                }
            }
        }
        #endregion
        private static int receiveGroup = 5;
    }
}
