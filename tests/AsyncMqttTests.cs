using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsyncMqtt.Mqtt;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Xunit;

namespace Tests
{
    public class AsyncMqttTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task ClientSubscribesPublishesReceivesUnsubscribesAndDisconnects()
        {
            var port = FreePort();
            using var broker = await StartBroker(port);
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            var received = new BlockingCollection<MqttPublishReceivedArgs>();
            client.PublishReceived += (_, args) => received.Add(args);

            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = port, LastWill = new MqttWill("tests/will", "gone", MqttQos.AtLeastOnce, false) };
            Assert.Equal(MqttResultType.Success, await client.Connect(configuration));
            Assert.True(client.IsConnected);
            Assert.Equal(MqttResultType.Success, await client.Subscribe("tests/#", MqttQos.AtLeastOnce));

            foreach (var qos in new[] { MqttQos.MostOnce, MqttQos.AtLeastOnce })
            {
                Assert.Equal(MqttResultType.Success, await client.Publish($"tests/{qos}", Encoding.UTF8.GetBytes($"hello {qos}"), qos, false));
                Assert.True(received.TryTake(out var message, Wait), $"no message at {qos}");
                Assert.Equal($"tests/{qos}", message.Topic);
                Assert.Equal($"hello {qos}", Encoding.UTF8.GetString(message.Payload));
            }
            Assert.Equal(2, client.MessagesSent);

            // After unsubscribing the client's own message no longer comes back.
            Assert.Equal(MqttResultType.Success, await client.Unsubscribe("tests/#"));
            Assert.Equal(MqttResultType.Success, await client.Publish("tests/after", new byte[] { 1 }, MqttQos.AtLeastOnce, false));
            Assert.False(received.TryTake(out _, TimeSpan.FromMilliseconds(500)));

            Assert.Equal(MqttResultType.Success, await client.Disconnect());
            Assert.False(client.IsConnected);
            Assert.Equal(MqttResultType.NotConnected, await client.Publish("tests/late", new byte[] { 1 }, MqttQos.AtLeastOnce, false));
        }

        [Fact]
        public async Task BrokerDroppingTheClientRaisesConnectionClosed()
        {
            var port = FreePort();
            using var broker = await StartBroker(port);
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.ConnectionClosed += (_, _) => closed.TrySetResult(client.IsConnected);

            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = port };
            Assert.Equal(MqttResultType.Success, await client.Connect(configuration));
            await broker.DisconnectClientAsync(configuration.ClientId, MqttDisconnectReasonCode.AdministrativeAction);

            Assert.Same(closed.Task, await Task.WhenAny(closed.Task, Task.Delay(Wait)));
            Assert.False(await closed.Task);
        }

        [Fact]
        public async Task ConnectToClosedPortReturnsFailure()
        {
            using var client = MqttClientFactory.Create(nameof(AsyncMqttTests));
            var configuration = new MqttClientConfiguration { Hostname = "127.0.0.1", Port = FreePort() };

            using var cts = new CancellationTokenSource(Wait);
            Assert.Equal(MqttResultType.ConnectionRefused, await client.Connect(configuration, cts.Token));
            Assert.False(client.IsConnected);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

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
