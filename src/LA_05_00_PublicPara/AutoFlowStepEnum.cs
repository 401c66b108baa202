/*
 * Lists the automatic-flow steps of a storage location as ascending values, with English aliases
 * pointing at Chinese members; an alias equals its target, so code using either naming style lands
 * on the same numeric stage.
 */
namespace LA_05_00_PublicPara
{
    /// <summary>
    /// 库位自动流程步骤。中文名(Remote自动流程)与英文名(WithDevice应答处理)两套,同一步骤同一值;
    /// 数值顺序即流程顺序(Remote按大小判断所处阶段)
    /// </summary>
    public enum AutoFlowStepEnum
    {
        非工作准备状态 = 0,
        /// <summary>0xA0应答(OCV)/继续复位:回到非工作准备状态</summary>
        NoControl = 非工作准备状态,
        开路检查 = 1,
        托盘进入 = 2,
        前工序查询 = 3,
        托盘确认 = 4,
        获取锁定通道 = 5,
        下发流程 = 6,
        /// <summary>0xA0应答时所在步骤;下发失败时退回重发</summary>
        Send_Process = 下发流程,
        下发流程完成 = 7,
        测漏完成待启动 = 8,
        压合完成待启动 = 9,
        /// <summary>压合完成后读漏率(0x19)所在步骤</summary>
        Leakrate = 压合完成待启动,
        启动完成未下发启动 = 10,
        /// <summary>流程下发成功/测漏成功后:通知MES启动并确认</summary>
        Start_Confirm = 启动完成未下发启动,
        启动完成待确认 = 11,
        程序启动成功 = 12,
        /// <summary>设备确认启动测试(0x12应答成功)</summary>
        Work = 程序启动成功,
        上传数据 = 13,
        /// <summary>工作结束/自动排出:上传数据</summary>
        SetAutoOut = 上传数据,
        测试完成待取出 = 14,
        /// <summary>MES上传完成后通知调度取盘</summary>
        CmdAGV_Remove = 测试完成待取出,
        托盘异常取出 = 15,
        取盘前通知绝缘复测 = 16,
        针床已抬起待取出 = 17,
        液冷供电段测试完成待取出 = 18,
        /// <summary>
        /// The highest value, so stages 15 to 19 all compare later than the normal removal step 14.
        /// </summary>
        托盘取走完打开夹具 = 19,
    }
}
