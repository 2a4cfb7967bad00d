/*
 * Keeps one MQTT connection for the app through the shared MqttClientHelper<string> instance and
 * turns incoming messages into two static events. MqttConnect has to succeed first; callers then
 * subscribe to the organization's upload and delete topics. Received messages reach
 * OnMessageProccess, which dispatches them by topic suffix to SMSCHandler or DeleteHandler. Close
 * disconnects that same instance.
 */
using System;
using LogTools;
using MQTTClient;

namespace FilePrintApp.Aop
{
    /// <summary>
    /// 程序版本与MQTT推送：连接配置中的Broker，订阅机构的上传、删除主题，收到的消息按主题转给 SMSCHandler、DeleteHandler
    /// </summary>
    public class SoftUpdate
    {
        /// <summary>
        /// 程序版本
        /// </summary>
        public static string CurrentVersion
        {
            // The assembly version, printed as four dot-separated numbers.
            get { return typeof(SoftUpdate).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>
        /// 上传推送：sender 为文件记录（T_OssStoreFilesObject）的JSON文本
        /// </summary>
        public static event EventHandler SMSCHandler;

        /// <summary>
        /// 删除推送：sender 为文件名数组的JSON文本
        /// </summary>
        public static event EventHandler DeleteHandler;

        /// <summary>
        /// 连接Broker（配置 MqttBroker、MqttPort），并登记消息处理；保留会话，Broker 记住该客户端已订阅的主题（OssHelp 对服务端记为已订阅的主题不再订阅）
        /// </summary>
        public static bool MqttConnect(string sClientID)
        {
            string sMessage = string.Empty;
            MqttClientHelper<string> client = MqttClientHelper<string>.GetInstance();
            client.RegisterMessageProccessEvents(OnMessageProccess, null);
            if (client.IsConnected)
            {
                client.DisConnect(ref sMessage); // 重新登录：断开上一机构的连接，不再收它的推送
            }
            // Broker and port come from MqttBroker and MqttPort; int.Parse throws on a missing or
            // non-numeric port instead of returning false. Connect runs only if Init succeeded,
            // and sMessage holds the text from whichever step failed.
            if (client.Init(ConfigHelper.GetAppConfig("MqttBroker"), int.Parse(ConfigHelper.GetAppConfig("MqttPort")), false, 0, 1,
                    MqttContract.DataType.StringType, ref sMessage)
                && client.Connect(sClientID, "", "", false, 60, ref sMessage))
            {
                return true;
            }
            Logger.Error("MQTT连接失败：" + sMessage);
            return false;
        }

        /// <summary>
        /// 断开Broker
        /// </summary>
        public static void Close()
        {
            string sMessage = string.Empty;
            MqttClientHelper<string>.GetInstance().DisConnect(ref sMessage);
        }

        /// <summary>
        /// Overload for callers that do not need the topic name back.
        /// </summary>
        public static void OnWJSCMessageProccess(string sOrgID)
        {
            string sTopicsName = string.Empty;
            OnWJSCMessageProccess(sOrgID, ref sTopicsName);
        }

        /// <summary>
        /// 订阅机构的上传主题；sTopicsName 返回主题名，失败时为空
        /// </summary>
        public static void OnWJSCMessageProccess(string sOrgID, ref string sTopicsName)
        {
            sTopicsName = SubscribeTopic(sOrgID, "OSSFile.UpLoad");
        }

        /// <summary>
        /// 订阅机构的删除主题；sTopicsName 返回主题名，失败时为空
        /// </summary>
        public static void OnDeleteMessageProccess(string sOrgID, ref string sTopicsName)
        {
            sTopicsName = SubscribeTopic(sOrgID, "OSSFile.Delete");
        }

        private static string SubscribeTopic(string sOrgID, string sName)
        {
            string sMessage = string.Empty;
            ushort msgID = 0;
            // Dashes are removed from the ID: org "ab-12" with OSSFile.UpLoad gives
            // "Orgab12/OSSFile.UpLoad".
            string sTopicsName = "Org" + sOrgID.Replace("-", "") + "/" + sName;
            if (MqttClientHelper<string>.GetInstance().SubscribeTopic(sTopicsName, ref msgID, ref sMessage))
            {
                return sTopicsName;
            }
            // A failure is only logged, and the caller receives an empty topic name.
            Logger.Error(string.Format("订阅[{0}]失败：{1}", sTopicsName, sMessage));
            return string.Empty;
        }

        private static void OnMessageProccess(object sender, MqttContract.MessageProccessEvents e)
        {
            MqttContract.MessageObject<string> msg = e.GetMsgObject() as MqttContract.MessageObject<string>;
            // Only received messages with a string payload go on; every other message type is
            // ignored.
            if (e.GetMsgType() != MqttContract.MessageProccessEvents.RECVMSG || msg == null)
            {
                return;
            }
            // Matching on the suffix alone routes every organization's topic the same way; the
            // payload text is passed as sender and not in EventArgs.
            if (msg.Topic.EndsWith("/OSSFile.UpLoad") && SMSCHandler != null)
            {
                SMSCHandler(msg.Data, EventArgs.Empty);
            }
            else if (msg.Topic.EndsWith("/OSSFile.Delete") && DeleteHandler != null)
            {
                DeleteHandler(msg.Data, EventArgs.Empty);
            }
        }
    }
}
