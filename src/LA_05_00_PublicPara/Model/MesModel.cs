/*
 * Types for MES handling: the result-file parse mode, the process mode (normal or retest), a
 * process definition, and one entry of the version control file that SystemCls.GetVersionsFromPath
 * deserializes.
 */
namespace LA_05_00_PublicPara.Model
{
    /// <summary>
    /// MES结果文件解析方式
    /// </summary>
    public enum MesParseMode
    {
        /// <summary>
        /// The explicit values 0 and 1 keep stored numbers mapped to the same members.
        /// </summary>
        AG = 0,
        DG = 1,
    }

    /// <summary>
    /// MES工序流程模式
    /// </summary>
    public enum MesProcessMode
    {
        正常流程 = 0,
        复测流程 = 1,
    }

    /// <summary>
    /// MES工序
    /// </summary>
    public class MesProcess
    {
        public int Code { get; set; }
        public string Name { get; set; }
        public MesProcessMode Mode { get; set; }
        public string Operation { get; set; }
        public MesParseMode ParseMode { get; set; }
    }

    /// <summary>
    /// 版本管控文件中的一条版本信息
    /// </summary>
    public class ProgramVersion
    {
        public string Line { get; set; }
        public string Area { get; set; }
        public string Process { get; set; }
        public string ProgramType { get; set; }
        public string Version { get; set; }
        public bool IsValid { get; set; }
    }
}
