/*
 * Registers the handler first so that events from the later calls are printed. Init, Connect,
 * SubscribeTopic and PublishTopic are chained with ||, so the first failure skips the rest and
 * prints sMessage. The process then waits up to ten seconds for a received message and exits 0
 * only if one came.
 */
using System;
using System.Threading;
using MQTTClient;

// Example of MqttClientHelper: connects to the broker, subscribes a topic, publishes a text on it,
// prints each message event, then disconnects.
// Usage: <broker host> [<port> [<topic> [<text>]]]
string sBroker = args.Length > 0 ? args[0] : "127.0.0.1";
// int.Parse throws on a port argument that is not a number.
int nPort = args.Length > 1 ? int.Parse(args[1]) : 1883;
string sTopic = args.Length > 2 ? args[2] : "MQTTClient/Example";
string sText = args.Length > 3 ? args[3] : "Hello MQTT";

var client = MqttClientHelper<string>.GetInstance();
var received = new ManualResetEventSlim();
string sMessage = string.Empty;
// Both SubscribeTopic and PublishTopic take this as a ref argument.
ushort nMsgID = 0;

client.RegisterMessageProccessEvents((sender, e) =>
{
    switch (e.GetMsgType())
    {
        case MqttContract.MessageProccessEvents.SUBACK:
            Console.WriteLine("SUBACK id=" + e.GetMsgObject());
            break;
        case MqttContract.MessageProccessEvents.PUBACK:
            var result = (MqttContract.PublishResult)e.GetMsgObject();
            Console.WriteLine("PUBACK id=" + result.MessageID + " ok=" + result.Successed);
            break;
        case MqttContract.MessageProccessEvents.RECVMSG:
            var msg = (MqttContract.MessageObject<string>)e.GetMsgObject();
            Console.WriteLine("RECVMSG topic=" + msg.Topic + " text=" + msg.Data);
            // Wakes the Wait below. The message can arrive because the client publishes on the
            // topic it subscribed to.
            received.Set();
            break;
        default:
            Console.WriteLine("event " + e.GetMsgType() + ": " + e.GetMsgObject());
            break;
    }
}, null);

// A fresh GUID in the client id keeps repeated runs from sharing one id.
if (!client.Init(sBroker, nPort, false, 0, 1, MqttContract.DataType.StringType, ref sMessage)
    || !client.Connect("MQTTClient.Example." + Guid.NewGuid().ToString("N"), "", "", true, 60, ref sMessage)
    || !client.SubscribeTopic(sTopic, ref nMsgID, ref sMessage)
    || !client.PublishTopic(sTopic, sText, ref nMsgID, ref sMessage))
{
    Console.WriteLine("Failed: " + sMessage);
    return 1;
}

bool bReceived = received.Wait(TimeSpan.FromSeconds(10));
// Runs whether or not a message arrived, and its result is not checked.
client.DisConnect(ref sMessage);
return bReceived ? 0 : 1;
