namespace Fentato.ZqbSystem.WorkUnit.DataCore
{
    using System;

    /// <summary>
    /// 消息处理岐义处理定义
    /// </summary>
    public class SoftIssueMessageProccessEvents : EventArgs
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
        /// Payload depends on the type: a step count for TotalSteps, a StepItem for OnGoing, and a
        /// plain string for Compelete and Error.
        /// </summary>
        private Object m_obj;
        private uint m_nType;

        /// <summary>
        /// The type is not checked against the constant list, so any uint is accepted and passed
        /// through unchanged.
        /// </summary>
        public SoftIssueMessageProccessEvents(Object obj, uint nType)
        {
            m_obj = obj;
            m_nType = nType;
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
            // Handlers switch on this value to decide how to cast the result of GetMsgObject.
            return m_nType;
        }

        /// <summary>
        /// 消息进度项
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
        }

    }

    /// <summary>
    /// 消息处理委托
    /// </summary>
    public delegate void SoftIssueMessageProccessEventsHandler(object sender, SoftIssueMessageProccessEvents e);

}
