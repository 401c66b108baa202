/*
 * Runs the program as a console host. Start loads the settings, applies and saves any field
 * overrides given as arguments, and opens one device link per visible location. It also creates
 * the MES, WCS and database connections. Main then prints new realtime info lines from four lists
 * every 200 ms, forever. Main depends on Start having run first, because two of the lists belong
 * to communication objects that Start creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using LA_05_00_PublicPara;

namespace GalraRio
{
    /// <summary>
    /// 程序入口：加载设置，建立各通讯连接，并输出各连接的实时信息
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 程序入口：启动各连接，然后每200ms输出系统、MES、WCS和数据库实时信息中新加的条目
        /// </summary>
        public static void Main(string[] args)
        {
            // Start creates mCommWithMes and mCommWithWCS, which the array below reads, so it must
            // come first.
            Start(args);
            List<string>[] infoLists =
            {
                SystemCls.RealtimeInfoList,
                MESCommunication.mCommWithMes.RealtimeInfoList,
                WCSCommunication.mCommWithWCS.RealtimeInfoList,
                CommWithDataBase.RealtimeInfoList
            };
            // Counts start at 0, so on the first pass all lines already in the lists are printed,
            // including those written during Start.
            int[] printedCounts = new int[infoLists.Length];
            while (true)
            {
                for (int i = 0; i < infoLists.Length; i++)
                {
                    while (printedCounts[i] < infoLists[i].Count)
                    {
                        Console.WriteLine(infoLists[i][printedCounts[i]]);
                        printedCounts[i]++;
                    }
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// 加载设置和库位列表，每个可见库位建立一个设备连接，再建立MES、WCS和数据库连接。
        /// 参数形如 WCSPara.HttpURL=http://127.0.0.1:18080/fts_app/restful/api/v3/ ，先写入设置再启动
        /// </summary>
        public static List<WithDevice> Start(string[] args)
        {
            SystemCls.Init();
            WCSPara wcsPara = new WCSPara();
            wcsPara.InitPara();
            MESPara mesPara = new MESPara();
            mesPara.InitPara();
            foreach (string arg in args)
            {
                int eq = arg.IndexOf('=');
                int dot = arg.IndexOf('.');
                // An argument needs an '=' and a '.' before it. Any other argument is skipped
                // without a message.
                if (eq < 0 || dot < 0 || dot > eq) continue;
                object target = arg.Substring(0, dot) == "WCSPara" ? wcsPara : arg.Substring(0, dot) == "MESPara" ? (object)mesPara : null;
                // GetField without binding flags finds only public fields, so properties and
                // non-public fields are reported as unknown.
                FieldInfo field = target?.GetType().GetField(arg.Substring(dot + 1, eq - dot - 1));
                if (field == null)
                {
                    Console.WriteLine("未知设置:" + arg);
                    continue;
                }
                try
                {
                    // Convert.ChangeType turns the text after '=' into the field's type. For
                    // example, true fits a bool field. Text that cannot be converted is reported
                    // as invalid.
                    field.SetValue(target, Convert.ChangeType(arg.Substring(eq + 1), field.FieldType));
                }
                catch (Exception)
                {
                    Console.WriteLine("设置值无效:" + arg);
                }
            }
            // Settings are saved only when arguments were given. && skips the MES save once the
            // WCS save fails.
            if (args.Length > 0 && !(wcsPara.SavePara() && mesPara.SavePara())) Console.WriteLine("设置保存失败");
            Console.WriteLine("WCS:" + wcsPara.HttpURL + " 控制:" + wcsPara.IsControl + "; MES:" + mesPara.HttpURL);

            // The state-change handler is attached before any link is built, so no early change
            // goes unprinted.
            WithDevice.EventForDeviceStateChange += d => Console.WriteLine("库位(" + d.ListNumber + ")状态:" + d.DeviceStates.DeviceState);
            // ToList builds every WithDevice here, at once, rather than on first use.
            List<WithDevice> links = SystemCls.AllDevice.Where(d => d.Visible).Select(d => new WithDevice(d)).ToList();
            MESCommunication.mCommWithMes = new CommWithMES();
            WCSCommunication.mCommWithWCS = new Remote();
            CommWithDataBase.Init();
            Console.WriteLine("库位连接:" + links.Count + "; MES、WCS、数据库连接已启动");
            return links;
        }
    }
}
