/*
 * Wraps an MQTT client connection handler as a user session and shares that one handler with node,
 * thing-management and firmware services. Every packet the handler delivers is passed on to
 * subscribers and then routed by packet type. Heartbeats update statistics. A successful
 * session-create ack swaps the login credential for a session token and seeds the node service,
 * while node updates and acks go to the node service. Handler state changes are mirrored into
 * State. Shutdown is one-way: it detaches from the handler, disposes the services and handler, and
 * raises ShutDown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talvenor.Api;
using Talvenor.Api.Enums;
using Talvenor.Api.Login;
using Talvenor.Api.Login.Credentials;
using Talvenor.Common;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using Talvenor.Helpers;
using CommonLib.Logging;

namespace Talvenor.Client.Services
{
    public class TalvenorUser : IClientConnection
    {
        /// <summary>
        /// Incremented in each constructor and decremented only in Shutdown, so an instance that is
        /// never shut down stays counted.
        /// </summary>
        public static int NumberOfRunningInstances;

        private readonly IClientConnectionHandler _clientConnectionHandler;

        private readonly RandomStringGenerator _randomStringGenerator = new RandomStringGenerator();
        private readonly UserStatistics _userStatistics;
        private readonly ThingManagementService _thingManagementService;
        private readonly FirmwareService _firmwareService;
        private readonly MqttFactory _mqttFactory = new MqttFactory();

        private readonly UserConfiguration _userConfiguration;

        private readonly CorrelationIdGenerator _correlationIdGenerator = new CorrelationIdGenerator();

        private NodeService _nodeService;

        private readonly CancellationTokenSource _userCancellationTokenSource = new CancellationTokenSource();

        private readonly ILogger _logger = Logger.Get<TalvenorUser>("User");

        private bool _isShutdown;

        private ITalvenorCredential _credential;

        public TalvenorUser(UserConfiguration userConfiguration)
        {
            _userConfiguration = userConfiguration;
            _credential = _userConfiguration.Credential;
            State = ClientConnectionState.Stopped;
            NumberOfRunningInstances++;

            // The handler receives SessionCreatePacketFactory as a callback, so each
            // session-create packet is built when needed from the credential current at that
            // moment.
            _clientConnectionHandler = new MqttClientConnectionHandler("User", userConfiguration.TimeoutForSessionCreation,
                _mqttFactory,SessionCreatePacketFactory,
                CommonConstants.UserRequestTopic,
                CommonConstants.UserResponseTopic,
                true);

            // Created before FirmwareService because FirmwareService takes it as a dependency; all
            // three services share the same handler.
            _nodeService = new NodeService(_clientConnectionHandler);

            // The client id starts empty and is read from the connection handler once statistics start.
            _userStatistics = new UserStatistics(string.Empty);
            _thingManagementService = new ThingManagementService(_clientConnectionHandler);

            _firmwareService = new FirmwareService(_clientConnectionHandler, _correlationIdGenerator, _nodeService);

            // Wiring the handler events in the constructor, before Start, means no early state
            // change or packet is missed.
            SubscribeToEvents();
        }

        public async Task<TalvenorConnectionResultType> Start(CancellationToken cancellationToken = default(CancellationToken))
        {
            // The cast succeeds because the constructor always creates an
            // MqttClientConnectionHandler.
            _userStatistics.Start( _userConfiguration, (MqttClientConnectionHandler) _clientConnectionHandler);
            // Passes _credential rather than the configured credential, so once a login has
            // succeeded, a later Start sends the session token instead.
            var startResult = await _clientConnectionHandler.Start(_userConfiguration.ConnectionString, _credential, false, cancellationToken);
            if (startResult == TalvenorConnectionResultType.Success)
            {
                _userStatistics.ReportSuccessfulConnect();
                
            }
            return startResult;
        }

        public event EventHandler<UserAuthenticatedArgs> Authenticated;

        public event EventHandler<TalvenorConnectionResultType> AuthenticationFailed;

        public event EventHandler ShutDown;

        public IUserStatistics Statistics => _userStatistics;

        public IThingManagementService ThingManagement => _thingManagementService;

        public IFirmwareService FirmwareService => _firmwareService;

        public INodeService Nodes => _nodeService;

        public event EventHandler Heartbeat;


        public event EventHandler<IPacket> OnPacketSending;
        public event EventHandler<IPacket> OnPacketReceived;

        /// <summary>
        /// Each call produces a new 20-character login token, and the credential field is read at
        /// call time, so it reflects any session token already received.
        /// </summary>
        private ISessionCreatePacket SessionCreatePacketFactory()
        {
            var loginToken = _randomStringGenerator.GetRandomString(20);
            return new UserSessionCreatePacket
            {
                ThingToken = string.Empty,
                LoginToken = loginToken,
                NodeValueChangeSubscriptionEnabled = _nodeService.NodeChangeSubscriptionEnabled,
                Credential = _credential,
                HardwareId = _userConfiguration.HardwareId

            };
        }

        private void SubscribeToEvents()
        {
            _clientConnectionHandler.StateChanged += ClientConnectionHandlerOnStateChanged;
            _clientConnectionHandler.OnIncomingPacket += ClientConnectionHandlerOnOnIncomingPacket; 
            _clientConnectionHandler.OnPacketSending += ClientConnectionHandlerOnOnPacketSending;
        }

        private void UnsubscribeFromEvents()
        {
            _clientConnectionHandler.StateChanged -= ClientConnectionHandlerOnStateChanged;
            _clientConnectionHandler.OnIncomingPacket -= ClientConnectionHandlerOnOnIncomingPacket;
            _clientConnectionHandler.OnPacketSending -= ClientConnectionHandlerOnOnPacketSending;
        }

        private void ClientConnectionHandlerOnOnPacketSending(object sender, IPacket packet)
        {
            OnPacketSending.SafeRaiseEvent(this, packet);
        }


        private void ClientConnectionHandlerOnOnIncomingPacket(object sender, IPacket talvenorPacket)
        {
            // Once Shutdown has set this flag, packets are dropped, including any delivered while
            // the handler is still being stopped.
            if (_isShutdown)
            {
                return;
            }

            // Raised for every packet, before any type-specific handling, so subscribers also see
            // heartbeats and acks.
            OnPacketReceived.SafeRaiseEvent(this, talvenorPacket);


            if (talvenorPacket.PacketType == TalvenorPacketType.Heartbeat)
            {
                _userStatistics.ReportHeartbeatReceived();
                Heartbeat.SafeRaiseEvent(this, EventArgs.Empty);
            }

            if (talvenorPacket.PacketType == TalvenorPacketType.ClientSessionCreateAck)
            {
                // The cast assumes the handler delivers this packet type only as a
                // UserSessionCreateAckPacket; any other class would throw InvalidCastException.
                var userSessionCreateAck = (UserSessionCreateAckPacket) talvenorPacket;
                if (userSessionCreateAck.Type == LoginResponseType.Success)
                {
                    // The credential is replaced before Authenticated is raised, so handlers of
                    // that event, and any later reconnect, already use the session token.
                    _credential = new SessionTokenCredential(userSessionCreateAck.SessionToken);
                    _nodeService.ProcessInitialPacket(userSessionCreateAck);

                    _userStatistics.ReportUsernameChanged(userSessionCreateAck.Username);

                    Authenticated.SafeRaiseEvent(this, new UserAuthenticatedArgs(userSessionCreateAck.SessionToken));
                }
                else if (userSessionCreateAck.Type == LoginResponseType.InvalidCredentials)
                {
                    AuthenticationFailed.SafeRaiseEvent(this, TalvenorConnectionResultType.InvalidCredentials);
                }
            }

            if (talvenorPacket.PacketType == TalvenorPacketType.UpdateNodesFromThing)
            {
                _nodeService.ProcessUpdatePacket((UpdateNodesFromThingPacket) talvenorPacket);
            }

            if (talvenorPacket.PacketType == TalvenorPacketType.AckToClient)
            {
                _nodeService.ProcessUpdateAck((UpdateNodesFromUserAck) talvenorPacket);
            }
        }
        
        private void ClientConnectionHandlerOnStateChanged(object sender, ConnectionStateChangedArgs args)
        {
            // Duplicate states from the handler are filtered in ChangeState.
            ChangeState(args.CurrentState);
        }

        public async Task Stop()
        {
            _logger.MethodName();
            // Unlike Shutdown, this keeps the event subscriptions and services, so the instance
            // can be started again.
            await _clientConnectionHandler.Stop();
            _userStatistics.Shutdown();
        }


        public async Task Shutdown()
        {
            _logger.MethodName();

            // A second call throws, so disposal and the counter decrement happen at most once.
            if (_isShutdown)
            {
                throw new InvalidOperationException("User is already shutdown");
            }

            _isShutdown = true;

            // Detaching first means handler state changes during the stop below no longer reach
            // ChangeState, so State keeps its last value.
            UnsubscribeFromEvents();
            _userStatistics.Shutdown();
            // The field is cleared before disposal, so Nodes returns null after shutdown.
            var nodeService = _nodeService;
            _nodeService = null;
            nodeService.Dispose();
            
            await _clientConnectionHandler.Stop();
            _clientConnectionHandler.Dispose();

            // The source is cancelled but never disposed here.
            _userCancellationTokenSource.Cancel();

            // Raised only after the handler has been stopped and disposed.
            ShutDown.SafeRaiseEvent(this,EventArgs.Empty);

            NumberOfRunningInstances--;
        }

        public ClientConnectionState State { get; private set; }

        public event EventHandler<ClientConnectionState> StateChanged;

        private void ChangeState(ClientConnectionState userState)
        {
            // Repeated states are ignored, so StateChanged fires only on a real transition.
            if (State == userState)
            {
                return;
            }

            State = userState;
            if (State == ClientConnectionState.Connected)
            {
                // This counts every transition into Connected, including
                // reconnects, in addition to the report made when Start succeeds.
                _userStatistics.ReportSuccessfulConnect();
            }
            
            // Raised after State is updated, so subscribers reading State see the new value.
            StateChanged.SafeRaiseEvent(this, userState);
        }

    }
}
