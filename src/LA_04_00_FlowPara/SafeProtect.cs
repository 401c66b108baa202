/*
 * Reads the selected work-parameter scheme name from the shared settings INI when the class is
 * first used, writing 默认 for a missing key.
 */
using LA_02_00_DataAccessLib;

namespace LA_04_00_FlowPara
{
    /// <summary>
    /// 安全保护参数
    /// </summary>
    public static class SafeProtect
    {
        /// <summary>
        /// 选用的工作参数方案名(set\setting.ini [SafeProtect] WorkParamSetScheme,缺失时写入"默认")
        /// </summary>
        public static object mSelectedWorkParamSetScheme = ReadScheme("WorkParamSetScheme");

        /// <summary>
        /// 读方案名(set\setting.ini [SafeProtect]下的key),缺失时写入"默认"
        /// </summary>
        public static string ReadScheme(string key)
        {
            string scheme = FileHelp.ReadIniFile("SafeProtect", key, FlowParaCls.mSetFile);
            // An empty read counts as missing, so the key gets created and later reads return 默认
            // from the file.
            if (scheme != "") return scheme;
            FileHelp.WriteIniFile("SafeProtect", key, "默认", FlowParaCls.mSetFile);
            return "默认";
        }
    }
}
