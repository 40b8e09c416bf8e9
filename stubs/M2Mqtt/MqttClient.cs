// Stands in for the M2Mqtt fork's client, uPLibrary.Networking.M2Mqtt.MqttClient (not served here); the MQTT work is done by MQTTnet 5.
using System;
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using M2MqttCommon;
using M2MqttCommon.Exceptions;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// Publish, Subscribe and Unsubscribe return a message id of their own at once and raise the
    /// matching event with it from the thread pool when MQTTnet's operation ends. Received messages
    /// and ConnectionClosed are raised one after another, in order, off MQTTnet's receive loop.
    /// </summary>
    public class MqttClient : IM2MMqttClient
    {
        /// <summary>Bounds the connect (and each later broker round trip) and the host name lookup before it.</summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan DnsResolveTimeout = TimeSpan.FromSeconds(10);

        private readonly IMqttClient _client;
        private readonly object _dispatchLock = new object();
        private Task _dispatch = Task.CompletedTask;
        private int _lastMessageId;

        public MqttClient()
        {
            _client = new MqttClientFactory().CreateMqttClient();
            _client.ApplicationMessageReceivedAsync += OnApplicationMessageReceived;
            _client.DisconnectedAsync += OnDisconnected;
        }

        public event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        public event EventHandler ConnectionClosed;
        public event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        public event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        public event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

        public bool IsConnected => _client.IsConnected;

        public async Task<M2MqttConnectResultType> Connect(string host, int port, bool cleanSession, ushort keepAlive, string clientId,
            string willTopic, string willMessage, byte willQos, bool willRetain, string username, string password)
        {
            if (!IPAddress.TryParse(host, out _))
            {
                var resolve = Dns.GetHostAddressesAsync(host);
                if (await Task.WhenAny(resolve, Task.Delay(DnsResolveTimeout)) != resolve)
                {
                    return M2MqttConnectResultType.DnsResolveTimeout;
                }
                try
                {
                    if ((await resolve).Length == 0)
                    {
                        return M2MqttConnectResultType.HostNotFound;
                    }
                }
                catch (SocketException)
                {
                    return M2MqttConnectResultType.HostNotFound;
                }
            }

            var options = new MqttClientOptionsBuilder()
                .WithTcpServer(host, port)
                .WithClientId(clientId)
                .WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlive))
                .WithTimeout(ConnectTimeout);
            if (username != null)
            {
                options.WithCredentials(username, password);
            }
            if (willTopic != null)
            {
                options.WithWillTopic(willTopic)
                    .WithWillPayload(willMessage ?? string.Empty)
                    .WithWillQualityOfServiceLevel((MqttQualityOfServiceLevel)willQos)
                    .WithWillRetain(willRetain);
            }

            try
            {
                var result = await _client.ConnectAsync(options.Build(), CancellationToken.None);
                return ToConnectResultType(result.ResultCode);
            }
            catch (Exception exception)
            {
                var resultType = ToConnectResultType(exception);
                if (resultType == null)
                {
                    throw new MqttConnectionException($"Connect to {host}:{port} failed: {exception.Message}", exception);
                }
                return resultType.Value;
            }
        }

        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            if (!_client.IsConnected)
            {
                return 0;
            }

            var messageId = NextMessageId();
            var applicationMessage = new MqttApplicationMessageBuilder()
                .WithTopic(topic)
                .WithPayload(message ?? Array.Empty<byte>())
                .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)qosLevel)
                .WithRetainFlag(retain)
                .Build();
            WhenDone(_client.PublishAsync(applicationMessage, CancellationToken.None), task =>
            {
                var isPublished = task.Status == TaskStatus.RanToCompletion &&
                                  (task.Result.IsSuccess || task.Result.ReasonCode == MqttClientPublishReasonCode.NoMatchingSubscribers);
                MqttMsgPublished?.Invoke(this, new MqttMsgPublishedEventArgs(messageId, isPublished));
            });
            return messageId;
        }

        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            if (!_client.IsConnected)
            {
                return 0;
            }

            var messageId = NextMessageId();
            var options = new MqttClientSubscribeOptionsBuilder();
            for (var i = 0; i < topics.Length; i++)
            {
                options.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            }
            // Only a subscribe the broker acknowledged raises the event; a failed one raises nothing.
            WhenDone(_client.SubscribeAsync(options.Build(), CancellationToken.None), task =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    MqttMsgSubscribed?.Invoke(this, new MqttMsgSubscribedEventArgs(messageId));
                }
            });
            return messageId;
        }

        public ushort Unsubscribe(string[] topics)
        {
            if (!_client.IsConnected)
            {
                return 0;
            }

            var messageId = NextMessageId();
            var options = new MqttClientUnsubscribeOptionsBuilder();
            foreach (var topic in topics)
            {
                options.WithTopicFilter(topic);
            }
            WhenDone(_client.UnsubscribeAsync(options.Build(), CancellationToken.None), task =>
            {
                if (task.Status == TaskStatus.RanToCompletion)
                {
                    MqttMsgUnsubscribed?.Invoke(this, new MqttMsgUnsubscribedEventArgs(messageId));
                }
            });
            return messageId;
        }

        public async Task Disconnect()
        {
            if (_client.IsConnected)
            {
                await _client.DisconnectAsync(new MqttClientDisconnectOptionsBuilder().Build(), CancellationToken.None);
            }
        }

        /// <summary>Ids run 1..65535 and wrap; 0 is kept for "not sent".</summary>
        private ushort NextMessageId()
        {
            return (ushort)((uint)(Interlocked.Increment(ref _lastMessageId) - 1) % ushort.MaxValue + 1);
        }

        private static void WhenDone<T>(Task<T> operation, Action<Task<T>> raise)
        {
            operation.ContinueWith(raise, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
        }

        private void Dispatch(Action raise)
        {
            lock (_dispatchLock)
            {
                _dispatch = _dispatch.ContinueWith(_ => raise(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
            }
        }

        private Task OnApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs args)
        {
            // The payload buffer belongs to MQTTnet, so it is copied before the handler returns.
            var topic = args.ApplicationMessage.Topic;
            var message = args.ApplicationMessage.Payload.ToArray();
            Dispatch(() => MqttMsgPublishReceived?.Invoke(this, new MqttMsgPublishEventArgs(topic, message)));
            return Task.CompletedTask;
        }

        private Task OnDisconnected(MqttClientDisconnectedEventArgs args)
        {
            // MQTTnet also reports a connect that failed; only a connection that was up gets closed.
            if (args.ClientWasConnected)
            {
                Dispatch(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
            }
            return Task.CompletedTask;
        }

        private static M2MqttConnectResultType ToConnectResultType(MqttClientConnectResultCode resultCode)
        {
            switch (resultCode)
            {
                case MqttClientConnectResultCode.Success:
                    return M2MqttConnectResultType.Success;
                case MqttClientConnectResultCode.UnsupportedProtocolVersion:
                    return M2MqttConnectResultType.BadMqttVersion;
                case MqttClientConnectResultCode.MalformedPacket:
                case MqttClientConnectResultCode.ProtocolError:
                    return M2MqttConnectResultType.BadMqttProtocol;
                case MqttClientConnectResultCode.BadUserNameOrPassword:
                    return M2MqttConnectResultType.UserNameMalformed;
                case MqttClientConnectResultCode.NotAuthorized:
                case MqttClientConnectResultCode.Banned:
                case MqttClientConnectResultCode.BadAuthenticationMethod:
                    return M2MqttConnectResultType.AccessDenied;
                case MqttClientConnectResultCode.ServerUnavailable:
                case MqttClientConnectResultCode.ServerBusy:
                case MqttClientConnectResultCode.UseAnotherServer:
                case MqttClientConnectResultCode.ServerMoved:
                case MqttClientConnectResultCode.ConnectionRateExceeded:
                    return M2MqttConnectResultType.ServerUnavailable;
                default:
                    return M2MqttConnectResultType.ConnectionRefused;
            }
        }

        /// <summary>
        /// The result for a connect that threw, from the socket error or timeout inside it; null
        /// for anything that is no network failure.
        /// </summary>
        private static M2MqttConnectResultType? ToConnectResultType(Exception exception)
        {
            for (var inner = exception; inner != null; inner = inner.InnerException)
            {
                switch (inner)
                {
                    case SocketException socketException:
                        switch (socketException.SocketErrorCode)
                        {
                            case SocketError.ConnectionRefused:
                                return M2MqttConnectResultType.ConnectionRefused;
                            case SocketError.HostNotFound:
                            case SocketError.NoData:
                            case SocketError.TryAgain:
                                return M2MqttConnectResultType.HostNotFound;
                            case SocketError.TimedOut:
                                return M2MqttConnectResultType.ConnectTimeout;
                            default:
                                return M2MqttConnectResultType.ConnectionFailed;
                        }
                    case MqttCommunicationTimedOutException _:
                    case TimeoutException _:
                    case OperationCanceledException _:
                        return M2MqttConnectResultType.ConnectTimeout;
                }
            }

            return exception is MqttCommunicationException ? M2MqttConnectResultType.ConnectionFailed : (M2MqttConnectResultType?)null;
        }
    }
}
