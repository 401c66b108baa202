// Replaces the outside MES log-parser library CATL.MES.CellTest: the parser interface CommWithMES calls.
namespace CATL.MES.CellTest
{
    /// <summary>
    /// 电芯测试数据文件解析接口: 解析结果文件, 备份到bakFile, 返回的对象的公共属性即MES参数
    /// </summary>
    public interface ICellTestDataInterface
    {
        object ParseICLogFile(string logFile, string bakFile, ref string parseInfo, ref string fileType);
        object ParseDGLogFile(string logFile, string bakFile, int processStep, ref string parseInfo, ref string fileType);
        object ParseAGLogFile(string logFile, string bakFile, int processStep, ref string parseInfo, ref string fileType);
    }
}
