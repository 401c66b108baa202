// Stand-in for the cabinets' middle computers (中位机): one TCP and UDP port per slot of the default slot list on 127.0.0.1, LA frames as WithDevice.cs builds and parses them;
// a TFTP server (UDP 69) takes middle-computer firmware for the slots on that address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GalraRio.Stubs
{
    /// <summary>
    /// 中位机替身:每个库位一个端口(19001起,TCP与UDP),应答由库位自身状态(CabinetSlot)算出
    /// </summary>
    public static class CabinetStandIn
    {
        #region 库位与端口
        /// <summary>默认库位列表:库位i → 19000+i,类型HC24</summary>
        public static readonly int[] Ports = { 19001, 19002, 19003, 19004 };
        private static readonly Dictionary<int, CabinetSlot> Slots = new Dictionary<int, CabinetSlot>();
        private static readonly Dictionary<int, TcpListener> Listeners = new Dictionary<int, TcpListener>();
        private static readonly Dictionary<int, Socket> UdpSockets = new Dictionary<int, Socket>();

        /// <summary>
        /// 建立各库位并开始监听,开TFTP服务,仿真时钟每秒推进一次;立即返回
        /// </summary>
        public static void Start()
        {
            lock (Slots)
            {
                foreach (int port in Ports)
                {
                    if (!Slots.ContainsKey(port)) Slots[port] = new CabinetSlot(port, port - 19000);
                }
            }
            foreach (int port in Ports) StartSlot(port);
            StartTftp();
            new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    foreach (CabinetSlot slot in AllSlots()) slot.Tick();
                }
            }) { IsBackground = true, Name = "CabinetClock" }.Start();
        }

        /// <summary>
        /// 库位(中位机)上线:重新监听其端口(TCP,同号UDP),状态保留;默认列表外的端口新建一个库位
        /// </summary>
        public static void StartSlot(int port)
        {
            lock (Slots)
            {
                if (!Slots.ContainsKey(port)) Slots[port] = new CabinetSlot(port, port - 19000);
            }
            CabinetSlot slot = Get(port);
            TcpListener listener;
            Socket udp;
            lock (Listeners)
            {
                if (Listeners.ContainsKey(port)) return;
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                listener.Start();
                Listeners[port] = listener;
                udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                udp.Bind(new IPEndPoint(IPAddress.Loopback, port));
                UdpSockets[port] = udp;
            }
            slot.Log("中位机上线,监听端口" + port);
            new Thread(() =>
            {
                while (true)
                {
                    Socket client;
                    try { client = listener.AcceptSocket(); }
                    catch (Exception) { return; }
                    slot.Attach(client);
                    new Thread(() => Serve(slot, client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "Cabinet" + port }.Start();
            new Thread(() => ServeUdp(slot, udp)) { IsBackground = true, Name = "CabinetUdp" + port }.Start();
        }

        /// <summary>
        /// 库位(中位机)离线:停止监听并断开上位机
        /// </summary>
        public static void StopSlot(int port)
        {
            CabinetSlot slot = Get(port);
            lock (Listeners)
            {
                if (Listeners.TryGetValue(port, out TcpListener listener))
                {
                    listener.Stop();
                    Listeners.Remove(port);
                    UdpSockets[port].Close();
                    UdpSockets.Remove(port);
                }
            }
            slot.Detach(null);
            slot.Log("中位机离线");
        }

        /// <summary>
        /// 测试者放入(true)或取走(false)托盘:托盘到位/有托盘IO随之变化
        /// </summary>
        public static void PutTray(int port, bool present)
        {
            Get(port).PutTray(present);
        }

        /// <summary>
        /// 触发(code非0)或解除库位的安全报警(0x11/0xA2故障码,见DeviceExceptionEnum的取值)
        /// </summary>
        public static void SetAlarm(int port, byte code)
        {
            Get(port).SetAlarm(code);
        }

        /// <summary>
        /// 空闲库位进入(true)或退出(false)等待自动校准
        /// </summary>
        public static void WaitAdjust(int port, bool on)
        {
            Get(port).WaitAdjust(on);
        }

        private static CabinetSlot Get(int port)
        {
            lock (Slots)
            {
                if (!Slots.TryGetValue(port, out CabinetSlot slot)) throw new ArgumentException("无此库位端口:" + port);
                return slot;
            }
        }

        private static CabinetSlot[] AllSlots()
        {
            lock (Slots) return Slots.Values.ToArray();
        }
        #endregion

        #region 帧
        private static readonly byte[] RequestHead = { 0x4C, 0x41, 0x55, 0x55 };
        private static readonly byte[] ReplyHead = { 0x4C, 0x41, 0xAA, 0xAA };
        private const int UdpChunk = 60000;

        /// <summary>
        /// 接收上位机帧:头"LA"0x55 0x55、6字节BCD时间、功能码(2)、长度(4)、内容、BCC(前面各字节异或取反);BCC错的帧丢弃
        /// </summary>
        private static void Serve(CabinetSlot slot, Socket client)
        {
            List<byte> buffer = new List<byte>();
            byte[] bt = new byte[65536];
            try
            {
                while (true)
                {
                    int length = client.Receive(bt);
                    if (length <= 0) break;
                    buffer.AddRange(bt.Take(length));
                    Frames(slot, client, buffer);
                }
            }
            catch (Exception) { }
            slot.Detach(client);
        }

        /// <summary>
        /// UDP接收:各数据报按到达顺序拼接成帧(大帧可跨多个数据报);发送方即当前上位机,应答与主动上报都发给它
        /// </summary>
        private static void ServeUdp(CabinetSlot slot, Socket udp)
        {
            List<byte> buffer = new List<byte>();
            byte[] bt = new byte[65536];
            EndPoint last = null;
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try { length = udp.ReceiveFrom(bt, ref from); }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset) { continue; }
                catch (Exception) { return; }
                if (!from.Equals(last)) { buffer.Clear(); last = from; }
                slot.Attach(udp, from);
                buffer.AddRange(bt.Take(length));
                Frames(slot, udp, buffer);
            }
        }

        /// <summary>从接收缓冲取出完整的帧逐个处理并应答</summary>
        private static void Frames(CabinetSlot slot, Socket client, List<byte> buffer)
        {
            while (true)
            {
                int head = IndexOfHead(buffer);
                if (head < 0) { buffer.RemoveRange(0, Math.Max(0, buffer.Count - 3)); break; }
                if (head > 0) buffer.RemoveRange(0, head);
                if (buffer.Count < 16) break;
                int len = BitConverter.ToInt32(buffer.GetRange(12, 4).ToArray(), 0);
                if (len < 0 || len > 64 * 1024 * 1024) { buffer.RemoveAt(0); continue; }
                if (buffer.Count < len + 17) break;
                byte[] frame = buffer.GetRange(0, len + 17).ToArray();
                buffer.RemoveRange(0, len + 17);
                int code = BitConverter.ToInt16(frame, 10) & 0xFFFF;
                if (Bcc(frame, frame.Length - 1) != frame[frame.Length - 1])
                {
                    slot.Log("[BCC错误]功能码0x" + code.ToString("X2") + ",丢弃");
                    continue;
                }
                byte[] reply = slot.Handle(code, frame.Skip(16).Take(len).ToArray());
                if (reply != null) Send(slot, client, code, reply);
            }
        }

        private static int IndexOfHead(List<byte> buffer)
        {
            for (int i = 0; i + 4 <= buffer.Count; i++)
            {
                if (buffer[i] == RequestHead[0] && buffer[i + 1] == RequestHead[1] && buffer[i + 2] == RequestHead[2] && buffer[i + 3] == RequestHead[3]) return i;
            }
            return -1;
        }

        private static byte Bcc(byte[] bytes, int count)
        {
            byte bcc = 0;
            for (int i = 0; i < count; i++) bcc ^= bytes[i];
            return (byte)~bcc;
        }

        /// <summary>
        /// 发送应答/主动上报帧:头"LA"0xAA 0xAA、6字节中位机运行毫秒(大端)、功能码、长度、内容、BCC;
        /// UDP时发给库位当前的上位机(Peer),大帧分成多个数据报
        /// </summary>
        internal static bool Send(CabinetSlot slot, Socket client, int code, byte[] payload)
        {
            byte[] frame = new byte[17 + payload.Length];
            Array.Copy(ReplyHead, frame, 4);
            long ms = slot.UptimeMs;
            for (int i = 0; i < 6; i++) frame[4 + i] = (byte)(ms >> (8 * (5 - i)));
            Array.Copy(BitConverter.GetBytes((short)code), 0, frame, 10, 2);
            Array.Copy(BitConverter.GetBytes(payload.Length), 0, frame, 12, 4);
            Array.Copy(payload, 0, frame, 16, payload.Length);
            frame[frame.Length - 1] = Bcc(frame, frame.Length - 1);
            try
            {
                lock (client)
                {
                    if (client.ProtocolType == ProtocolType.Tcp) client.Send(frame);
                    else for (int at = 0; at < frame.Length; at += UdpChunk) client.SendTo(frame, at, Math.Min(UdpChunk, frame.Length - at), SocketFlags.None, slot.Peer);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region TFTP
        /// <summary>
        /// TFTP服务(127.0.0.1 UDP 69,RFC 1350):每个写请求(WRQ)另开一个端口接收;端口69不可用时只打印原因
        /// </summary>
        private static void StartTftp()
        {
            Socket server = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try { server.Bind(new IPEndPoint(IPAddress.Loopback, 69)); }
            catch (Exception ex)
            {
                Console.WriteLine("[Cabinet TFTP] 端口69不可用:" + ex.Message);
                return;
            }
            new Thread(() =>
            {
                byte[] bt = new byte[2048];
                while (true)
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = server.ReceiveFrom(bt, ref from);
                    byte[] request = bt.Take(length).ToArray();
                    new Thread(() => TftpWrite(request, (IPEndPoint)from)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "CabinetTftp" }.Start();
        }

        /// <summary>
        /// 接收一个TFTP写请求:只收octet方式(选项不理会,按512字节块),逐块DATA回ACK,不足512字节的块为末块;
        /// 收完的文件作为中位机固件交给本地址(127.0.0.1)上的各库位
        /// </summary>
        private static void TftpWrite(byte[] request, IPEndPoint peer)
        {
            using (Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                s.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                s.Connect(peer);
                s.ReceiveTimeout = 5000;
                string[] fields = Encoding.ASCII.GetString(request, 2, Math.Max(0, request.Length - 2)).Split('\0');
                // Only octet-mode write requests are accepted. A read request (RRQ), or a write in
                // netascii or mail mode, is answered with error 4. An RFC 1350 server would also
                // serve reads and netascii transfers.
                if (request.Length < 4 || request[1] != 2 || request[0] != 0 || fields.Length < 2 || !fields[1].Equals("octet", StringComparison.OrdinalIgnoreCase))
                {
                    s.Send(TftpPacket(5, 4, Encoding.ASCII.GetBytes("only octet write requests\0")));
                    Console.WriteLine("[Cabinet TFTP] 拒绝请求:操作码" + (request.Length > 1 ? request[1] : 0) + ",方式" + (fields.Length > 1 ? fields[1] : ""));
                    return;
                }
                List<byte> file = new List<byte>();
                byte[] bt = new byte[4 + 512];
                ushort block = 0;
                // Anything after the mode field, such as a blksize option, is ignored and no OACK
                // is sent. Blocks are therefore always 512 bytes, unlike servers that implement
                // the TFTP option extension and negotiate the block size.
                int length = 516, retries = 0;
                while (length == 516)
                {
                    s.Send(TftpPacket(4, block));
                    try { length = s.Receive(bt); }
                    catch (SocketException)
                    {
                        // After five receive timeouts in a row the transfer is dropped without
                        // sending an ERROR packet. The client only finds out from its own
                        // timeouts.
                        if (++retries > 5) { Console.WriteLine("[Cabinet TFTP] " + fields[0] + "接收超时,块" + block); return; }
                        continue;
                    }
                    if (length < 4 || bt[1] == 5) { Console.WriteLine("[Cabinet TFTP] " + fields[0] + "对方中止"); return; }
                    if (bt[1] != 3 || (ushort)(bt[2] << 8 | bt[3]) != (ushort)(block + 1)) { length = 516; continue; }
                    file.AddRange(bt.Skip(4).Take(length - 4));
                    block++;
                    retries = 0;
                }
                // The last ACK is sent once and the socket is closed straight away, with no
                // dallying. If that ACK is lost, the client's resent final block gets no answer.
                s.Send(TftpPacket(4, block));
                foreach (CabinetSlot slot in AllSlots()) slot.TftpFirmware(fields[0], file.ToArray());
            }
        }

        /// <summary>TFTP包:操作码、块号(或错误码)、内容,均为大端</summary>
        private static byte[] TftpPacket(int op, ushort number, byte[] content = null)
        {
            return new byte[] { 0, (byte)op, (byte)(number >> 8), (byte)number }.Concat(content ?? new byte[0]).ToArray();
        }
        #endregion
    }
}
