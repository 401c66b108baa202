/*
 * Plain field classes for the version JSON. The defaults are empty strings, an empty PLC object
 * and an empty list, so a reply that lacks a key leaves no nulls there.
 */
using System.Collections.Generic;

namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 中位机版本(B2回复的JSON)
    /// </summary>
    public class Master_VersionCls
    {
        public string version = "", time = "";
        public PLC_VersionCls PLC = new PLC_VersionCls();
        public List<Slave_VersionCls> Slave_Version = new List<Slave_VersionCls>();
    }

    /// <summary>
    /// PLC版本
    /// </summary>
    public class PLC_VersionCls
    {
        public string version = "";
    }

    /// <summary>
    /// 下位机版本
    /// </summary>
    public class Slave_VersionCls
    {
        public string index = "", type_v = "", version = "", time = "";
    }
}
