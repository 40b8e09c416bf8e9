// Stands in for a new thing's side of pairing: it answers SmartConfig (UDP on 127.0.0.1, as the EspTouch stand-in speaks it) and takes its zero configuration (TCP on 127.0.0.1, port 8888), then comes online at the service with its nodes.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talvenor.Api;
using Talvenor.Api.ZeroConfiguration;
using Talvenor.Common;
using Talvenor.Node;
using Talvenor.Serialization;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Server
{
    /// <summary>
    /// SmartConfig: every UTF-8 JSON datagram {"ssid","bssid","password","hidden","replyPort"} is
    /// answered on 127.0.0.1:replyPort with {"bssid":"<the thing's MAC>","ip":"127.0.0.1"}.
    /// Zero configuration: one packet (2-byte big-endian length, uncompressed MessagePack) in, one
    /// out. A token the service issued for a thing gets <see cref="ZeroConfigurationResponsePacket"/>
    /// and the thing comes online; anything else gets <see cref="ProtocolViolationPacket"/>.
    /// </summary>
    public sealed class ThingPairing : IDisposable
    {
        public const int DefaultSmartConfigPort = 7001;
        public const int DefaultZeroConfigurationPort = 8888;
        public const string SmartConfigPortVariable = "BRIDAVO_SMARTCONFIG_PORT";
        private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(5);

        private readonly TalvenorServer _server;
        private readonly UdpClient _smartConfig;
        private readonly TcpListener _zeroConfiguration;
        private readonly NewPacketSerializer _serializer = new NewPacketSerializer();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>
        /// Port 0 picks a free loopback port; a null SmartConfig port is the EspTouch stand-in's
        /// (BRIDAVO_SMARTCONFIG_PORT, else 7001).
        /// </summary>
        internal ThingPairing(TalvenorServer server, int zeroConfigurationPort, int? smartConfigPort)
        {
            _server = server;
            smartConfigPort ??= int.TryParse(Environment.GetEnvironmentVariable(SmartConfigPortVariable), out var port) ? port : DefaultSmartConfigPort;
            _smartConfig = new UdpClient(new IPEndPoint(IPAddress.Loopback, smartConfigPort.Value));
            _zeroConfiguration = new TcpListener(IPAddress.Loopback, zeroConfigurationPort);
            _zeroConfiguration.Start();
            Task.Run(AnswerSmartConfig);
            Task.Run(AcceptZeroConfigurations);
        }

        public int SmartConfigPort => ((IPEndPoint) _smartConfig.Client.LocalEndPoint).Port;

        public int ZeroConfigurationPort => ((IPEndPoint) _zeroConfiguration.LocalEndpoint).Port;

        /// <summary>
        /// The thing's own MAC address, locally administered.
        /// </summary>
        public string MacAddress { get; } = string.Join(":", new byte[] { 2 }.Concat(RandomNumberGenerator.GetBytes(5)).Select(b => b.ToString("x2")));

        private async Task AnswerSmartConfig()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var datagram = await _smartConfig.ReceiveAsync(_cts.Token);
                    // The SSID, password and reply port arrive here as one plain JSON datagram.
                    // Real ESP-TOUCH is different: the phone encodes the credentials in the
                    // lengths of a stream of broadcast or multicast UDP packets, and the device
                    // sniffs them before it has joined any network.
                    var request = JObject.Parse(Encoding.UTF8.GetString(datagram.Buffer));
                    _server.Log?.Invoke($"smart config for network '{request["ssid"]}', reply to port {request["replyPort"]}");
                    var reply = Encoding.UTF8.GetBytes(new JObject { ["bssid"] = MacAddress, ["ip"] = IPAddress.Loopback.ToString() }.ToString(Formatting.None));
                    await _smartConfig.SendAsync(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, (int) request["replyPort"]));
                }
                catch (Exception e) when (!_cts.IsCancellationRequested)
                {
                    _server.Log?.Invoke("smart config: " + e.Message);
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task AcceptZeroConfigurations()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var client = await _zeroConfiguration.AcceptTcpClientAsync(_cts.Token);
                    _ = Task.Run(() => Configure(client));
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task Configure(TcpClient client)
        {
            using (client)
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(_cts.Token))
            {
                timeout.CancelAfter(ReadTimeout);
                try
                {
                    var stream = client.GetStream();
                    var length = new byte[2];
                    await stream.ReadExactlyAsync(length, timeout.Token);
                    var data = new byte[(ushort) IPAddress.NetworkToHostOrder(BitConverter.ToInt16(length, 0))];
                    await stream.ReadExactlyAsync(data, timeout.Token);

                    var configuration = _serializer.DeserializePacket(data) as ZeroConfigurationPacket;
                    var thing = new TaskCompletionSource<ServerThing>(TaskCreationOptions.RunContinuationsAsynchronously);
                    await _server.Post(() =>
                    {
                        thing.TrySetResult(_server.Data.Things.FirstOrDefault(t => configuration != null && t.Token == configuration.Token));
                        return Task.CompletedTask;
                    });
                    var paired = await thing.Task.WaitAsync(timeout.Token);
                    _server.Log?.Invoke($"zero configuration with token {configuration?.Token} ({configuration?.WifiNetworks?.Count} networks): {(paired == null ? "refused" : "accepted")}");

                    var reply = _serializer.SerializePacket(paired == null ? new ProtocolViolationPacket() : (IPacket) new ZeroConfigurationResponsePacket());
                    await stream.WriteAsync(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) reply.Length)).Concat(reply).ToArray(), timeout.Token);
                    if (paired != null)
                        await _server.Post(() => ComeOnline(paired));
                }
                catch (Exception e)
                {
                    _server.Log?.Invoke("zero configuration: " + e.Message);
                }
            }
        }

        /// <summary>
        /// A thing that never reported nodes brings the default set: a switch and the uptime statistics.
        /// </summary>
        private Task ComeOnline(ServerThing thing)
        {
            thing.Name ??= "New thing";
            if (thing.Nodes.Count == 0)
            {
                thing.Nodes.Add(new TalvenorNode("power", TalvenorBool.Create(false), TalvenorUnit.None, false, NodeKind.Normal, thing));
                thing.Nodes.Add(new TalvenorNode(ServerThing.UptimeNodeName, TalvenorTimeSpan.Create(TimeSpan.Zero), TalvenorUnit.None, true, NodeKind.Statistics, thing));
            }

            return _server.ThingOnline(thing);
        }

        public void Dispose()
        {
            _cts.Cancel();
            _smartConfig.Dispose();
            _zeroConfiguration.Stop();
        }
    }
}
