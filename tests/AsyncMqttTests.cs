/*
 * Exercises the async MQTT client end to end against an in-process MQTTnet broker on a loopback
 * port, and the M2MMqttClient adapter against a scripted library client. The live tests connect,
 * subscribe, publish and disconnect. They wait on a BlockingCollection or TaskCompletionSource
 * that the client's events fill, and each wait is bounded by Wait. The scripted tests pass
 * ScriptedM2MqttClient as the type argument and reach the instance through its static Last field.
 * They switch its Acknowledge flag to check that acknowledged requests detach their handlers, that
 * unacknowledged ones end as Cancelled or Timeout, and that Dispose absorbs a faulted disconnect.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsyncMqtt.Mqtt;
using AsyncMqtt.Mqtt.M2MMqtt;
using M2MqttCommon;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;

namespace Tests
{
    public class AsyncMqttTests
    {
        /// <summary>
        /// Upper bound for the waits on messages, events and polled conditions, so a lost message
        /// fails the test instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task ClientSubscribesPublishesReceivesUnsubscribesAndDisconnects()
        {
            // FreePort returns a port that had no listener a moment ago; the broker binds it on
            // the next line.
            var port = FreePort();
            using var broker = await StartBroker(port);
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            // A BlockingCollection lets TryTake block with a timeout until the PublishReceived
            // handler adds the next message.
            var received = new BlockingCollection<MqttPublishReceivedArgs>();
            client.PublishReceived += (_, args) => received.Add(args);

            // The last will only makes Connect carry one; nothing here checks that it is
            // delivered.
            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = port, LastWill = new MqttWill("tests/will", "gone", MqttQos.AtLeastOnce, false) };
            Assert.Equal(MqttResultType.Success, await client.Connect(configuration));
            Assert.True(client.IsConnected);
            // Subscribing to tests/# first means every publish below comes back to the same
            // client, which is what the loop waits for.
            Assert.Equal(MqttResultType.Success, await client.Subscribe("tests/#", MqttQos.AtLeastOnce));

            foreach (var qos in new[] { MqttQos.AtMostOnce, MqttQos.AtLeastOnce })
            {
                Assert.Equal(MqttResultType.Success, await client.Publish($"tests/{qos}", Encoding.UTF8.GetBytes($"hello {qos}"), qos, false));
                Assert.True(received.TryTake(out var message, Wait), $"no message at {qos}");
                Assert.Equal($"tests/{qos}", message.Topic);
                Assert.Equal($"hello {qos}", Encoding.UTF8.GetString(message.Payload));
            }
            // Two is the number of loop publishes, so connect and subscribe must not add to
            // MessagesSent.
            Assert.Equal(2, client.MessagesSent);

            // After unsubscribing the client's own message no longer comes back.
            Assert.Equal(MqttResultType.Success, await client.Unsubscribe("tests/#"));
            Assert.Equal(MqttResultType.Success, await client.Publish("tests/after", new byte[] { 1 }, MqttQos.AtLeastOnce, false));
            // An absence can only be checked within a window; 500 ms on loopback is the bound
            // chosen here, and a message still routed by the broker would show up in it.
            Assert.False(received.TryTake(out _, TimeSpan.FromMilliseconds(500)));

            Assert.Equal(MqttResultType.Success, await client.Disconnect());
            Assert.False(client.IsConnected);
            // After Disconnect a publish reports NotConnected instead of throwing.
            Assert.Equal(MqttResultType.NotConnected, await client.Publish("tests/late", new byte[] { 1 }, MqttQos.AtLeastOnce, false));
        }

        [Fact]
        public async Task BrokerDroppingTheClientRaisesConnectionClosed()
        {
            var port = FreePort();
            using var broker = await StartBroker(port);
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            // RunContinuationsAsynchronously stops the awaiting test from continuing inline on the
            // thread that raises ConnectionClosed.
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Captures IsConnected at the moment the event fires, so the test checks that the flag
            // is already false when handlers run.
            client.ConnectionClosed += (_, _) => closed.TrySetResult(client.IsConnected);

            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = port };
            Assert.Equal(MqttResultType.Success, await client.Connect(configuration));
            // The broker looks up the session by the ClientId of the configuration the client
            // connected with.
            await broker.DisconnectClientAsync(configuration.ClientId, MqttDisconnectReasonCode.AdministrativeAction);

            // If ConnectionClosed never fires, WhenAny returns the delay task and Assert.Same
            // fails instead of the test waiting forever.
            Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(Wait)));
            Assert.False(await closed.Task);
        }

        [Fact]
        public async Task ConnectToClosedPortReturnsFailure()
        {
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            // FreePort leaves nothing listening on this port, so the TCP connect is refused.
            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = FreePort() };

            // The token only bounds the attempt; the expected result is ConnectionRefused, not
            // Cancelled.
            using var cts = new CancellationTokenSource(Wait);
            Assert.Equal(MqttResultType.ConnectionRefused, await client.Connect(configuration, cts.Token));
            Assert.False(client.IsConnected);
        }

        [Fact]
        public async Task AcknowledgedRequestsLetGoOfTheirHandlerAndTheirMessageId()
        {
            // The adapter creates its own ScriptedM2MqttClient, whose constructor publishes itself
            // through Last for the test to reach.
            using var client = new M2MMqttClient<ScriptedM2MqttClient>();
            // Port 1 is never contacted, because the scripted Connect succeeds at once.
            await client.Connect(new MqttClientConfiguration { Hostname = "127.0.0.1", Port = 1 }, default);
            var library = ScriptedM2MqttClient.Last;

            Assert.Equal(MqttResultType.Success, await client.Publish("tests/a", new byte[] { 1 }, MqttQos.AtLeastOnce, false, default));
            Assert.Equal(MqttResultType.Success, await client.Unsubscribe("tests/a"));
            var end = DateTime.UtcNow + Wait;
            // Polls until at most five handlers remain, as many as the library client has events.
            // A higher count after both acknowledgements means a per-request handler stayed
            // attached.
            while (library.Handlers > 5)
            {
                Assert.True(DateTime.UtcNow < end, $"{library.Handlers} handlers left on the library client");
                await Task.Delay(20);
            }

            // The library hands out the same id again (ids wrap); without an acknowledgement the
            // publish and subscribe must wait, not take the old one.
            library.Acknowledge = false;
            using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(500));
            // The new publish gets id 7 again but no acknowledgement arrives, so it must keep
            // waiting until the 500 ms token ends it as Cancelled.
            Assert.Equal(MqttResultType.Cancelled, await client.Publish("tests/a", new byte[] { 1 }, MqttQos.AtLeastOnce, false, cts.Token));
            library.Acknowledge = true;
            // This succeeds even though the cancelled publish also held id 7, so cancelling must
            // have released that id.
            Assert.Equal(MqttResultType.Success, await client.Subscribe("tests/b", MqttQos.AtLeastOnce));
            library.Acknowledge = false;
            // The timeout overload reports Timeout, not Cancelled, when no acknowledgement comes.
            Assert.Equal(MqttResultType.Timeout, await client.Subscribe("tests/b", MqttQos.AtLeastOnce, TimeSpan.FromMilliseconds(500)));
        }

        [Fact]
        public async Task DisposeKeepsAFailingDisconnectToItself()
        {
            // Not in a using, because Dispose must run inside the recording context below.
            var client = new M2MMqttClient<ScriptedM2MqttClient>();
            await client.Connect(new MqttClientConfiguration { Hostname = "127.0.0.1", Port = 1 }, default);
            // Makes the library's Disconnect return a faulted task, which Dispose reaches.
            ScriptedM2MqttClient.Last.DisconnectError = new ObjectDisposedException("socket");
            var context = new RecordingContext();
            var previous = SynchronizationContext.Current;
            // With this context installed, an exception escaping an async void method is posted
            // here instead of crashing the process.
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                client.Dispose();
            }
            finally
            {
                // Restored in finally so a throwing Dispose cannot leave the recording context on
                // the test thread.
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            // Nothing posted means Dispose handled the faulted disconnect itself.
            Assert.Empty(context.Posted);
        }

        /// <summary>Keeps what an async void method posts to it, such as an exception it throws.</summary>
        private sealed class RecordingContext : SynchronizationContext
        {
            public readonly List<SendOrPostCallback> Posted = new List<SendOrPostCallback>();

            /// <summary>
            /// Only stores the callback and never runs it, so a posted exception is kept rather
            /// than rethrown.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => Posted.Add(d);
        }

        /// <summary>
        /// The M2Mqtt library client as the test scripts it: every request gets id 7, acknowledged
        /// from another thread while Acknowledge is set.
        /// </summary>
        public sealed class ScriptedM2MqttClient : IM2MMqttClient
        {
            /// <summary>
            /// Each constructor overwrites it, so it holds the instance created most recently.
            /// </summary>
            public static ScriptedM2MqttClient Last;
            /// <summary>
            /// volatile so a change made by the test is seen by Answer on whatever thread the
            /// adapter calls it from.
            /// </summary>
            public volatile bool Acknowledge = true;
            /// <summary>
            /// When set, Disconnect returns a task faulted with this exception.
            /// </summary>
            public Exception DisconnectError;

            public ScriptedM2MqttClient() => Last = this;

            public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
            public event EventHandler ConnectionClosed;
            public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
            public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
            public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

            public bool IsConnected { get; private set; }

            /// <summary>Handlers attached to the acknowledgement events and the others.</summary>
            public int Handlers => new Delegate[] { MqttMsgPublishReceived, ConnectionClosed, MqttMsgSubscribed, MqttMsgPublished, MqttMsgUnsubscribed }
                .Sum(d => d?.GetInvocationList().Length ?? 0);

            public Task<M2MqttConnectResultType> Connect(string host, int port, bool cleanSession, ushort keepAlive, string clientId,
                string willTopic, string willMessage, byte willQos, bool willRetain, string username, string password)
            {
                IsConnected = true;
                return Task.FromResult(M2MqttConnectResultType.Success);
            }

            public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain) => Answer(() => MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(7, true)));

            public ushort Subscribe(string[] topics, byte[] qosLevels) => Answer(() => MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(7)));

            public ushort Unsubscribe(string[] topics) => Answer(() => MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(7)));

            public Task Disconnect() => DisconnectError == null ? Task.CompletedTask : Task.FromException(DisconnectError);

            /// <summary>
            /// Returns id 7 synchronously. While Acknowledge is set, it raises the acknowledgement
            /// 20 ms later on a thread-pool task, so the caller holds the id before the
            /// acknowledgement for it arrives.
            /// </summary>
            private ushort Answer(Action acknowledge)
            {
                if (Acknowledge)
                    Task.Run(async () => { await Task.Delay(20); acknowledge(); });
                return 7;
            }
        }

        /// <summary>
        /// Binding port 0 lets the OS pick a free port; Stop releases it again for the caller to
        /// use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Binds the given port on both IPv4 and IPv6 loopback; the caller owns the returned server
        /// and disposes it.
        /// </summary>
        private static async Task<MqttServer> StartBroker(int port)
        {
            var factory = new MqttServerFactory();
            var options = factory.CreateServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(port)
                .Build();
            var broker = factory.CreateMqttServer(options);
            await broker.StartAsync();
            return broker;
        }
    }
}
