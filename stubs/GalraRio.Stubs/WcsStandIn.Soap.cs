// Stands in for the WCS floor-table SOAP services (RenriraInterfaceForForm.asmx, RenriraInterfaceForTray.asmx, SOAP 1.1 document/literal): one floor-table row per location, id = row*10000 + column*100 + layer.
using System;
using System.Linq;
using System.Xml.Linq;

namespace GalraRio.Stubs
{
    public static partial class WcsStandIn
    {
        private static readonly XNamespace SoapNs = "http://schemas.xmlsoap.org/soap/envelope/", Tns = "http://tempuri.org/";

        #region SOAP
        private static string Soap(string service, string body, out int status)
        {
            status = 200;
            string op = "?";
            object[] result;
            XElement call = null;
            try
            {
                // This method takes the operation from the first element in the SOAP Body and
                // reads no SOAPAction. An ASP.NET asmx service routes by the SOAPAction header by
                // default.
                call = XDocument.Parse(body).Root.Element(SoapNs + "Body").Elements().First();
                op = call.Name.LocalName;
                Func<string, string> p = n => (string)call.Element(Tns + n);
                Func<string, int> pi = n => int.Parse(p(n));
                bool form = service.EndsWith("RenriraInterfaceForForm.asmx", StringComparison.OrdinalIgnoreCase);
                bool tray = service.EndsWith("RenriraInterfaceForTray.asmx", StringComparison.OrdinalIgnoreCase);
                lock (Gate)
                {
                    if (form && op == "GetListFormByAll")
                        result = new object[] { new XElement(Tns + "result", true), new XElement(Tns + "msg", ""), new XElement(Tns + "data", Slots.Values.Select(s => new XElement(Tns + "SysFloorTable", Row(s)))) };
                    else if (form && op == "UpdateSysLive")
                    {
                        string pc = p("pcid") ?? "";
                        if (pc != "") foreach (Slot s in Slots.Values) { s.LivePc = pc; s.LiveTime = DateTime.Now; }
                        result = Msg(pc != "", pc != "" ? "" : "pcid为空");
                    }
                    else if (tray && op == "GetTrayInfo")
                    {
                        string code = p("traycode") ?? "";
                        Tray t;
                        bool ok = Trays.TryGetValue(code, out t);
                        result = new object[] { new XElement(Tns + "result", ok), new XElement(Tns + "msg", ok ? "" : "托盘[" + code + "]不存在"),
                            ok ? new XElement(Tns + "data", new XElement(Tns + "battcodes", string.Join(",", t.Cells.Select(c => c ?? "")))) : null };
                    }
                    else if (tray && op == "UpdateLoadStatusForTray")
                    {
                        string code = p("traycode") ?? "";
                        Tray t;
                        if (Trays.TryGetValue(code, out t)) t.LoadStatus = pi("load_status");
                        result = Msg(t != null, t != null ? "" : "托盘[" + code + "]不存在");
                    }
                    else if (form && FormOps.Contains(op))
                    {
                        Slot s;
                        int id = pi("id");
                        if (!Slots.TryGetValue(id, out s)) result = Msg(false, "库位[" + id + "]不存在");
                        else result = Form(op, s, p, pi);
                    }
                    else throw new InvalidOperationException("未知操作 " + service + "/" + op);
                }
            }
            catch (Exception ex)
            {
                status = 500;
                Console.WriteLine("[WCS] " + service + " " + op + " => Fault " + ex.Message);
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XDocument(new XElement(SoapNs + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNs), new XElement(SoapNs + "Body",
                    new XElement(SoapNs + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", ex.Message))))).ToString(SaveOptions.DisableFormatting);
            }
            XElement res = new XElement(Tns + op + "Response", new XElement(Tns + op + "Result", result));
            Console.WriteLine("[WCS] " + service + " " + call.ToString(SaveOptions.DisableFormatting) + " => " + res.Element(Tns + op + "Result").ToString(SaveOptions.DisableFormatting));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement(SoapNs + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", SoapNs), new XElement(SoapNs + "Body", res)).ToString(SaveOptions.DisableFormatting);
        }

        private static readonly string[] FormOps = { "GetListFormByID", "UpdateFloorStatus", "UpdateMacAlarm", "UpdateNeedleBedSmoke", "UpdateStartMac", "UpdateManualAuto", "UpdateFormResult", "UpdateGetPutAns" };

        private static object[] Msg(bool ok, string msg) { return new object[] { new XElement(Tns + "result", ok), new XElement(Tns + "msg", msg) }; }

        /// <summary>楼层表一行(SysFloorTable元素顺序)</summary>
        private static object[] Row(Slot s)
        {
            Tray t = s.TrayCode == "" ? null : Trays[s.TrayCode];
            Func<string, DateTime?, XElement> d = (n, v) => v == null ? null : new XElement(Tns + n, v.Value);
            return new object[] { new XElement(Tns + "id", s.Id), new XElement(Tns + "floor_status", s.FloorStatus), new XElement(Tns + "load_status", t == null ? 0 : t.LoadStatus),
                d("get_put_time", s.GetPutTime), new XElement(Tns + "get_put_req", s.GetPutReq), d("req_time", s.ReqTime), new XElement(Tns + "get_put_ans", s.GetPutAns), d("ans_time", s.AnsTime),
                new XElement(Tns + "alarm", s.NeedleBedSmoke), d("start_time", s.StartTime), new XElement(Tns + "battery_count", t == null ? 0 : t.Cells.Count(c => c != null)),
                new XElement(Tns + "mac_alarm", s.MacAlarm), new XElement(Tns + "tray_code", s.TrayCode) };
        }

        /// <summary>RenriraInterfaceForForm 按库位的操作</summary>
        private static object[] Form(string op, Slot s, Func<string, string> p, Func<string, int> pi)
        {
            switch (op)
            {
                case "GetListFormByID":
                    return new object[] { new XElement(Tns + "result", true), new XElement(Tns + "data", Row(s)), new XElement(Tns + "msg", "") };
                case "UpdateFloorStatus":
                    int fs = pi("status");
                    if (fs < 1 || fs > 9) return Msg(false, "库位状态[" + fs + "]无效");
                    s.FloorStatus = fs;
                    // 库位测试完成且有托盘: WCS发出取盘请求
                    if (fs == 1 && s.TrayCode != "" && s.GetPutReq == 0) { s.GetPutReq = 1; s.ReqTime = DateTime.Now; }
                    return Msg(true, "");
                case "UpdateMacAlarm":
                    s.MacAlarm = p("alarm") ?? "";
                    return Msg(true, "");
                case "UpdateNeedleBedSmoke":
                    s.NeedleBedSmoke = pi("alarm");
                    return Msg(true, "");
                case "UpdateStartMac":
                    s.StartMac = pi("status");
                    s.StartTime = DateTime.Now;
                    return Msg(true, "");
                case "UpdateManualAuto":
                    int ma = pi("lockflag");
                    if (ma < 0 || ma > 3) return Msg(false, "手自动标识[" + ma + "]无效");
                    s.ManualAuto = ma;
                    return Msg(true, "");
                case "UpdateFormResult":
                    s.FormResult = pi("status");
                    // 测试完成且库位有托盘: WCS发出取盘请求
                    if (s.FormResult == 1 && s.TrayCode != "") { s.GetPutReq = 1; s.ReqTime = DateTime.Now; }
                    return Msg(true, "");
                case "UpdateGetPutAns":
                    int ans = pi("status");
                    if (ans < 0 || ans > 2) return Msg(false, "取放应答[" + ans + "]无效");
                    s.GetPutAns = ans;
                    s.AnsTime = DateTime.Now;
                    // 允许取且有取盘请求: 小车取走托盘(21=取盘完成); 允许放且有放盘请求: 放盘完成
                    if (ans == 1 && s.GetPutReq == 1) { s.Trays.Remove(1); s.GetPutReq = 21; s.GetPutTime = DateTime.Now; }
                    else if (ans == 2 && s.GetPutReq == 2) { s.GetPutReq = 0; s.GetPutTime = DateTime.Now; }
                    return Msg(true, "");
            }
            return Msg(false, "未知操作 " + op);
        }
        #endregion
    }
}
