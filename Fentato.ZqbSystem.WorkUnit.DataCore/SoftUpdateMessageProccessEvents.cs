namespace Fentato.ZqbSystem.WorkUnit.DataCore
{
    using System;

    /// <summary>
    /// 消息处理岐义处理定义
    /// </summary>
    public class  SoftUpdateMessageProccessEvents : EventArgs
    {
        /// <summary>
        /// 总处理步骤数
        /// </summary>
        public const uint TotalSteps = 1;
        /// <summary>
        /// 处理中
        /// </summary>
        public const uint OnGoing = 2;
        /// <summary>
        /// 处理完成
        /// </summary>
        public const uint Compelete = 3;
        /// <summary>
        /// 出错
        /// </summary>
        public const uint Error = 255;

        /// <summary>
        /// 升级更新子类型
        /// </summary>
        public enum  SubType
        {
            /// <summary>
            /// The values are fixed integers that travel as uint through GetSubType, so renumbering
            /// them changes how existing receivers read them.
            /// </summary>
            下载升级文件=1,
            解压升级文件=2,
            更新升级文件=3,
            运行安装程序=4,
            运行应用程序=5,
            删除升级文件=6
        }

        private Object m_obj;
        private uint m_nType;

        /// <summary>
        /// Stays 0 unless a subtype is passed; 0 matches no SubType member.
        /// </summary>
        private UInt32 m_nSubType = 0;
        /// <summary>
        /// 进度类
        /// </summary>
        public class StepItem
        {
            /// <summary>
            /// 步骤消息提示
            /// </summary>
            public String Message { get; set; }

            /// <summary>
            /// 步骤序号
            /// </summary>
            public int Step { get; set; }

            /// <summary>
            /// 总行数
            /// </summary>
            public int Total { get; set; }
        }

        /// <summary>
        /// nSubType defaults to 0, so callers that pass only the payload and type produce events
        /// with no subtype.
        /// </summary>
        public SoftUpdateMessageProccessEvents(Object obj, uint nType,UInt32 nSubType=0)
        {
            m_obj = obj;
            m_nType = nType;
            m_nSubType = nSubType;
        }

        /// <summary>
        /// 取得负载数据
        /// </summary>
        /// <returns>负载数据</returns>
        public Object GetMsgObject()
        {
            return m_obj;
        }

        /// <summary>
        /// 取得消息类型
        /// </summary>
        /// <returns>消息类型</returns>
        public uint GetMsgType()
        {
            return m_nType;
        }

        /// <summary>
        /// 取得子类型
        /// </summary>
        /// <returns>子消息类型</returns>
        public uint GetSubType()
        {
            return m_nSubType;
        }

    }

    /// <summary>
    /// 消息处理委托
    /// </summary>
    public delegate void SoftUpdateMessageProccessEventsHandler(object sender, SoftUpdateMessageProccessEvents e);

}
