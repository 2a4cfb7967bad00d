namespace Fentato.ZqbSystem.WorkUnit.DataCore
{
    /// <summary>
    /// 升级方式
    /// </summary>
    public enum EnumUpdateType
    {
        /// <summary>
        /// 替换应用程序文件
        /// </summary>
        OnlyExeUpdate = 1,
        /// <summary>
        /// 运行安装程序
        /// </summary>
        InstallSoftWareUpdate = 2
    }

    /// <summary>
    /// 升级步骤，与 SoftUpdateMessageProccessEvents.SubType 的编号一致
    /// </summary>
    public enum EnumSoftUpdateStep
    {
        NULL = 0,
        DownLoadFile = 1,
        UnCompress = 2,
        UpdateApp = 3,
        InstallSoftWare = 4,
        RunProgram = 5,
        DeleteUpdateFile = 6
    }

    /// <summary>
    /// 升级消息类型
    /// </summary>
    public enum EnumSoftUpdateMessageType
    {
        Start = 1,
        Info = 2,
        Complete = 3,
        Exception = 255
    }
}
