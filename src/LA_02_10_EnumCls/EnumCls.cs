/*
 * Turns enum values into display text through their Description attributes, splitting Flags values
 * into bits, and builds lookup tables for fault, battery-exception and stop codes in Chinese and
 * English. The battery table is filled once for all 256 byte values by calling GetEnumDescription,
 * so lookups by byte never miss. Device faults use a fixed English dictionary with a hex fallback,
 * while the Chinese side uses the descriptions of defined values. A static event lets code that
 * changes location state tell subscribers to refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace LA_02_10_EnumCls
{
    /// <summary>
    /// 枚举描述与故障/截止码文字
    /// </summary>
    public static class EnumCls
    {
        #region 描述
        /// <summary>
        /// 取枚举值的[Description];同值多名取第一个带描述的名称;按位组合的值取各位描述以"|"连接
        /// </summary>
        public static string GetEnumDescription<T>(T value)
        {
            Type type = typeof(T);
            // Widening to long works for any underlying enum type, so byte-based and int-based
            // enums share one comparison path.
            long v = Convert.ToInt64(value);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Several names can share a value (NORMAL and 无故障 are both 0). Fields with another
                // value or without a description are skipped, so the first described match in
                // reflection order wins.
                if (Convert.ToInt64(f.GetValue(null)) != v) continue;
                DescriptionAttribute d = f.GetCustomAttribute<DescriptionAttribute>();
                if (d != null) return d.Description;
            }
            // Only reached when no field matches exactly; zero is excluded because it has no bits
            // to split.
            if (v != 0 && type.IsDefined(typeof(FlagsAttribute), false))
            {
                List<string> parts = new List<string>();
                foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    long bit = Convert.ToInt64(f.GetValue(null));
                    // A field counts only if all of its bits are set: BatExceptionEnum 0x05 picks
                    // OverVoltage (0x01) and OverCurrent (0x04), giving 电压超上限|电流超限. Zero-valued
                    // fields are ignored because every value would contain them.
                    if (bit != 0 && (v & bit) == bit)
                    {
                        DescriptionAttribute d = f.GetCustomAttribute<DescriptionAttribute>();
                        parts.Add(d != null ? d.Description : f.Name);
                    }
                }
                if (parts.Count > 0) return string.Join("|", parts);
            }
            // Fallback for values with no described match and no flag breakdown, such as an
            // undefined number, which prints as its digits.
            return value.ToString();
        }

        /// <summary>
        /// 工步类型中文名
        /// </summary>
        public static string StepTypeChinese(StepTypeEnum type)
        {
            return GetEnumDescription(type);
        }
        #endregion

        #region 库位状态变化
        /// <summary>
        /// 库位(子)状态变化事件
        /// </summary>
        public static event Action LocationStateChanged;

        /// <summary>
        /// 库位(子)状态改变后调用,通知订阅者刷新
        /// </summary>
        public static void EnumChangedLocationState()
        {
            // With no subscribers the event is null and the call does nothing.
            LocationStateChanged?.Invoke();
        }
        #endregion

        #region 设备故障
        /// <summary>
        /// Keyed by value, so an alias such as 无故障 finds the NORMAL entry; codes not listed here
        /// fall through to the hex text.
        /// </summary>
        private static readonly Dictionary<DeviceExceptionEnum, string> DeviceExceptionEnglishDic = new Dictionary<DeviceExceptionEnum, string>
        {
            { DeviceExceptionEnum.NORMAL, "Normal" },
            { DeviceExceptionEnum.safe_miss_System, "Fire control system alarm" },
            { DeviceExceptionEnum.烟感报警, "Smoke sensor alarm" },
            { DeviceExceptionEnum.温感报警, "Temperature sensor alarm" },
            { DeviceExceptionEnum.气压异常, "Air pressure abnormal" },
        };

        public static string DeviceExceptionEnglish(DeviceExceptionEnum code)
        {
            string s;
            // An unlisted code such as 9 gives Unknown fault(0x09); X2 sets only a minimum of two
            // hex digits, so larger codes show more.
            return DeviceExceptionEnglishDic.TryGetValue(code, out s) ? s : string.Format("Unknown fault(0x{0:X2})", (int)code);
        }

        public static string DeviceExceptionChinese(DeviceExceptionEnum code)
        {
            // IsDefined guards the description lookup; undefined codes get the same hex form as on
            // the English side.
            return Enum.IsDefined(typeof(DeviceExceptionEnum), code) ? GetEnumDescription(code) : string.Format("未知故障(0x{0:X2})", (int)code);
        }
        #endregion

        #region 电池异常
        /// <summary>
        /// 电池异常字节(0~255) => {值, 中文, 英文}
        /// </summary>
        public static Dictionary<int, object[]> BatExceptionEnumDic = Enumerable.Range(0, 256).ToDictionary(i => i, i => new object[]
        {
            i, GetEnumDescription((BatExceptionEnum)i),
            i == 0 ? "None" : string.Join("|", Enum.GetValues(typeof(BatExceptionEnum)).Cast<BatExceptionEnum>().Where(b => b != 0 && ((i & (int)b) == (int)b)))
        });

        public static string BatExceptionEnglish(BatExceptionEnum code)
        {
            // The byte cast always lands in 0..255 and the table holds every such key. Slot 2 is
            // the English text, so 0x05 gives OverVoltage|OverCurrent and 0 gives None.
            return BatExceptionEnumDic[(byte)code][2].ToString();
        }

        public static string BatExceptionChinese(BatExceptionEnum code)
        {
            // Slot 1 holds the Chinese text that GetEnumDescription produced when the table was
            // built, so combined bits come back joined with |.
            return BatExceptionEnumDic[(byte)code][1].ToString();
        }
        #endregion

        #region 工步截止码
        /// <summary>
        /// 曲线数据第3字段的截止码 => {结束码文字, 中文, 英文, 是否NG("1"/"0")}
        /// </summary>
        public static Dictionary<int, object[]> BatStopCodeEnumDic = new object[][]
        {
            new object[] { 1, "时间截止", "Time end", false },
            new object[] { 2, "电压截止", "Voltage end", false },
            new object[] { 3, "电流截止", "Current end", false },
            new object[] { 5, "容量截止", "Capacity end", false },
            new object[] { 6, "能量截止", "Energy end", false },
            new object[] { 160, "T1电压低于下限", "T1 voltage below lower limit", true },
            new object[] { 161, "T1电压高于上限", "T1 voltage above upper limit", true },
            new object[] { 162, "T2电压低于下限", "T2 voltage below lower limit", true },
            new object[] { 163, "T2电压高于上限", "T2 voltage above upper limit", true },
            new object[] { 164, "T3电压低于下限", "T3 voltage below lower limit", true },
            new object[] { 165, "T3电压高于上限", "T3 voltage above upper limit", true },
            new object[] { 181, "T1电压超限", "T1 voltage out of limit", true },
            new object[] { 182, "T2电压超限", "T2 voltage out of limit", true },
            new object[] { 183, "T3电压超限", "T3 voltage out of limit", true },
            new object[] { 200, "过压保护", "Over voltage protect", true },
            new object[] { 201, "欠压保护", "Under voltage protect", true },
            new object[] { 202, "过流保护", "Over current protect", true },
            new object[] { 203, "过温保护", "Over temperature protect", true },
        }.ToDictionary(o => (int)o[0], o => new object[] { o[1], o[1], o[2], (bool)o[3] ? "1" : "0" });
        #endregion
    }
}
