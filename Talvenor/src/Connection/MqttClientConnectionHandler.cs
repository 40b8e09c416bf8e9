/*
 * Keeps one client connected to the service over MQTT. Start reads the broker address and runs
 * attempts through ConnectAndCreateSession, which under _connectLock connects to the broker,
 * checks that the service is available, exchanges the session-create request and ack, subscribes
 * to the session's incoming topic and publishes a confirmation. Afterwards packets leave through
 * SendPacketAsync and PublishPacket and arrive through MqttClientOnPublishReceived, which answers
 * heartbeats itself and hands each decoded packet to OnIncomingPacket. A drop while Connected
 * starts Reconnect, which retries with doubling waits until it succeeds, meets a result not worth
 * retrying, or the run token is cancelled by Stop, Dispose or a logout from the service. After
 * construction State changes only through ChangeState, and each change raises StateChanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AsyncMqtt.Mqtt;
using CommonLib.Extensions;
using CommonLib.Logging;
using CommonLib.Tasks;
using Talvenor.Api;
using Talvenor.Api.Enums;
using Talvenor.Api.Login;
using Talvenor.Api.Login.Credentials;
using Talvenor.Common;
using Talvenor.Connection.DomainObjects;
using Talvenor.Connection.Helpers;
using Talvenor.Helpers;
using Talvenor.Serialization;

namespace Talvenor.Connection
{
    /// <summary>
    /// Connects to the broker, creates a session with the service and then exchanges packets on the
    /// session's two topics. One MQTT client serves the whole life of the handler, so statistics
    /// read from MqttClient keep counting across reconnects.
    /// </summary>
    public class MqttClientConnectionHandler : IClientConnectionHandler
    {
        /// <summary>
        /// Tag of the log entries of every handler created afterwards; the ctor's tag is the sub tag.
        /// </summary>
        public static string LogTagName { get; set; } = "MqttConnectionHandler";

        /// <summary>
        /// Used when the connection string gives no port: Uri.Port is -1 for a scheme without a
        /// known default, and then 1883 is taken.
        /// </summary>
        private const int DefaultPort = 1883;

        /// <summary>
        /// Published by the broker on the last-will topic when the client drops without saying
        /// goodbye; the opposite of the service's "1" status.
        /// </summary>
        private const string LastWillMessage = "0";

        /// <summary>
        /// Retry waits start at 1 s and double up to the 30 s cap below.
        /// </summary>
        private static readonly TimeSpan MinRetryDelay = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan MaxRetryDelay = TimeSpan.FromSeconds(30);

        private readonly ILogger _logger;
        private readonly TimeSpan _sessionCreateTimeout;
        private readonly Func<ISessionCreatePacket> _sessionCreatePacketFactory;
        private readonly string _requestTopic;
        private readonly string _responseTopic;
        private readonly bool _compressPackets;
        /// <summary>
        /// One serializer per handler; _compressPackets is passed on every call to choose between
        /// the compressed and the plain form.
        /// </summary>
        private readonly IPacketSerializer _packetSerializer = new NewPacketSerializer();
        /// <summary>
        /// Guards only the compare-and-set of State in ChangeState; the events are raised outside
        /// it.
        /// </summary>
        private readonly object _stateLock = new object();

        /// <summary>
        /// Held by a connect attempt for its whole length and by Stop while it disconnects, so a
        /// stop never races a half finished connect.
        /// </summary>
        private readonly SemaphoreSlim _connectLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Created by each Start and cancelled by Stop, Dispose, a failed start or a logout from
        /// the service; its token ends Start's retries and the background Reconnect loop.
        /// </summary>
        private CancellationTokenSource _runCancellationTokenSource;
        /// <summary>
        /// The credential, host and port are set by Start and reused by every reconnect attempt.
        /// </summary>
        private ITalvenorCredential _credential;
        private string _hostname;
        private int _port;
        private bool _isDisposed;

        /// <summary>
        /// The request and response topics are prefixes: the session-create packet goes to the
        /// request topic plus the client id, and the ack is read from the response topic plus the
        /// packet's login token. With compressPackets every packet is written and read in the LZ4
        /// form of the serializer, so the service must use the same form for this kind of client.
        /// </summary>
        public MqttClientConnectionHandler(string tag, TimeSpan sessionCreateTimeout, IMqttFactory mqttFactory,
            Func<ISessionCreatePacket> sessionCreatePacketFactory, string requestTopic, string responseTopic,
            bool compressPackets)
        {
            // The full tag becomes "LogTagName:tag", so each handler's entries can be told apart.
            _logger = Logger.Get(LogTagName, tag);
            _sessionCreateTimeout = sessionCreateTimeout;
            _sessionCreatePacketFactory = sessionCreatePacketFactory ?? throw new ArgumentNullException(nameof(sessionCreatePacketFactory));
            _requestTopic = requestTopic;
            _responseTopic = responseTopic;
            _compressPackets = compressPackets;
            // Set directly, not through ChangeState, so no StateChanged event is raised for the
            // initial state.
            State = ClientConnectionState.Stopped;

            MqttClient = mqttFactory.Create(tag);
            // Attached once for the handler's whole life and detached only by Dispose.
            MqttClient.PublishReceived += MqttClientOnPublishReceived;
            MqttClient.ConnectionClosed += MqttClientOnConnectionClosed;
        }

        public IMqttClient MqttClient { get; }

        public string ClientInServerOutTopic { get; private set; }

        public string ClientOutServerInTopic { get; private set; }

        /// <summary>
        /// Picked once per Start and kept for reconnects, so the broker replaces a stale connection
        /// of the same client.
        /// </summary>
        public string ClientId { get; private set; }

        public ClientConnectionState State { get; private set; }

        public event EventHandler<IPacket> OnIncomingPacket;

        public event EventHandler<IPacket> OnPacketSending;

        public event EventHandler<ConnectionStateChangedArgs> StateChanged;

        /// <summary>
        /// Returns once the session is created or the attempt failed. With retryOnFailure a failed
        /// attempt is repeated until it succeeds, the credentials are refused or the token or Stop
        /// cancels it. A connection lost after a successful start is re-created in the background
        /// until Stop.
        /// </summary>
        public async Task<TalvenorConnectionResultType> Start(string connectionString, ITalvenorCredential credential, bool retryOnFailure = false, CancellationToken cancellationToken = default)
        {
            // The anonymous object is logged through its ToString, for example "Start {
            // connectionString = ..., retryOnFailure = True }".
            _logger.MethodName(new { connectionString, retryOnFailure });
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(MqttClientConnectionHandler));
            }

            // Only a stopped handler can start, so one stopped by Stop or left Stopped by a failed
            // start can be started again with new settings.
            if (State != ClientConnectionState.Stopped)
            {
                throw new InvalidOperationException($"Connection handler already started, state {State}");
            }

            // A malformed string throws here, before any of the fields below are changed.
            var uri = new Uri(connectionString);
            uri.ValidateTalvenorUri();
            _hostname = uri.Host;
            _port = uri.Port > 0 ? uri.Port : DefaultPort;
            _credential = credential ?? throw new ArgumentNullException(nameof(credential));
            ClientId = credential.ToMqttClientId();

            // The local copy is the source this call cancels when it gives up, whatever the field
            // holds by then.
            var runCancellationTokenSource = new CancellationTokenSource();
            _runCancellationTokenSource = runCancellationTokenSource;

            // The start is cancelled by either the caller's token or the run source; this linked
            // source is disposed when Start returns, while the run source lives on for reconnects.
            using (var startCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(runCancellationTokenSource.Token, cancellationToken))
            {
                var startToken = startCancellationTokenSource.Token;
                var retryDelay = MinRetryDelay;
                while (true)
                {
                    var result = await ConnectAndCreateSession(startToken);
                    if (result == TalvenorConnectionResultType.Success)
                    {
                        return result;
                    }

                    // A failure after cancellation is reported as Cancelled whatever the attempt
                    // returned, so a ConnectTimeout caused by the token becomes Cancelled, which
                    // is never retried.
                    if (startToken.IsCancellationRequested)
                    {
                        result = TalvenorConnectionResultType.Cancelled;
                    }

                    // Without retryOnFailure the first failure ends Start; with it only Cancelled,
                    // InvalidCredentials and ProtocolViolation do.
                    if (!retryOnFailure || !IsWorthRetrying(result))
                    {
                        _logger.Warn("Start failed: {0}", result);
                        runCancellationTokenSource.SafeCancel();
                        ChangeState(ClientConnectionState.Stopped);
                        return result;
                    }

                    _logger.Info("Start attempt failed: {0}, retrying in {1}", result, retryDelay);
                    // Stop or the caller's token during the wait ends Start with Cancelled.
                    if (await TaskEx.Delay(retryDelay, startToken) != DelayResult.Ok)
                    {
                        ChangeState(ClientConnectionState.Stopped);
                        return TalvenorConnectionResultType.Cancelled;
                    }

                    retryDelay = NextRetryDelay(retryDelay);
                }
            }
        }

        public async Task Stop()
        {
            _logger.MethodName(new { State });
            // Cancelled before taking the lock, so a connect attempt holding _connectLock sees its
            // token cancelled and gives the lock up sooner instead of Stop waiting out the whole
            // attempt.
            _runCancellationTokenSource?.SafeCancel();

            await _connectLock.WaitAsync();
            try
            {
                // Checked under the lock, so a second Stop, or a Stop after a failed start or
                // after Dispose, just returns.
                if (_isDisposed || State == ClientConnectionState.Stopped)
                {
                    return;
                }

                var wasConnected = State == ClientConnectionState.Connected;
                ChangeState(ClientConnectionState.ShuttingDown);
                // The logout is sent only when the session was up and the socket still is; during
                // Connecting or Authenticating it is skipped.
                if (wasConnected && MqttClient.IsConnected)
                {
                    // None is passed because the run token was cancelled above and must not cut
                    // the logout short.
                    await PublishPacket(new LogoutPacket(), ClientOutServerInTopic, CancellationToken.None);
                }

                await DisconnectMqtt();
                ChangeState(ClientConnectionState.Stopped);
            }
            finally
            {
                _connectLock.Release();
            }
        }

        public async Task<bool> SendPacketAsync(IPacket packet, CancellationToken token = default)
        {
            // Read once, so the check and the publish use the same topic even if a reconnect
            // replaces the property meanwhile.
            var topic = ClientOutServerInTopic;
            if (State != ClientConnectionState.Connected || topic == null)
            {
                _logger.Warn("Not sending {0}, state is {1}", packet, State);
                return false;
            }

            var result = await PublishPacket(packet, topic, token);
            if (result != MqttResultType.Success)
            {
                _logger.Warn("Sending {0} failed: {1}", packet, result);
            }

            // A wrong state or a failed publish gives false rather than an exception; the reason
            // is only logged.
            return result == MqttResultType.Success;
        }

        public void Dispose()
        {
            _logger.MethodName();
            if (_isDisposed)
            {
                return;
            }

            // Set first, so a later DisconnectMqtt skips the disposed client and
            // ConnectAndCreateSession answers Cancelled.
            _isDisposed = true;
            _runCancellationTokenSource?.SafeCancel();
            MqttClient.PublishReceived -= MqttClientOnPublishReceived;
            MqttClient.ConnectionClosed -= MqttClientOnConnectionClosed;
            // Dispose neither takes _connectLock nor sends a logout; it cancels the run and
            // disposes the client.
            MqttClient.Dispose();
            // Raises StateChanged only if the handler was not already Stopped.
            ChangeState(ClientConnectionState.Stopped);
        }

        private async Task<TalvenorConnectionResultType> ConnectAndCreateSession(CancellationToken cancellationToken)
        {
            try
            {
                // A token cancelled while waiting for the lock, for example while Stop holds it,
                // returns Cancelled without touching the connection.
                await _connectLock.WaitAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return TalvenorConnectionResultType.Cancelled;
            }

            try
            {
                // Checked again once the lock is held, since Dispose or Stop may have run while
                // this attempt waited.
                if (_isDisposed || cancellationToken.IsCancellationRequested)
                {
                    return TalvenorConnectionResultType.Cancelled;
                }

                var result = await TryConnectAndCreateSession(cancellationToken);
                if (result != TalvenorConnectionResultType.Success)
                {
                    // A failed step leaves the client disconnected, so the next attempt begins
                    // with a fresh broker connect.
                    await DisconnectMqtt();
                }

                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation thrown by any step also disconnects and is reported as Cancelled
                // instead of propagating.
                await DisconnectMqtt();
                return TalvenorConnectionResultType.Cancelled;
            }
            finally
            {
                // Released on every path, including cancellation, so Stop and the next attempt can
                // go ahead.
                _connectLock.Release();
            }
        }

        private async Task<TalvenorConnectionResultType> TryConnectAndCreateSession(CancellationToken cancellationToken)
        {
            // Raised on every attempt, reconnects included, so during retries listeners see
            // Disconnected -> Connecting.
            ChangeState(ClientConnectionState.Connecting);
            // The last will goes to the last-will topic of this client id, at least once and not
            // retained, so the broker announces a drop without a disconnect.
            var configuration = new MqttClientConfiguration
            {
                Hostname = _hostname,
                Port = _port,
                ClientId = ClientId,
                Credential = _credential.ToMqttCredential(),
                LastWill = new MqttWill(CommonConstants.LastWillTopicPrefix + ClientId, LastWillMessage, MqttQos.AtLeastOnce, false)
            };

            var connectResult = await MqttClient.Connect(configuration, cancellationToken);
            if (connectResult != MqttResultType.Success)
            {
                _logger.Warn("Connect to {0}:{1} failed: {2}", _hostname, _port, connectResult);
                return connectResult.ToTalvenorConnectionResultType();
            }

            // The availability check reuses the session-create timeout.
            var serviceResult = await MqttClient.CheckIfServiceIsAvailable(_sessionCreateTimeout, _logger, cancellationToken);
            if (serviceResult != TalvenorConnectionResultType.Success)
            {
                _logger.Warn("Service is not available: {0}", serviceResult);
                // Only ServiceUnavailable gets its own state; Reconnect keeps it between retries
                // instead of Disconnected, so listeners can tell the two cases apart.
                if (serviceResult == TalvenorConnectionResultType.ServiceUnavailable)
                {
                    ChangeState(ClientConnectionState.ServiceUnavailable);
                }

                return serviceResult;
            }

            ChangeState(ClientConnectionState.Authenticating);
            var createSessionResult = await CreateSession(cancellationToken);
            if (!createSessionResult.IsSuccess)
            {
                _logger.Warn("Session create failed: {0}", createSessionResult.Error);
                return createSessionResult.Error;
            }

            // Stored before the subscribe, so MqttClientOnPublishReceived already accepts packets
            // on the incoming topic when they start to arrive.
            ClientInServerOutTopic = createSessionResult.Result.ClientInServerOutTopic;
            ClientOutServerInTopic = createSessionResult.Result.ClientOutServerInTopic;

            var subscribeResult = await MqttClient.Subscribe(ClientInServerOutTopic, MqttQos.AtLeastOnce, _sessionCreateTimeout, cancellationToken);
            if (subscribeResult != MqttResultType.Success)
            {
                _logger.Warn("Subscribe to {0} failed: {1}", ClientInServerOutTopic, subscribeResult);
                return subscribeResult.ToTalvenorConnectionResultType();
            }

            // The ack reaches the listeners before the service hears the confirmation, so the
            // packets the service sends after it always find the session's nodes in place.
            RaiseIncomingPacket(_packetSerializer.DeserializePacket(createSessionResult.Packet, _compressPackets));

            // The confirmation tells the service that the ack was handled and the incoming topic
            // is subscribed.
            var confirmResult = await PublishPacket(new ClientReceivedSessionCreateAckPacket(), ClientOutServerInTopic, cancellationToken);
            if (confirmResult != MqttResultType.Success)
            {
                _logger.Warn("Session create ack confirmation failed: {0}", confirmResult);
                return confirmResult.ToTalvenorConnectionResultType();
            }

            // Connected is set only after the confirmation is published; until then
            // SendPacketAsync refuses to send.
            ChangeState(ClientConnectionState.Connected);
            return TalvenorConnectionResultType.Success;
        }

        /// <summary>
        /// Sends the packet from the factory and waits for the ack on the response topic of its
        /// login token. A refused ack is passed on to the listeners at once; an accepted one is
        /// returned with its bytes.
        /// </summary>
        private async Task<CreateSessionResult> CreateSession(CancellationToken cancellationToken)
        {
            // A new packet for each attempt, so each attempt listens on the response topic of its
            // own login token.
            var sessionCreatePacket = _sessionCreatePacketFactory();
            var requestTopic = _requestTopic + ClientId;
            var responseTopic = _responseTopic + sessionCreatePacket.LoginToken;

            // Resolves to Timeout after _sessionCreateTimeout or to Cancelled when the token
            // fires, unless an ack arrives first; no callbacks are given, and the name appears in
            // a timeout message.
            var ackReceived = new TimeoutTcs<CreateSessionResult>(_sessionCreateTimeout,
                CreateSessionResult.FromError(TalvenorConnectionResultType.Timeout), cancellationToken,
                CreateSessionResult.FromError(TalvenorConnectionResultType.Cancelled), null, null, "session_create");

            // A local handler closing over responseTopic and ackReceived; while attached it sees
            // every publish the client receives.
            void OnPublishReceived(object sender, MqttPublishReceivedArgs args)
            {
                if (args.Topic != responseTopic)
                {
                    return;
                }

                // An undecodable payload or another packet type on the response topic is ignored,
                // leaving the wait to the ack, the timeout or the token.
                if (!(_packetSerializer.DeserializePacket(args.Payload, _compressPackets) is ISessionCreateAckPacket ackPacket))
                {
                    _logger.Warn("Unexpected packet on {0}", args.Topic);
                    return;
                }

                // An accepted ack is not raised here; TryConnectAndCreateSession raises it from
                // the stored bytes after the session's topic is subscribed.
                if (ackPacket.Type == LoginResponseType.Success)
                {
                    var session = new ClientSession(ackPacket.ClientInServerOutTopic, ackPacket.ClientOutServerInTopic);
                    ackReceived.TrySetResult(CreateSessionResult.FromSuccess(session, args.Payload));
                    return;
                }

                // TrySetResult fails when a timeout, a cancellation or an earlier ack already
                // ended the wait, so only the ack that decides the result reaches the listeners.
                if (ackReceived.TrySetResult(CreateSessionResult.FromError(ToConnectionResultType(ackPacket.Type))))
                {
                    RaiseIncomingPacket(ackPacket);
                }
            }

            // Attached before subscribing, so an ack sent right after the subscribe is not missed.
            MqttClient.PublishReceived += OnPublishReceived;
            try
            {
                var subscribeResult = await MqttClient.Subscribe(responseTopic, MqttQos.AtLeastOnce, _sessionCreateTimeout, cancellationToken);
                if (subscribeResult != MqttResultType.Success)
                {
                    return CreateSessionResult.FromError(subscribeResult.ToTalvenorConnectionResultType());
                }

                var publishResult = await PublishPacket(sessionCreatePacket, requestTopic, cancellationToken);
                if (publishResult != MqttResultType.Success)
                {
                    return CreateSessionResult.FromError(publishResult.ToTalvenorConnectionResultType());
                }

                // Awaited inside the try, so the handler is detached and the response topic left
                // however the wait ends.
                return await ackReceived.Task;
            }
            finally
            {
                MqttClient.PublishReceived -= OnPublishReceived;
                if (MqttClient.IsConnected)
                {
                    await MqttClient.Unsubscribe(responseTopic);
                }
            }
        }

        private async Task DisconnectMqtt()
        {
            // After Dispose the client itself is disposed, so no disconnect is tried.
            if (_isDisposed)
            {
                return;
            }

            try
            {
                await MqttClient.Disconnect();
            }
            catch (Exception exception)
            {
                // A failed disconnect is only logged, so the cleanup in Stop and
                // ConnectAndCreateSession carries on.
                _logger.Exception(exception);
            }
        }

        private async Task<MqttResultType> PublishPacket(IPacket packet, string topic, CancellationToken cancellationToken)
        {
            // Listeners see every outgoing packet, including the session-create, confirmation and
            // logout packets, before serialization and even when serialization then fails.
            OnPacketSending.SafeRaiseEvent(this, packet);

            byte[] data;
            try
            {
                data = _packetSerializer.SerializePacket(packet, _compressPackets);
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
                // A serialization failure is reported as Other instead of throwing to the sender.
                return MqttResultType.Other;
            }

            // Every packet is sent at least once and not retained, so the service may receive the
            // same packet twice.
            return await MqttClient.Publish(topic, data, MqttQos.AtLeastOnce, false, cancellationToken);
        }

        private void MqttClientOnPublishReceived(object sender, MqttPublishReceivedArgs args)
        {
            // Read once; it stays null until the first session is created, so earlier publishes,
            // including the session-create ack on its own topic, are left to CreateSession's
            // handler.
            var inTopic = ClientInServerOutTopic;
            if (inTopic == null || args.Topic != inTopic)
            {
                return;
            }

            var packet = _packetSerializer.DeserializePacket(args.Payload, _compressPackets);
            // A payload the serializer cannot turn into a packet is logged and dropped.
            if (packet == null)
            {
                _logger.Error("Failed to deserialize packet on {0}", args.Topic);
                return;
            }

            switch (packet)
            {
                // The reply echoes the heartbeat number; the heartbeat itself is still raised to
                // the listeners below.
                case HeartbeatPacket heartbeatPacket:
                    // Answered off the receiving thread, which has to stay free for the broker's
                    // publish acknowledgement.
                    Task.Run(() => SendPacketAsync(new HeartbeatPacket(heartbeatPacket.HeartbeatNumber)));
                    break;

                case LogoutPacket _:
                    _logger.Warn("Service ended the session");
                    // The state leaves Connected, so the closure that follows does not start
                    // Reconnect, and the cancelled run source ends a reconnect loop already
                    // running.
                    _runCancellationTokenSource?.SafeCancel();
                    ChangeState(ClientConnectionState.ShuttingDown);
                    break;

                case ProtocolViolationPacket _:
                    _logger.Error("Service reported a protocol violation");
                    break;
            }

            // Every decoded packet on the incoming topic, heartbeats, logouts and violations
            // included, reaches OnIncomingPacket.
            RaiseIncomingPacket(packet);
        }

        private void MqttClientOnConnectionClosed(object sender, EventArgs args)
        {
            // Closures during a connect attempt or a stop are handled there; only a connection
            // that was up is re-created here.
            if (!ChangeState(ClientConnectionState.Disconnected, ClientConnectionState.Connected))
            {
                return;
            }

            _logger.Warn("Connection lost, reconnecting");
            // Read once into a local, since Stop or Dispose may change the field concurrently.
            var runCancellationTokenSource = _runCancellationTokenSource;
            if (runCancellationTokenSource != null)
            {
                // Reconnect is async void and returns at its first await, so this event handler
                // does not hold up the client's closing path.
                Reconnect(runCancellationTokenSource.Token);
            }
        }

        private async void Reconnect(CancellationToken cancellationToken)
        {
            var retryDelay = MinRetryDelay;
            try
            {
                // The first attempt also waits MinRetryDelay, so a drop is retried after 1 s, then
                // after 2, 4, 8 s and so on; a cancelled wait ends the loop.
                while (await TaskEx.Delay(retryDelay, cancellationToken) == DelayResult.Ok)
                {
                    var result = await ConnectAndCreateSession(cancellationToken);
                    // Success has already set Connected inside the attempt; cancellation ends the
                    // loop without changing the state here.
                    if (result == TalvenorConnectionResultType.Success || cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (!IsWorthRetrying(result))
                    {
                        _logger.Error("Reconnect failed: {0}, giving up", result);
                        // A result not worth retrying (Cancelled, InvalidCredentials or
                        // ProtocolViolation) ends the loop with Stopped.
                        ChangeState(ClientConnectionState.Stopped);
                        return;
                    }

                    _logger.Info("Reconnect failed: {0}, retrying in {1}", result, retryDelay);
                    // A failed attempt leaves the state at Connecting, Authenticating or
                    // ServiceUnavailable; the first two go back to Disconnected, while
                    // ServiceUnavailable is kept so listeners still see why.
                    if (State != ClientConnectionState.ServiceUnavailable)
                    {
                        ChangeState(ClientConnectionState.Disconnected);
                    }

                    retryDelay = NextRetryDelay(retryDelay);
                }
            }
            catch (Exception exception)
            {
                // An exception leaving an async void method would be raised on the synchronization
                // context, so anything thrown here is logged instead.
                _logger.Exception(exception);
            }
        }

        private void RaiseIncomingPacket(IPacket packet)
        {
            if (packet == null)
            {
                return;
            }

            try
            {
                OnIncomingPacket.SafeRaiseEvent(this, packet);
            }
            catch (Exception exception)
            {
                // A listener's fault must not end the receiving of the next packets.
                _logger.Exception(exception);
            }
        }

        /// <summary>
        /// With onlyFrom the state changes only when it currently is that state; returns whether it
        /// changed.
        /// </summary>
        private bool ChangeState(ClientConnectionState newState, ClientConnectionState? onlyFrom = null)
        {
            ClientConnectionState previousState;
            lock (_stateLock)
            {
                // Setting the current state again is no change: nothing is raised and false is
                // returned; for example ChangeState(Disconnected, Connected) while Connecting
                // returns false and leaves Connecting.
                if (State == newState || (onlyFrom.HasValue && State != onlyFrom.Value))
                {
                    return false;
                }

                previousState = State;
                State = newState;
            }

            // Logging and the event run outside the lock, so a listener can call back into the
            // handler without blocking on _stateLock.
            _logger.Info("State {0} -> {1}", previousState, newState);
            StateChanged.SafeRaiseEvent(this, new ConnectionStateChangedArgs(previousState, newState));
            return true;
        }

        private static bool IsWorthRetrying(TalvenorConnectionResultType result)
        {
            // These three end the retries in Start and Reconnect; every other result, such as
            // Timeout or ServiceUnavailable, is retried.
            return !result.IsOneOf(TalvenorConnectionResultType.Cancelled,
                TalvenorConnectionResultType.InvalidCredentials,
                TalvenorConnectionResultType.ProtocolViolation);
        }

        private static TimeSpan NextRetryDelay(TimeSpan retryDelay)
        {
            // Doubles by ticks and caps: 1 s, 2 s, 4 s, 8 s, 16 s, then 32 s is capped to 30 s and
            // stays there.
            var next = TimeSpan.FromTicks(retryDelay.Ticks * 2);
            return next > MaxRetryDelay ? MaxRetryDelay : next;
        }

        private static TalvenorConnectionResultType ToConnectionResultType(LoginResponseType loginResponseType)
        {
            switch (loginResponseType)
            {
                case LoginResponseType.Success:
                    return TalvenorConnectionResultType.Success;
                case LoginResponseType.InvalidCredentials:
                    return TalvenorConnectionResultType.InvalidCredentials;
                case LoginResponseType.ProtocolViolation:
                    return TalvenorConnectionResultType.ProtocolViolation;
                // Any other login response becomes Other, which is retried.
                default:
                    return TalvenorConnectionResultType.Other;
            }
        }
    }
}
