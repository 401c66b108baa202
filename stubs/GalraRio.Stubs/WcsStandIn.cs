// Stands in for the warehouse control system (WCS, the server that commands the other machines of the line): its JSON services and its floor-table SOAP services (RenriraInterfaceForForm.asmx, RenriraInterfaceForTray.asmx) on http://127.0.0.1:18080/fts_app/restful/api/v3/, answered from the trays, cells, locations and floor table it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GalraRio.Stubs
{
    public static partial class WcsStandIn
    {
        public const string Prefix = "http://127.0.0.1:18080/fts_app/restful/api/v3/";
        private static readonly object Gate = new object();

        #region 状态
        /// <summary>托盘: 码、批次、类型、工序、载具状态(load_status)及按通道排列的电芯(null=空位)</summary>
        public class Tray
        {
            public string Code, Lot, Type = "HC24", ProcessCode, ProcessName, FinishedProcess = "";
            public int LoadStatus;
            public string[] Cells;
            public bool[] Fake;
        }

        /// <summary>库位(行-列-层): 各层托盘码、锁定、工装预约、上报状态及楼层表字段</summary>
        public class Slot
        {
            public int Row, Column, Layer;
            public readonly SortedDictionary<int, string> Trays = new SortedDictionary<int, string>();
            public int LockStatus, DeviceStatus, StatusType;
            public string LockReason = "", ToolType = "", LastError = "", ResourceDone = "";
            public bool FireAlarm;
            public int FloorStatus = 2, GetPutReq, GetPutAns, NeedleBedSmoke, StartMac, ManualAuto, FormResult;
            public string MacAlarm = "", LivePc = "";
            public DateTime? ReqTime, AnsTime, GetPutTime, StartTime, LiveTime;
            public int Id { get { return Row * 10000 + Column * 100 + Layer; } }
            public string Name { get { return Row + "-" + Column + "-" + Layer; } }
            public string TrayCode { get { string c; return Trays.TryGetValue(1, out c) ? c : ""; } }
        }

        private static readonly Dictionary<string, Tray> Trays = new Dictionary<string, Tray>();
        private static readonly SortedDictionary<int, Slot> Slots = new SortedDictionary<int, Slot>();

        static WcsStandIn()
        {
            // 默认4个库位 1-1-1,1-1-2,1-2-1,1-2-2: 托盘 TP<id>, 批次 LOT<id>, 24个电芯 TP<id>-01..24, 第4*n通道假电池, 24通道空位
            int n = 0;
            foreach (int[] p in new[] { new[] { 1, 1, 1 }, new[] { 1, 1, 2 }, new[] { 1, 2, 1 }, new[] { 1, 2, 2 } })
            {
                n++;
                string code = "TP" + (p[0] * 10000 + p[1] * 100 + p[2]);
                string[] cells = Enumerable.Range(1, 24).Select(ch => ch == 24 ? null : code + "-" + ch.ToString("00")).ToArray();
                PutTray(p[0], p[1], p[2], 1, code, "LOT" + code.Substring(2), "20", "化成", cells, 4 * n);
            }
        }

        /// <summary>测试用: 把托盘(含电芯, cellCodes[i]为通道i+1, null/""为空位)放到库位的某层; 库位不存在时建立</summary>
        public static void PutTray(int row, int column, int layer, int tier, string trayCode, string lot, string processCode, string processName, string[] cellCodes, params int[] fakeChannels)
        {
            lock (Gate)
            {
                Tray t = new Tray { Code = trayCode, Lot = lot, ProcessCode = processCode, ProcessName = processName, LoadStatus = int.TryParse(processCode, out int ls) ? ls : 0 };
                t.Cells = cellCodes.Select(c => string.IsNullOrEmpty(c) ? null : c).ToArray();
                t.Fake = t.Cells.Select((c, i) => fakeChannels.Contains(i + 1)).ToArray();
                Trays[trayCode] = t;
                Place(GetOrAdd(row, column, layer), tier, trayCode);
            }
        }

        /// <summary>测试用: 按WCS的方式设置楼层表一行(托盘码""=库位无托盘; 未知托盘码以24个电芯<码>-01..24登记)</summary>
        public static void SetFloor(int id, string trayCode, int loadStatus, int getPutReq)
        {
            lock (Gate)
            {
                Slot s = GetOrAdd(id / 10000, id / 100 % 100, id % 100);
                if (string.IsNullOrEmpty(trayCode)) s.Trays.Remove(1);
                else
                {
                    if (!Trays.ContainsKey(trayCode))
                        Trays[trayCode] = new Tray { Code = trayCode, Lot = "LOT" + trayCode, ProcessCode = loadStatus.ToString(), ProcessName = "", Cells = Enumerable.Range(1, 24).Select(ch => trayCode + "-" + ch.ToString("00")).ToArray(), Fake = new bool[24] };
                    Place(s, 1, trayCode);
                    Trays[trayCode].LoadStatus = loadStatus;
                }
                s.GetPutReq = getPutReq;
                s.ReqTime = DateTime.Now;
            }
        }

        /// <summary>测试用: 读取楼层表一行(库位), 不存在时为null</summary>
        public static Slot GetFloor(int id)
        {
            lock (Gate) { Slot s; return Slots.TryGetValue(id, out s) ? s : null; }
        }

        private static Slot GetOrAdd(int row, int column, int layer)
        {
            Slot s;
            if (!Slots.TryGetValue(row * 10000 + column * 100 + layer, out s))
                Slots[row * 10000 + column * 100 + layer] = s = new Slot { Row = row, Column = column, Layer = layer };
            return s;
        }

        /// <summary>托盘只在一个位置: 先从原库位移走</summary>
        private static void Place(Slot s, int tier, string trayCode)
        {
            foreach (Slot o in Slots.Values)
                foreach (int k in o.Trays.Where(kv => kv.Value == trayCode).Select(kv => kv.Key).ToList()) o.Trays.Remove(k);
            s.Trays[tier] = trayCode;
        }
        #endregion

        #region HTTP
        public static void Start()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Prefix);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(o => Serve(ctx));
                }
            }) { IsBackground = true }.Start();
            Console.WriteLine("[WCS] " + Prefix + " (JSON, RenriraInterfaceForForm.asmx, RenriraInterfaceForTray.asmx), 库位 " + string.Join(",", Slots.Keys));
        }

        private static void Serve(HttpListenerContext ctx)
        {
            int status = 200;
            string reply, type = "application/json; charset=utf-8";
            try
            {
                string body;
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath;
                string rest = path.Length >= 25 && path.StartsWith("/fts_app/restful/api/v3/", StringComparison.OrdinalIgnoreCase) ? path.Substring(24).Trim('/') : path.Trim('/');
                if (rest.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase))
                {
                    type = "text/xml; charset=utf-8";
                    reply = Soap(rest, body, out status);
                }
                else
                {
                    JObject q;
                    if (ctx.Request.HttpMethod == "GET")
                    {
                        q = new JObject();
                        var qs = ctx.Request.QueryString;
                        foreach (string k in qs.AllKeys.Where(k => k != null)) q[k] = qs[k];
                    }
                    else q = body.Trim() == "" ? new JObject() : JObject.Parse(body);
                    string m = Methods.Keys.FirstOrDefault(k => string.Equals(rest, Methods[k] + "/" + k, StringComparison.OrdinalIgnoreCase));
                    JObject a;
                    if (m == null) { status = 404; a = Fail("未知接口:" + rest); }
                    else lock (Gate) a = Json(m, q);
                    reply = a.ToString(Newtonsoft.Json.Formatting.None);
                    Console.WriteLine("[WCS] " + (m ?? rest) + " " + q.ToString(Newtonsoft.Json.Formatting.None) + " => " + reply);
                }
            }
            catch (Exception ex)
            {
                reply = Fail("请求错误:" + ex.Message).ToString(Newtonsoft.Json.Formatting.None);
                Console.WriteLine("[WCS] " + ctx.Request.Url + " => " + reply);
            }
            try
            {
                byte[] b = Encoding.UTF8.GetBytes(reply);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = b.Length;
                ctx.Response.OutputStream.Write(b, 0, b.Length);
                ctx.Response.Close();
            }
            catch (Exception ex) { Console.WriteLine("[WCS] 应答失败: " + ex.Message); }
        }
        #endregion

        #region JSON接口
        /// <summary>接口名 → 服务名 (URL = 基址 + 服务 + / + 接口)</summary>
        private static readonly Dictionary<string, string> Methods = new Dictionary<string, string>
        {
            { "getTrayInfoByLocation", "inventory" }, { "getTrayInfoByRow", "inventory" }, { "setLocationLock", "inventory" },
            { "postDeviceStatusByLocation", "inventory" }, { "noticeTakeOut", "process" }, { "catlProcessFinishedByLocation", "process" },
            { "applyDisconnectPress", "process" }, { "applyToolsByLocation", "tooling" }, { "queryAssembleInfo", "material" },
            { "fireAlarmByLocation", "fireAlarm" }, { "locationError", "issue" },
        };

        private static JObject Ok(string msg) { return new JObject { { "statusCode", 0 }, { "statusMessage", msg } }; }
        private static JObject Fail(string msg) { return new JObject { { "statusCode", -1 }, { "statusMessage", msg } }; }
        private static int I(JToken o, string k, int def = 0) { JToken v = o[k]; return v == null || v.Type == JTokenType.Null || v.ToString() == "" ? def : (int)v; }
        private static string S(JToken o, string k) { JToken v = o[k]; return v == null || v.Type == JTokenType.Null ? "" : v.ToString(); }

        private static Slot Find(JToken q, out string err)
        {
            Slot s;
            int row = I(q, "row"), column = I(q, "column"), layer = I(q, "layer");
            err = Slots.TryGetValue(row * 10000 + column * 100 + layer, out s) ? null : "库位[" + row + "-" + column + "-" + layer + "]不存在";
            return s;
        }

        /// <summary>托盘及其电芯(空位不列出; isFake按假电池)</summary>
        private static JObject Container(Tray t, Slot s, int tier)
        {
            JObject c = new JObject();
            if (s != null) { c["row"] = s.Row; c["column"] = s.Column; c["layer"] = s.Layer; c["tier"] = tier; }
            c["containerCode"] = t.Code; c["containerType"] = t.Type; c["processCode"] = t.ProcessCode; c["processName"] = t.ProcessName;
            JArray mats = new JArray();
            for (int i = 0; i < t.Cells.Length; i++)
                if (t.Cells[i] != null)
                    mats.Add(new JObject { { "channel", i + 1 }, { "skuCode", t.Cells[i] }, { "skuCategory", t.Lot }, { "isFake", t.Fake[i] } });
            c["materials"] = mats;
            return c;
        }

        private static JArray Containers(IEnumerable<Slot> slots)
        {
            return new JArray(slots.SelectMany(s => s.Trays.Select(kv => Container(Trays[kv.Value], s, kv.Key))));
        }

        private static JObject Json(string m, JObject q)
        {
            string err;
            Slot s = q["row"] != null ? Find(q, out err) : null;
            JObject a;
            switch (m)
            {
                case "getTrayInfoByLocation":
                    if (s == null) return Fail("库位[" + I(q, "row") + "-" + I(q, "column") + "-" + I(q, "layer") + "]不存在");
                    if (s.Trays.Count == 0) return Fail("库位[" + s.Name + "]无托盘");
                    a = Ok(""); a["containers"] = Containers(new[] { s }); return a;
                case "getTrayInfoByRow":
                    List<int> rows = ((q["rows"] as JArray) ?? new JArray()).Select(r => I(r, "row")).ToList();
                    List<Slot> inRows = Slots.Values.Where(o => rows.Contains(o.Row)).ToList();
                    if (inRows.Count == 0) return Fail("排[" + string.Join(",", rows) + "]不存在");
                    a = Ok(""); a["containers"] = Containers(inRows); return a;
                case "queryAssembleInfo":
                    {
                        string code = S(q, "containerCode");
                        Tray t;
                        if (!Trays.TryGetValue(code, out t)) return Fail("托盘[" + code + "]无组盘信息");
                        Slot at = Slots.Values.FirstOrDefault(o => o.Trays.ContainsValue(code));
                        a = Ok(at == null ? "托盘[" + code + "]不在库内" : "托盘[" + code + "]在库位[" + at.Name + "]");
                        a["containers"] = new JArray(Container(t, at, at == null ? 0 : at.Trays.First(kv => kv.Value == code).Key));
                        return a;
                    }
                case "postDeviceStatusByLocation":
                    {
                        List<string> bad = new List<string>();
                        foreach (JToken e in (q["locationStatus"] as JArray) ?? new JArray())
                        {
                            Slot o = Find(e, out err);
                            if (o == null) { bad.Add(err); continue; }
                            o.DeviceStatus = I(e, "deviceStatus"); o.StatusType = I(e, "statusType");
                        }
                        return bad.Count == 0 ? Ok("") : Fail(string.Join(";", bad));
                    }
                case "applyDisconnectPress":
                    {
                        JArray ok = new JArray();
                        List<string> bad = new List<string>();
                        foreach (JToken e in (q["applyList"] as JArray) ?? new JArray())
                        {
                            Slot o = Find(e, out err);
                            string c = S(e, "containerCode"), have;
                            if (o == null) bad.Add(err);
                            else if (!o.Trays.TryGetValue(I(e, "tier", 1), out have) || have != c) bad.Add("库位[" + o.Name + "]无托盘[" + c + "]");
                            else if (o.LockStatus >= 2) bad.Add("库位[" + o.Name + "]出库锁定");
                            else ok.Add(new JObject { { "row", o.Row }, { "column", o.Column }, { "layer", o.Layer }, { "tier", I(e, "tier", 1) }, { "containerCode", c } });
                        }
                        a = ok.Count > 0 ? Ok(string.Join(";", bad)) : Fail(bad.Count == 0 ? "申请列表为空" : string.Join(";", bad));
                        a["approvedList"] = ok;
                        return a;
                    }
            }
            if (s == null) return Fail("库位[" + I(q, "row") + "-" + I(q, "column") + "-" + I(q, "layer") + "]不存在");
            string tray = S(q, "containerCode"), held;
            bool holds = s.Trays.TryGetValue(I(q, "tier", 1), out held) && held == tray;
            switch (m)
            {
                case "setLocationLock":
                    int lk = I(q, "lockStatus");
                    if (lk < 0 || lk > 3) return Fail("锁定状态[" + lk + "]无效");
                    s.LockStatus = lk; s.LockReason = S(q, "reason");
                    return Ok("库位[" + s.Name + "]锁定状态=" + lk);
                case "noticeTakeOut":
                    if (!holds) return Fail("库位[" + s.Name + "]第" + I(q, "tier", 1) + "层无托盘[" + tray + "]");
                    if (s.LockStatus >= 2) return Fail("库位[" + s.Name + "]出库锁定:" + s.LockReason);
                    s.Trays.Remove(I(q, "tier", 1));
                    s.GetPutReq = 0;
                    return Ok("托盘[" + tray + "]已安排从库位[" + s.Name + "]取出");
                case "catlProcessFinishedByLocation":
                    if (!holds) return Fail("库位[" + s.Name + "]第" + I(q, "tier", 1) + "层无托盘[" + tray + "]");
                    Trays[tray].FinishedProcess = S(q, "processCode");
                    s.ResourceDone = S(q, "resource") + "/" + I(q, "resourceTier");
                    return Ok("托盘[" + tray + "]工序[" + S(q, "processCode") + "]完成");
                case "applyToolsByLocation":
                    if (S(q, "toolType") == "") return Fail("工装类型为空");
                    if (s.Trays.Count > 0) return Fail("库位[" + s.Name + "]有托盘,不可预约工装");
                    if (s.LockStatus == 1 || s.LockStatus == 3) return Fail("库位[" + s.Name + "]入库锁定:" + s.LockReason);
                    s.ToolType = S(q, "toolType");
                    return Ok("库位[" + s.Name + "]已预约工装[" + s.ToolType + "]");
                case "fireAlarmByLocation":
                    s.FireAlarm = true;
                    return Ok("库位[" + s.Name + "]消防报警已接收");
                default: // locationError
                    s.LastError = S(q, "errorCode") + ":" + S(q, "errorMessage") + (tray == "" ? "" : "(" + tray + ")");
                    return Ok("库位[" + s.Name + "]异常已接收");
            }
        }
        #endregion
    }
}
