/*
 * Exercises the generic MQTT helper against a broker on the loopback address: connect, subscribe,
 * publish, unsubscribe, reconnecting to a broker that has vanished, and Init's protocol checks.
 * One handler, registered in the static constructor, pushes every event from the string-typed
 * instance into a shared queue. Each test uses a fresh topic, and NextMessage skips events of
 * other kinds or from other topics. Dispose disconnects after each test so that the next test can
 * Init and Connect again.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MQTTClient;

namespace MQTTClient.Tests
{
    /// <summary>
    /// Through MqttClientHelper&lt;string&gt; against the broker on 127.0.0.1 (port: MQTT_PORT, else 1883).
    /// </summary>
    public class MqttClientHelperTests : IDisposable
    {
        /// <summary>
        /// Static because the handler is registered once per process; registering it per test
        /// instance would add another handler for each test and repeat every event.
        /// </summary>
        private static readonly BlockingCollection<MqttContract.MessageProccessEvents> Events = new();
        private static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("MQTT_PORT") ?? "1883");
        /// <summary>
        /// The tests rely on GetInstance handing back the instance the static constructor
        /// registered on, so its events reach Events.
        /// </summary>
        private readonly MqttClientHelper<string> _client = MqttClientHelper<string>.GetInstance();
        private readonly string _topic = "tests/" + Guid.NewGuid().ToString("N");
        private string _message = string.Empty;
        private ushort _msgID;

        static MqttClientHelperTests()
        {
            MqttClientHelper<string>.GetInstance().RegisterMessageProccessEvents((s, e) => Events.Add(e), null);
        }

        public void Dispose()
        {
            _client.DisConnect(ref _message);
        }

        private void Connect()
        {
            // TLS type 0 and MQTT type 1 are accepted, unlike the values the theory below expects
            // Init to refuse; on failure the helper's message becomes the assertion text.
            Assert.True(_client.Init("127.0.0.1", Port, false, 0, 1, MqttContract.DataType.StringType, ref _message), _message);
            Assert.True(_client.Connect("tests" + Guid.NewGuid().ToString("N"), "", "", true, 60, ref _message), _message);
            Assert.True(_client.SubscribeTopic(_topic, ref _msgID, ref _message), _message);
        }

        private MqttContract.MessageObject<string> NextMessage(TimeSpan timeout)
        {
            // Each take waits up to the full timeout, so while unrelated events keep arriving the
            // total wait can run past it; null comes back only once a take times out.
            while (Events.TryTake(out var e, timeout))
            {
                if (e.GetMsgType() == MqttContract.MessageProccessEvents.RECVMSG
                    && e.GetMsgObject() is MqttContract.MessageObject<string> msg && msg.Topic == _topic)
                {
                    return msg;
                }
            }
            return null;
        }

        [Fact]
        public void PublishedTextComesBackOnSubscribedTopic()
        {
            Connect();
            // Non-ASCII text checks that the string survives encoding on publish and decoding on
            // receipt.
            Assert.True(_client.PublishTopic(_topic, "你好 MQTT", ref _msgID, ref _message), _message);

            var msg = NextMessage(TimeSpan.FromSeconds(10));
            Assert.NotNull(msg);
            Assert.Equal("你好 MQTT", msg.Data);
        }

        [Fact]
        public void NothingArrivesAfterUnsubscribing()
        {
            Connect();
            Assert.True(_client.UnSubscribe(_topic, ref _msgID, ref _message), _message);
            Assert.True(_client.PublishTopic(_topic, "late", ref _msgID, ref _message), _message);

            // Two seconds with no event on this topic counts as nothing arriving.
            Assert.Null(NextMessage(TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public async Task CallsGetThroughWhileReconnectingToABrokerThatIsGone()
        {
            // A broker that takes one connection, then goes away: reconnecting is refused from then on.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The fake broker accepts one client, reads its opening bytes once, sends back a fixed
            // four-byte reply, and hands the socket back so the test can close it.
            var accept = Task.Run(() =>
            {
                var socket = listener.AcceptSocket();
                socket.Receive(new byte[256]);
                socket.Send(new byte[] { 0x20, 0x02, 0x00, 0x00 });
                return socket;
            });
            // Uses a type argument other than string, so this test's handler and reconnect
            // attempts stay off the instance the other tests use.
            var client = MqttClientHelper<object>.GetInstance();
            var dropped = new ManualResetEventSlim();
            client.RegisterMessageProccessEvents((s, e) =>
            {
                if (e.GetMsgType() == MqttContract.MessageProccessEvents.DISCONNECTED) dropped.Set();
            }, null);
            string sMessage = string.Empty;
            Assert.True(client.Init("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, false, 0, 1, MqttContract.DataType.StringType, ref sMessage), sMessage);
            Assert.True(client.Connect("tests" + Guid.NewGuid().ToString("N"), "", "", true, 60, ref sMessage), sMessage);
            // The listener stops first so that reconnect attempts are refused; closing the
            // accepted socket then drops the live connection.
            listener.Stop();
            (await accept).Close();
            Assert.True(dropped.Wait(TimeSpan.FromSeconds(10)));
            // The pause gives the helper time to start its reconnect attempts before the calls
            // below run.
            await Task.Delay(1500);

            // The helper keeps trying to reconnect; its callers must still get through.
            var calls = Task.Run(() =>
            {
                bool bConnected = client.IsConnected;
                client.DisConnect(ref sMessage);
                return bConnected;
            });
            // WaitAsync throws TimeoutException if the two calls do not finish within 10 seconds;
            // the result must also show the client as not connected.
            Assert.False(await calls.WaitAsync(TimeSpan.FromSeconds(10)));
        }

        [Theory]
        [InlineData(5, 1, "无此TLS的协议！")]
        [InlineData(0, 2, "无此MQTT的协议！")]
        public void InitRefusesUnknownProtocols(ushort nTLsvType, ushort nMQttType, string expected)
        {
            string sMessage = string.Empty;
            // No connection is needed: TLS type 5 and MQTT type 2 are refused by Init itself, and
            // the reason comes back through sMessage.
            Assert.False(_client.Init("127.0.0.1", Port, false, nTLsvType, nMQttType, MqttContract.DataType.StringType, ref sMessage));
            Assert.Equal(expected, sMessage);
        }
    }
}
