namespace LA_05_00_PublicPara
{
    /// <summary>
    /// MES数据收集组管理
    /// </summary>
    public class DCGroupManageCls
    {
        /// <summary>
        /// 数据收集组；MES参数中以JSON保存
        /// </summary>
        public class DCGroupCls
        {
        }
    }
}
