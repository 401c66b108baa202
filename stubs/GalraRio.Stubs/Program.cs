using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GalraRio.Stubs
{
    /// <summary>
    /// Starts the stand-ins for the hosts GalraRio talks to, all on 127.0.0.1, and keeps them running:
    /// cabinet middle computers (19001-19004), WCS with its floor-table services (18080), MES (18081),
    /// Kafka broker (19092), SQL Server (14330). Arguments name the ones to start; none starts all.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            bool all = args.Length == 0;
            if (all || Array.IndexOf(args, "cabinet") >= 0) CabinetStandIn.Start();
            if (all || Array.IndexOf(args, "wcs") >= 0) WcsStandIn.Start();
            if (all || Array.IndexOf(args, "mes") >= 0) MesStandIn.Start();
            if (all || Array.IndexOf(args, "kafka") >= 0) KafkaStandIn.Start();
            if (all || Array.IndexOf(args, "sqlserver") >= 0) SqlServerStandIn.Start();
            Console.WriteLine("stand-ins running");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Accepts TCP clients on 127.0.0.1:port, each served on its own background thread.
        /// </summary>
        internal static void Listen(int port, Action<TcpClient> serve)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
