// Stand-in for the M2Mqtt client (uPLibrary.Networking.M2Mqtt.MqttClient), which NuGet does not serve here.
// Only the members that MqttClientHelper calls; the protocol is handed on to the MQTTnet package.
using System;
using System.Buffers;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MQTTnet;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    public enum MqttSslProtocols
    {
        None,
        TLSv1_2 = 4
    }

    public enum MqttProtocolVersion
    {
        Version_3_1 = 3,
        Version_3_1_1 = 4
    }

    public class MqttClient
    {
        private readonly IMqttClient _client = new MqttClientFactory().CreateMqttClient();
        private readonly string _host;
        private readonly int _port;
        private readonly bool _secure;
        private readonly MqttSslProtocols _sslProtocol;

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        public event EventHandler ConnectionClosed;

        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.Version_3_1_1;

        public bool IsConnected => _client.IsConnected;

        public MqttClient(IPAddress brokerIpAddress, int brokerPort, bool secure, X509Certificate caCert,
            X509Certificate clientCert, MqttSslProtocols sslProtocol)
            : this(brokerIpAddress.ToString(), brokerPort, secure, caCert, clientCert, sslProtocol)
        {
        }

        /// <summary>
        /// The CA and client certificates are never used, unlike M2Mqtt, which builds its TLS
        /// connection with them; with secure set, this stub only turns TLS on and picks the
        /// protocol version.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert,
            X509Certificate clientCert, MqttSslProtocols sslProtocol)
        {
            _host = brokerHostName;
            _port = brokerPort;
            _secure = secure;
            _sslProtocol = sslProtocol;
            _client.ApplicationMessageReceivedAsync += e =>
            {
                MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(e.ApplicationMessage.Topic,
                    e.ApplicationMessage.Payload.ToArray()));
                return Task.CompletedTask;
            };
            _client.DisconnectedAsync += e =>
            {
                if (e.ClientWasConnected)
                {
                    ConnectionClosed?.Invoke(this, EventArgs.Empty);
                }
                return Task.CompletedTask;
            };
        }

        /// <summary>Connects and returns the CONNACK code (0 when accepted).</summary>
        public byte Connect(string clientId, string username, string password, bool cleanSession, ushort keepAlivePeriod)
        {
            var builder = new MqttClientOptionsBuilder()
                .WithTcpServer(_host, _port)
                .WithClientId(clientId)
                .WithCredentials(username, password)
                .WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod))
                .WithProtocolVersion(ProtocolVersion == MqttProtocolVersion.Version_3_1
                    ? MQTTnet.Formatter.MqttProtocolVersion.V310
                    : MQTTnet.Formatter.MqttProtocolVersion.V311);
            if (_secure)
            {
                builder.WithTlsOptions(o => o.UseTls().WithSslProtocols(_sslProtocol == MqttSslProtocols.TLSv1_2
                    ? System.Security.Authentication.SslProtocols.Tls12
                    : System.Security.Authentication.SslProtocols.None));
            }
            var result = _client.ConnectAsync(builder.Build()).GetAwaiter().GetResult();
            return (byte)result.ResultCode;
        }

        /// <summary>
        /// Blocks until the broker acknowledges and only then raises MqttMsgSubscribed on the
        /// thread pool, as Unsubscribe and Publish do too, unlike M2Mqtt, which queues the packet
        /// and returns its message id at once.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            var options = new MqttClientSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
            {
                options.WithTopicFilter(topics[i], (MQTTnet.Protocol.MqttQualityOfServiceLevel)qosLevels[i]);
            }
            var result = _client.SubscribeAsync(options.Build()).GetAwaiter().GetResult();
            Task.Run(() => MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(result.PacketIdentifier)));
            return result.PacketIdentifier;
        }

        public ushort Unsubscribe(string[] topics)
        {
            var options = new MqttClientUnsubscribeOptionsBuilder();
            foreach (var topic in topics)
            {
                options.WithTopicFilter(topic);
            }
            var result = _client.UnsubscribeAsync(options.Build()).GetAwaiter().GetResult();
            Task.Run(() => MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(result.PacketIdentifier)));
            return result.PacketIdentifier;
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message)
                .WithQualityOfServiceLevel((MQTTnet.Protocol.MqttQualityOfServiceLevel)qosLevel)
                .WithRetainFlag(retain)
                .Build();
            var result = _client.PublishAsync(applicationMessage).GetAwaiter().GetResult();
            ushort messageId = result.PacketIdentifier ?? 0;
            Task.Run(() => MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(messageId, result.IsSuccess)));
            return messageId;
        }

        public void Disconnect()
        {
            _client.DisconnectAsync().GetAwaiter().GetResult();
        }
    }
}
