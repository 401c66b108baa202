// Stand-in for one cabinet middle computer (中位机) behind CabinetStandIn: slot state, needle bed/PLC IO, cells running the downloaded flow, curves, versions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalraRio.Stubs
{
    /// <summary>
    /// 一个库位(类型HC24:24通道、每通道1电池、4板温、2环温、4块下位机板)的中位机状态与命令处理
    /// </summary>
    internal class CabinetSlot
    {
        #region 设备编码(与LA_02_10_EnumCls各枚举取值一致)
        const byte S_Idle = 1, S_WaitAdjust = 17, S_TrayRun = 3, S_LeakTest = 4, S_Pressed = 6, S_Started = 7, S_Charge = 8, S_Discharge = 9, S_Rest = 10, S_NormalPause = 11, S_ErrorPause = 12;
        const byte C_None = 0, C_Run = 1, C_Finish = 2, C_NoUse = 3;
        const byte T_Pause = 1, T_CCCharge = 2, T_CCCV = 3, T_CVCharge = 4, T_CPCharge = 5, T_CCDis = 6, T_CPDis = 7, T_CRDis = 8, T_CCCVDis = 9, T_Loop = 10, T_End = 11, W_AntiNone = 0xFF;
        const int ChannelCount = 24, BatPerCh = 1, BoardTempCount = 4, EnvTempCount = 2, BoardCount = 4, SampleSec = 5, MaxPointsPerReply = 60;
        #endregion

        #region 状态
        private class Step { public byte Type; public int Minutes, Current, Voltage, CutOff, Upper, Lower; }
        private class Cell
        {
            public byte State, Err, StepNo, Work, BatEx;
            public short Cycle = 1;
            public bool Cv, Enabled;
            public double Soc, Qn, R, I, Cap, Energy, Temp = 25, StepSec, LastSample;
            public int Point;
            public Dictionary<int, int> Loops = new Dictionary<int, int>();
            public List<byte[]> Curve = new List<byte[]>(), Idle = new List<byte[]>();
            public Queue<int[]> Debug = new Queue<int[]>();
        }

        private readonly object mLock = new object();
        private readonly System.Diagnostics.Stopwatch mClock = System.Diagnostics.Stopwatch.StartNew();
        private readonly int mPort, mIndex;
        private Socket mClient;
        private EndPoint mPeer;
        private readonly Cell[] mCells = new Cell[ChannelCount];
        private List<Step> mFlow;
        private byte mState = S_Idle, mException, mBeforePause;
        private bool mTray, mPressed, mPressOpen = true, mIntake, mDrainClosed = true, mTimeSet;
        private double mPressMove, mPressure, mWorkSec, mStartedSec, mIdleSec, mOpenCheckSec;
        private int mOpenCheck, mPlcAlarm, mA6Seq, mBoardPoint, mIdlePushSec, mBoardSent, mSegNext = 1;
        private readonly int[] mA6Sent = new int[ChannelCount], mIdleSent = new int[ChannelCount];
        private readonly List<byte[]>[] mBoardCurve = { new List<byte[]>(), new List<byte[]>() };
        private readonly double[] mTempCal = new double[BoardTempCount];
        private byte[] mSafeParams = new byte[0], mNet = new byte[0], mPlcNet = new byte[0], mSegment = new byte[0], mMidFirmware;
        private string mVersion = "V1.0.0", mVersionTime = "2024-01-01 00:00:00", mPlcVersion = "P1.0.0";
        private readonly string[] mSlaveVersion = Enumerable.Repeat("L1.0.0", BoardCount).ToArray(), mSlaveTime = Enumerable.Repeat("2024-01-01 00:00:00", BoardCount).ToArray();
        private readonly List<string> mLog = new List<string>();
        private int mLogRead;

        public CabinetSlot(int port, int index)
        {
            mPort = port;
            mIndex = index;
            for (int i = 0; i < ChannelCount; i++) mCells[i] = new Cell { Qn = 3000 + (i * 37 % 100) - 50, R = 20 + i % 5 };
        }

        public long UptimeMs => mClock.ElapsedMilliseconds;

        /// <summary>UDP连接时应答与主动上报的去处:最后一个发来帧的上位机</summary>
        public EndPoint Peer => mPeer;
        #endregion

        #region 连接与测试者操作
        /// <summary>上位机连上:TCP为其连接,UDP为本库位的UDP端口与发送方(peer);已是当前连接时不变</summary>
        public void Attach(Socket client, EndPoint peer = null)
        {
            Socket old;
            lock (mLock)
            {
                if (client == mClient && Equals(peer, mPeer)) return;
                old = mClient; mClient = client; mPeer = peer;
            }
            if (old != client) Close(old);
            Log("上位机连接" + (peer == null ? "" : "(UDP " + peer + ")"));
        }

        /// <summary>断开上位机(client为null时断开当前的);UDP端口不关闭,只忘记发送方</summary>
        public void Detach(Socket client)
        {
            Socket old = null;
            lock (mLock)
            {
                if (client == null || client == mClient) { old = mClient; mClient = null; mPeer = null; }
            }
            Close(old ?? client);
        }

        private static void Close(Socket client)
        {
            if (client?.ProtocolType == ProtocolType.Tcp) client.Close();
        }

        public void PutTray(bool present)
        {
            lock (mLock)
            {
                if (!present && !mPressOpen) { Log("压床未弹开,托盘不能取走"); return; }
                mTray = present;
                foreach (Cell c in mCells) { c.Soc = present ? 0.25 + (Array.IndexOf(mCells, c) % 7) * 0.01 : 0; c.Temp = 25; }
                if (present && mState == S_Idle) mState = S_TrayRun;
                if (!present && mState == S_TrayRun) mState = S_Idle;
                Log(present ? "托盘放入" : "托盘取走");
            }
        }

        public void SetAlarm(byte code)
        {
            lock (mLock)
            {
                mException = code;
                if (code != 0 && IsRunning()) { mBeforePause = mState; mState = S_ErrorPause; }
                Log("安全触发码=" + code);
            }
        }

        /// <summary>空闲库位进入(true)或退出(false)等待自动校准(状态17)</summary>
        public void WaitAdjust(bool on)
        {
            lock (mLock)
            {
                if (on ? mState != S_Idle : mState != S_WaitAdjust) return;
                mState = on ? S_WaitAdjust : S_Idle;
                Log(on ? "等待自动校准" : "退出等待自动校准");
            }
        }

        public void Log(string text)
        {
            lock (mLog) mLog.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [库位" + mIndex + "] " + text);
            Console.WriteLine("[Cabinet " + mPort + "] " + text);
        }
        #endregion

        #region 仿真时钟
        /// <summary>
        /// 每秒推进:压床动作、真空、开路检查、电池按流程工步运行、曲线采样、搁置曲线主动上报(0x16,只在库位空闲时)
        /// </summary>
        public void Tick()
        {
            Socket client;
            byte[] idle = null;
            lock (mLock)
            {
                const double dt = 1;
                if (mPressMove > 0 && (mPressMove -= dt) <= 0)
                {
                    mPressed = !mPressOpen;
                    mIntake = mPressed;
                }
                mPressure = mIntake ? Math.Max(-60, mPressure - 20) : (Math.Abs(mPressure) < 1 ? 0 : mPressure * 0.5);
                if (mState == S_LeakTest && mPressed && mPressure <= -50) { mState = S_Pressed; Log("压合完毕待启动"); }
                if (mOpenCheck == 1 && (mOpenCheckSec += dt) >= 5) { mOpenCheck = mPressed ? 3 : 2; Log("开路检查结果" + mOpenCheck); }
                bool running = IsRunning() && mState != S_NormalPause && mState != S_ErrorPause;
                if (running)
                {
                    mWorkSec += dt;
                    foreach (Cell c in mCells.Where(o => o.State == C_Run)) RunCell(c, dt);
                    if (mCells.All(o => o.State != C_Run)) { mState = S_TrayRun; Log("全部通道完成,等待汽缸打开"); }
                    else if (mWorkSec - mStartedSec >= 3) mState = mCells.Any(o => o.State == C_Run && o.I > 0) ? S_Charge : mCells.Any(o => o.State == C_Run && o.I < 0) ? S_Discharge : S_Rest;
                }
                foreach (Cell c in mCells.Where(o => o.State != C_Run))
                {
                    c.I = 0;
                    c.Temp += (25 - c.Temp) / 60;
                }
                if (running && (int)mWorkSec % SampleSec == 0)
                {
                    List<byte[]>[] r = SampleBoards();
                    for (int k = 0; k < 2; k++)
                    {
                        mBoardCurve[k].AddRange(r[k]);
                        if (mBoardCurve[k].Count > r[k].Count * MaxPointsPerReply * 4) mBoardCurve[k].RemoveRange(0, r[k].Count);
                    }
                }
                bool idleSlot = mCells.All(o => o.State != C_Run && o.State != C_Finish);
                if (idleSlot && (mIdleSec += dt) >= 10)
                {
                    mIdleSec = 0;
                    foreach (Cell c in mCells) c.Idle.Add(IdlePoint(c));
                }
                foreach (Cell c in mCells)
                {
                    c.Debug.Enqueue(new[] { (int)Volt(c), (int)(c.I * 10), (int)(c.Temp * 10) });
                    if (c.Debug.Count > 60) c.Debug.Dequeue();
                }
                client = mClient;
                if (client != null && idleSlot && (mIdlePushSec += 1) >= 30 && mCells.Any(o => o.Idle.Count > 0))
                {
                    mIdlePushSec = 0;
                    idle = IdleCurve();
                }
            }
            if (idle != null) CabinetStandIn.Send(this, client, 0x16, idle);
        }

        private bool IsRunning() => mCells.Any(o => o.State == C_Run);

        private double Ocv(Cell c) => mTray ? 3000 + 1200 * c.Soc : 0;
        private double Volt(Cell c) => mTray ? Ocv(c) + c.I * c.R / 1000 : 0;

        /// <summary>
        /// 一个通道按当前工步运行dt秒(电流mA,电压mV,容量mAh,能量mWh),到截止条件时记录结束点并进入下一工步
        /// </summary>
        private void RunCell(Cell c, double dt)
        {
            Step s = mFlow[c.StepNo];
            if (s.Type == T_Loop || s.Type == T_End) { NextStep(c, s); return; }
            double ocv = Ocv(c);
            switch (s.Type)
            {
                case T_Pause: c.I = 0; break;
                case T_CCCharge: case T_CCCV: c.I = c.Cv ? Clamp((Cv(s, true) - ocv) * 1000 / c.R, 0, s.Current) : s.Current; break;
                case T_CVCharge: c.I = Clamp((Cv(s, true) - ocv) * 1000 / c.R, 0, s.Current > 0 ? s.Current : 5000); break;
                case T_CPCharge: c.I = s.Current * 1000.0 / Math.Max(Volt(c), 2500); break;
                case T_CCDis: case T_CCCVDis: c.I = c.Cv ? Clamp((Cv(s, false) - ocv) * 1000 / c.R, -s.Current, 0) : -s.Current; break;
                case T_CPDis: c.I = -s.Current * 1000.0 / Math.Max(Volt(c), 2500); break;
                case T_CRDis: c.I = -ocv * 1000 / (Math.Max(s.Current, 1) + c.R); break;
            }
            c.Soc = Clamp(c.Soc + c.I * dt / 3600 / c.Qn, 0, 1);
            c.Cap += Math.Abs(c.I) * dt / 3600;
            c.Energy += Math.Abs(c.I) * Volt(c) * dt / 3600 / 1000;
            c.Temp += (25 + Math.Abs(c.I) / 1000 * 2 - c.Temp) / 120;
            c.StepSec += dt;
            double v = Volt(c);
            byte code = 0;
            if (s.Minutes > 0 && c.StepSec >= s.Minutes * 60) code = 1;
            else if ((s.Type == T_CCCV || s.Type == T_CCCVDis) && !c.Cv && (s.Type == T_CCCV ? v >= Cv(s, true) : v <= Cv(s, false)))
            {
                c.Cv = true;
                AddPoint(c, 20);
            }
            else if ((s.Type == T_CCCharge || s.Type == T_CPCharge) && s.Upper > 0 && v >= s.Upper) code = 2;
            else if ((s.Type == T_CCDis || s.Type == T_CPDis || s.Type == T_CRDis) && s.Lower > 0 && v <= s.Lower) code = 3;
            else if ((c.Cv || s.Type == T_CVCharge) && s.CutOff > 0 && Math.Abs(c.I) <= s.CutOff) code = 5;
            if (code != 0) { AddPoint(c, code); NextStep(c, s); }
            else if (c.StepSec - c.LastSample >= SampleSec) AddPoint(c, 0);
        }

        private static double Cv(Step s, bool charge) => s.Voltage > 0 ? s.Voltage : charge ? s.Upper : s.Lower;
        private static double Clamp(double v, double min, double max) => Math.Max(min, Math.Min(max, v));

        private void NextStep(Cell c, Step s)
        {
            int next = c.StepNo + 1;
            if (s.Type == T_Loop)
            {
                c.Loops.TryGetValue(c.StepNo, out int done);
                if (done + 1 < s.Minutes) { c.Loops[c.StepNo] = done + 1; next = s.Upper; c.Cycle++; }
                else c.Loops.Remove(c.StepNo);
            }
            if (s.Type == T_End || next >= mFlow.Count)
            {
                c.I = 0;
                c.Work = T_End;
                AddPoint(c, 0);
                c.State = C_Finish;
                return;
            }
            c.StepNo = (byte)next;
            c.Work = mFlow[next].Type;
            c.StepSec = c.LastSample = c.Cap = c.Energy = 0;
            c.Cv = mFlow[next].Type == T_CVCharge;
        }
        #endregion

        #region 曲线点
        /// <summary>
        /// 工作曲线点(0xA6,非串联52字节):循环号、工步号(0起)、截止码、工步类型、工步时间、电压、电流、能量、电流、容量、温度、能量、真空、工作时间、点号
        /// </summary>
        private void AddPoint(Cell c, byte code)
        {
            c.LastSample = c.StepSec;
            List<byte> b = new List<byte>(52);
            b.AddRange(BitConverter.GetBytes(c.Cycle));
            b.Add(c.StepNo); b.Add(code); b.Add(c.Work); b.Add(0);
            b.AddRange(BitConverter.GetBytes((uint)(c.StepSec * 1000)));
            foreach (double x in new[] { Volt(c), c.I * 10, c.Energy * 10, c.I * 10, c.Cap * 10 }) b.AddRange(BitConverter.GetBytes((int)Math.Round(x)));
            b.AddRange(BitConverter.GetBytes((short)Math.Round(c.Temp * 10)));
            b.AddRange(BitConverter.GetBytes((uint)Math.Round(c.Energy * 10)));
            b.AddRange(BitConverter.GetBytes((long)(mWorkSec * 1000)));
            b.AddRange(BitConverter.GetBytes((short)Math.Round(mPressure * 10)));
            b.AddRange(new byte[2]);
            b.AddRange(BitConverter.GetBytes(++c.Point));
            c.Curve.Add(b.ToArray());
        }

        /// <summary>
        /// 搁置曲线点(0x16,48字节):工步号、序号、截止码、状态、工步时间、电压、电流、能量、内阻、温度、功率、频率、时间、点号
        /// </summary>
        private byte[] IdlePoint(Cell c)
        {
            List<byte> b = new List<byte>(48) { 0 };
            b.AddRange(BitConverter.GetBytes((short)0));
            b.Add(0); b.Add(0); b.Add(0);
            b.AddRange(BitConverter.GetBytes(0u));
            foreach (double x in new[] { Volt(c), 0, 0, c.R * 10, c.Temp * 10 }) b.AddRange(BitConverter.GetBytes((int)Math.Round(x)));
            b.AddRange(BitConverter.GetBytes((short)0));
            b.AddRange(BitConverter.GetBytes(0u));
            b.AddRange(BitConverter.GetBytes(UptimeMs));
            b.AddRange(BitConverter.GetBytes(++c.Point));
            return b.ToArray();
        }

        /// <summary>板温、环温各一轮曲线点(16字节):时间、工步号、温度、点号;[0]板温,[1]环温</summary>
        private List<byte[]>[] SampleBoards()
        {
            mBoardPoint++;
            List<byte[]>[] r = { new List<byte[]>(), new List<byte[]>() };
            for (int k = 0; k < BoardTempCount + EnvTempCount; k++)
            {
                List<byte> b = new List<byte>(BitConverter.GetBytes(IsRunning() ? (long)(mWorkSec * 1000) : UptimeMs));
                b.AddRange(BitConverter.GetBytes((short)mCells[0].StepNo));
                b.AddRange(BitConverter.GetBytes((short)Math.Round((k < BoardTempCount ? BoardTemp(k) : EnvTemp(k - BoardTempCount)) * 10)));
                b.AddRange(BitConverter.GetBytes(mBoardPoint));
                r[k < BoardTempCount ? 0 : 1].Add(b.ToArray());
            }
            return r;
        }

        private double BoardTemp(int k) => 26 + k * 0.5 + mCells.Skip(k * 6).Take(6).Sum(o => Math.Abs(o.I)) / 6000 + mTempCal[k];
        private double EnvTemp(int k) => 24 + k * 0.3;

        /// <summary>
        /// 温度段:32个计数(Int16)后接各点;板温/环温点按传感器号排列
        /// </summary>
        private static void AddTempSection(List<byte> b, List<byte[]> points, int sensors, int take)
        {
            int[] counts = new int[32];
            List<byte[]> sel = new List<byte[]>();
            for (int k = 0; k < sensors; k++)
            {
                List<byte[]> mine = points.Where((p, n) => n % sensors == k).Take(take).ToList();
                counts[k] = mine.Count;
                sel.AddRange(mine);
            }
            foreach (int n in counts) b.AddRange(BitConverter.GetBytes((short)n));
            foreach (byte[] p in sel) b.AddRange(p);
        }

        /// <summary>
        /// 0xA6应答:序号、串联标志、每电池点数、各电池点、板温段、环温段;同一批点在0xA7确认前重发
        /// </summary>
        private byte[] CurveReply(byte[] request)
        {
            List<byte> b = new List<byte>(BitConverter.GetBytes((short)++mA6Seq));
            b.AddRange(request.Length >= 2 ? request.Take(2) : new byte[2]);
            for (int i = 0; i < ChannelCount; i++)
            {
                mA6Sent[i] = Math.Min(mCells[i].Curve.Count, MaxPointsPerReply);
                b.AddRange(BitConverter.GetBytes((short)mA6Sent[i]));
            }
            for (int i = 0; i < ChannelCount; i++) foreach (byte[] p in mCells[i].Curve.Take(mA6Sent[i])) b.AddRange(p);
            mBoardSent = Math.Min(mBoardCurve[0].Count / BoardTempCount, MaxPointsPerReply);
            AddTempSection(b, mBoardCurve[0], BoardTempCount, mBoardSent);
            AddTempSection(b, mBoardCurve[1], EnvTempCount, mBoardSent);
            return b.ToArray();
        }

        /// <summary>
        /// 0x16主动上报:每电池点数、搁置点、板温段、环温段、气压段(点数0)
        /// </summary>
        private byte[] IdleCurve()
        {
            List<byte> b = new List<byte>();
            for (int i = 0; i < ChannelCount; i++)
            {
                mIdleSent[i] = Math.Min(mCells[i].Idle.Count, MaxPointsPerReply);
                b.AddRange(BitConverter.GetBytes((short)mIdleSent[i]));
            }
            for (int i = 0; i < ChannelCount; i++) foreach (byte[] p in mCells[i].Idle.Take(mIdleSent[i])) b.AddRange(p);
            List<byte[]>[] r = SampleBoards();
            AddTempSection(b, r[0], BoardTempCount, 1);
            AddTempSection(b, r[1], EnvTempCount, 1);
            b.AddRange(BitConverter.GetBytes((short)0));
            return b.ToArray();
        }

        /// <summary>工作开始:丢弃还没上报的搁置点(搁置记录只属于空闲时间)</summary>
        private void DropIdle()
        {
            foreach (Cell c in mCells) c.Idle.Clear();
            Array.Clear(mIdleSent, 0, ChannelCount);
        }
        #endregion

        #region 命令处理
        private static readonly byte[] Ok = { 0x55 }, Fail = { 0xAA };
        private static readonly int[] ToolingOrders = { 0x1B, 0x20, 0xAD, 0xC1, 0xC2, 0xC3, 0xC4, 0xC6, 0xC7, 0xC8, 0xC9, 0xCA, 0xCC, 0xCD, 0xE0, 0xE1, 0xF0, 0xF1, 0xF2, 0xF3, 0xF4, 0xF5, 0xF6, 0xF7 };

        /// <summary>
        /// 处理一条上位机命令,返回应答内容(null不应答;应答功能码同命令)
        /// </summary>
        public byte[] Handle(int code, byte[] p)
        {
            bool reboot = false;
            byte[] reply;
            lock (mLock)
            {
                if (code != 0xA2 && code != 0x11 && code != 0xA6 && code != 0xA7 && code != 0x17) Log("收到命令0x" + code.ToString("X2") + ",长度" + p.Length);
                switch (code)
                {
                    case 0xA2: reply = Realtime(p); break;
                    case 0x11: reply = Safety(); break;
                    case 0x09:
                        long sec = p.Length >= 8 ? BitConverter.ToInt64(p, 0) : 0;
                        mTimeSet = sec > 946684800L && sec < 4102444800L;
                        reply = mTimeSet ? Ok : Fail;
                        break;
                    case 0xB2: reply = Encoding.ASCII.GetBytes(VersionJson()); break;
                    case 0x10: reply = SafeParams(p); break;
                    case 0xA0: reply = Download(p); break;
                    case 0x12: reply = StartWork(p); break;
                    case 0xA9:
                        reply = Fail;
                        if (IsRunning() && mState != S_NormalPause && mState != S_ErrorPause) { mBeforePause = mState; mState = S_NormalPause; reply = Ok; Log("暂停"); }
                        break;
                    case 0xB0:
                        reply = Fail;
                        if ((mState == S_NormalPause || mState == S_ErrorPause) && mException == 0) { mState = mBeforePause; reply = Ok; Log("接续工作"); }
                        break;
                    case 0xA1: reply = SwitchStep(p); break;
                    case 0xA5:
                        mException = 0; mPlcAlarm = 0;
                        foreach (Cell c in mCells) { c.Err = 0; c.BatEx = 0; }
                        if (mState == S_ErrorPause) mState = S_NormalPause;
                        reply = Ok;
                        break;
                    case 0xB1:
                        foreach (int ch in MaskedChannels(p)) if (mCells[ch].State == C_Finish) { mCells[ch].State = C_None; mCells[ch].Work = 0; }
                        reply = Ok;
                        break;
                    case 0xA8: reply = Reset(p, out reboot); break;
                    case 0xA6: reply = CurveReply(p); break;
                    case 0xA7:
                        if (p.Length >= 2 && BitConverter.ToInt16(p, 0) == (short)mA6Seq)
                        {
                            for (int i = 0; i < ChannelCount; i++) mCells[i].Curve.RemoveRange(0, Math.Min(mA6Sent[i], mCells[i].Curve.Count));
                            mBoardCurve[0].RemoveRange(0, Math.Min(mBoardSent * BoardTempCount, mBoardCurve[0].Count));
                            mBoardCurve[1].RemoveRange(0, Math.Min(mBoardSent * EnvTempCount, mBoardCurve[1].Count));
                            Array.Clear(mA6Sent, 0, ChannelCount); mBoardSent = 0;
                        }
                        reply = null;
                        break;
                    case 0x17:
                        for (int i = 0; i < ChannelCount; i++) mCells[i].Idle.RemoveRange(0, Math.Min(mIdleSent[i], mCells[i].Idle.Count));
                        Array.Clear(mIdleSent, 0, ChannelCount);
                        reply = null;
                        break;
                    case 0xAA: reply = IoControl(p); break;
                    case 0x19: reply = LeakRate(); break;
                    case 0x13: reply = OpenCheck(p); break;
                    case 0xAC: reply = IsIp(p, 0) ? Ok : Fail; if (reply == Ok) mNet = p; break;
                    case 0x3A: reply = IsIp(p, 0) ? Ok : Fail; if (reply == Ok) mPlcNet = p; break;
                    case 0xCF: reply = Calibrate(p); break;
                    case 0x1C:
                        lock (mLog) { reply = Encoding.Default.GetBytes(string.Join("\r\n", mLog.Skip(mLogRead))); mLogRead = mLog.Count; }
                        break;
                    case 0x42: reply = Segment(p); break;
                    case 0x01: reply = Firmware(p) ? Ok : Fail; break;
                    case 0x07: reply = DebugData(p); break;
                    case 0x08: reply = ChannelSnapshot(p); break;
                    case 0x03: reply = SaveHistory(p); break;
                    case 0x04: reply = RestoreHistory(p); break;
                    default:
                        reply = ToolingOrders.Contains(code) ? ChannelSnapshot(p) : null;
                        if (reply == null) Log("未知命令0x" + code.ToString("X2") + ",不应答");
                        break;
                }
            }
            if (reboot) Reboot();
            return reply;
        }

        /// <summary>中位机重启:应答发出后断开上位机(上位机重连后重新查询版本)</summary>
        private void Reboot() => Later(() => { Detach(null); Log("中位机重启"); });

        /// <summary>应答发出后(300ms)在后台执行</summary>
        private static void Later(Action action) => new System.Threading.Thread(() => { System.Threading.Thread.Sleep(300); action(); }) { IsBackground = true }.Start();

        /// <summary>主动上报一帧给当前上位机(未连接时不发);内容在锁内生成</summary>
        private void Push(int code, Func<byte[]> payload)
        {
            Socket client;
            byte[] p;
            lock (mLock) { client = mClient; p = payload(); }
            if (client != null) CabinetStandIn.Send(this, client, code, p);
        }

        /// <summary>
        /// 0xA2实时数据,按请求的串联标志、OCV标志与需求码(原样回送)排列:
        /// 设备状态、故障、工作时间、[非串联:工步]、32板温、32环温、各通道状态(37+每通道电池数字节)、32路IO、预留28、32板温状态、
        /// 电池温度状态、需求码各位的数据段(通道值+电池值)、PLC状态、PLC报警高16位、气压、PLC报警低32位
        /// </summary>
        private byte[] Realtime(byte[] p)
        {
            if (p.Length < 8) return null;
            bool series = BitConverter.ToInt16(p, 0) == 1;
            int mask = BitConverter.ToInt32(p, 4);
            List<byte> b = new List<byte>(4096);
            b.AddRange(p.Take(8));
            b.Add(mState); b.Add(mException); b.Add(0); b.Add(0);
            b.AddRange(BitConverter.GetBytes((long)(mWorkSec * 1000)));
            Cell first = mCells.FirstOrDefault(o => o.State == C_Run) ?? mCells[0];
            if (!series)
            {
                b.Add(first.StepNo); b.AddRange(BitConverter.GetBytes(first.Cycle)); b.Add(WorkByte(first));
                b.AddRange(new byte[16]);
            }
            for (int k = 0; k < 32; k++) b.AddRange(BitConverter.GetBytes((short)(k < BoardTempCount ? Math.Round(BoardTemp(k) * 10) : 0)));
            for (int k = 0; k < 32; k++) b.AddRange(BitConverter.GetBytes((short)(k < EnvTempCount ? Math.Round(EnvTemp(k) * 10) : 0)));
            foreach (Cell c in mCells)
            {
                b.Add(c.State); b.Add(c.Err);
                b.AddRange(BitConverter.GetBytes(c.Cycle));
                b.Add(c.StepNo); b.Add(WorkByte(c)); b.Add(0); b.Add(0);
                b.AddRange(BitConverter.GetBytes((uint)(c.StepSec * 1000)));
                b.Add(c.Err); b.Add(c.BatEx);
                b.AddRange(new byte[37 + BatPerCh - 14]);
            }
            b.AddRange(Io());
            b.AddRange(new byte[28]);
            for (int k = 0; k < 32; k++) b.Add((byte)(k < BoardTempCount && BoardTemp(k) > 60 ? 1 : 0));
            foreach (Cell c in mCells) b.Add((byte)(c.Temp > 55 ? 1 : 0));
            for (int j = 0; j < 32 && (1 << j) <= mask && (1 << j) > 0; j++)
            {
                Func<Cell, double> f = null;
                bool chBlock = true;
                switch ((1 << j) & mask)
                {
                    case 0x01: f = Volt; break;
                    case 0x02: case 0x20000: f = c => c.I * 10; break;
                    case 0x20: f = c => c.Cap * 10; break;
                    case 0x40: f = c => c.I * Volt(c) / 100; break;
                    case 0x80: f = c => c.Energy * 10; break;
                    case 0x100: case 0x8000: case 0x10000: f = c => Volt(c) * 10; break;
                    case 0x40000: f = c => mPressure * 10; break;
                    case 0x200:
                        foreach (Cell c in mCells) b.AddRange(BitConverter.GetBytes((short)Math.Round(c.Temp * 10)));
                        continue;
                    case 0x100000: f = c => c.R * 10; chBlock = false; break;
                    case 0x200000: f = c => (Volt(c) + Math.Abs(c.I) * 0.005) * 10; chBlock = false; break;
                    case 0x400000: f = c => 120000; chBlock = false; break;
                }
                if (f == null) continue;
                if (chBlock) foreach (Cell c in mCells) b.AddRange(BitConverter.GetBytes((int)Math.Round(f(c))));
                foreach (Cell c in mCells) b.AddRange(BitConverter.GetBytes((int)Math.Round(f(c))));
            }
            b.AddRange(BitConverter.GetBytes((short)((mTray ? 1 : 0) | (mPressed ? 2 : 0) | (mPressOpen ? 4 : 0) | (mIntake ? 8 : 0) | (mException != 0 ? 0x10 : 0) | 0x20)));
            b.AddRange(BitConverter.GetBytes((short)(mPlcAlarm >> 16)));
            b.AddRange(BitConverter.GetBytes((int)Math.Round(mPressure * 10)));
            b.AddRange(BitConverter.GetBytes(mPlcAlarm & 0xFFFF));
            return b.ToArray();
        }

        /// <summary>通道工步状态字节:运行中为工步类型,未对时为0xFF(时间戳失效)</summary>
        private byte WorkByte(Cell c) => c.State == C_None && !mTimeSet ? W_AntiNone : c.Work;

        /// <summary>
        /// IO(Remote自动流程读取的位):0托盘到位 1有托盘 4维修门关 5PLC自动 6压床压合 7压床弹开 10消防门开 12进气阀 13排液阀关 18已泄压
        /// </summary>
        private byte[] Io()
        {
            byte[] io = new byte[32];
            io[0] = io[1] = (byte)(mTray ? 1 : 0);
            io[4] = io[5] = io[10] = 1;
            io[6] = (byte)(mPressed ? 1 : 0);
            io[7] = (byte)(mPressOpen && !mPressed && mPressMove <= 0 ? 1 : 0);
            io[12] = (byte)(mIntake ? 1 : 0);
            io[13] = (byte)(mDrainClosed ? 1 : 0);
            io[18] = (byte)(Math.Abs(mPressure) < 5 ? 1 : 0);
            return io;
        }

        /// <summary>0x11安全状态:触发标志、故障码、预留、气压、最高板温、最高环温(12字节)</summary>
        private byte[] Safety()
        {
            List<byte> b = new List<byte> { (byte)(mException != 0 ? 1 : 0), mException, 0, 0 };
            b.AddRange(BitConverter.GetBytes((int)Math.Round(mPressure * 10)));
            b.AddRange(BitConverter.GetBytes((short)Math.Round(Enumerable.Range(0, BoardTempCount).Max(BoardTemp) * 10)));
            b.AddRange(BitConverter.GetBytes((short)Math.Round(Enumerable.Range(0, EnvTempCount).Max(EnvTemp) * 10)));
            return b.ToArray();
        }

        /// <summary>0x10安全保护参数:UTF-8 JSON {"WorkParamSetScheme":…,"SafeTriggerScheme":…};记下并打印收到的方案</summary>
        private byte[] SafeParams(byte[] p)
        {
            mSafeParams = p;
            try
            {
                JObject o = JObject.Parse(Encoding.UTF8.GetString(p));
                Log("安全保护参数:工作参数方案=" + o["WorkParamSetScheme"]?.ToString(Formatting.None) + ",安全触发方案=" + o["SafeTriggerScheme"]?.ToString(Formatting.None));
            }
            catch (Exception ex)
            {
                Log("安全保护参数解析失败:" + ex.Message);
            }
            return p.Length > 0 ? Ok : Fail;
        }

        private string VersionJson()
        {
            return new JObject
            {
                ["version"] = mVersion, ["time"] = mVersionTime, ["PLC"] = new JObject { ["version"] = mPlcVersion },
                ["Slave_Version"] = new JArray(Enumerable.Range(0, BoardCount).Select(i => new JObject { ["index"] = (i + 1).ToString(), ["type_v"] = "HC24", ["version"] = mSlaveVersion[i], ["time"] = mSlaveTime[i] }))
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// 0xA0流程下发:控制方式(Int16)、各电池位启用(1启用)、流程JSON(FlowInfoCls);有托盘且空闲时压床压合并测堵
        /// </summary>
        private byte[] Download(byte[] p)
        {
            if (IsRunning() || p.Length < 3) return Fail;
            int json = Array.IndexOf(p, (byte)'{', 2);
            if (json < 0) return Fail;
            List<Step> flow;
            try
            {
                JObject o = JObject.Parse(Encoding.UTF8.GetString(p, json, p.Length - json));
                JArray steps = o["Section2_Steppara"]?["StepInfo"] as JArray ?? new JArray();
                int stepCount = (int?)o["Section2_Steppara"]?["StepNum"] ?? 0;
                if (stepCount <= 0 || stepCount > steps.Count) stepCount = steps.Count;
                flow = steps.Take(stepCount).Select(t => new Step
                {
                    Type = (byte)(int)t["StepType"], Minutes = (int)t["WorkTime_Minute"], Current = (int)t["Current"], Voltage = (int)t["Voltage"],
                    CutOff = (int)t["CutOffCurrent"], Upper = (int)t["VoltageUpperLimit"], Lower = (int)t["VoltageLowerLimit"]
                }).ToList();
            }
            catch (Exception ex)
            {
                Log("流程解析失败:" + ex.Message);
                return Fail;
            }
            if (flow.Count == 0 || flow.Any(s => s.Type < T_Pause || s.Type > T_End)) return Fail;
            mFlow = flow;
            for (int i = 0; i < ChannelCount; i++) mCells[i].Enabled = 2 + i >= json || p[2 + i] == 1;
            Log("流程已下发,工步数" + flow.Count);
            if (mTray && mState == S_TrayRun) Press();
            return Ok;
        }

        private void Press()
        {
            mPressOpen = false;
            mPressMove = 2;
            mState = S_LeakTest;
            Log("压床压合,测堵");
        }

        /// <summary>
        /// 0x12启动:每个功率通道一个字节(0有电池启用);须已下发流程且压合完毕
        /// </summary>
        private byte[] StartWork(byte[] p)
        {
            if (mFlow == null || !mTray || !mPressed || (mState != S_Pressed && mState != S_TrayRun)) return Fail;
            int started = 0;
            for (int i = 0; i < ChannelCount; i++)
            {
                Cell c = mCells[i];
                bool on = c.Enabled && i < p.Length && p[i] == 0;
                c.State = on ? C_Run : C_NoUse;
                c.StepNo = 0; c.Cycle = 1; c.Work = on ? mFlow[0].Type : (byte)0;
                c.StepSec = c.LastSample = c.Cap = c.Energy = 0; c.Cv = mFlow[0].Type == T_CVCharge; c.Loops.Clear();
                c.Curve.Clear();
                if (on) { started++; AddPoint(c, 8); }
            }
            if (started == 0) return Fail;
            mWorkSec = mStartedSec = 0;
            mBoardCurve[0].Clear(); mBoardCurve[1].Clear();
            DropIdle();
            mState = S_Started;
            Log("启动测试,通道数" + started);
            return Ok;
        }

        /// <summary>0xA1工步切换:[通道掩码UInt64]目标工步序号Int32(0起);不带掩码时全部运行通道</summary>
        private byte[] SwitchStep(byte[] p)
        {
            if (mFlow == null || p.Length < 4) return Fail;
            int step = BitConverter.ToInt32(p, p.Length - 4);
            if (step < 0 || step >= mFlow.Count) return Fail;
            ulong mask = p.Length >= 12 ? BitConverter.ToUInt64(p, 0) : ulong.MaxValue;
            List<Cell> cells = mCells.Where((c, i) => c.State == C_Run && (mask & (1UL << i)) != 0).ToList();
            if (cells.Count == 0) return Fail;
            foreach (Cell c in cells)
            {
                AddPoint(c, 4);
                c.StepNo = (byte)(step == 0 ? 0 : step - 1);
                NextStep(c, new Step { Type = T_Pause });
                if (step == 0) { c.StepNo = 0; c.Work = mFlow[0].Type; }
            }
            Log("工步切换到" + (step + 1));
            return Ok;
        }

        /// <summary>掩码命令(A8/B1):类型Int32为1时后接通道掩码UInt64(位i为物理通道i)</summary>
        private static IEnumerable<int> MaskedChannels(byte[] p)
        {
            if (p.Length < 12 || BitConverter.ToInt32(p, 0) != 1) return Enumerable.Empty<int>();
            ulong mask = BitConverter.ToUInt64(p, 4);
            return Enumerable.Range(0, ChannelCount).Where(i => (mask & (1UL << i)) != 0);
        }

        /// <summary>
        /// 0xA8复位:类型0整库位(停止工作、清除流程、压床弹开、开路检查待做;有待生效中位机固件时重启),类型1按掩码停止通道
        /// </summary>
        private byte[] Reset(byte[] p, out bool reboot)
        {
            reboot = false;
            if (p.Length >= 4 && BitConverter.ToInt32(p, 0) == 1)
            {
                foreach (int ch in MaskedChannels(p)) { mCells[ch].State = C_None; mCells[ch].Work = 0; }
                if (!IsRunning() && mState != S_Idle) mState = mTray ? S_TrayRun : S_Idle;
                return Ok;
            }
            foreach (Cell c in mCells) { c.State = C_None; c.Work = 0; c.StepNo = 0; c.Cycle = 1; c.StepSec = 0; c.Curve.Clear(); }
            mFlow = null;
            mWorkSec = 0;
            mBoardCurve[0].Clear(); mBoardCurve[1].Clear();
            if (mPressed || !mPressOpen) { mPressOpen = true; mPressMove = 2; }
            mIntake = false;
            mState = mTray ? S_TrayRun : S_Idle;
            mOpenCheck = 0;
            Log("复位");
            reboot = ApplyMidFirmware();
            return Ok;
        }

        /// <summary>待生效的中位机固件生效(版本取自文件,时间为当前);有则返回true,随后须重启</summary>
        private bool ApplyMidFirmware()
        {
            if (mMidFirmware == null) return false;
            mVersion = FirmwareVersion(mMidFirmware);
            mVersionTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            mMidFirmware = null;
            return true;
        }

        /// <summary>
        /// TFTP收到的中位机固件:同IAP(0x01目标0)先待生效;TFTP之后上位机不发复位,收完即生效并重启
        /// </summary>
        public void TftpFirmware(string name, byte[] file)
        {
            lock (mLock)
            {
                mMidFirmware = file;
                ApplyMidFirmware();
                Log("TFTP收到中位机固件" + name + ",长度" + file.Length + ",版本" + mVersion + ",重启生效");
            }
            Reboot();
        }

        /// <summary>
        /// 0xAA IO控制(16字节,1为动作):0压床压合 1抬针床 5泄压 6开排液阀 7关排液阀 12打开夹具(压床弹开并泄压)
        /// </summary>
        private byte[] IoControl(byte[] p)
        {
            if (p.Length < 16) return Fail;
            if (p[0] == 1 && mTray && mPressOpen) Press();
            if ((p[1] == 1 || p[12] == 1) && !mPressOpen) { mPressOpen = true; mPressMove = 2; Log("压床弹开"); }
            if (p[1] == 1 || p[5] == 1 || p[12] == 1) mIntake = false;
            if (p[6] == 1) mDrainClosed = false;
            if (p[7] == 1) mDrainClosed = true;
            return Ok;
        }

        /// <summary>0x19漏率:漏率(kPa/min×10,Int32)、结果Int16(0合格 1超限 2抽真空失败 -1无效);排液阀开着时漏率大</summary>
        private byte[] LeakRate()
        {
            double leak = 0.2 + 0.1 * (mIndex % 3) + (mDrainClosed ? 0 : 1.5);
            short result = (short)(!mTray ? -1 : !mPressed || mPressure > -50 ? 2 : leak > 1.0 ? 1 : 0);
            List<byte> b = new List<byte>(BitConverter.GetBytes(result == 0 || result == 1 ? (int)Math.Round(leak * 10) : 0));
            b.AddRange(BitConverter.GetBytes(result));
            return b.ToArray();
        }

        /// <summary>0x13开路检查:1查询,2执行;应答状态Int32(0待检查 1检查中 2通过 3未通过)</summary>
        private byte[] OpenCheck(byte[] p)
        {
            int op = p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 1;
            if (op == 2 && mOpenCheck != 1) { mOpenCheck = 1; mOpenCheckSec = 0; Log("开路检查开始"); }
            return BitConverter.GetBytes(mOpenCheck);
        }

        private static bool IsIp(byte[] p, int at) => p.Length >= at + 4 && p.Skip(at).Take(4).Any(x => x != 0) && p.Skip(at).Take(4).Any(x => x != 255);

        /// <summary>0xCF温度校准:各板温点参考温度Int16(×0.1℃,0跳过);偏差超过10℃时失败(应答非0)</summary>
        private byte[] Calibrate(byte[] p)
        {
            double[] cal = (double[])mTempCal.Clone();
            for (int k = 0; k < BoardTempCount && 2 * k + 2 <= p.Length; k++)
            {
                short reference = BitConverter.ToInt16(p, 2 * k);
                if (reference == 0) continue;
                double raw = BoardTemp(k) - mTempCal[k];
                cal[k] = reference / 10.0 - raw;
                if (Math.Abs(cal[k]) > 10) return new byte[] { 1 };
            }
            if (p.Length < 2) return new byte[] { 1 };
            Array.Copy(cal, mTempCal, BoardTempCount);
            return new byte[] { 0 };
        }

        /// <summary>
        /// 0x42分包下发:包号Int32(1起)、总包数Int32、数据;应答下一包号,收齐为0(内容按0x01固件处理)
        /// </summary>
        private byte[] Segment(byte[] p)
        {
            if (p.Length < 8) return BitConverter.GetBytes(mSegNext);
            int index = BitConverter.ToInt32(p, 0), count = BitConverter.ToInt32(p, 4);
            if (index == 1) { mSegment = new byte[0]; mSegNext = 1; }
            if (index != mSegNext || count < index) return BitConverter.GetBytes(mSegNext);
            mSegment = mSegment.Concat(p.Skip(8)).ToArray();
            if (index < count) return BitConverter.GetBytes(mSegNext = index + 1);
            mSegNext = 1;
            Log("分包下发收齐" + count + "包," + (Firmware(mSegment) ? "校验通过" : "校验失败"));
            return BitConverter.GetBytes(0);
        }

        /// <summary>
        /// 0x01固件:目标Int32(0中位机,否则下位机板掩码)、文件长度Int32、[CRC32]、文件;长度/CRC不符为失败。
        /// 中位机固件在下次整库位复位时生效(重启),下位机板立即生效并随后主动上报0xB2版本
        /// </summary>
        private bool Firmware(byte[] p)
        {
            if (p.Length < 8) return false;
            int target = BitConverter.ToInt32(p, 0), len = BitConverter.ToInt32(p, 4);
            if (len <= 0 || (p.Length != 8 + len && p.Length != 12 + len)) return false;
            byte[] file = p.Skip(p.Length - len).ToArray();
            if (p.Length == 12 + len && BitConverter.ToUInt32(p, 8) != Crc32(file)) { Log("固件CRC错误"); return false; }
            if (target == 0) { mMidFirmware = file; Log("中位机固件已接收,复位后生效"); return true; }
            string version = FirmwareVersion(file), time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            for (int i = 0; i < BoardCount; i++)
            {
                if ((target & (1 << i)) == 0) continue;
                mSlaveVersion[i] = version;
                mSlaveTime[i] = time;
            }
            Log("下位机固件已更新,掩码0x" + target.ToString("X2"));
            // 刷写完成后主动上报版本(同0xB2应答),上位机由此看到新版本
            Later(() => { Push(0xB2, () => Encoding.ASCII.GetBytes(VersionJson())); Log("下位机刷写完成,上报版本"); });
            return true;
        }

        /// <summary>固件版本:文件首行为字母开头的版本号(如"V2.0.1")时取之,否则取"V"+CRC32</summary>
        private static string FirmwareVersion(byte[] file)
        {
            string line = Encoding.ASCII.GetString(file.Take(64).ToArray()).Split('\r', '\n', '\0')[0].Trim();
            return line.Length > 1 && line.Length <= 32 && char.IsLetter(line[0]) && line.All(ch => ch >= 0x20 && ch < 0x7F) ? line : "V" + Crc32(file).ToString("X8");
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte x in bytes)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }

        /// <summary>
        /// 0x07调试数据:目标Int32、序号(通道,0起)Int32;应答目标、序号、长度、末点号、采样间隔ms、点数、类型数(电压、电流、温度)与数据;通道无效时只回目标
        /// </summary>
        private byte[] DebugData(byte[] p)
        {
            if (p.Length < 8) return null;
            int target = BitConverter.ToInt32(p, 0), number = BitConverter.ToInt32(p, 4);
            if (number < 0 || number >= ChannelCount) return BitConverter.GetBytes(target);
            int[][] points = mCells[number].Debug.ToArray();
            List<byte> b = new List<byte>();
            foreach (int x in new[] { target, number, points.Length * 3 * 4, (int)(UptimeMs / 1000), 1000, points.Length, 3 }) b.AddRange(BitConverter.GetBytes(x));
            foreach (int[] pt in points) foreach (int x in pt) b.AddRange(BitConverter.GetBytes(x));
            return b.ToArray();
        }

        /// <summary>
        /// 0x08通道调试数据及工装命令:通道号Int32(0起);应答通道号、电压mV、电流0.1mA、容量0.1mAh、温度0.1℃、工步号、循环号;通道无效时-1
        /// </summary>
        private byte[] ChannelSnapshot(byte[] p)
        {
            int ch = p.Length >= 4 ? BitConverter.ToInt32(p, 0) : 0;
            if (ch < 0 || ch >= ChannelCount) return BitConverter.GetBytes(-1);
            Cell c = mCells[ch];
            List<byte> b = new List<byte>();
            foreach (double x in new[] { ch, Volt(c), c.I * 10, c.Cap * 10, c.Temp * 10, c.StepNo, c.Cycle }) b.AddRange(BitConverter.GetBytes((int)Math.Round(x)));
            return b.ToArray();
        }

        /// <summary>
        /// 0x03保存历史流程:通道号Int32(0起);通道停止,应答通道号与续接信息字节(工步号、循环号、已运行秒数各2字节)
        /// </summary>
        private byte[] SaveHistory(byte[] p)
        {
            int ch = p.Length >= 4 ? BitConverter.ToInt32(p, 0) : -1;
            if (ch < 0 || ch >= ChannelCount || mCells[ch].State != C_Run) return Fail;
            Cell c = mCells[ch];
            List<byte> b = new List<byte>(BitConverter.GetBytes(ch)) { c.StepNo, 0 };
            b.AddRange(BitConverter.GetBytes(c.Cycle));
            b.AddRange(BitConverter.GetBytes((ushort)Math.Min(c.StepSec, ushort.MaxValue)));
            c.State = C_None;
            c.Work = 0;
            Log("通道" + (ch + 1) + "保存历史流程");
            return b.ToArray();
        }

        /// <summary>0x04恢复历史流程:通道号Int32(0起)后接0x03给出的续接信息;须有流程且该通道空闲</summary>
        private byte[] RestoreHistory(byte[] p)
        {
            int ch = p.Length >= 10 ? BitConverter.ToInt32(p, 0) : -1;
            if (ch < 0 || ch >= ChannelCount || mFlow == null || !mTray || mCells[ch].State == C_Run || p[4] >= mFlow.Count) return Fail;
            Cell c = mCells[ch];
            c.StepNo = p[4];
            c.Cycle = BitConverter.ToInt16(p, 6);
            c.StepSec = c.LastSample = BitConverter.ToUInt16(p, 8);
            c.Work = mFlow[c.StepNo].Type;
            c.State = C_Run;
            DropIdle();
            if (mState == S_TrayRun || mState == S_Pressed) { mState = S_Started; mStartedSec = mWorkSec; }
            Log("通道" + (ch + 1) + "恢复历史流程");
            return Ok;
        }
        #endregion
    }
}
