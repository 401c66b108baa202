/*
 * Talks to the WCS over HTTP and turns its JSON replies into tray and location data for Remote.
 * GetWCSTrayInfo is the main path: it maps a row, column and layer to a configured Device, posts a
 * location query through GetTrayInfoByLocation and HttpPost, checks statusCode, then lets
 * AnalysisTrayInfo fill per-tray and per-channel arrays that become a WCSTrayInfo. Each request
 * wrapper builds its JSON body from the shared system and house codes, times the call, and
 * enqueues a file log entry plus SQL insert text onto two shared queues. HttpGet and HttpPost set
 * the shared ConnectState flag after every call, and InitSimulateResponse loads the Simulate*
 * reply fields from disk.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LA_02_00_DataAccessLib;
using LA_02_10_EnumCls;
using LA_05_00_PublicPara;
using LA_08_00_AdjustComm;

namespace GalraRio
{


    public partial class Remote
    {
        //解析托盘信息，组盘
        public void AnalysisTrayInfo(JObject mObj, Device mDevice, ref string mProcessCode, ref string mProcessName, ref string mLotNoString, ref string[] mTrayIDArr, 
            ref string[] mBatCode,ref byte[] mBatPara, ref string[] mLoginTimeArr,ref string[] mTrayType)
        {
            // Fills the ref outputs from a WCS tray reply only when statusCode is "0"; with any
            // other code every output keeps whatever the caller passed in. Channel-indexed arrays
            // (mBatCode, mBatPara) are sized by mDevice.DeviceSpec.mTotalCount, while tray-indexed
            // arrays (mTrayIDArr, mTrayType, mLoginTimeArr) are sized by the number of containers
            // returned.
            string mDeviceType = mDevice.DeviceType.Name;
            //根据库位信息类型，判断托盘信息及数量
            TraySpec mGroupDeviceSpec = SystemCls.AllDeviceSpecList.FirstOrDefault(obj => obj.mName == mDeviceType); 
            // Any exception, such as a missing key or malformed JSON, is only logged; outputs
            // assigned before the failure stay as they are, so callers must check them themselves,
            // as GetWCSTrayInfo does.
            try
            {
                // statusCode is compared as text, so both a numeric 0 and a string "0" in the JSON
                // pass.
                if (mObj["statusCode"].ToString() == "0")
                {
                    string arrstr = mObj["containers"].ToString();
                    // containers is turned back into text and parsed again as an array after CR-LF
                    // pairs are removed; if containers is not an array the parse throws and the
                    // catch logs it.
                    JArray arr = JsonConvert.DeserializeObject<JArray>(arrstr.Replace("\r\n", ""));
                    // Every channel starts at 1; only channels reported below with a non-empty
                    // skuCode and isFake false are switched to 0. With mTotalCount 24 and an empty
                    // materials list, all 24 entries stay 1.
                    mBatPara = new byte[mDevice.DeviceSpec.mTotalCount];
                    for (int i = 0; i < mDevice.DeviceSpec.mTotalCount; i++)
                    {
                        mBatPara[i] = 1;
                    }
                    // mBatCode entries stay null for channels that no material mentions.
                    mBatCode = new string[mDevice.DeviceSpec.mTotalCount];

                    int Layer = mDevice.DeviceSpec.mTotalCount / mDevice.DeviceType.TrayCount;

                    // An empty containers array leaves the process, tray and type outputs
                    // untouched, although mBatCode and mBatPara have already been replaced above.
                    if (arr.Count >= 1)
                    {
                        // Process code and name come from the first container only; the same
                        // fields on later containers are not read.
                        mProcessCode = arr[0]["processCode"].ToString();
                        mProcessName = arr[0]["processName"].ToString();
                        // The tray arrays are sized by container count, so every slot computed
                        // below has to stay under arr.Count, which the bounds check enforces.
                        mTrayIDArr = new string[arr.Count];
                        mLoginTimeArr = new string[arr.Count];
                        mTrayType = new string[arr.Count];
                        int Layers = 0;
                        for (int i = 0; i < arr.Count; i++)
                        {
                            // tier is a positive number in the response. A tier that fails to
                            // parse leaves Layers at 0, which becomes -1 and is skipped.
                            int.TryParse(arr[i]["tier"].ToString(), out Layers);
                            Layers = Layers - 1;
                            // Tiers are stored in tier order, not by their order in the response,
                            // and need not start at 1: a tray's slot is the number of trays on a
                            // lower tier, so the arrays sized by the container count hold them all.
                            // With two containers, tiers 2 and 3 fill slots 0 and 1.
                            if (Layers >= 0) Layers = arr.Count(o => int.TryParse(o["tier"].ToString(), out int t) && t > 0 && t <= Layers);
                            // Two containers reporting the same tier get the same slot, so the
                            // later one overwrites the earlier and another slot stays null: tiers
                            // 1 and 1 both map to slot 0 and slot 1 is never set.
                            if (Layers < 0 || Layers >= mTrayIDArr.Length)
                            {
                                continue;
                            }
                            // Tray ID and type are written to the same slot, so mTrayIDArr[k] and
                            // mTrayType[k] always describe one container.
                            mTrayIDArr[Layers] = arr[i]["containerCode"].ToString();
                            mTrayType[Layers] = arr[i]["containerType"].ToString();
                            string trayobjstr = arr[i]["materials"].ToString();
                            // materials is re-parsed the same way as containers; its channel
                            // numbers index the device-wide channel arrays directly, not a
                            // position within this one tray.
                            JArray trayobjarr = JsonConvert.DeserializeObject<JArray>(trayobjstr.Replace("\r\n", ""));

                            foreach (var ch in trayobjarr)
                            {
                                int channel = 0;
                                // A channel value that is not an integer is skipped, leaving that
                                // channel's entries at their defaults.
                                if (int.TryParse(ch["channel"].ToString(), out channel))
                                {
                                    // channel is 1-based: channel 1 writes index 0 and channel
                                    // mTotalCount writes the last index, while 0, negatives and
                                    // larger numbers are ignored.
                                    if (channel > 0 && channel <= mBatCode.Length)
                                    {
                                        mBatCode[channel - 1] = ch["skuCode"].ToString();

                                        // The lot string comes from the first in-range material
                                        // reached while it is still empty, so a non-empty value
                                        // passed in by the caller is kept.
                                        if (mLotNoString == "")
                                        {
                                            mLotNoString = ch["skuCategory"].ToString();
                                        }

                                        // isFake is lower-cased because Json.NET renders a boolean
                                        // false as "False"; a string "false" matches as well.
                                        // Example: channel 5 with skuCode "A1" and isFake false
                                        // sets mBatPara[4] to 0, while an empty skuCode or isFake
                                        // true sets it to 1.
                                        if (!string.IsNullOrEmpty(mBatCode[channel - 1]) && ch["isFake"].ToString().ToLower() == "false")
                                        {
                                            mBatPara[channel - 1] = 0;
                                        }
                                        else
                                        {
                                            // Writing 1 explicitly means that when two materials
                                            // name the same channel, the later entry decides the
                                            // final value.
                                            mBatPara[channel - 1] = 1;
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        // The device's location number is included so an empty reply can be traced
                        // to its storage slot.
                        string message = "[AnalysisTrayInfo]:读取库位[" + mDevice.ListNumber + "]组盘信息:返回值中无托盘信息";
                        Log_Record(message, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log_Record(ex.Message, true);
            }

        }

        /// <summary>
        /// Loads the four canned WCS replies from the SimulateWCSResponse folder under the startup
        /// path into shared fields. A missing file sets its field to an empty string instead of
        /// keeping an earlier value, so calling this again resets every field to what is currently
        /// on disk.
        /// </summary>
        public void InitSimulateResponse()
        {
            //初始化模拟返回内容
            if (FileHelp.FileExist(Application.StartupPath + @"\SimulateWCSResponse\SimulateGetTrayInfoResponse.txt"))
            {
                SimulateGetTrayInfoResponse = LA_02_00_DataAccessLib.FileHelp.ReadTxtFile(Application.StartupPath + @"\SimulateWCSResponse\SimulateGetTrayInfoResponse.txt");
            }
            else
            {
                SimulateGetTrayInfoResponse = string.Empty;
            }

            if (FileHelp.FileExist(Application.StartupPath + @"\SimulateWCSResponse\SimulateProcessCompleteResponse.txt"))
            {
                SimulateProcessCompleteResponse = LA_02_00_DataAccessLib.FileHelp.ReadTxtFile(Application.StartupPath + @"\SimulateWCSResponse\SimulateProcessCompleteResponse.txt");
            }
            else
            {
                SimulateProcessCompleteResponse = string.Empty;
            }

            if (FileHelp.FileExist(Application.StartupPath + @"\SimulateWCSResponse\SimulatePinUpResponse.txt"))
            {
                SimulatePinUpResponse = LA_02_00_DataAccessLib.FileHelp.ReadTxtFile(Application.StartupPath + @"\SimulateWCSResponse\SimulatePinUpResponse.txt");
            }
            else
            {
                SimulatePinUpResponse = string.Empty;
            }

            if (FileHelp.FileExist(Application.StartupPath + @"\SimulateWCSResponse\SimulateTrayOutResponse.txt"))
            {
                SimulateTrayOutResponse = LA_02_00_DataAccessLib.FileHelp.ReadTxtFile(Application.StartupPath + @"\SimulateWCSResponse\SimulateTrayOutResponse.txt");
            }
            else
            {
                SimulateTrayOutResponse = string.Empty;
            }
        }

        /// <summary>
        /// 查询所有库位列表返回
        /// </summary>
        /// <param name="mObj"></param>
        /// <param name="mLocation"></param>
        public void AnalysisAllTrayInfo(JObject mObj,ref List<string> mLocation)
        {
            // The list is replaced before parsing, so the caller's list is never appended to, and
            // after a failure it holds only the locations read before it.
            mLocation = new List<string>();
            try
            {
                // Any statusCode other than "0" returns the empty list without logging.
                if (mObj["statusCode"].ToString() == "0")
                {
                    string arrstr = mObj["containers"].ToString();
                    JArray arr = JsonConvert.DeserializeObject<JArray>(arrstr.Replace("\r\n", ""));
                    if (arr.Count >= 1)
                    {
                        for (int i = 0; i < arr.Count; i++)
                        {
                            // int.Parse throws on a missing or non-numeric row, column or layer;
                            // the catch then ends the loop, so entries after the bad one are lost.
                            int r = int.Parse(arr[i]["row"].ToString());
                            int c = int.Parse(arr[i]["column"].ToString());
                            int l = int.Parse(arr[i]["layer"].ToString());
                            // Builds the RRR-CCC-LLL key that GetWCSTrayInfo matches against
                            // Device.ListNumber: row 2, column 15, layer 4 gives "002-015-004".
                            // PadLeft never truncates, so a value of 1000 keeps all four digits.
                            mLocation.Add(r.ToString().PadLeft(3, '0') + "-" + c.ToString().PadLeft(3, '0') + "-" + l.ToString().PadLeft(3, '0'));
                        }
                    }
                    else
                    {
                        string message = "[AnalysisAllTrayInfo]:读取所有库位信息:返回值中无托盘信息";
                        Log_Record(message, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Log_Record(ex.Message, true);
            }
        }

        /// <summary>
        /// HTTP GET通讯
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="funcName"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public string HttpGet(string serviceName, string funcName,  string dataStr)
        {
            // HttpURL is concatenated directly with serviceName, so any separator between them has
            // to be part of HttpURL itself.
            string mWCSURL = mWCSParas.HttpURL + serviceName + "/" + funcName;
            string Result = string.Empty;
            try
            {
                // dataStr is appended after "?" as a raw query string with no encoding, so callers
                // pass it already formatted, such as "a=1&b=2"; an empty dataStr gives the bare
                // URL.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mWCSURL + (dataStr == "" ? "" : "?") + dataStr);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";
                // A 1000 ms limit keeps a GET from blocking the caller for long; on timeout
                // GetResponse throws and the catch reports the failure.
                request.Timeout = 1000;

                // GetResponse throws WebException for error status codes as well as network
                // failures, so any non-success reply ends in the catch with an empty result.
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (Stream myResponseStream = response.GetResponseStream())
                {
                    using (StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.UTF8))
                    {
                        Result = myStreamReader.ReadToEnd();
                    }
                }

                // ConnectState is shared by HttpGet and HttpPost and reflects only the most recent
                // call of either.
                this.ConnectState = true;
            }
            catch (Exception)
            {
                // Failures are swallowed: callers get an empty string and ConnectState false,
                // never an exception.
                this.ConnectState = false;
            }
            return Result;
        }

        /// <summary>
        /// HTTP POST通讯
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="funcName"></param>
        /// <param name="dataStr"></param>
        /// <returns></returns>
        public string HttpPost(string serviceName,  string funcName,  string dataStr)
        {
            // The URL is joined as in HttpGet: base, service, a slash, then the function.
            string mWCSURL = mWCSParas.HttpURL + serviceName + "/" + funcName;
            // The reply text stays empty unless the whole request and response succeed.
            string Result = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(mWCSURL);
                request.Method = "POST";
                // POST allows 5000 ms, five times the GET limit.
                request.Timeout = 5000;
                request.ContentType = "application/json";
                // ContentLength is the UTF-8 byte count, which matches what the StreamWriter
                // writes, since StreamWriter defaults to UTF-8 without a byte order mark; a
                // character count would cut off multi-byte text such as Chinese.
                request.ContentLength = Encoding.UTF8.GetByteCount(dataStr);
                NetworkCredential myNetworkCredential = new NetworkCredential("<USERNAME>", "<PASSWORD>");
                request.Credentials = myNetworkCredential;
                using (Stream myRequestStream = request.GetRequestStream())
                {
                    // Disposing the writer flushes the body and closes the request stream, which
                    // has to happen before GetResponse is called.
                    using (StreamWriter myStreamWriter = new StreamWriter(myRequestStream))
                    {
                        myStreamWriter.Write(dataStr);
                    }
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (Stream myResponseStream = response.GetResponseStream())
                {
                    // No encoding is given, so StreamReader reads UTF-8 unless a byte order mark
                    // in the reply says otherwise.
                    using (StreamReader myStreamReader = new StreamReader(myResponseStream))
                    {
                        Result = myStreamReader.ReadToEnd();
                    }
                }
                this.ConnectState = true;
            }
            catch (Exception)
            {
                // As in HttpGet, any failure returns an empty string, which callers then parse or
                // log as the reply.
                this.ConnectState = false;
            }
            return Result;
        }


        //获取托盘信息
        public string GetTrayInfo(string traycode)
        {
            // Returns the text of DemoGetTrayInfoByTrayCode.txt from the startup folder.
            string strResult = string.Empty;
            strResult += FileHelp.ReadTxtFile(Application.StartupPath + @"\DemoGetTrayInfoByTrayCode.txt");
            return strResult;
        }

        #region /*需方自定义成组接口调用接口*/



        /// <summary>
        /// 查询组装托盘信息，查询是否可进盘
        /// </summary>
        /// <param name="containerCode">container编码</param>
        /// <param name="str">返回的结果</param>
        /// <returns></returns>
        public List<string> QueryAssembleInfo(string containerCode, out string str)
        {
            // Posts systemCode, houseCode and containerCode to material/queryAssembleInfo and
            // hands the raw reply back through str; the returned list holds readable log lines,
            // not parsed data, so callers parse str themselves.
            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "material";
            string funcName = "queryAssembleInfo";

            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("containerCode", containerCode);

            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The send row is built before the call so it carries the start time; it is queued
            // later together with the receive row.
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + containerCode + "','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            str = string.Empty;
            try
            {
                // HttpPost catches its own failures, so a failed request arrives here as an empty
                // str and is still logged as the reply.
                str = HttpPost(serviceName, funcName, mPostPara);
            }
            catch (Exception ex)
            {
                mLog.Add("[调用(" + funcName + ")出错：]" + ex.Message);
                return mLog;
            }
            DateTime etImLoadTime = System.DateTime.Now;
            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + containerCode + "','" + str + "')");
            // Elapsed time spans the HTTP call plus the log building between the two timestamps: a
            // start at .100 and an end at .350 gives 250.
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add(@"[函数名称：]" + funcName);
            mLog.Add(@"[传入参数：]" + strJobj);
            mLog.Add(@"[返回参数：]" + str);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            // The file entry and the SQL batch go to separate queues; mSql holds the send row and
            // then the receive row.
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return mLog;
        }



        //获取托盘信息，才有行列层方式，不传通道
        /// <summary>
        /// 获取托盘信息
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> GetTrayInfoByLocation(int row, int column, int layer, out string str)
        {
            // Posts a location query to inventory/getTrayInfoByLocation and returns the raw reply
            // through str; GetWCSTrayInfo calls this overload and parses the reply itself.
            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "inventory";
            string funcName = "getTrayInfoByLocation";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            // tier is always sent as 1 here; the other overload lets the caller choose it.
            jobj.Add("tier", 1);

            // Same three-digit form as Device.ListNumber: row 3, column 7, layer 12 gives
            // "003-007-012".
            string BTLocation = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The trayid column is written empty because this request carries no container code.
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(serviceName, funcName, mPostPara);

            }
            catch (Exception ex)
            {
                mLog.Add("[调用(" + funcName + ")出错：" + ex.Message);
                return mLog;
            }
            DateTime etImLoadTime = System.DateTime.Now;

            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + str + "')");
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add("[函数名称：]" + funcName);
            mLog.Add("[传入参数：]" + strJobj);
            mLog.Add("[返回参数：]" + str);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return mLog;
        }

        /// <summary>
        /// 获取托盘信息
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="tier"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> GetTrayInfoByLocation(int row, int column, int layer, int tier, out string str)
        {
            // Sends the same request as the overload above but forwards the caller's tier instead
            // of 1.
            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "inventory";
            string funcName = "getTrayInfoByLocation";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("tier", tier);

            // The logged location has no tier part, so log rows for different tiers at one
            // position share the same location text.
            string BTLocation = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(serviceName, funcName, mPostPara);
            }
            catch (Exception ex)
            {
                mLog.Add("[调用(" + funcName + ")出错：" + ex.Message);
                return mLog;
            }
            str = SimulateGetTrayInfoResponse;
            DateTime etImLoadTime = System.DateTime.Now;

            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + strJobj + "')");
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add("[函数名称：]" + funcName);
            mLog.Add("[传入参数：]" + strJobj);
            mLog.Add("[返回参数：]" + str);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return mLog;
        }


        /// <summary>
        /// WCS托盘信息,按行列层向WCS查询并解析
        /// </summary>
        /// <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="mTrayinfo"></param>
        /// <returns></returns>
        public List<string> GetWCSTrayInfo(int row, int column, int layer, out WCSTrayInfo mTrayinfo)
        {
            // mTrayinfo stays null unless every step succeeds; the returned list is the request
            // log from GetTrayInfoByLocation, or an empty list when no device matches the
            // location.
            mTrayinfo = null;
            List<string> mLog = new List<string>();
            // The key has to equal Device.ListNumber exactly, so a location with no configured
            // device returns at once without contacting the WCS.
            string addr = row.ToString().PadLeft(3, '0') + "-" + column.ToString().PadLeft(3, '0') + "-" + layer.ToString().PadLeft(3, '0');
            Device mDevice = SystemCls.AllDevice.FirstOrDefault(obj => obj.ListNumber == addr);
            if (mDevice == null)
            {
                return mLog;
            }

            string mProcessCode = string.Empty;
            string mProcessName = string.Empty;
            string mLotNoString = string.Empty;
            string[] mTrayIDArr = null;
            string[] mBatCode = null;
            byte[] mBatPara = null;
            string[] mLoginTimeArr = null;
            string[] mTrayType = null;

            string mLogMessage = "";
            //查找wcs，获取该行列层位置的组盘信息
            Thread.Sleep(2000);

            // The sleep above blocks this thread for two seconds before the query is sent.
            string strTrayInfo = string.Empty;
            mLog = GetTrayInfoByLocation(row, column, layer, out strTrayInfo);
            // HttpPost returns an empty string on failure and Json.NET deserializes an empty
            // string to null, so a failed request is caught by the null check below rather than by
            // an exception.
            JObject mObj = JsonConvert.DeserializeObject<JObject>(strTrayInfo.Replace("\r\n", ""));
            if (mObj == null)
            {
                mLogMessage = "[WCS]:读取WCS库位[" + mDevice.ListNumber + "]托盘信息失败";
                Log_Record(mLogMessage, true);
                return mLog;
            }
            // Any statusCode other than "0" logs the WCS statusMessage and returns with mTrayinfo
            // still null.
            if (mObj["statusCode"].ToString() != "0")
            {
                mLogMessage = "[WCS]:读取WCS库位[" + mDevice.ListNumber + "]托盘信息失败:" + mObj["statusMessage"].ToString();
                Log_Record(mLogMessage, true);
                return mLog;
            }
            mLogMessage = "[WCS]:读取WCS库位[" + mDevice.ListNumber + "]托盘信息完成";
            Log_Record(mLogMessage, true);
            //解析托盘信息
            AnalysisTrayInfo(mObj, mDevice, ref mProcessCode, ref mProcessName, ref mLotNoString, ref mTrayIDArr,
                ref mBatCode, ref mBatPara, ref mLoginTimeArr, ref mTrayType);
            // AnalysisTrayInfo assigns mTrayIDArr and mTrayType only when the reply holds at least
            // one container, so null here means an empty or failed parse.
            if (mTrayType == null || mTrayIDArr == null)
            {
                mLogMessage = "[WCS]:WCS返回的库位[" + mDevice.ListNumber + "]托盘信息,托盘类型不存在";
                Log_Record(mLogMessage, true);
                return mLog;
            }


            #region 调机

            // When automatic adjustment is on and the type in tray slot 0 contains
            // mAdjustToolType, the method returns here and no WCSTrayInfo is built.
            if (LA_08_00_AdjustComm.ParaCls.AutoAdjustFlag && mTrayType[0].Contains(mAdjustToolType))
            {
                return mLog;
            }

            #endregion 调机


            // mLotNoString is empty when no in-range material supplied a skuCategory, which also
            // leaves mTrayinfo null; mLoginTimeArr is not part of this check.
            if ((mProcessCode != string.Empty
                && mProcessName != string.Empty
                && mLotNoString != string.Empty
                && mTrayIDArr != null
                && mBatCode != null
                && mBatPara != null)
                && mTrayType != null) //解析托盘信息成功
            {
                // The arrays are assigned by reference, so the WCSTrayInfo shares them with the
                // locals filled by AnalysisTrayInfo.
                mTrayinfo = new WCSTrayInfo();
                mTrayinfo.mTrayType = mTrayType;
                mTrayinfo.mBatCode = mBatCode;
                mTrayinfo.mBatPara = mBatPara;
                mTrayinfo.mProcessName = mProcessName;
                mTrayinfo.mProcessCode = mProcessCode;
                mTrayinfo.mLotNoString = mLotNoString;
                mTrayinfo.mTrayIDArr = mTrayIDArr;
                mTrayinfo.mLoginTimeArr = mLoginTimeArr;
            }

            return mLog;
        }

        /// <summary>
        /// WCS锁/解锁库位
        /// </summary>
        ///  <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="lockstatus"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> SetLocationLock(int row, int column, int layer, int lockstatus, string res, out string str)
        {
            // Posts lockStatus and reason for a location to inventory/setLocationLock; the reply
            // is not parsed here, only logged and returned through str.
            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "inventory";
            string funcName = "setLocationLock";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("lockStatus", lockstatus);
            jobj.Add("reason", res);

            string BTLocation = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(serviceName, funcName, mPostPara);
            }
            catch (Exception ex)
            {
                mLog.Add("[调用(" + funcName + ")出错：" + ex.Message);
                return mLog;
            }
            DateTime etImLoadTime = System.DateTime.Now;

            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + str + "')");
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add("[函数名称：]" + funcName);
            mLog.Add("[传入参数：]" + strJobj);
            mLog.Add("[返回参数：]" + str);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return mLog;
        }

        /// <summary>
        /// WCS锁/解锁库位
        /// </summary>
        ///  <param name="row"></param>
        /// <param name="column"></param>
        /// <param name="layer"></param>
        /// <param name="tier"></param>
        /// <param name="lockstatus"></param>
        /// <param name="str"></param>
        /// <returns></returns>
        private List<string> SetLocationLock(int row, int column, int layer, int tier, int lockstatus, string res, out string str)
        {
            // Adds tier to the same setLocationLock body so a single tier can be addressed; the
            // other overload leaves tier out of the JSON entirely rather than sending 1.
            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "inventory";
            string funcName = "setLocationLock";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            jobj.Add("tier", tier);
            jobj.Add("lockStatus", lockstatus);
            jobj.Add("reason", res);

            string BTLocation = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            str = string.Empty;
            try
            {
                str = HttpPost(serviceName, funcName, mPostPara);
            }
            catch (Exception ex)
            {
                mLog.Add("[调用(" + funcName + ")出错：" + ex.Message);
                return mLog;
            }
            DateTime etImLoadTime = System.DateTime.Now;

            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','','" + str + "')");
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add("[函数名称：]" + funcName);
            mLog.Add("[传入参数：]" + strJobj);
            mLog.Add("[返回参数：]" + str);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return mLog;
        }


        /// <summary>
        /// 告知小车,允许取走托盘
        /// </summary>
        private ResultMsg<string> NoticeTakeOut(int row, int column, int layer, int movetype, string traycode)
        {
            // Parses the reply itself and returns success and message in a ResultMsg, with
            // IsSuccess true only when statusCode is "0".
            ResultMsg<string> result = new ResultMsg<string>();

            List<string> mLog = new List<string>();
            List<string> mSql = new List<string>();
            string serviceName = "process";
            string funcName = "noticeTakeOut";
            JObject jobj = new JObject();
            jobj.Add("systemCode", mWCSParas.mSystemCode);
            jobj.Add("houseCode", mWCSParas.mHouseCode);
            jobj.Add("row", row);
            jobj.Add("column", column);
            jobj.Add("layer", layer);
            // tier is fixed at 1, and containerCode carries the tray being released; traycode also
            // fills the trayid column of both log rows.
            jobj.Add("tier", 1);
            jobj.Add("moveType", movetype);
            jobj.Add("containerCode", traycode);

            string BTLocation = row.ToString("000") + "-" + column.ToString("000") + "-" + layer.ToString("000");
            var strJobj = jobj.ToString();
            DateTime btImLoadTime = System.DateTime.Now;
            mLog.Add("[开始时间：]" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + btImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Send','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','" + traycode + "','" + strJobj + "')");
            string mPostPara = jobj.ToString();
            string mResultStr = string.Empty;
            try
            {
                // On failure HttpPost yields an empty string, which the parse below turns into a
                // null object; indexing it throws, so the failure comes back as IsSuccess false
                // with the exception text.
                mResultStr = HttpPost(serviceName, funcName, mPostPara);
            }
            catch (Exception ex)
            {
                // An exception here does not return early; execution goes on to parse and log
                // whatever mResultStr holds.
                mLog.Add("[调用(" + funcName + ")出错：" + ex.Message);
            }

            try
            {
                JObject mResultObj = JsonConvert.DeserializeObject<JObject>(mResultStr);
                result.IsSuccess = mResultObj["statusCode"].ToString() == "0";
                result.Message = mResultObj["statusMessage"].ToString();
            }
            catch (Exception e)
            {
                result.IsSuccess = false;
                // The message includes the stack trace, so callers showing it get the full
                // exception detail.
                result.Message = "[解析异常] ：" + e.Message + e.StackTrace;
            }
            DateTime etImLoadTime = System.DateTime.Now;
            mLog.Add("[结束时间：]" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            // The receive row stores the raw reply text, not the parsed message.
            mSql.Add("Insert into " + mTb_WCSLogInfo.TableName + "(time,logtype,site,location,trayid,message) values('" + etImLoadTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "','" + funcName + "_Receive','" + mWCSParas.mSystemCode + "&" + mWCSParas.mHouseCode + "','" + BTLocation + "','" + traycode + "','" + mResultStr + "')");
            mLog.Add("[耗时(ms)：]" + etImLoadTime.Subtract(btImLoadTime).TotalMilliseconds.ToString());
            mLog.Add("[函数名称：]" + funcName);
            mLog.Add("[传入参数：]" + strJobj);
            mLog.Add("[返回参数：]" + mResultStr);
            WCSLogType WCSLog = new WCSLogType
            {
                functionname = funcName,
                message = mLog.ToArray(),
                flag = true
            };
            mFileLogMessageQueue.Enqueue(WCSLog);
            mDBLogMessageQueue.Enqueue(mSql.ToArray());
            return result;
        }

        /// <summary>
        /// Aldetor 告知小车允许取走托盘
        /// </summary>
        public ResultMsg<string> AldetorNoticeTakeOut(int row, int column, int layer, int movetype, string traycode)
        {
            // Public entry point that passes every argument unchanged to the private
            // NoticeTakeOut.
            return NoticeTakeOut(row, column, layer, movetype, traycode);
        }

        #endregion 需方自定义WCS
    }
}
