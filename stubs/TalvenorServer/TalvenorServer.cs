// Stands in for the Talvenor cloud service and the things behind it: an MQTT broker on 127.0.0.1 plus the service's side of the protocol.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Talvenor.Api;
using Talvenor.Api.Enums;
using Talvenor.Api.Firmware;
using Talvenor.Api.Helpers;
using Talvenor.Api.Login;
using Talvenor.Api.Login.Credentials;
using Talvenor.Api.NodeUpdates;
using Talvenor.Api.ThingManagement;
using Talvenor.Common;
using Talvenor.Node;
using Talvenor.Serialization;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Server
{
    /// <summary>
    /// The broker and the service in one object. Every incoming packet is queued and handled on one
    /// worker, so the service state needs no locks. Further listeners (pairing) can be started next
    /// to the broker and work on <see cref="Data"/> through <see cref="Post"/>.
    /// </summary>
    public sealed class TalvenorServer : IDisposable
    {
        public const string ServiceClientId = "talvenor-service";

        /// <summary>
        /// User clients write and read every packet in the serializer's LZ4 form.
        /// </summary>
        private const bool UserPacketsCompressed = true;

        private readonly MqttServer _broker;
        private readonly NewPacketSerializer _serializer = new NewPacketSerializer();
        private readonly Channel<Func<Task>> _work = Channel.CreateUnbounded<Func<Task>>(new UnboundedChannelOptions { SingleReader = true });
        private readonly Dictionary<string, ServerSession> _sessions = new Dictionary<string, ServerSession>();
        private readonly RandomStringGenerator _random = new RandomStringGenerator();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        private Task _worker;
        private Timer _heartbeatTimer;
        private ThingPairing _pairing;
        private int _packetId;
        private int _heartbeatNumber;

        private TalvenorServer(int port, ServerData data)
        {
            Port = port;
            Data = data;
            var options = new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.IPv6Loopback)
                .WithDefaultEndpointPort(port).Build();
            _broker = new MqttServerFactory().CreateMqttServer(options);
            _broker.InterceptingPublishAsync += OnPublish;
            // A takeover hands the client id to the client's new connection, which keeps its session.
            _broker.ClientDisconnectedAsync += args => args.DisconnectType == MqttClientDisconnectType.Takeover ? Task.CompletedTask : Post(() => DropSessions(args.ClientId));
        }

        public int Port { get; }

        public ServerData Data { get; }

        public TimeSpan HeartbeatInterval { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>
        /// How long a thing is offline while it restarts after a firmware update.
        /// </summary>
        public TimeSpan RestartDuration { get; set; } = TimeSpan.FromSeconds(1);

        public uint MaxFirmwareChunkSize { get; set; } = 16 * 1024;

        public Action<string> Log { get; set; }

        /// <summary>
        /// Port 0 picks a free loopback port; <see cref="Port"/> tells which.
        /// </summary>
        public static TalvenorServer Start(int port, string dataFile) => Task.Run(() => StartAsync(port, dataFile)).GetAwaiter().GetResult();

        public static async Task<TalvenorServer> StartAsync(int port, string dataFile, Action<string> log = null)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint) probe.LocalEndpoint).Port;
                probe.Stop();
            }

            var server = new TalvenorServer(port, ServerData.Load(dataFile)) { Log = log };
            await server._broker.StartAsync();
            server._worker = Task.Run(server.RunWorker);
            await server.PublishAsync(CommonConstants.ServerStatusTopic, new byte[] { (byte) '1' }, true);
            server._heartbeatTimer = new Timer(_ => { server.Post(server.SendHeartbeats); server.Post(server.ReportUptimes); }, null, server.HeartbeatInterval, server.HeartbeatInterval);
            return server;
        }

        /// <summary>
        /// Starts the things' side of pairing on loopback (port 0: a free one); until then no pairing port is bound.
        /// </summary>
        public ThingPairing StartPairing(int zeroConfigurationPort = ThingPairing.DefaultZeroConfigurationPort, int? smartConfigPort = null) =>
            _pairing = new ThingPairing(this, zeroConfigurationPort, smartConfigPort);

        /// <summary>
        /// Queues work for the service worker.
        /// </summary>
        public Task Post(Func<Task> work)
        {
            _work.Writer.TryWrite(work);
            return Task.CompletedTask;
        }

        private async Task RunWorker()
        {
            try
            {
                await foreach (var work in _work.Reader.ReadAllAsync(_cts.Token))
                {
                    try
                    {
                        await work();
                    }
                    catch (Exception e)
                    {
                        Log?.Invoke("error: " + e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private Task OnPublish(InterceptingPublishEventArgs args)
        {
            var topic = args.ApplicationMessage.Topic;
            if (args.ClientId == ServiceClientId || !topic.StartsWith(CommonConstants.SystemPrefix + "/"))
                return Task.CompletedTask;

            var payload = args.ApplicationMessage.Payload.ToArray();
            var clientId = args.ClientId;
            return Post(() => HandleMessage(clientId, topic, payload));
        }

        private async Task HandleMessage(string clientId, string topic, byte[] payload)
        {
            if (topic.StartsWith(CommonConstants.UserRequestTopic))
            {
                if (_serializer.DeserializePacket(payload, UserPacketsCompressed) is UserSessionCreatePacket create)
                    await CreateSession(clientId, create);
                return;
            }

            if (!_sessions.TryGetValue(topic, out var session))
                return;

            var packet = _serializer.DeserializePacket(payload, UserPacketsCompressed);
            Log?.Invoke($"{session.User.Username} -> {packet?.ToString() ?? "undecodable packet"}");
            switch (packet)
            {
                case ClientReceivedSessionCreateAckPacket _:
                    session.Confirmed = true;
                    break;
                case HeartbeatPacket _:
                    // The client's answer to the service's heartbeat; answering it back would loop.
                    break;
                case UpdateClientNodeSubscriptionPacket subscription:
                    session.SubscriptionEnabled = subscription.SubscriptionsEnabled;
                    break;
                case GetThingListPacket list:
                    var things = session.User.Things.Where(t => list.ThingTag == null || t.Tag == list.ThingTag).Select(ToPacketThing).ToList();
                    await SendAsync(session, new GetThingListResponsePacket(things));
                    break;
                case AddThingPacket add:
                    await SendAsync(session, new AddThingResponsePacket(ToPacketThing(Data.CreateThing(session.User, add.Tag))));
                    break;
                case RemoveThingPacket remove:
                    await RemoveThing(session, remove.Token);
                    break;
                case UpdateNodesFromUserPacket update:
                    await UpdateNodes(session, update);
                    break;
                case UpdateFirmwareBeginFromUserPacket begin:
                    await SendAsync(session, FirmwareAck(begin.CorrelationId, BeginFirmware(session, begin)));
                    break;
                case UpdateFirmwareFromUserPacket data:
                    await SendAsync(session, FirmwareAck(data.CorrelationId, AddFirmwareData(session, data)));
                    break;
                case UpdateFirmwareCommitFromUserPacket commit:
                    await SendAsync(session, FirmwareAck(commit.CorrelationId, CommitFirmware(session, commit)));
                    break;
                case LogoutPacket _:
                    _sessions.Remove(topic);
                    break;
                default:
                    await SendAsync(session, new ProtocolViolationPacket());
                    break;
            }
        }

        #region Sessions

        private async Task CreateSession(string clientId, UserSessionCreatePacket create)
        {
            // The client asks on the request topic plus its client id and reads the answer from the
            // response topic plus the packet's login token.
            var responseTopic = CommonConstants.UserResponseTopic + create.LoginToken;
            var user = Authenticate(create.Credential, out var failure);
            Log?.Invoke($"session create from {clientId}: {create.Credential?.Type} -> {(user == null ? failure.ToString() : user.Username)}");
            if (user == null)
            {
                await PublishAsync(responseTopic, _serializer.SerializePacket(new UserSessionCreateAckPacket(failure), UserPacketsCompressed));
                return;
            }

            var sessionId = _random.GetRandomString(16);
            var session = new ServerSession
            {
                MqttClientId = clientId,
                User = user,
                OutTopic = CommonConstants.ClientIncomingSubscriptionTopic + sessionId,
                InTopic = $"{CommonConstants.SystemPrefix}/client/in/{sessionId}",
                SubscriptionEnabled = create.NodeValueChangeSubscriptionEnabled,
            };
            _sessions[session.InTopic] = session;

            var ack = new UserSessionCreateAckPacket(LoginResponseType.Success, session.OutTopic, session.InTopic, NodeGroupsOf(user.Things),
                DateTime.UtcNow, Data.IssueSessionToken(user), user.Username, user.DisplayName);
            await PublishAsync(responseTopic, _serializer.SerializePacket(ack, UserPacketsCompressed));
        }

        private ServerUser Authenticate(ITalvenorCredential credential, out LoginResponseType failure)
        {
            failure = LoginResponseType.InvalidCredentials;
            switch (credential)
            {
                case UsernamePasswordCredential password:
                    var user = Data.FindUser(password.Username);
                    return user != null && user.Password == password.Password ? user : null;
                case SessionTokenCredential session:
                    return Data.FindSessionUser(session.SessionToken);
                case ThirdPartyTokenCredential thirdParty:
                    return Data.Users.FirstOrDefault(u => thirdParty.ProviderName != null && u.ThirdPartyTokens.TryGetValue(thirdParty.ProviderName, out var token) && token == thirdParty.Token);
                default:
                    // A thing's device token (or nothing) has no place in a user session.
                    failure = LoginResponseType.ProtocolViolation;
                    return null;
            }
        }

        private Task DropSessions(string clientId)
        {
            foreach (var topic in _sessions.Where(s => s.Value.MqttClientId == clientId).Select(s => s.Key).ToList())
                _sessions.Remove(topic);
            return Task.CompletedTask;
        }

        private async Task SendHeartbeats()
        {
            var number = ++_heartbeatNumber;
            foreach (var session in _sessions.Values.Where(s => s.Confirmed).ToList())
                await SendAsync(session, new HeartbeatPacket(number));
        }

        /// <summary>
        /// The online things report their uptime node as it counts up; subscribed sessions of their owners receive it.
        /// </summary>
        private Task ReportUptimes() =>
            BroadcastValues(Data.Things.Where(t => t.IsOnline).Select(t => t.RefreshUptime()).Where(n => n != null).Select(n => new ValueUpdateItem(n.NodeId, n.Value)).ToList());

        #endregion

        #region Things and nodes

        private static PacketThing ToPacketThing(ServerThing thing) =>
            new PacketThing(thing.Token, thing.LastOnlineTime, thing.Name, thing.IsOnline, thing.CreationTime, thing.Tag);

        private static IReadOnlyList<Api.Node.NodeGroup> NodeGroupsOf(IEnumerable<ServerThing> things)
        {
            foreach (var thing in things)
                thing.RefreshUptime();
            return things.SelectMany(t => t.Nodes).ToList().ToNodeGroups();
        }

        private async Task RemoveThing(ServerSession session, string token)
        {
            var thing = session.User.Things.FirstOrDefault(t => t.Token == token);
            if (thing == null)
            {
                await SendAsync(session, new RemoveThingResponsePacket(null));
                return;
            }

            session.User.Things.Remove(thing);
            if (Data.Users.All(u => !u.Things.Contains(thing)))
                Data.Things.Remove(thing);
            await SendAsync(session, new RemoveThingResponsePacket(token));
            // The user's sessions drop the thing's nodes.
            var removed = thing.Nodes.Select(n => n.NodeId).ToList();
            if (removed.Count > 0)
                foreach (var userSession in _sessions.Values.Where(s => s.User == session.User && s.Confirmed).ToList())
                    await SendAsync(userSession, new UpdateNodesFromThingPacket(++_packetId, removedNodes: removed));
        }

        /// <summary>
        /// Acks the packet, lets each thing apply the values and run the functions, answers the
        /// sender with results, new values and return values, and passes the new values on to the
        /// owners' other sessions that subscribed to changes.
        /// </summary>
        private async Task UpdateNodes(ServerSession session, UpdateNodesFromUserPacket update)
        {
            await SendAsync(session, new UpdateNodesFromUserAck { PacketId = update.PacketId });

            var results = new List<NodeUpdateResultItem>();
            var values = new List<ValueUpdateItem>();
            foreach (var item in update.ValueUpdates ?? new ValueUpdateItem[0])
            {
                var (thing, node) = FindNode(session.User, item.NodeId);
                var error = ApplyValue(thing, node, item.Value);
                results.Add(new NodeUpdateResultItem(item.NodeId, new DeviceNodeUpdateResult(error == null ? DeviceNodeUpdateResultType.Success : DeviceNodeUpdateResultType.Failure, error)));
                if (error == null)
                    values.Add(new ValueUpdateItem(item.NodeId, node.Value));
            }

            var functionResponses = (update.FunctionExecutionRequests ?? new FunctionExecutionRequestItem[0]).Select(call => RunFunction(session.User, call)).ToList();
            await SendAsync(session, new UpdateNodesFromThingPacket(++_packetId, valueUpdates: values, updateResults: results, functionExecutionResponses: functionResponses));
            await BroadcastValues(values, session);
        }

        private static (ServerThing, ITalvenorNode) FindNode(ServerUser user, NodeId nodeId)
        {
            var thing = user.Things.FirstOrDefault(t => t.Token == nodeId?.DeviceId);
            return (thing, thing?.Find(nodeId.NodeName));
        }

        /// <summary>
        /// The thing's side of a value change; returns the error, or null when the value was taken.
        /// </summary>
        private static string ApplyValue(ServerThing thing, ITalvenorNode node, ITalvenorValue value)
        {
            if (node == null)
                return "Unknown node";
            if (!thing.IsOnline)
                return "Thing is offline";
            if (node.IsReadOnly || node.Type == NodeType.Function)
                return $"Node {node.Name} is read-only";
            if (value == null || !value.HasValue || value.Type != node.Value.Type)
                return $"Node {node.Name} takes a {node.Value.Type} value";
            if (node is RangeNode range && (value.AsDecimal() < range.MinimumValue.AsDecimal() || value.AsDecimal() > range.MaximumValue.AsDecimal()))
                return $"{value} is out of range [{range.MinimumValue}, {range.MaximumValue}]";
            try
            {
                node.SetValue(value);
            }
            catch (InvalidOperationException e)
            {
                return e.Message;
            }

            return null;
        }

        private static FunctionExecutionResponseItem RunFunction(ServerUser user, FunctionExecutionRequestItem call)
        {
            var (thing, node) = FindNode(user, call.NodeId);
            string error;
            if (!(node is NodeFunction function))
                error = "Unknown function node";
            else if (!thing.IsOnline)
                error = "Thing is offline";
            else
            {
                try
                {
                    // An empty value stands for "no return value", which the value formatter can carry.
                    var result = function.FunctionPointer((call.Arguments ?? new ITalvenorValue[0]).ToArray()) ?? TalvenorBool.Null;
                    return new FunctionExecutionResponseItem(call.NodeId, call.FunctionId, true, result, null);
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }

            return new FunctionExecutionResponseItem(call.NodeId, call.FunctionId, false, TalvenorBool.Null, error);
        }

        private async Task BroadcastValues(IReadOnlyList<ValueUpdateItem> values, ServerSession except = null)
        {
            if (values.Count == 0)
                return;
            foreach (var session in _sessions.Values.Where(s => s != except && s.Confirmed && s.SubscriptionEnabled).ToList())
            {
                var own = values.Where(v => session.User.Things.Any(t => t.Token == v.NodeId.DeviceId)).ToList();
                if (own.Count > 0)
                    await SendAsync(session, new UpdateNodesFromThingPacket(++_packetId, valueUpdates: own));
            }
        }

        /// <summary>
        /// A thing comes online (after pairing): its owners' sessions receive its nodes.
        /// </summary>
        internal async Task ThingOnline(ServerThing thing)
        {
            thing.BootTime = DateTime.UtcNow;
            thing.LastOnlineTime = DateTime.UtcNow;
            thing.IsOnline = true;
            var nodes = NodeGroupsOf(new[] { thing });
            foreach (var session in _sessions.Values.Where(s => s.User.Things.Contains(thing) && s.Confirmed).ToList())
                await SendAsync(session, new UpdateNodesFromThingPacket(++_packetId, nodes));
        }

        #endregion

        #region Firmware

        private UpdateFirmwareDataAckToUserPacket FirmwareAck(ushort correlationId, string error) =>
            new UpdateFirmwareDataAckToUserPacket { CorrelationId = correlationId, IsSuccess = error == null, ErrorString = error, MaxChunkSize = MaxFirmwareChunkSize };

        private string BeginFirmware(ServerSession session, UpdateFirmwareBeginFromUserPacket begin)
        {
            var thing = session.User.Things.FirstOrDefault(t => t.Token == begin.ThingToken);
            if (thing == null)
                return "Unknown thing";
            if (!thing.IsOnline)
                return "Thing is offline";
            if (begin.FirmwareSize == 0 || begin.FirmwareSize > 16 * 1024 * 1024)
                return $"Invalid firmware size {begin.FirmwareSize}";
            if (begin.FirmwareMd5 == null || begin.FirmwareMd5.Length != 32)
                return "Invalid firmware MD5";
            session.Uploads[thing.Token] = new FirmwareUpload { Size = begin.FirmwareSize, Md5 = begin.FirmwareMd5.ToLowerInvariant() };
            return null;
        }

        private string AddFirmwareData(ServerSession session, UpdateFirmwareFromUserPacket data)
        {
            if (!session.Uploads.TryGetValue(data.ThingToken ?? string.Empty, out var upload))
                return "No firmware update in progress";
            if (data.DataIndex != upload.Data.Count)
                return $"Expected data at {upload.Data.Count}, got {data.DataIndex}";
            if (data.FirmwareData == null || (ulong) (upload.Data.Count + data.FirmwareData.Length) > upload.Size)
                return "Firmware data exceeds the announced size";
            upload.Data.AddRange(data.FirmwareData);
            return null;
        }

        /// <summary>
        /// Checks size and MD5, then the thing goes offline, restarts and comes back with a fresh
        /// uptime, which its owners' sessions receive.
        /// </summary>
        private string CommitFirmware(ServerSession session, UpdateFirmwareCommitFromUserPacket commit)
        {
            if (!session.Uploads.Remove(commit.ThingToken ?? string.Empty, out var upload))
                return "No firmware update in progress";
            if ((ulong) upload.Data.Count != upload.Size)
                return $"Received {upload.Data.Count} of {upload.Size} bytes";
            if (Convert.ToHexString(MD5.HashData(upload.Data.ToArray())).ToLowerInvariant() != upload.Md5)
                return "Firmware MD5 mismatch";

            var thing = session.User.Things.First(t => t.Token == commit.ThingToken);
            thing.IsOnline = false;
            Task.Delay(RestartDuration).ContinueWith(_ => Post(() =>
            {
                thing.BootTime = DateTime.UtcNow;
                thing.LastOnlineTime = DateTime.UtcNow;
                thing.IsOnline = true;
                var uptime = thing.RefreshUptime();
                return uptime == null ? Task.CompletedTask : BroadcastValues(new[] { new ValueUpdateItem(uptime.NodeId, uptime.Value) });
            }));
            return null;
        }

        #endregion

        private Task SendAsync(ServerSession session, IPacket packet)
        {
            Log?.Invoke($"{session.User.Username} <- {packet}");
            return PublishAsync(session.OutTopic, _serializer.SerializePacket(packet, UserPacketsCompressed));
        }

        private Task PublishAsync(string topic, byte[] payload, bool retain = false)
        {
            var message = new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).WithRetainFlag(retain).Build();
            return _broker.InjectApplicationMessage(new InjectedMqttApplicationMessage(message) { SenderClientId = ServiceClientId });
        }

        public void Dispose()
        {
            _heartbeatTimer?.Dispose();
            _pairing?.Dispose();
            _work.Writer.TryComplete();
            _cts.Cancel();
            Task.Run(() => _broker.StopAsync(new MqttServerStopOptions())).Wait(TimeSpan.FromSeconds(5));
            _broker.Dispose();
        }

        private class ServerSession
        {
            public string MqttClientId;
            public ServerUser User;
            public string OutTopic;
            public string InTopic;
            public bool Confirmed;
            public bool SubscriptionEnabled;
            public readonly Dictionary<string, FirmwareUpload> Uploads = new Dictionary<string, FirmwareUpload>();
        }

        private class FirmwareUpload
        {
            public ulong Size;
            public string Md5;
            public readonly List<byte> Data = new List<byte>();
        }
    }
}
