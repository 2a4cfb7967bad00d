// Stand-in for M2Mqtt's message classes (uPLibrary.Networking.M2Mqtt.Messages): the CONNACK code and the
// event arguments that MqttClientHelper reads.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    public class MqttMsgConnack
    {
        public const byte CONN_ACCEPTED = 0x00;
    }

    public class MqttMsgPublishEventArgs : EventArgs
    {
        /// <summary>
        /// Takes only the topic and payload, unlike M2Mqtt, whose publish event arguments also
        /// carry the duplicate flag, QoS level and retain flag.
        /// </summary>
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }

        public byte[] Message { get; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public MqttMsgSubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public MqttMsgUnsubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        public MqttMsgPublishedEventArgs(ushort messageId, bool isPublished)
        {
            MessageId = messageId;
            IsPublished = isPublished;
        }

        public ushort MessageId { get; }

        public bool IsPublished { get; }
    }
}
