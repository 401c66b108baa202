/*
 * Rebuilds per-battery CSV files from a test run's SQLite file, writes a device's work info to its
 * .wi file and starts the device, and sends storage-location requests to WCS. GetCATL_MESDataFlie
 * reads one workinfo row for the run header, then one chartdata table per battery, and filters and
 * reshapes each '|'-separated record into a CSV row. StartWork stores tray, battery and login data
 * in 'count|a:b' and '|' layouts, then splits the device-wide arrays into per-channel slices
 * before calling the device's own StartWork. The WCS methods find a device in SystemCls.AllDevice,
 * split its ListNumber 'row-column-layer' into coordinates, and treat a JSON reply as success only
 * when statusCode is "0". Both log writers share the mLogrecording flag, so only one of them
 * writes at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LA_02_00_DataAccessLib;
using LA_05_00_PublicPara;
using System.Data;
using System.Windows.Forms;
using LA_02_10_EnumCls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LA_04_00_FlowPara;
using CATL.MES.CellTest;

namespace GalraRio
{
    /// <summary>
    /// 0201：远程端=》本地端上报数据
    /// </summary>
    public partial class Remote
    {
        #region 远程端方法～远程端=》本地端上报数据

        /// <summary>
        /// Returns an array of BatCount paths, one slot per battery, or null on any error with
        /// errInfo set. backBool turns true once at least one CSV is regenerated. mResultData is
        /// filled from the workinfo row before the chart data is read, so it can hold values even
        /// when the method then returns null; callers should check the return value rather than the
        /// out data.
        /// </summary>
        public string[] GetCATL_MESDataFlie(string mFilepath, out LA_05_00_PublicPara.ResultDataCls mResultData, out bool backBool, out string errInfo)
        {
            string tempString = "";
            backBool = false;
            errInfo = "";
            mResultData = new LA_05_00_PublicPara.ResultDataCls();
            try
            {
                // An empty path returns null before any database is opened.
                if (mFilepath == "")
                {
                    errInfo = "曲线文件为空";
                    return null;
                }
                #region 读工步信息
                SQLiteEngine mSqlite = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                // Only the first workinfo row is read; any further rows are ignored.
                DataTable dataTable = mSqlite.ExecuteDataTable("select * from workinfo limit 0, 1");
                if (dataTable == null || dataTable.Rows.Count <= 0)
                {
                    errInfo = "workinfo无内容";
                    return null;
                }
                mResultData.DeviceListNumber = dataTable.Rows[0]["DeviceListNumber"].ToString();
                // traycode has the 'count|code:code' layout that StartWork builds. The count is
                // dropped and the codes after '|' are split on ':'. A value without '|' makes
                // index 1 throw, and the catch turns that into a null return.
                mResultData.TrayCodes = dataTable.Rows[0]["traycode"].ToString().Split('|')[1].Split(':');
                mResultData.StartTime = dataTable.Rows[0]["starttime"].ToString();
                if (dataTable.Rows[0]["endtime"]!=null)
                {
                    mResultData.EndTime= dataTable.Rows[0]["endtime"].ToString();
                }
                mResultData.ProcessName = dataTable.Rows[0]["processname"].ToString();
                // The flow text is converted by FlowParaCls.StringToFlowinfo, and its FlowName is
                // then overwritten with the separate flowname column.
                mResultData.Flow = FlowParaCls.StringToFlowinfo(dataTable.Rows[0]["flowinfo"].ToString());
                mResultData.Flow.FlowName= dataTable.Rows[0]["flowname"].ToString();
                mResultData.LotNo = dataTable.Rows[0]["lotno"].ToString();
                // batcode uses the same 'count|code:code' layout, and its leading count alone
                // fixes BatCount. BatCount sets the size of every per-battery array and the number
                // of chartdata tables that are read.
                mResultData.BatCount = int.Parse(dataTable.Rows[0]["batcode"].ToString().Split('|')[0]);
                mResultData.BatCode = new string[mResultData.BatCount];
                // Codes replace the null array only when their count matches. Example: '3|A:B:C'
                // gives codes A, B, C, while '3|A:B' keeps three nulls, and the files are then
                // named by position.
                if (dataTable.Rows[0]["batcode"].ToString().Split('|').Length == 2)
                {
                    if (dataTable.Rows[0]["batcode"].ToString().Split('|')[1].Split(':').Length == mResultData.BatCount)
                    {
                        mResultData.BatCode = dataTable.Rows[0]["batcode"].ToString().Split('|')[1].Split(':');
                    }
                }
                // batpara is split on '|', which matches the byte list StartWork joins with '|'.
                // Each entry lines up with a battery index and is compared as text below.
                mResultData.BatPara = dataTable.Rows[0]["batpara"].ToString().Split('|');
                mResultData.FlowRemotePath = dataTable.Rows[0]["flowinforemotepath"].ToString();
                mResultData.RemoteNumber = dataTable.Rows[0]["remotenumber"].ToString();
                // byte.Parse throws on empty or non-numeric text, so this column must hold a
                // number for the method to succeed.
                mResultData.HaveBatTemp = byte.Parse(dataTable.Rows[0]["havebattemperature"].ToString());
                // [V2.1.8.9]
                if (dataTable.Columns.Contains("havechanneldata") && dataTable.Rows[0]["havechanneldata"] != null)
                {
                    mResultData.HaveChannelData = dataTable.Rows[0]["havechanneldata"].ToString() == "1";
                }
                // TryParse leaves ChannelIndexInDevice at 0 when the column text is not an
                // integer.
                int.TryParse(dataTable.Rows[0]["channelindexindevice"].ToString(), out mResultData.ChannelIndexInDevice);
                #endregion
                #region 读曲线信息
                string[] mFilePathArry = new string[mResultData.BatCount];
                List<string> csvLines = new List<string>();
                Dictionary<int, object[]> dicBatStopStatus = EnumCls.BatStopCodeEnumDic;
                #region 读数据文件
                // [V2.2.9.12]根据BatCount读取对应数量chartdata表
                List<string> tableNamesQuery = new List<string>();
                // One query per battery, numbered from 1: BatCount 2 gives 'select datainfo from
                // chartdata1' and '...chartdata2'. mdatas[i] therefore belongs to battery i+1.
                for (int i = 0; i < mResultData.BatCount; i++)
                {
                    tableNamesQuery.Add("select datainfo from chartdata" + (i + 1).ToString());
                }
                mSqlite = new SQLiteEngine(mFilepath, SystemCls.SqlitePWD);
                DataTable[] mdatas = mSqlite.ExecuteDataTable(tableNamesQuery.ToArray(), true);
                // A null result stops the method. A table that is present but has no rows only
                // skips that battery in the loop below.
                if (mdatas == null)
                {
                    errInfo = "曲线数据文件为空";
                    return null;
                }
                #endregion
                string mDataFormatFilePath, mDataFormatFilePathFileName;
                // DateTime.Parse throws on an unreadable StartTime, so the TryParse of StartTime
                // below only runs after this parse has succeeded.
                DateTime tempDate = DateTime.Parse(mResultData.StartTime);
                // Output folders are nested as ResultDataDirectory\yyyyMM\dd\first tray code, and
                // each level is created before the next one is appended.
                mDataFormatFilePath = Device.ResultDataDirectory + "\\" + tempDate.ToString("yyyyMM"); // 201912
                FileHelp.DirectoryExist(mDataFormatFilePath, true);
                mDataFormatFilePath += "\\" + tempDate.Day.ToString("00"); // "27"
                FileHelp.DirectoryExist(mDataFormatFilePath, true);
                mDataFormatFilePath += "\\" + mResultData.TrayCodes[0]; // 一盘盘读取
                FileHelp.DirectoryExist(mDataFormatFilePath, true);
                tempString = "";

                // Both stamps use yyyyMMddHHmmss for the file name. An EndTime that does not parse
                // leaves its stamp empty, so the name then ends in '_.csv'.
                string mmStartTimeString = "", mmEndTimeString = "";
                DateTime mmStartTime, mmEndTime;
                if (DateTime.TryParse(mResultData.StartTime, out mmStartTime))
                {
                    mmStartTimeString = mmStartTime.ToString("yyyyMMddHHmmss");
                }
                if (DateTime.TryParse(mResultData.EndTime, out mmEndTime))
                {
                    mmEndTimeString = mmEndTime.ToString("yyyyMMddHHmmss");
                }

                // Each battery gets its own pass with fresh lines, capacity counters and filter
                // counters; only the folder and the two time stamps are shared.
                for (int i = 0; i < mResultData.BatCount; i++)
                {
                    #region 每个电池生成单独的CSV文件)
                    // A battery without a table or without rows keeps a null entry in the returned
                    // array, as does one skipped by BatPara; entries past the end of BatPara are
                    // never skipped.
                    if (mdatas[i] == null || mdatas[i].Rows.Count <= 0)
                        continue;
                    #endregion
                    #region skip 跳过无电池(0|0)、片式模拟、夹具量程校准的CSV文件生成
                    if (mResultData.BatPara?.Length > i && mResultData.BatPara[i] == "1")
                        continue;
                    #endregion

                    // A blank or null code falls back to the 1-based position, so battery 3
                    // without a code writes '3' as CELLNO and in its file name.
                    string mBattCodeForCSVFilePath = (string.IsNullOrWhiteSpace(mResultData.BatCode[i]) ? (i + 1).ToString() : mResultData.BatCode[i]);

                    // [V2.1.8.10]多加“电池码”
                    mDataFormatFilePathFileName = "\\" + mResultData.DeviceListNumber + "_" + mResultData.RemoteNumber + "_" + mResultData.TrayCodes[0]
                        + "_" + mBattCodeForCSVFilePath + "_" + (i + 1) + "_" + mmStartTimeString + "_" + mmEndTimeString + ".csv";
                    
                    mFilePathArry[i] = mDataFormatFilePath + mDataFormatFilePathFileName;
                    // Any earlier CSV at the same path is deleted first, and WriteCSV later writes
                    // the file anew with FileMode.Create.
                    if (FileHelp.FileExist(mFilePathArry[i]))
                    {
                        FileHelp.DeleteFile(mFilePathArry[i]);
                    }
                    backBool = true; //重新生成CSV文件
                    csvLines = new List<string>();
                    tempString = // [V2.1.2]与电池上传文件一样
                        @"CELLNO,STATUS,CYCLICTIME,STEP,CURRENT,VOLTAGE,CAPACITY,ENERGY,STIME,DTIME,TEMP,VACUUM";
                    csvLines.Add(tempString);
                    float tempRecordCapacity = 0, tempCapacity = 0;
                    string lastSectionNo = string.Empty;
                    string lastSectionStep = string.Empty;
                    StepTypeEnum lastSectionType = StepTypeEnum.工步结束;
                    // Records whose 1-based section exceeds StepNum - 1 are dropped below.
                    // Example: StepNum 5 gives 4, so sections 0 to 3 are kept and section 4 is
                    // not.
                    int section2EndNo = mResultData.Flow.Section2_Steppara.StepNum - 1;
                    // tempmIntegral holds the highest integral time accepted so far, taken from
                    // the last field. The output time may stay equal but never goes backwards.
                    int tempmIntegral = 0; // 累积时间
                    int thisStepIntegral = 0;
                    string TypeString = "";
                    // [V2.1.8.6.7]为减少总数据量导出时间
                    int BaoChiElapseTimeExportRate = 60;
                    // exceptStepCount runs across the whole battery, while exceptBatTmpCount
                    // restarts whenever the section in field 0 changes.
                    int exceptStepCount = 0;
                    int exceptBatTmpCount = 0;
                    // Each row's single datainfo column holds one record whose fields are
                    // separated by '|'. Records with fewer than 12 fields are skipped.
                    for (int j = 0; j < mdatas[i].Rows.Count; j++)
                    {
                        tempString = mdatas[i].Rows[j][0].ToString();
                        string[] tempStrings = tempString.Split('|');
                        if (tempStrings.Length < 12)
                        { continue; }

                        // int.Parse throws on a non-numeric section, which ends the whole method
                        // in the catch instead of skipping the row.
                        if (int.Parse(tempStrings[0]) + 1 > section2EndNo)
                            continue;

                        // A last field that is not an integer parses as 0, so such a record is
                        // dropped once any positive time has been accepted.
                        int.TryParse(tempStrings[tempStrings.Length - 1], out thisStepIntegral);
                        if (thisStepIntegral < tempmIntegral)
                        {
                            continue;
                        }
                        if (tempStrings[0] == "0" && tempStrings[1] == "0") // 基础温度模拟数据过滤
                        {
                            continue;
                        }
                        if (tempStrings[2] == "17")
                        {
                            continue;
                        }
                        if (tempStrings[2] == "154")
                        {
                            continue;
                        }
                        // lastSectionNo only changes in the step-change block further down, so
                        // rows dropped before that block do not move the section marker.
                        if (lastSectionNo != tempStrings[0])
                        {
                            exceptBatTmpCount = 0;
                        }
                        // The post-increment compares the old count. The first three non-'1'
                        // records of a section (counts 0, 1, 2) pass untouched, and only the
                        // fourth and later ones are counted and thinned.
                        if (tempStrings[4] != "1" && exceptBatTmpCount++ >= 3)
                        {
                            exceptStepCount++;
                            if (tempStrings[2] == "0" && exceptStepCount % BaoChiElapseTimeExportRate != 0) // [V2.1.8.6.7]
                            {
                                continue;
                            }
                        }

                        // [V2.1.9.5]
                        if (tempStrings[4] == "1") // 必须在continue之后，只保留片式模拟的一个电压=0且最后一个温度数据
                        {
                            // csvLines always starts with the header, so a last line exists even
                            // for the first record. Field 9 of a written row is the status put
                            // under DTIME, so a status-1 record replaces a directly preceding row
                            // whose status was 0.
                            string lastLineString = csvLines[csvLines.Count - 1];
                            string[] lastLineStrings = lastLineString.Split(',');
                            // The field count of the last line (not its text length) guards index 9.
                            if (lastLineStrings.Length > 9 && lastLineStrings[9]=="0")
                            {
                                csvLines.RemoveAt(csvLines.Count - 1);//remove last one
                            }
                        }

                        // The time marker is raised here, before the type check, so a record later
                        // dropped for having no type label still sets the minimum time for the
                        // records that follow.
                        tempmIntegral = thisStepIntegral;
                        object[] mDataNameValue = new object[3];
                        // When field 2 is a known stop code, field 2 is replaced by element 2 of
                        // that entry's object array.
                        if (dicBatStopStatus.TryGetValue(byte.Parse(tempStrings[2]), out mDataNameValue))
                        {
                            tempStrings[2] = mDataNameValue[2].ToString();
                        }
                        int thisStatus = int.Parse(tempStrings[4]);
                        tempString = mBattCodeForCSVFilePath + ",";
                        // Field 3 is the step type. TypeString is declared outside the row loop
                        // and is not cleared per record, so 恒压充电, 循环结束 and any unlisted type keep
                        // the previous record's label. Only records before the first labelled one
                        // find it empty.
                        switch ((StepTypeEnum)byte.Parse(tempStrings[3]))
                        {
                            case StepTypeEnum.暂停:
                                TypeString = "--";
                                break;
                            case StepTypeEnum.恒流放电:
                            case StepTypeEnum.恒功率放电:
                            case StepTypeEnum.恒阻放电:
                                TypeString = "DC";
                                break;
                            case StepTypeEnum.CC:
                            case StepTypeEnum.恒流充电:
                            case StepTypeEnum.恒功率充电:
                                TypeString = "CC";
                                break;
                            case StepTypeEnum.恒压充电:
                                break;
                            case StepTypeEnum.循环结束:
                                break;
                        }
                        if (TypeString == "")
                            continue;

                        // Values are appended in the header's column order: STATUS gets the label,
                        // CYCLICTIME gets field 1, STEP gets field 0 plus one, CURRENT gets field
                        // 9 and VOLTAGE gets field 6.
                        tempString += TypeString + ",";
                        tempString += tempStrings[1] + ",";
                        tempString += (byte.Parse(tempStrings[0]) + 1).ToString() + ",";
                        tempString += tempStrings[9] + ",";
                        tempString += tempStrings[6] + ",";

                        StepTypeEnum t = (StepTypeEnum)byte.Parse(tempStrings[3]);
                        // A new section or step folds the previous step's final capacity into the
                        // running offset. The same direction adds it on, and a switch between
                        // charge and discharge resets the offset to 0 and records the new
                        // direction. Example: a charge step ends at 1.2 and the next charge step's
                        // record reads 0.3, so CAPACITY shows 1.5; a following discharge record
                        // reading 0.2 shows 0.2.
                        if (lastSectionNo != tempStrings[0] || lastSectionStep != tempStrings[1])
                        {
                            // [V2.1.8.12.1]计算容量核对时按不规则工步记录容量
                            switch (lastSectionType)
                            {
                                case StepTypeEnum.CC:
                                case StepTypeEnum.恒流充电:
                                case StepTypeEnum.恒功率充电:
                                    switch (t)
                                    {
                                        case StepTypeEnum.恒流放电:
                                        case StepTypeEnum.恒功率放电:
                                        case StepTypeEnum.恒阻放电:
                                            // 充电转为放电，清空容量
                                            tempCapacity = 0;
                                            lastSectionType = t;
                                            break;
                                        default:
                                            // A step after charging that is not a discharge, such
                                            // as a rest, adds to the offset but leaves
                                            // lastSectionType on charge, so a later charge step
                                            // keeps counting from that offset.
                                            tempCapacity += tempRecordCapacity;
                                            break;
                                    }                                    
                                    break;
                                case StepTypeEnum.恒流放电:
                                case StepTypeEnum.恒功率放电:
                                case StepTypeEnum.恒阻放电:
                                    switch (t)
                                    {
                                        case StepTypeEnum.CC:
                                        case StepTypeEnum.恒流充电:
                                        case StepTypeEnum.恒功率充电:
                                            // 放电转为充电，清空容量
                                            tempCapacity = 0;
                                            lastSectionType = t;
                                            break;
                                        default:
                                            tempCapacity += tempRecordCapacity;
                                            break;
                                    }
                                    break;
                                // Until the first charge or discharge step, only a charge or
                                // discharge step adds and sets the direction; other types leave
                                // the offset unchanged.
                                default:
                                    switch (t)
                                    {
                                        case StepTypeEnum.CC:
                                        case StepTypeEnum.恒流充电:
                                        case StepTypeEnum.恒功率充电:
                                        case StepTypeEnum.恒流放电:
                                        case StepTypeEnum.恒功率放电:
                                        case StepTypeEnum.恒阻放电:
                                            tempCapacity += tempRecordCapacity;
                                            lastSectionType = t;
                                            break;
                                    }
                                    break;
                            }

                            lastSectionNo = tempStrings[0];
                            lastSectionStep = tempStrings[1];
                        }

                        // tempRecordCapacity keeps this record's field-10 capacity so the next
                        // step change can add it. Text that does not parse makes it 0.
                        float.TryParse(tempStrings[10], out tempRecordCapacity);
                        // Example: offset 1.2 and record 0.34 give '1.5', since the format has one
                        // decimal.
                        tempString += (tempCapacity + tempRecordCapacity).ToString("0.0") + ",";
                        // ENERGY comes from the fourth field from the end. STIME comes from the
                        // second-to-last field, re-rendered as the current culture's default
                        // DateTime text; a date that does not parse throws into the catch.
                        tempString += tempStrings[tempStrings.Length - 4] + ",";
                        tempString += DateTime.Parse(tempStrings[tempStrings.Length - 2]).ToString() + ",";
                        // DTIME holds the status from field 4 and TEMP holds field 11. The field-9
                        // check on the last line above relies on this position.
                        tempString += thisStatus + ",";
                        tempString += tempStrings[11] + ",";
                        // Only records with 18 or more fields carry field 13 into VACUUM.
                        if (tempStrings.Length>17)
                            tempString += tempStrings[13]; // 容器温度
                        else
                            tempString += "-80"; // 默认容器温度
                        csvLines.Add(tempString);
                    }
                    // 每个电池生成单独的CSV文件
                    FileHelp.WriteCSV(mFilePathArry[i], csvLines.ToArray(), FileMode.Create);
                    #endregion
                }
                return mFilePathArry;
            }
            catch (Exception ex)
            {
                // Any exception from parsing, indexing or file access returns null with its
                // message in errInfo. The log entry adds the stack trace and stays out of the
                // realtime list.
                errInfo = ex.Message;
                tempString = "生成CATL-MES上传数据CSV文件错误=>" + ex.Message;
                Log_Record(tempString + "|" + ex.StackTrace, false);
                return null;
            }
        }
        /// <summary>
        /// 启动设备工作
        /// </summary>
        public static bool StartWork(Device mDevice)
        {
            // Each array is stored with its length in front: TrayCode {T1, T2} becomes '2|T1:T2',
            // the layout GetCATL_MESDataFlie splits again. LoginTime is joined with ',' but
            // carries the tray count as its prefix.
            string strTrayCode = mDevice.WorkInfo.TrayCode.Length + "|" + String.Join(":", mDevice.WorkInfo.TrayCode);
            string strBatCode = mDevice.WorkInfo.BatCode.Length + "|" + String.Join(":", mDevice.WorkInfo.BatCode);
            string strBatPara = String.Join<byte>("|", mDevice.WorkInfo.BatPara);
            // Polarity is reset to zeros, one per device channel, before it is stored and sliced
            // below.
            mDevice.WorkInfo.BatPolarity = new byte[mDevice.DeviceType.ChannelCount];
            string strBatPolarity = String.Join<byte>("|", mDevice.WorkInfo.BatPolarity);
            string strLoginTime = mDevice.WorkInfo.TrayCode.Length + "|" + String.Join(",", mDevice.WorkInfo.LoginTime);
            // Text fields go through EscapeSqlText, while batpara and batpolarity are byte lists
            // joined by '|' and contain no quotes. The statement has no WHERE clause, so it sets
            // these columns on every row of workinfo_remote in this device's .wi file.
            string strSql = "update workinfo_remote set " +
                "processname='" + EscapeSqlText(mDevice.WorkInfo.ProcessName) +
                "',flowname='" + EscapeSqlText(mDevice.WorkInfo.FlowInfo.FlowName) +
                "',lotno='" + EscapeSqlText(mDevice.WorkInfo.LotNo) +
                "',traycode='" + EscapeSqlText(strTrayCode) +
                "',batcode='" + EscapeSqlText(strBatCode) +
                "',batpara='" + strBatPara +
                "',batpolarity='" + strBatPolarity +
                // [V2.2.7.16]
                "',logintime='" + EscapeSqlText(strLoginTime) +
                "'";
            SQLiteEngine mSqlite = new SQLiteEngine(Device.WorkInfoDirectory + "\\" + mDevice.RemoteNumberString + ".wi", SystemCls.SqlitePWD);
            mSqlite.ExecuteNoQuery(strSql);

            mDevice.WorkInfo.FlowInfo.ControlType = 2;
            // The flag is 1 where BatPara is 0 or missing and 0 elsewhere. Example: BatPara {0, 1}
            // with three channels gives {1, 0, 1}.
            mDevice.WorkInfo.FlowInfo.Channels = new byte[mDevice.DeviceSpec.mTotalCount];
            for (int channelIndex = 0; channelIndex < mDevice.WorkInfo.FlowInfo.Channels.Length; channelIndex++)
            {
                if (mDevice.WorkInfo.BatPara.Length > channelIndex)
                {
                    if (mDevice.WorkInfo.BatPara[channelIndex] == 0)
                    {
                        mDevice.WorkInfo.FlowInfo.Channels[channelIndex] = 1;
                    }
                    else
                    {
                        mDevice.WorkInfo.FlowInfo.Channels[channelIndex] = 0;
                    }
                }
                else
                {
                    mDevice.WorkInfo.FlowInfo.Channels[channelIndex] = 1;
                }
            }
            // Each channel takes BatCount entries starting at i * BatPerCH from the device-wide
            // code, para and polarity arrays. Example: BatPerCH 2 makes channel 1 copy entries 2
            // and 3. ConstrainedCopy throws and copies nothing when a source is too short, and
            // StartWork has no catch, so the arrays must cover every channel's slice.
            for (int i = 0; i < mDevice.WorkInfo.FlowInfo.Channels.Length; i++)
            {
                mDevice.Channels[i].InitAfterWorkCompleted();
                int batCountNum = mDevice.Channels[i].BatCount;
                string[] batCode = new string[batCountNum];
                byte[] batPara = new byte[batCountNum];
                byte[] batPolarity = new byte[batCountNum];
                Array.ConstrainedCopy(mDevice.WorkInfo.BatCode, i * mDevice.DeviceType.BatPerCH, batCode, 0, batCountNum);
                Array.ConstrainedCopy(mDevice.WorkInfo.BatPara, i * mDevice.DeviceType.BatPerCH, batPara, 0, batCountNum);
                Array.ConstrainedCopy(mDevice.WorkInfo.BatPolarity, i * mDevice.DeviceType.BatPerCH, batPolarity, 0, batCountNum);
                // The device-wide FlowInfo, with the ControlType and channel flags set above, is
                // assigned to each channel.
                mDevice.Channels[i].WorkInfo.FlowInfo = mDevice.WorkInfo.FlowInfo;
                mDevice.Channels[i].WorkInfo.ProcessName = mDevice.WorkInfo.ProcessName;
                mDevice.Channels[i].WorkInfo.FlowName = mDevice.WorkInfo.FlowName;
                mDevice.Channels[i].WorkInfo.LotNo = mDevice.WorkInfo.LotNo;
                // HaveException gets one slot more than the channel's battery count.
                mDevice.Channels[i].WorkInfo.HaveException = new byte[batCountNum + 1];
                mDevice.Channels[i].WorkInfo.BatPara = batPara;
                mDevice.Channels[i].WorkInfo.BatPolarity = batPolarity;
                mDevice.Channels[i].WorkInfo.BatCode = batCode;
                mDevice.Channels[i].WorkInfo.TrayCode = mDevice.WorkInfo.TrayCode;
                mDevice.Channels[i].WorkInfo.StartTime = mDevice.WorkInfo.StartTime;
                mDevice.Channels[i].WorkInfo.ChartDataPath = mDevice.WorkInfo.ChartDataPath;
                mDevice.Channels[i].WorkInfo.FlowInfoPath = mDevice.WorkInfo.FlowInfoPath;
                mDevice.Channels[i].WorkInfo.WorkUid = mDevice.WorkInfo.WorkUid;
                mDevice.Channels[i].WorkInfo.ProcessCode = mDevice.WorkInfo.ProcessCode;
                // [V2.2.9.12]
                mDevice.Channels[i].WorkInfo.Working = true;
            }
            // The device's own StartWork runs only after every channel is prepared, and its result
            // is returned.
            return mDevice.StartWork();
        }

        /// <summary>
        /// SQL文本转义单引号
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            // Doubling single quotes keeps text inside a quoted SQL literal: it's becomes it''s.
            // Null passes through, and the string concatenation then adds it as empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 锁定设备
        /// </summary>
        /// <param name="RemoteNumber"></param>
        /// <param name="lockflag"></param>
        /// <param name="lockres"></param>
        public void LockDevice(string RemoteNumber, int lockflag, string lockres)
        {
            // The device is matched by ResourceId, and an unknown id returns without logging. Only
            // statusCode "0" counts as a completed lock. Any exception, including a reply without
            // statusCode, is logged as an error.
            Device tempDevice = SystemCls.AllDevice.FirstOrDefault(o => o.ResourceId == RemoteNumber);
            if (tempDevice == null)
            {
                return;
            }
            string Message;
            try
            {
                int row, column, layer;
                // ListNumber must have the form "row-column-layer". Parts that are not
                // numbers become 0, and fewer than three parts throws.
                string[] listNumberSplit = tempDevice.ListNumber.Split('-');
                int.TryParse(listNumberSplit[0], out row);
                int.TryParse(listNumberSplit[1], out column);
                int.TryParse(listNumberSplit[2], out layer);
                string TrayNo = tempDevice.WorkInfo.TrayCode[0];
                Message = "[WCS]:向WCS发送出入库锁定[" + tempDevice.ListNumber + "]请求";
                Log_Record(Message, true);
                string LockReturnMessage;
                SetLocationLock(row, column, layer, lockflag, lockres, out LockReturnMessage);
                // Line breaks are removed before the reply is parsed as a JSON object.
                JObject jsonObject = JsonConvert.DeserializeObject<JObject>(LockReturnMessage.Replace("\r\n", ""));
                if (jsonObject == null)
                {
                    Message = "[WCS]:出入库锁定[" + tempDevice.ListNumber + "]失败:WCS无返回信息";
                    Log_Record(Message, true);
                }
                else
                {
                    if (jsonObject["statusCode"].ToString() != "0")
                    {
                        Message = "[WCS]:出入库锁定[" + tempDevice.ListNumber + "]失败:" + jsonObject["statusMessage"].ToString();
                        Log_Record(Message, true);
                        return;
                    }
                    Message = "[WCS]:出入库锁定[" + tempDevice.ListNumber + "]完成";
                    // A lockflag outside 0 to 3 still logs completion, with no suffix.
                    switch (lockflag)
                    {
                        case 0:
                            Message += "=>解除锁定";
                            break;
                        case 1:
                            Message += "=>入库锁定";
                            break;
                        case 2:
                            Message += "=>出库锁定";
                            break;
                        case 3:
                            Message += "=>出入库锁定";
                            break;
                    }
                    Log_Record(Message, true);
                }
            }
            catch (Exception ex)
            {
                Message = "[WCS]:出入库锁定[" + tempDevice.ListNumber + "]出错:" + ex.Message;
                Log_Record(Message,
                    false);
            }
        }

        /// <summary>
        /// 通知取盘事件
        /// </summary>
        /// <param name="remotestr"></param>
        public bool TrayoutEvent(string remotestr)
        {
            // Unlike LockDevice, the device is matched by RemoteNumberString. The first tray code
            // is sent as the tray to take out, and SendTrayOutFlag is set only on success. Any
            // exception, such as an empty TrayCode or a ListNumber with fewer than three parts,
            // returns false.
            Device tempDevice = SystemCls.AllDevice.FirstOrDefault(o => o.RemoteNumberString == remotestr);
            if (tempDevice == null)
            {
                return false;
            }
            string Message;
            try
            {
                int row, column, layer;
                string[] listNumberSplit = tempDevice.ListNumber.Split('-');
                int.TryParse(listNumberSplit[0], out row);
                int.TryParse(listNumberSplit[1], out column);
                int.TryParse(listNumberSplit[2], out layer);
                string TrayNo = tempDevice.WorkInfo.TrayCode[0];
                Message = "[WCS]:向WCS发送库位[" + tempDevice.ListNumber + "]通知取盘[" + TrayNo + "]请求";

                Log_Record(Message, true);
                ResultMsg<string> result = NoticeTakeOut(row, column, layer, 0, TrayNo);
                if (result.IsSuccess)
                    tempDevice.WorkInfo.SendTrayOutFlag = true;
                return result.IsSuccess;
            }
            catch (Exception ex)
            {
                Message = "[WCS]:通知取盘[" + tempDevice.ListNumber + "]出错:" + ex.Message;
                Log_Record(Message, false);
                return false;
            }
        }
        /// <summary>
        /// 问询WCS盘码电池码信息
        /// </summary>
        /// <param name="remotestr"></param>
        public bool AskTrayInfoEvent(string remotestr)
        {
            // Returns false for an unknown device or a missing WorkInfo. ListNumber is split
            // outside any try, so a value with fewer than three parts throws to the caller.
            Device tempDevice = SystemCls.AllDevice.FirstOrDefault(o => o.RemoteNumberString == remotestr);
            if (tempDevice == null) { return false; }
            if (tempDevice.WorkInfo == null) { return false; }
            string Message = string.Empty;
            string[] tempListNumber = tempDevice.ListNumber.Split('-');
            int row;
            int.TryParse(tempListNumber[0], out row);
            int column;
            int.TryParse(tempListNumber[1], out column);
            int layer;
            int.TryParse(tempListNumber[2], out layer);
            WCSTrayInfo tempWCSTrayInfo = new WCSTrayInfo();
            var result = WCSCommunication.mCommWithWCS.GetWCSTrayInfo(row, column, layer, out tempWCSTrayInfo);
            // Success is decided by the returned tray info carrying a tray array. Lot, tray codes,
            // battery codes and paras, flow name (from mProcessName) and login times then replace
            // the device's WorkInfo values.
            if (tempWCSTrayInfo != null && tempWCSTrayInfo.mTrayIDArr != null)
            {
                tempDevice.WorkInfo.LotNo = tempWCSTrayInfo.mLotNoString;
                tempDevice.WorkInfo.TrayCode = tempWCSTrayInfo.mTrayIDArr;
                tempDevice.WorkInfo.BatCode = tempWCSTrayInfo.mBatCode;
                tempDevice.WorkInfo.BatPara = tempWCSTrayInfo.mBatPara;                
                tempDevice.WorkInfo.FlowName = tempWCSTrayInfo.mProcessName;
                tempDevice.WorkInfo.LoginTime = tempWCSTrayInfo.mLoginTimeArr;
                return true;
            }
            else
            return false;
        }
        /// <summary>
        /// 上传数据
        /// </summary>
        /// <param name="mData"></param>
        public bool UploadData(LA_05_00_PublicPara.ResultDataCls mData)
        {
            return true;
        }

        #endregion
        /// <summary>
        /// Uses the same lookup and reply handling as LockDevice, but asks WCS for a calibration
        /// tool of mAdjustToolType. It returns true only when statusCode is "0"; a null JSON
        /// object, another code or any exception gives false.
        /// </summary>
        private bool RequestAdjust(string RemoteNumber)
        {
            Device tempDevice = SystemCls.AllDevice.FirstOrDefault(o => o.ResourceId == RemoteNumber);
            if (tempDevice == null)
            {
                return false;
            }
            string Message;
            try
            {
                int row, column, layer;
                string[] listNumberSplit = tempDevice.ListNumber.Split('-');
                int.TryParse(listNumberSplit[0], out row);
                int.TryParse(listNumberSplit[1], out column);
                int.TryParse(listNumberSplit[2], out layer);
                Message = "[WCS]:向WCS发送库位[" + tempDevice.ListNumber + "]预约校准工装请求";
                Log_Record(Message, true);
                string ReturnMessage = string.Empty;
                ApplyToolsByLocation(row, column, layer, mAdjustToolType, out ReturnMessage);
                JObject jsonObject = JsonConvert.DeserializeObject<JObject>(ReturnMessage.Replace("\r\n", ""));
                if (jsonObject == null)
                {
                    Message = "[WCS]:库位[" + tempDevice.ListNumber + "]预约校准工装失败:WCS无返回信息";
                    Log_Record(Message, true);
                    return false;
                }
                if (jsonObject["statusCode"].ToString() != "0")
                {
                    Message = "[WCS]:库位[" + tempDevice.ListNumber + "]预约校准工装失败:" + jsonObject["statusMessage"].ToString();
                    Log_Record(Message, true);
                    return false;
                }
                Message = "[WCS]库位[" + tempDevice.ListNumber + "]预约校准工装";
                Log_Record(Message, true);
                return true;
            }
            catch (Exception ex)
            {
                Message = "[WCS]:库位[" + tempDevice.ListNumber + "]预约校准工装出错:" + ex.Message;
                Log_Record(Message, false);
                return false;
            }
        }

        /// <summary>
        /// 等待自动校准时请求校准工装
        /// </summary>
        /// <param name="device"></param>
        private void ParaCls_ReQuestAdjustEvent(Device device)
        {
            // Only a device waiting for automatic calibration sends the request. AutoAdjustState
            // becomes "1" after a successful request and is left as it was otherwise.
            if (device.DeviceStates.DeviceState == DeviceStateEnum.等待自动校准)
            {
                if (RequestAdjust(device.ResourceId))
                {
                    device.AutoAdjustState = "1";
                }
            }
        }
        /// <summary>
        /// Appends Message with a timestamp to log\remote\yyyyMMdd.log under the start-up folder,
        /// creating the folders as needed.
        /// </summary>
        private void Log_Record(string Message, bool showRealtime)
        {
            // Busy-wait flag shared by both log methods, so that only one writes at a time. The
            // check and the set are one atomic step.
            while (System.Threading.Interlocked.CompareExchange(ref mLogrecording, 1, 0) != 0)
            {
                // Waiters poll every 100 ms. The flag is not re-entrant, so neither log method may
                // be called from inside the other's locked section.
                System.Threading.Thread.Sleep(100);
            }
            try
            {
                if (showRealtime)
                {
                    // Only showRealtime messages go to the realtime list. Every message goes to
                    // the daily remote log.
                    RealtimeInfoList.Add(Message + ";" + DateTime.Now.ToString());
                }
                string mPath = Application.StartupPath + "\\log\\";
                FileHelp.DirectoryExist(mPath, true);
                mPath += "remote\\";
                FileHelp.DirectoryExist(mPath, true);

                using (StreamWriter sw = new StreamWriter(mPath + DateTime.Now.Date.ToString("yyyyMMdd") + ".log", true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + " " + Message);
                }
            }
            finally
            {
                // The finally releases the flag even when writing throws, so later log calls are
                // not blocked; the exception itself still reaches the caller.
                mLogrecording = 0;
            }
        }

        /// <summary>
        /// 记录化成分容日志
        /// </summary>
        /// <param name="Log"></param>
        /// <param name="columnStr">列名</param>
        /// <param name="subFolder"></param>
        private void Log_RecordByDay(string Log, string columnStr, string subFolder = "")
        {
            // Takes the same mLogrecording flag as Log_Record, so the two methods never write at
            // once.
            while (System.Threading.Interlocked.CompareExchange(ref mLogrecording, 1, 0) != 0)
            {
                System.Threading.Thread.Sleep(100);
            }
            try
            {
                // An empty subFolder puts the file directly in the log folder under the start-up
                // folder.
                string sEXEPath = Path.Combine(Application.StartupPath, "log", subFolder);
                if (!Directory.Exists(sEXEPath))
                {
                    Directory.CreateDirectory(sEXEPath); //创建日志目录
                }
                sEXEPath = Path.Combine(sEXEPath, DateTime.Now.ToString("yyyyMMdd") + ".log");

                // Each line is the time with milliseconds, a tab, a comma and then the text, for
                // example '08:15:30.125\t,text'.
                string logLine = DateTime.Now.ToString("HH:mm:ss.fff") + "\t," + Log;
                // The header of '时间' and columnStr is added only when the day's file does not
                // exist yet, so it appears once per file.
                if (!File.Exists(sEXEPath))
                {
                    logLine = "时间\t," + columnStr + Environment.NewLine +
                           logLine;
                }

                // FileMode.Append creates a missing file and otherwise writes at its end.
                FileStream fs = new FileStream(sEXEPath, FileMode.Append);
                StreamWriter sw = new StreamWriter(fs);
                sw.WriteLine(logLine);
                sw.Close();
                fs.Close();
            }
            finally
            {
                mLogrecording = 0;
            }
        }
    }
}
