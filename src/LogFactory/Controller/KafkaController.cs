/*
 * Publishes location and device events as JSON messages to the Kafka topics named in
 * SystemCls.CommonProducer. Each Send method builds a JObject, usually starting from the device
 * fields in DeviceMsg, and hands it to Produce. Produce lazily creates one shared producer,
 * recreates it when the bootstrap servers setting changes, and sends without waiting. Dates are
 * written in millisecond format and enums as their names through the shared serializer settings.
 * Build and delivery failures go to the Kafka log folder instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Confluent.Kafka;
using LA_02_10_EnumCls;
using LA_05_00_PublicPara;
using LogFactory.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace LogFactory.Controller
{
    /// <summary>
    /// 设备参数变化(参数名,当前值,下限,上限)
    /// </summary>
    public class ParamKV
    {
        /// <summary>
        /// Field names are serialized as they stand, so these become the JSON keys of each entry
        /// sent by SendVisionChange.
        /// </summary>
        public object paramKey;
        public object balance;
        public object lower;
        public object upper;
    }

    /// <summary>
    /// 库位状态、锁定通道、产量、PPM、参数及维护订单以JSON发往Kafka(地址与主题见SystemCls.CommonProducer)
    /// </summary>
    public static class KafkaController
    {
        /// <summary>
        /// Guards mProducer and mServers so only one thread at a time creates or replaces the
        /// producer.
        /// </summary>
        private static readonly object mLock = new object();
        /// <summary>
        /// Applied both when converting objects to tokens and when writing the final message text.
        /// </summary>
        private static readonly JsonSerializerSettings mSettings = new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss.fff", Converters = { new StringEnumConverter() } };
        private static readonly JsonSerializer mJson = JsonSerializer.Create(mSettings);
        private static IProducer<Null, string> mProducer;
        private static string mServers;

        /// <summary>
        /// 状态代码：1=EAP禁用;3=EAP异常;5=PT空闲;6=PT维修;8=PT异常;36=PT待机;38=PT测试;43=PT暂停
        /// </summary>
        private static readonly Dictionary<int, string> mStateNames = new Dictionary<int, string>
        {
            { 1, "EAP禁用" }, { 3, "EAP异常" }, { 5, "PT空闲" }, { 6, "PT维修" }, { 8, "PT异常" }, { 36, "PT待机" }, { 38, "PT测试" }, { 43, "PT暂停" }
        };

        #region 发送
        /// <summary>
        /// 库位状态；startup为开机时的发送
        /// </summary>
        public static void SendLocationStateChange(Device device, bool startup)
        {
            int code = StateCode(device);
            JObject msg = DeviceMsg(device);
            msg["stateCode"] = code;
            // Every code StateCode can return is a key in mStateNames, so this lookup does not
            // miss.
            msg["stateName"] = mStateNames[code];
            msg["locationState"] = device.LocationState.ToString();
            // Null when the device has no DeviceStates.
            msg["deviceState"] = device.DeviceStates?.DeviceState.ToString();
            msg["trayCode"] = DeviceInfoController.TrayCodes(device.WorkInfo);
            msg["startup"] = startup;
            Produce(SystemCls.CommonProducer.Topic_REASON_S, msg);
        }

        /// <summary>
        /// 通道锁定状态，channel从1开始
        /// </summary>
        public static void SendChannelLockChange(Device device, int channel, bool locked)
        {
            JObject msg = DeviceMsg(device);
            msg["channel"] = channel;
            msg["locked"] = locked;
            Produce(SystemCls.CommonProducer.Topic_LOCK, msg);
        }

        /// <summary>
        /// 产量(TrayInOutDAO.GetCountByTime的结果)：10=入料托盘,11=出料托盘,16=OK产出,18=NG产出
        /// </summary>
        public static void SendOutPut(string resourceNumber, int[] counts)
        {
            // counts must hold at least six entries in GetCountByTime order. E.g. {3,2,60,40,38,2}
            // yields items (10,3), (11,2), (16,38) and (18,2), with inputCells 60 and outputCells
            // 40.
            JObject msg = new JObject
            {
                ["resourceNumber"] = resourceNumber,
                ["time"] = DateTime.Now,
                ["items"] = new JArray(new[] { 10, 11, 16, 18 }.Zip(new[] { counts[0], counts[1], counts[4], counts[5] }, (c, n) => new JObject { ["reasonCode"] = c, ["count"] = n })),
                ["inputCells"] = counts[2],
                ["outputCells"] = counts[3]
            };
            Produce(SystemCls.CommonProducer.Topic_OUTPUT, msg);
        }

        public static void SendPPM(Device device, int ppm)
        {
            JObject msg = DeviceMsg(device);
            msg["ppm"] = ppm;
            Produce(SystemCls.CommonProducer.Topic_PPM, msg);
        }

        /// <summary>
        /// 参数快照
        /// </summary>
        public static void SendParam(string resourceId, object values, DateTime time, string remark)
        {
            // A null values argument is sent explicitly as JSON null.
            JObject msg = new JObject
            {
                ["resourceId"] = resourceId,
                ["time"] = time,
                ["remark"] = remark,
                ["params"] = values == null ? JValue.CreateNull() : JToken.FromObject(values, mJson)
            };
            Produce(SystemCls.CommonProducer.Topic_PARAM, msg);
        }

        /// <summary>
        /// 设备参数变化
        /// </summary>
        public static void SendVisionChange(Device device, List<ParamKV> list)
        {
            JObject msg = DeviceMsg(device);
            msg["params"] = JToken.FromObject(list, mJson);
            Produce(SystemCls.CommonProducer.Topic_VISION, msg);
        }

        public static void SendMaintainChange(Record_DeviceMaintain record)
        {
            // Every public field of the record becomes a message key, with maintainType written as
            // its name; time is added as the moment of sending.
            JObject msg = JObject.FromObject(record, mJson);
            msg["time"] = DateTime.Now;
            Produce(SystemCls.CommonProducer.Topic_MAINTAIN, msg);
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// Checks run in priority order and the first match wins: maintenance, pre-lock, offline or
        /// unknown device, pause, warning, running, idle, and otherwise standby 36. E.g. a location
        /// in 维修中 with an offline device gives 6. An Idle location whose device reports Device_Run
        /// gives 38, because the running check comes before the idle one.
        /// </summary>
        private static int StateCode(Device device)
        {
            LocationStateEnum ls = device.LocationState;
            DeviceStateEnum? ds = device.DeviceStates?.DeviceState;
            if (ls == LocationStateEnum.维修中) return 6;
            if (ls == LocationStateEnum.预锁定) return 1;
            // A device with no DeviceStates is treated the same as 离线.
            if (ds == null || ds == DeviceStateEnum.离线) return 3;
            if (ls == LocationStateEnum.Pause || ls == LocationStateEnum.暂停) return 43;
            if (ls == LocationStateEnum.Warn) return 8;
            if (ls == LocationStateEnum.Device_Run || ls == LocationStateEnum.System_Run || ls == LocationStateEnum.Device_Channel ||
                ds == DeviceStateEnum.Device_Run || ds == DeviceStateEnum.ChannelCh_Run || ds == DeviceStateEnum.程序正在运行中 ||
                ds == DeviceStateEnum.Device_Charge || ds == DeviceStateEnum.Device_Discharge || ds == DeviceStateEnum.Device_Rest) return 38;
            if (ls == LocationStateEnum.Idle || ds == DeviceStateEnum.空闲 || ds == DeviceStateEnum.Device_Idle) return 5;
            return 36;
        }

        private static JObject DeviceMsg(Device device)
        {
            // Common header for device messages; time is the moment the message is built.
            return new JObject { ["resourceId"] = device.ResourceId, ["resourceNumber"] = device.RemoteNumberString, ["listNumber"] = device.ListNumber, ["time"] = DateTime.Now };
        }

        /// <summary>
        /// 异步发往主题；Kafka地址变化时重建生产者；失败记入Log\Kafka
        /// </summary>
        private static void Produce(string topic, JObject msg)
        {
            try
            {
                IProducer<Null, string> producer;
                lock (mLock)
                {
                    string servers = SystemCls.CommonProducer.BootstrapServers;
                    // A changed server list disposes the old producer and builds a new one, so
                    // edits to the setting take effect on the next send.
                    if (mProducer == null || mServers != servers)
                    {
                        // On Unix the native Kafka library is loaded by file name once, before the
                        // first producer is built.
                        if (mProducer == null && Environment.OSVersion.Platform == PlatformID.Unix && !Library.IsLoaded) Library.Load("librdkafka.so.1");
                        mProducer?.Dispose();
                        mProducer = new ProducerBuilder<Null, string>(new ProducerConfig { BootstrapServers = servers, EnableIdempotence = false })
                            .SetLogHandler((p, m) => LogHelper.LogInfoFolder(m.Facility + " " + m.Message, "Kafka"))
                            .SetErrorHandler((p, e) => LogHelper.LogInfoFolder(e.Reason, "Kafka"))
                            .Build();
                        mServers = servers;
                    }
                    // Copied under the lock so the send itself runs outside it.
                    producer = mProducer;
                }
                // Produce queues the message and returns at once. The callback runs later on
                // delivery and only logs errors, so callers are not told of delivery failures.
                producer.Produce(topic, new Message<Null, string> { Value = JsonConvert.SerializeObject(msg, mSettings) }, r =>
                {
                    if (r.Error.IsError) LogHelper.LogInfoFolder("[" + topic + "]发送失败:" + r.Error.Reason, "Kafka");
                });
            }
            catch (Exception ex)
            {
                // Exceptions from building the producer or queuing the message are logged rather
                // than rethrown.
                LogHelper.LogInfoFolder("[" + topic + "]发送失败:" + ex.Message, "Kafka");
            }
        }
        #endregion
    }
}
