/*
 * Saves each start's channel ban record as one ChannelBan row, and rebuilds the latest record for
 * a location from its stored JSON.
 */
using System;
using System.Data;
using System.Linq;
using LA_05_00_PublicPara;
using LogFactory.Model;
using Newtonsoft.Json.Linq;

namespace LogFactory.DAO
{
    /// <summary>
    /// 通道锁定(禁屏)记录：每次启动一条，各类锁定以JSON存放
    /// </summary>
    public class ChannelBanDAO
    {
        public void Add(Record_ChannelBan record, string workUid, string trayCode)
        {
            // Each ban kind becomes {Message, Channels}, the form SelectLastByResourceNumber
            // parses back.
            JArray datas = new JArray(record.BanDatas.Select(o => new JObject { ["Message"] = o.Message, ["Channels"] = new JArray(o.ChannelList) }));
            // TotalMask is whatever the record's last RefreshTotal produced, so the caller must
            // refresh before saving. Channels holds the sorted union as text, e.g. "1,3,5".
            LogDb.Execute("insert into ChannelBan (ResourceNumber, WorkUid, TrayCode, LogTime, TotalMask, Channels, BanDatas) values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                record.ResourceNumber, workUid, trayCode, DateTime.Now, record.GetTotalMask(), string.Join(",", record.GetTotalChannels()), datas.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>
        /// 库位最近一条锁定记录，没有时返回null
        /// </summary>
        public Record_ChannelBan SelectLastByResourceNumber(string resourceNumber)
        {
            // The autoincrement Id follows insertion order, so the highest Id is the latest
            // record.
            DataTable dt = LogDb.Query("select BanDatas from ChannelBan where ResourceNumber=@p0 order by Id desc limit 1", resourceNumber);
            if (dt.Rows.Count == 0) return null;
            Record_ChannelBan record = new Record_ChannelBan { ResourceNumber = resourceNumber };
            foreach (JToken item in JArray.Parse(dt.Rows[0][0].ToString()))
            {
                ChannelBanData data = new ChannelBanData { Message = (string)item["Message"] };
                foreach (JToken ch in item["Channels"]) data.AddCh((int)ch);
                record.AddChannelBanData(data);
            }
            // Only BanDatas is read back, so the mask is recomputed from the parsed channels.
            record.RefreshTotal();
            return record;
        }
    }
}
