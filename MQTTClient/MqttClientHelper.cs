/*
 * Wraps one M2Mqtt client per TData behind a static singleton and routes broker replies into a
 * single registered handler. Init builds the client and hooks its five events, and Connect logs in
 * and stores the credentials. Subscribe, UnSubscribe and Publish return message IDs that later
 * reappear in SUBACK, UNSUBACK and PUBACK notifications. Incoming payloads are decoded as UTF-8
 * and cast to TData before reaching the handler. When the connection closes or a login is refused,
 * a background thread keeps retrying with the stored settings until it connects, the caller
 * disconnects, or Init replaces the client. Init, SubscribeTopic, PublishTopic, Connect,
 * DisConnect, IsConnected and the retry thread all lock on the instance.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace MQTTClient
{
    /// <summary>
    /// The constructor is private, so callers reach the object only through GetInstance. The public
    /// operations report failure by writing the reason into the ref sMessage argument, and all of
    /// them except DisConnect also return false.
    /// </summary>
    public class MqttClientHelper<TData>
    {
        #region 单例构造函数

        /// <summary>
        /// 构造客户端对象
        /// </summary>
        private MqttClientHelper()
        {
            // _Author is created here so Connect can fill in ClientID, Username and Password and
            // the retry thread can reuse them. In this class it is assigned nowhere else.
            _Author = new MqttContract.Author();
        }

        /// <summary>
        /// 获取唯一的Mqtt客户端对象
        /// </summary>
        /// <returns></returns>
        public static MqttClientHelper<TData> GetInstance()
        {
            // A static field is initialized once per closed generic type, so GetInstance for
            // MqttClientHelper<string> and MqttClientHelper<object> returns two separate objects
            // with separate connections and handlers.
            return m_obj;
        }

        /// <summary>
        /// Mqtt客户端唯一对象
        /// </summary>
        private static MqttClientHelper<TData> m_obj = new MqttClientHelper<TData>();

        #endregion


        #region 对外属性

        /// <summary>
        /// 返回链接的Broker服务器名字或者IP
        /// </summary>
        public string BrokerNameOrIP
        {
            // Stays empty, with a port of 0, until Init succeeds, and is cleared again at the
            // start of every Init call.
            get { return _BrokerName; }
        }

        /// <summary>
        /// 返回链接的端口
        /// </summary>
        public int BrokerPort
        {
            get { return _BrokerPort; }
        }

        /// <summary>
        /// 返回客户端ID
        /// </summary>
        public string ClientID
        {
            get
            {
                if (_Author != null)
                {
                    // ClientID, UserName and Password return the values last passed to Connect.
                    // Before any Connect call they are null rather than empty.
                    return _Author.ClientID;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 返回认证的用户名
        /// </summary>
        public string UserName
        {
            get
            {
                if (_Author != null)
                {
                    return _Author.Username;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 返回认证的密码
        /// </summary>
        public string Password
        {
            get
            {
                if (_Author != null)
                {
                    return _Author.Password;
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// 客户端是否处于链接ing
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Takes the same lock as the operations, so a caller polling this waits while
                // another thread is inside Init, Connect or a retry attempt. The retry worker
                // releases the lock only during its Monitor.Wait pauses.
                lock (this)
                {
                    if (_Client == null)
                    {
                        return false;
                    }
                    else
                    {
                        return _Client.IsConnected;
                    }
                }
            }
        }

        /// <summary>
        /// 返回客户端Ping活性的时间
        /// </summary>
        public UInt16 ALiveTime
        {
            // Holds the keep-alive in seconds from the last Connect call, and is 60 until then.
            get { return _ALiveTime; }
        }

        #endregion

        #region 注册消息返回

        /// <summary>
        /// 某些订阅的消息的返回事项
        /// </summary>
        protected event MqttContract.MessageProccessEventsHandler MessgeProccessEventHandlers;

        /// <summary>
        /// 注册服务器返回消息量处理
        /// </summary>
        /// <param name="objHandler"></param>
        /// <param name="objUserData"></param>
        public void RegisterMessageProccessEvents(MqttContract.MessageProccessEventsHandler objHandler,
            object objUserData)
        {
            // Only the first registration takes effect, and later calls are ignored, keeping the
            // first handler and its user data. Each notification passes that user data as the
            // handler's first argument instead of the MQTT client.
            if (!m_bMsgProccessRegistor)
            {
                MessgeProccessEventHandlers += objHandler;
                m_bMsgProccessRegistor = true;
                m_objUserData = objUserData;
            }
        }

        #endregion

        #region 相关属性

        /// <summary>
        /// 用户数据
        /// </summary>
        private object m_objUserData = null;

        /// <summary>
        /// 是否注册了相关返回
        /// </summary>
        private bool m_bMsgProccessRegistor = false;

        /// <summary>
        /// 链接Broker服务器名字
        /// </summary>
        private string _BrokerName = String.Empty;

        /// <summary>
        /// 链接的端口
        /// </summary>
        private int _BrokerPort;

        /// <summary>
        /// MQTT连接相关对象
        /// </summary>
        private MqttClient _Client;

        /// <summary>
        /// 客户端连接认证的相关用户信息
        /// </summary>
        private MqttContract.Author _Author;

        /// <summary>
        /// 连接Broker服务器操作返回码
        /// </summary>
        private byte _ConnectCode = 255;

        /// <summary>
        /// 记住一次操作的ID
        /// </summary>
        private UInt16 _msgID = 0;

        /// <summary>
        /// Ping活性的时间（秒）
        /// </summary>
        private UInt16 _ALiveTime = 60;

        /// <summary>
        /// 默认采用JSON格式
        /// </summary>
        private MqttContract.DataType _MsgDataType = MqttContract.DataType.JSONType;

        /// <summary>
        /// 客户端Clean Session标志
        /// </summary>
        private bool _CleanSession;

        /// <summary>
        /// 手动断开Broker标志
        /// </summary>
        private bool _AccordDisconnect;

        /// <summary>
        /// 尝试连接Broker的次数
        /// </summary>
        private int _TryCount;

        /// <summary>
        /// 使用TLS的版本
        /// </summary>
        MqttSslProtocols _SslProtocol;

        /// <summary>
        /// MQTT采用使用的协议
        /// </summary>
        MqttProtocolVersion _ProtocolVersion = MqttProtocolVersion.Version_3_1;

        /// <summary>
        /// 标识是否采用使用安全链接
        /// </summary>
        private bool _bSSL = false;

        #endregion

        #region 对外提供的方法

        /// <summary>
        /// 初始化服务器
        /// </summary>
        /// <param name="sBroker"></param>
        /// <param name="nPort"></param>
        /// <param name="bSSL"></param>
        /// <param name="nTLsvType"></param>
        /// <param name="nMQttType"></param>
        /// <param name="type"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool Init(string sBroker, int nPort, bool bSSL, ushort nTLsvType, ushort nMQttType,
            MqttContract.DataType type, ref string sMessage)
        {
            // Returns true once a new client exists with its handlers attached. It does not open a
            // network connection, which is Connect's job.
            try
            {
                lock (this)
                {
                    // Clearing the manual-disconnect flag lets the retry logic run again for this
                    // configuration after an earlier DisConnect.
                    _AccordDisconnect = false;
                    // Name and port are cleared first and written back only after the new client
                    // is built, so a failure below leaves them empty.
                    this._BrokerName = String.Empty;
                    this._BrokerPort = 0;
                    this._MsgDataType = type;

                    var sslProtocol = MqttSslProtocols.None;
                    var protocolVersion = MqttProtocolVersion.Version_3_1;

                    // nTLsvType 4 selects TLS 1.2 and 0 selects none. Values 1 to 3 pass the range
                    // check below and keep the initial None.
                    if (nTLsvType == 0x04)
                    {
                        sslProtocol = MqttSslProtocols.TLSv1_2;
                    }

                    if (nTLsvType == 0x0)
                    {
                        sslProtocol = MqttSslProtocols.None;
                    }


                    // For example, nTLsvType 5 returns false with a message before any existing
                    // client is touched.
                    if (nTLsvType > 4)
                    {
                        sMessage = "无此TLS的协议！";
                        return false;
                    }

                    if (nMQttType > 1)
                    {
                        sMessage = "无此MQTT的协议！";
                        return false;
                    }

                    // nMQttType 0 gives enum value 3 and 1 gives 4, which in M2Mqtt are
                    // Version_3_1 and Version_3_1_1.
                    protocolVersion = (MqttProtocolVersion) (nMQttType + 3);

                    // These are cached so the retry worker can rebuild a client with the same
                    // settings.
                    _SslProtocol = sslProtocol;
                    _ProtocolVersion = protocolVersion;

                    _bSSL = bSSL;

                    // Monitor locks are re-entrant, so the same thread takes this inner lock again
                    // without blocking.
                    lock (this)
                    {
                        // Detaching ConnectionClosed before Disconnect keeps the close of the old
                        // client from starting a reconnect thread. Any worker already running for
                        // the old client stops, because _Client no longer matches the client it
                        // captured.
                        if (_Client != null && _Client.IsConnected)
                        {
                            //断开之前的客户端，不再重连
                            _Client.ConnectionClosed -= client_ConnectionClosed;
                            _Client.Disconnect();
                        }

                        if (IsIP4(sBroker))
                        {
                            IPAddress objBrokerIp = IPAddress.Parse(sBroker);
                            _Client = new MqttClient(objBrokerIp, nPort, bSSL, null, null, sslProtocol);
                        }
                        else
                        {
                            _Client = new MqttClient(sBroker, nPort, bSSL, null, null, sslProtocol);
                        }

                        // The protocol version must be set before Connect so the handshake uses
                        // it.
                        _Client.ProtocolVersion = protocolVersion;

                        //消息接收完事件 
                        _Client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                        //订阅完成
                        _Client.MqttMsgSubscribed += client_MqttMsgSubscribed;
                        //取消订阅
                        _Client.MqttMsgUnsubscribed += client_MqttMsgUnsubscribed;
                        //发布消息响应
                        _Client.MqttMsgPublished += client_MqttMsgPublished;
                        //服务器网络连接断开
                        _Client.ConnectionClosed += client_ConnectionClosed;


                        // Stored for the retry worker, which rebuilds a client from these values
                        // when _Client is null.
                        _BrokerName = sBroker;
                        _BrokerPort = nPort;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a malformed address, ends here, and in that case
                // _BrokerName and _BrokerPort stay cleared.
                sMessage = ex.Message;
                return false;
            }
        }

        #region 订阅消息

        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="sTopicsName"></param>
        /// <param name="msgID"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool UnSubscribe(string sTopicsName, ref ushort msgID, ref string sMessage)
        {
            try
            {
                // msgID and _msgID are zeroed first so a failure leaves 0, never the ID from an
                // earlier call.
                msgID = 0;
                _msgID = 0;

                if (_Client == null)
                {
                    sMessage = "对象未创建";
                    return false;
                }

                string[] sTopicsAry = {sTopicsName};

                // The ID returned here matches e.MessageId in the later UNSUBACK notification, so
                // the caller can pair the request with its reply.
                msgID = _Client.Unsubscribe(sTopicsAry);
                _msgID = msgID;
                return true;
            }
            catch (Exception ex)
            {
                sMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 订阅主题
        /// </summary>
        /// <param name="sTopicsName"></param>
        /// <param name="msgID"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool SubscribeTopic(string sTopicsName, ref ushort msgID, ref string sMessage)
        {
            try
            {
                lock (this)
                {
                    msgID = 0;
                    _msgID = 0;

                    if (_Client == null)
                    {
                        sMessage = "对象未创建";
                        return false;
                    }


                    // A new byte array holds 0, so the single topic is subscribed at QoS 0, which
                    // is at-most-once delivery.
                    byte[] aryMqttQos = new byte[1];
                    string[] sTopicsAry = {sTopicsName};

                    // As in UnSubscribe, the returned ID is echoed in the SUBACK notification
                    // raised from client_MqttMsgSubscribed.
                    msgID = _Client.Subscribe(sTopicsAry, aryMqttQos);
                    _msgID = msgID;

                    return true;
                }
            }
            catch (Exception ex)
            {
                sMessage = ex.Message;
                return false;
            }
        }

        #endregion

        #region 发布消息

        /// <summary>
        /// 发布主题消息
        /// </summary>
        /// <param name="sTopicName"></param>
        /// <param name="objData"></param>
        /// <param name="msgID"></param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool PublishTopic<T0>(string sTopicName, T0 objData, ref ushort msgID, ref string sMessage,
            bool bRetain = false)
        {
            try
            {
                lock (this)
                {
                    msgID = 0;
                    _msgID = 0;

                    if (_Client == null)
                    {
                        sMessage = "对象未创建";
                        return false;
                    }

                    // Strings go out as UTF-8 text and any other object is binary-serialized. A
                    // null objData throws inside ObjectToBytes and is reported through sMessage.
                    var aryData = ObjectToBytes<T0>(objData);

                    // QoS 1 (0x01) makes the broker acknowledge the message, which raises
                    // MqttMsgPublished and a PUBACK notification carrying this msgID. bRetain asks
                    // the broker to keep the payload as the topic's retained message.
                    msgID = _Client.Publish(sTopicName, aryData, 0x01, bRetain);
                    _msgID = msgID;
                }
            }
            catch (Exception ex)
            {
                sMessage = ex.Message;
                return false;
            }

            // Success is returned after the lock is released, while every failure path returns
            // false from inside the try.
            return true;
        }

        #endregion

        #region 连接服务，断开连接

        /// <summary>
        /// 连接服务器
        /// </summary>
        /// <param name="sClientID">客户端ID</param>
        /// <param name="sUserName">认证用户</param>
        /// <param name="sPassword">认证密码</param>
        /// <param name="bCleanSession">是否断开重连后才处理消息</param>
        /// <param name="nALiveTime">活性设置</param>
        /// <param name="sMessage"></param>
        /// <returns></returns>
        public bool Connect(string sClientID, string sUserName, string sPassword, bool bCleanSession, UInt16 nALiveTime,
            ref string sMessage)
        {
            try
            {
                lock (this)
                {
                    if (_Client == null)
                    {
                        sMessage = "对象未创建";
                        return false;
                    }
                    else
                    {
                        // Credentials, keep-alive and the clean-session flag are stored only after
                        // Connect returns without throwing. The retry worker therefore reuses the
                        // values from the last call that got a CONNACK reply.
                        _ConnectCode = _Client.Connect(sClientID, sUserName, sPassword, bCleanSession, nALiveTime);
                        _ALiveTime = nALiveTime;
                        _CleanSession = bCleanSession;
                        _Author.ClientID = sClientID;
                        _Author.Username = sUserName;
                        _Author.Password = sPassword;
                    }
                }

                // CONN_ACCEPTED is 0, and any other CONNACK code, such as a rejected login, falls
                // through to the retry path.
                if (_ConnectCode == MqttMsgConnack.CONN_ACCEPTED)
                {
                    return true;
                }

                // Clearing the flag after a refused login lets the background worker retry every
                // 800 ms with the same credentials until the broker accepts, or until DisConnect
                // or Init intervenes. This method still returns false at once.
                _AccordDisconnect = false;
                _TryContinueConnect();

                sMessage = "链接服务失败！";
                return false;
            }
            catch (Exception ex)
            {
                // Exceptions from Connect, such as an unreachable host, are reported here without
                // starting the retry worker.
                sMessage = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 断开MQTT服务
        /// </summary>
        /// <param name="sMessage"></param>
        public void DisConnect(ref string sMessage)
        {
            try
            {
                lock (this)
                {
                    if (_Client == null)
                    {
                        sMessage = "对象未创建";
                        return;
                    }
                    else
                    {
                        // The flag is set before the lock is released, so a reconnect worker
                        // started by the resulting close event sees it and exits, because it must
                        // take the same lock first.
                        _Client.Disconnect();
                        // 255 is the value used throughout for "no accepted connection".
                        _ConnectCode = 255;
                        _AccordDisconnect = true;
                    }
                }
            }
            catch (Exception ex)
            {
                sMessage = ex.Message;
            }
        }

        #endregion

        #endregion

        #region 私有辅助方法

        /// <summary>
        /// 测试是IPV4
        /// </summary>
        /// <param name="toTest"></param>
        /// <returns></returns>
        private bool IsIP4(string toTest)
        {
            // Matches four dot-separated groups of one to three digits, so it checks shape only,
            // not the 0 to 255 range.
            Regex myRegex = new Regex(@"^\d{1,3}(\.\d{1,3}){3}$", RegexOptions.Singleline);
            return myRegex.Match(toTest).Success;
        }

        /// <summary>
        /// 测试是IPV6
        /// </summary>
        /// <param name="toTest"></param>
        /// <returns></returns>
        private bool IsIP6(string toTest)
        {
            // Accepts exactly eight colon-separated groups of one to four uppercase hex digits.
            // Lowercase text and "::" compressed forms do not match.
            Regex myRegex = new Regex(@"^[A-F\d]{1,4}(\:[A-F\d]{1,4}){7}$", RegexOptions.Singleline);
            return myRegex.Match(toTest).Success;
        }

        /// <summary>
        /// 把object对象转换为byte[]
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static byte[] ObjectToBytes<T0>(object obj)
        {
            byte[] BytesData;

            // Compares the runtime type name, so a System.String argument takes the UTF-8 path
            // while objects of other types go to BinaryFormatter.
            if (obj.GetType().Name.ToLower() == "string")
            {
                string sData = (string) (obj);
                // Wrapping the bytes in a MemoryStream and calling ToArray returns a copy of the
                // same UTF-8 bytes.
                using (MemoryStream MStream = new MemoryStream(Encoding.UTF8.GetBytes(sData)))
                {
                    BytesData = MStream.ToArray();
                }
            }
            else
            {
                using (MemoryStream MStream = new MemoryStream())
                {
                    // The binary format carries .NET type information, so a reader has to use
                    // BinaryFormatter with the same types to rebuild the object. A type not marked
                    // serializable makes Serialize throw, and PublishTopic catches that.
                    System.Runtime.Serialization.IFormatter formatter =
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    //把对象obj序列化后写入MemoryStream。
                    formatter.Serialize(MStream, obj);
                    BytesData = MStream.ToArray();
                }
            }

            return BytesData;
        }

        /// <summary>
        /// byte[] 转 对应的object对象
        /// </summary>
        /// <param name="Bytes"></param>
        /// <returns></returns>
        private static Object BytesToObject(Byte[] Bytes)
        {
            // Decodes the bytes as UTF-8 and returns the resulting string, mirroring the string
            // branch of ObjectToBytes.
            return Encoding.UTF8.GetString(Bytes);
        }

        #endregion

        #region MQTT客户端消息订阅响应返回处理

        /// <summary>
        /// 订阅处理响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_MqttMsgSubscribed(object sender, MqttMsgSubscribedEventArgs e)
        {
            Console.WriteLine("Subscribed for id = " + e.MessageId);
            if (MessgeProccessEventHandlers != null)
            {
                // The SUBACK notification carries only the message ID that SubscribeTopic returned
                // earlier.
                MqttContract.MessageProccessEvents objProccessEvents =
                    new MqttContract.MessageProccessEvents(e.MessageId, MqttContract.MessageProccessEvents.SUBACK);
                MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
            }
        }

        /// <summary>
        /// 订阅的消息返回后，在此函数做处理，TData返回的数据类型，02版本
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            try
            {
                // The payload is decoded as UTF-8 whatever _MsgDataType is set to. That setting is
                // only copied into the message for the handler.
                object objOutputResult = System.Text.Encoding.UTF8.GetString(e.Message);
                // The cast from the decoded string to TData succeeds when TData is a type the
                // string already is, such as string or object. For byte[] or a custom class it
                // throws InvalidCastException, and the catch sends an Error notification carrying
                // the exception text instead.
                MqttContract.MessageProccessEvents objProccessEvents = new MqttContract.MessageProccessEvents(
                    new MqttContract.MessageObject<TData>
                    {
                        Data = (TData) objOutputResult,
                        DataType = _MsgDataType,
                        NetHandle = sender,
                        Topic = e.Topic
                    }, MqttContract.MessageProccessEvents.RECVMSG);
                // NetHandle is the M2Mqtt client that raised the event, while the handler's first
                // argument is the user data given at registration.
                MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
            }
            catch (Exception exp)
            {
                if (MessgeProccessEventHandlers != null)
                {
                    MqttContract.MessageProccessEvents objProccessEvents =
                        new MqttContract.MessageProccessEvents(exp.Message, MqttContract.MessageProccessEvents.Error);
                    MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
                }
            }
        }

        /// <summary>
        /// 发布消息响应处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_MqttMsgPublished(object sender, MqttMsgPublishedEventArgs e)
        {
            Console.WriteLine("MessageId = " + e.MessageId + " Published = " + e.IsPublished);
            if (MessgeProccessEventHandlers != null)
            {
                // e.IsPublished together with the message ID lets the caller match this PUBACK to
                // the ID PublishTopic returned.
                MqttContract.MessageProccessEvents objProccessEvents = new MqttContract.MessageProccessEvents(
                    new MqttContract.PublishResult {Successed = e.IsPublished, MessageID = e.MessageId},
                    MqttContract.MessageProccessEvents.PUBACK);
                MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
            }
        }

        /// <summary>
        /// 链接关闭处理响应(有可能是断开链接，有可能是网络异常断开)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_ConnectionClosed(object sender, EventArgs e)
        {
            Console.WriteLine("connect closed");

            // The code is reset and the worker started before DISCONNECTED is raised, so when the
            // handler sees the notification a reconnect attempt may already be running or waiting
            // for the lock.
            _ConnectCode = 255;
            // This runs both for broker or network drops and for DisConnect. After DisConnect the
            // worker exits on _AccordDisconnect.
            _TryContinueConnect();

            if (MessgeProccessEventHandlers != null)
            {
                MqttContract.MessageProccessEvents objProccessEvents =
                    new MqttContract.MessageProccessEvents(string.Empty,
                        MqttContract.MessageProccessEvents.DISCONNECTED);
                MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
            }
        }

        /// <summary>
        /// 取消申请的主题响应处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void client_MqttMsgUnsubscribed(object sender, MqttMsgUnsubscribedEventArgs e)
        {
            Console.WriteLine("UNSubscribed for id = " + e.MessageId);
            if (MessgeProccessEventHandlers != null)
            {
                MqttContract.MessageProccessEvents objProccessEvents =
                    new MqttContract.MessageProccessEvents(e.MessageId, MqttContract.MessageProccessEvents.UNSUBACK);
                MessgeProccessEventHandlers(m_objUserData, objProccessEvents);
            }
        }

        #endregion

        #region 重复发送连接Broker服务器

        /// <summary>
        /// 重新连接Broker
        /// </summary>
        private void _TryContinueConnect()
        {
            // No worker is started if the client is already connected. IsConnected takes the lock,
            // so this check can wait for a running Connect or retry.
            if (IsConnected)
            {
                return;
            }

            // The current client is captured so the loop can tell when Init has swapped in a new
            // one and stop.
            MqttClient objClient = _Client;
            Thread WorkerThread = new Thread(() =>
            {
                // The worker holds the lock for the whole loop and gives it up only inside
                // Monitor.Wait. Other operations therefore run between attempts but wait while a
                // Connect attempt is in progress.
                lock (this)
                {
                    while (_Client == null || !_Client.IsConnected)
                    {
                        // For example, after Init builds a new client, _Client differs from
                        // objClient and this old worker returns. Reconnection of the new client is
                        // left to that client's own events.
                        if (_AccordDisconnect || _Client != objClient)
                        {
                            //主动发起断开请求或已重新初始化客户端，不再继续尝试重新链接
                            return;
                        }

                        // Rebuilds a client from the cached broker name, port, TLS and protocol
                        // settings, then reattaches the same five handlers.
                        if (_Client == null)
                        {
                            //客户端对象不存在时，新创建一个对象
                            if (IsIP4(_BrokerName))
                            {
                                IPAddress objBrokerIp = IPAddress.Parse(_BrokerName);
                                _Client = new MqttClient(objBrokerIp, _BrokerPort, _bSSL, null, null, _SslProtocol);
                            }
                            else
                            {
                                _Client = new MqttClient(_BrokerName, _BrokerPort, _bSSL, null, null, _SslProtocol);
                            }

                            _Client.ProtocolVersion = _ProtocolVersion;
                            _Client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                            _Client.MqttMsgSubscribed += client_MqttMsgSubscribed;
                            _Client.MqttMsgUnsubscribed += client_MqttMsgUnsubscribed;
                            _Client.MqttMsgPublished += client_MqttMsgPublished;
                            _Client.ConnectionClosed += client_ConnectionClosed;
                            // Updating the captured client keeps the replacement check above from
                            // ending this worker on its own new client.
                            objClient = _Client;
                            // Wait releases the lock for up to 3 seconds, or less if something
                            // pulses the object, before the next pass tries to connect.
                            Monitor.Wait(this, 3000);//等待3秒，等待时不占用锁
                        }
                        else
                        {
                            //重新链接 Broker
                            try
                            {
                                // Attempts are counted without a limit, and the loop runs until it
                                // connects or until DisConnect or Init stops it.
                                _TryCount++;
                                // Reuses the credentials, clean-session flag and keep-alive from
                                // the last Connect call. A refused CONNACK does not throw, so the
                                // IsConnected check below decides whether to wait and try again.
                                _Client.Connect(_Author.ClientID, _Author.Username, _Author.Password, _CleanSession,
                                    _ALiveTime);
                            }
                            catch (Exception)
                            {
                                _ConnectCode = 255;
                            }

                            if (!_Client.IsConnected)
                            {
                                // The 800 ms pause releases the lock. With an unreachable broker,
                                // attempts repeat about every 800 ms plus however long Connect
                                // takes to fail.
                                Monitor.Wait(this, 800);
                            }
                        }
                    }
                }
            });

            // IsBackground is not set, so this is a foreground thread and keeps the process alive
            // for as long as it is still retrying.
            WorkerThread.Start();
        }

        #endregion
    }
}
