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
        public static object mSelectedWorkParamSetScheme = ReadScheme();

        private static string ReadScheme()
        {
            string scheme = FileHelp.ReadIniFile("SafeProtect", "WorkParamSetScheme", FlowParaCls.mSetFile);
            if (scheme != "") return scheme;
            FileHelp.WriteIniFile("SafeProtect", "WorkParamSetScheme", "默认", FlowParaCls.mSetFile);
            return "默认";
        }
    }
}
