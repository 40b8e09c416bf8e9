/*
 * Collects connection statistics for one client: message counts from the MQTT client, topics and
 * client ID from the connection handler, and time spent connected and disconnected. Start wires it
 * to a handler and subscribes to its state changes, which feed the time totals. Shutdown
 * unsubscribes and stops the timer loop. Changed fires on each recorded change and also once a
 * second, so listeners can refresh the time-based values. Start must run before OnlineTime is
 * read, since that property uses the handler.
 */
using System;
using System.Threading;
using AsyncMqtt.Mqtt;
using CommonLib.Extensions;
using Talvenor.Api;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using Talvenor.Helpers;

namespace Talvenor.Client.Services
{
    public class UserStatistics : IUserStatistics
    {
        private MqttClientConnectionHandler _mqttClientConnectionHandler;
        private bool _isConnected;
        /// <summary>
        /// Marks the start of the current connected or disconnected period; UpdateIsConnected adds
        /// the time since then to the total of the state being left.
        /// </summary>
        private DateTime _lastIsConnectedChange;
        private TimeSpan _totalConnectedTime;
        private TimeSpan _totalDisconnectedTime;
        private DateTime _startupTime;
        private DateTime _lastConnectTime;
        private IMqttClient _mqttClient;
        private CancellationTokenSource _cancellationTokenSource;
        private DateTime _connectingStart;

        public UserStatistics(string clientId)
        {
            ClientId = clientId;
            _totalConnectedTime = TimeSpan.Zero;
            _totalDisconnectedTime = TimeSpan.Zero;
        }

        /// <summary>
        /// Both counts read zero until Start supplies the MQTT client.
        /// </summary>
        public int MessagesSent => _mqttClient?.MessagesSent ?? 0;
        public int MessagesReceived => _mqttClient?.MessagesReceived ?? 0;

        /// <summary>
        /// Raised by each ReportSuccessfulConnect, so the first connect counts as well.
        /// </summary>
        public int ReconnectCount { get; set; } = 0;

        public string InTopic { get; private set; }
        public string OutTopic { get; private set; }
        public string ClientId { get; private set; }
        public string Username { get; private set; }
        public string ServerName { get; private set; }
        public int HeartbeatsReceived { get; set; } = 0;
        /// <summary>
        /// Measured from the last ReportSuccessfulConnect, not from the state event, and null while
        /// the handler is not Connected.
        /// </summary>
        public TimeSpan? OnlineTime
        {
            get
            {
                if (_mqttClientConnectionHandler.State != ClientConnectionState.Connected)
                {
                    return null;
                }

                return DateTime.Now - _lastConnectTime;
            }
        }

        public TimeSpan? LastConnectingTime { get; private set; }

        public TimeSpan TimeSinceStartup => DateTime.Now - _startupTime;

        /// <summary>
        /// Adds the open period while connected. For example, with Start at t=0 and a connect at
        /// t=5, reading at t=12 gives 7 seconds here and 5 seconds from TotalOfflineTime.
        /// </summary>
        public TimeSpan TotalOnlineTime
        {
            get
            {
                if (_isConnected)
                {
                    var currentConnectionLength = DateTime.Now - _lastIsConnectedChange;
                    return _totalConnectedTime + currentConnectionLength;
                }

                return _totalConnectedTime;
            }
        }

        public TimeSpan TotalOfflineTime
        {
            get
            {
                if (_isConnected)
                {
                    return _totalDisconnectedTime;
                }

                var currentDisconnectedTime = DateTime.Now - _lastIsConnectedChange;
                return _totalDisconnectedTime + currentDisconnectedTime;
            }
        }

        public event EventHandler Changed;

        public void ReportDisconnect()
        {
        }

        public void ReportSuccessfulConnect()
        {
            _lastConnectTime = DateTime.Now;
            ReconnectCount++;
            Changed.SafeRaiseEvent(this);
        }

        public void ReportHeartbeatReceived()
        {
            HeartbeatsReceived++;
            Changed.SafeRaiseEvent(this);
        }

        public void ReportUsernameChanged(string username)
        {
            Username = username;
            Changed.SafeRaiseEvent(this);
        }

        /// <summary>
        /// The startup time, the disconnected state and the server name are set before the
        /// StateChanged subscription, so the first period is measured from startup. The update loop
        /// is started without being awaited.
        /// </summary>
        public void Start(UserConfiguration userConfiguration, MqttClientConnectionHandler clientConnectionHandler)
        {
            _mqttClientConnectionHandler = clientConnectionHandler;
            _mqttClient = clientConnectionHandler.MqttClient;
            UpdateMqttStatistics();

            _startupTime = DateTime.Now;
            _lastIsConnectedChange = _startupTime;
            _isConnected = false;
            ServerName = userConfiguration.ConnectionString;
            _mqttClientConnectionHandler.StateChanged += ClientConnectionHandlerOnStateChanged;

            _cancellationTokenSource = new CancellationTokenSource();
            StatisticsUpdate(_cancellationTokenSource.Token); // Fire and forget
        }

        private void ClientConnectionHandlerOnStateChanged(object sender,
            ConnectionStateChangedArgs clientConnectionStatus)
        {
            UpdateIsConnected(clientConnectionStatus.CurrentState == ClientConnectionState.Connected);
            if (clientConnectionStatus.CurrentState == ClientConnectionState.Connecting)
            {
                _connectingStart = DateTime.Now;
            }

            // Connecting time is set only on a direct change from Disconnected to Connected,
            // measured from the last time the Connecting state was seen.
            if (clientConnectionStatus.CurrentState == ClientConnectionState.Connected &&
                clientConnectionStatus.PreviousState == ClientConnectionState.Disconnected)
            {
                LastConnectingTime = DateTime.Now - _connectingStart;
            }

            if (clientConnectionStatus.CurrentState == ClientConnectionState.Connected)
            {
                UpdateMqttStatistics();
            }
            Changed.SafeRaiseEvent(this, EventArgs.Empty);
        }
        
        private void UpdateIsConnected(bool isConnected)
        {
            // A repeated report of the same state is ignored, so no period is added twice.
            if (isConnected == _isConnected)
            {
                return;
            }

            _isConnected = isConnected;
            if (_isConnected)
            {
                // Disconnected until now
                _totalDisconnectedTime += DateTime.Now - _lastIsConnectedChange;
            }
            else
            {
                // Connected until now
                _totalConnectedTime += DateTime.Now - _lastIsConnectedChange;
            }

            _lastIsConnectedChange = DateTime.Now;
        }

        /// <summary>
        /// Replaces the ClientId given to the constructor with the handler's, on Start and on each
        /// connect.
        /// </summary>
        private void UpdateMqttStatistics()
        {
            InTopic = _mqttClientConnectionHandler.ClientInServerOutTopic;
            OutTopic = _mqttClientConnectionHandler.ClientOutServerInTopic;

            ClientId = _mqttClientConnectionHandler.ClientId;
        }

        /// <summary>
        /// Cancels at most once; the loop then ends once its delay stops returning Ok or throws.
        /// </summary>
        public void Shutdown()
        {
            _mqttClientConnectionHandler.StateChanged -= ClientConnectionHandlerOnStateChanged;
            if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Raises Changed every second until the delay result is not Ok. Any exception in the loop
        /// ends it quietly.
        /// </summary>
        private async void StatisticsUpdate(CancellationToken cancellationToken)
        {
            var interval = TimeSpan.FromSeconds(1);
            try
            {
                while (await TaskEx.Delay(interval, cancellationToken) == DelayResult.Ok)
                {
                    Changed.SafeRaiseEvent(this);
                }
            }
            catch (Exception)
            {
                // This is the way things are shut down
            }
        }
        
    }
}
