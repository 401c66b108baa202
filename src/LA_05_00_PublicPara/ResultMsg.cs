/*
 * Generic result wrapper: success flag, message and typed data.
 */
namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 调用结果：是否成功、信息和数据
    /// </summary>
    public class ResultMsg<T>
    {
        public bool IsSuccess;
        public string Message;
        public T Data;
    }
}
