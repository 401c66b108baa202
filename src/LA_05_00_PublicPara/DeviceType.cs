/*
 * Describes a location type and the tray layout that maps battery positions to channels.
 * SystemCls.Init fills both from one row of the type table. TraySpec's constructor parses the "|"
 * strings into arrays of exactly totalCount entries, with defaults for missing entries.
 */
using System;
using System.Linq;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位类型：通道、电池、托盘、温度点和板数
    /// </summary>
    public class DeviceType
    {
        public string Name;
        public int ChannelCount, BatPerCH = 1, TotalBatCount, TrayCount = 1, BoardTemperatureCount, EnvironmentTemperatureCount, BoardCount, ControlType;
        public bool HaveChannelData;
        /// <summary>IO定义，"IO点数|…}…"，首段为IO显示点数</summary>
        public string IO = "32";
    }

    /// <summary>
    /// 托盘规格：电池位数、电池位到设备通道的映射(从1开始)和启用的电池位
    /// </summary>
    public class TraySpec
    {
        public string mName;
        public int mTotalCount, mPowerChannelCount;
        public int[] mSetCellMappingIndex, mCellEnable;

        public TraySpec() { }

        /// <param name="cellMapping">"|"分隔的映射，空为一一对应</param>
        /// <param name="cellEnable">"|"分隔的启用标志(1启用)，空为全部启用</param>
        public TraySpec(string name, int totalCount, int powerChannelCount, string cellMapping, string cellEnable)
        {
            mName = name;
            mTotalCount = totalCount;
            // A zero or negative power channel count falls back to the cell count.
            mPowerChannelCount = powerChannelCount > 0 ? powerChannelCount : totalCount;
            mSetCellMappingIndex = Parse(cellMapping, totalCount, i => i + 1);
            mCellEnable = Parse(cellEnable, totalCount, i => 1);
        }

        private static int[] Parse(string text, int count, Func<int, int> defaultValue)
        {
            string[] parts = (text ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
            // Example: count 4 and mapping "3|x" give 3, 2, 3, 4, because the unparsable entry and
            // the absent entries take their default i + 1. Empty entries are dropped, so "1||5"
            // puts 5 in the second position.
            return Enumerable.Range(0, count).Select(i => i < parts.Length && int.TryParse(parts[i], out int v) ? v : defaultValue(i)).ToArray();
        }
    }
}
