using System;

namespace MQTTClient
{
    /// <summary>
    /// Shared types for MqttClientHelper: credentials, publish results, received messages and the
    /// event payload passed to handlers.
    /// </summary>
    public class MqttContract
    {
        /// <summary>
        /// 连接服务器的认证信息
        /// </summary>
        public class Author
        {
            /// <summary>
            /// Filled by MqttClientHelper.Connect and reused for every automatic reconnect. All
            /// three stay null until the first Connect.
            /// </summary>
            public string ClientID { get; set; }

            public string Username { get; set; }

            public string Password { get; set; }
        }

        /// <summary>
        /// 发布结果
        /// </summary>
        public class PublishResult
        {
            /// <summary>
            /// Mirrors IsPublished from the PUBACK. MessageID equals the id PublishTopic returned.
            /// </summary>
            public bool Successed { get; set; }

            public ushort MessageID { get; set; }
        }


        /// <summary>
        /// 订阅消息格式
        /// </summary>
        public class MessageObject<TData>
        {
            /// <summary>
            ///存储网络链接对象 建议存储socket
            /// </summary>
            public object NetHandle { get; set; }

            /// <summary>
            /// 返回消息的类型
            /// </summary>
            public DataType DataType { get; set; }

            /// <summary>
            /// 返回的消息内容
            /// </summary>
            public TData Data { get; set; }


            /// <summary>
            /// 订阅消息中，返回的主题(子目录)
            /// </summary>
            public string Topic { get; set; }

            /// <summary>
            /// 对应的MQ队列ID
            /// </summary>
            public int Partition { get; set; }
            
            /// <summary>
            /// MQ对应的包ID
            /// </summary>
            public long Offset { get; set; }
            
        }

        /// <summary>
        /// MQTT 对应的操作处理
        /// </summary>
        public class MessageProccessEvents : EventArgs
        {
            /// <summary>
            /// 操作对象
            /// </summary>
            private object m_obj;

            /// <summary>
            /// 操作类型
            /// </summary>
            private uint m_nType;

            /// <summary>
            /// 订阅提醒
            /// </summary>
            public const uint SUBACK = 1;
            /// <summary>
            /// 发布消息提醒
            /// </summary>
            public const uint PUBACK = 2;
            /// <summary>
            /// 取消订阅提醒
            /// </summary>
            public const uint UNSUBACK = 3;
            /// <summary>
            /// 接收Broker消息
            /// </summary>
            public const uint RECVMSG = 4;
            /// <summary>
            /// 意外断开
            /// </summary>
            public const uint DISCONNECTED = 5;
            /// <summary>
            /// 操作错误
            /// </summary>
            public const uint Error = 0xFF;


            /// <summary>
            /// 构造一个特定的消息操作类型
            /// </summary>
            /// <param name="obj"></param>
            /// <param name="nType"></param>
            public MessageProccessEvents(object obj, uint nType)
            {
                // What obj holds depends on nType. SUBACK and UNSUBACK carry the ushort message
                // id, PUBACK a PublishResult, and RECVMSG a MessageObject of the helper's TData.
                // DISCONNECTED carries an empty string and Error the exception message.
                m_obj = obj;
                m_nType = nType;
            }

            /// <summary>
            /// 获取操作的消息体
            /// </summary>
            /// <returns></returns>
            public object GetMsgObject()
            {
                return m_obj;
            }

            /// <summary>
            /// 获取消息类型
            /// </summary>
            /// <returns></returns>
            public uint GetMsgType()
            {
                // Compare against the constants above. Error is 0xFF, kept apart from the 1 to 5
                // event codes.
                return m_nType;
            }
        }

        /// <summary>
        /// sender is the user data given at registration, not the MQTT client. The client appears
        /// as NetHandle in received messages.
        /// </summary>
        public delegate void MessageProccessEventsHandler(object sender, MessageProccessEvents e);

        /// <summary>
        /// 传输数据类型
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// 字符串
            /// </summary>
            StringType = 0x01,
            /// <summary>
            /// 字节数组
            /// </summary>
            ByteArryType = 0x02,
            /// <summary>
            /// JSON格式
            /// </summary>
            JSONType = 0x03,
            /// <summary>
            /// ProtoBuf格式
            /// </summary>
            ProtoBufType = 0x04,
            /// <summary>
            /// 自定义类
            /// </summary>
            DefineClassType = 0x05,
        }
    }
}
