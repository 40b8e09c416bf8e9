/*
 * Mirrors the connection statistics of the current user held by a UserStateProvider into bindable
 * properties. The constructor hooks the provider's state, creation and removal events and the
 * current user's statistics Changed event. Every handler ends in UpdateStatistics, which moves
 * itself onto the dispatcher thread and copies each statistic into a property through the base
 * Set. When a user is created, its statistics are subscribed and the view refreshed; on removal
 * that subscription is dropped. Dispose detaches both sets of handlers, and the provider keeps a
 * reference to this instance through them until it is called.
 */
using System;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;
using BridaVo.Services;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel
{
    public class ConnectionDetailsViewModel : ViewModelBase, IDisposable
    {
        private readonly UserStateProvider _userStateProvider;
        private readonly IDispatcherService _dispatcherService;
        /// <summary>
        /// Parameterless creation delegate that returns a new instance of this view model.
        /// </summary>
        public delegate ConnectionDetailsViewModel Factory();

        /// <summary>
        /// Backing fields for the properties below, filled from the user's statistics by
        /// UpdateStatistics.
        /// </summary>
        private int _reconnectCount;
        private string _userStatus;
        private int _heartbeatsReceived;
        private TimeSpan _timeSinceStartup;
        private TimeSpan? _timeSinceLastConnect;
        private string _serverName;
        private string _username;
        private int _messagesSent;
        private int _messagesReceived;
        private string _inTopic;
        private string _outTopic;
        private string _clientId;
        private TimeSpan? _lastConnectingTime;
        private TimeSpan _totalOnlineTime;
        private TimeSpan _totalOfflineTime;

        public ConnectionDetailsViewModel(
            AlertProviderViewModel alertProviderViewModel,
            UserStateProvider userStateProvider,
            IDispatcherService dispatcherService)
        {
            _dispatcherService = dispatcherService;
            AlertProvider = alertProviderViewModel;
            _userStateProvider = userStateProvider;

            // The provider must be assigned before these calls because both read it; the first
            // UpdateStatistics fills the properties from any user that already exists.
            SubscribeToEvents();
            SubscribeToUserEvents();

            UpdateStatistics();
        }

        private void SubscribeToEvents()
        {
            _userStateProvider.UserStateChanged += UserOnStateChanged;
            _userStateProvider.UserCreated += OnUserCreated;
            _userStateProvider.UserRemoved += OnUserRemoved;
        }

        private void UnsubscribeFromEvents()
        {
            _userStateProvider.UserStateChanged -= UserOnStateChanged;
            _userStateProvider.UserCreated -= OnUserCreated;
            _userStateProvider.UserRemoved -= OnUserRemoved;
        }

        private void SubscribeToUserEvents()
        {
            // The provider and its User may both be null here; with no user nothing is subscribed,
            // and OnUserCreated subscribes later.
            var statistics = _userStateProvider?.User?.Statistics;
            if (statistics != null)
            {
                statistics.Changed += UserStatisticsOnChanged;
            }
        }

        private void UnsubscribeFromUserEvents()
        {
            var statistics = _userStateProvider?.User?.Statistics;
            if (statistics != null)
            {
                statistics.Changed -= UserStatisticsOnChanged;
            }
        }

        public AlertProviderViewModel AlertProvider { get; }

        private void OnUserCreated(object sender, TalvenorUser user)
        {
            // Subscribing before the refresh means a statistics change that arrives after the read
            // still triggers another update.
            SubscribeToUserEvents();
            UpdateStatistics();
        }

        public void OnUserRemoved(object sender, TalvenorUser user)
        {
            // Only detaches the handler; the properties keep their last statistics values until
            // the next update.
            UnsubscribeFromUserEvents();
        }

        private void UserOnStateChanged(object sender, ClientConnectionState? talvenorUserStatus)
        {
            UpdateStatistics();
        }

        private void UserStatisticsOnChanged(object sender, EventArgs eventArgs)
        {
            UpdateStatistics();
        }

        private void UpdateStatistics()
        {
            // Handlers may run off the dispatcher thread; in that case the method queues itself
            // with BeginInvoke and returns, so all property writes happen on the dispatcher thread
            // and the queued call reads the statistics afresh.
            if (_dispatcherService.InvokeRequired)
            {
                _dispatcherService.BeginInvoke(UpdateStatistics);
                return;
            }

            // Status is written before the null check, so with no user it becomes an empty string
            // while every other property keeps its previous value.
            UserStatus = _userStateProvider.User?.State.ToString() ?? string.Empty;
            var statistics = _userStateProvider.User?.Statistics;
            if (statistics == null)
                return;

            ReconnectCount = statistics.ReconnectCount;
            HeartbeatsReceived = statistics.HeartbeatsReceived;
            // TimeSinceLastConnect is taken from the statistics' OnlineTime value.
            TimeSinceLastConnect = statistics.OnlineTime;
            TimeSinceStartup = statistics.TimeSinceStartup;
            Username = statistics.Username;
            ServerName = statistics.ServerName;
            MessagesReceived = statistics.MessagesReceived;
            MessagesSent = statistics.MessagesSent;
            InTopic = statistics.InTopic;
            OutTopic = statistics.OutTopic;
            ClientId = statistics.ClientId;
            LastConnectingTime = statistics.LastConnectingTime;
            TotalOfflineTime = statistics.TotalOfflineTime;
            TotalOnlineTime = statistics.TotalOnlineTime;
        }

        public int ReconnectCount
        {
            get => _reconnectCount;
            set => Set(ref _reconnectCount, value);
        }

        public string UserStatus
        {
            get => _userStatus;
            set => Set(ref _userStatus, value);
        }

        public int HeartbeatsReceived
        {
            get => _heartbeatsReceived;
            set => Set(ref _heartbeatsReceived, value);
        }

        public TimeSpan TimeSinceStartup
        {
            get => _timeSinceStartup;
            set => Set(ref _timeSinceStartup, value);
        }

        public TimeSpan? TimeSinceLastConnect
        {
            get => _timeSinceLastConnect;
            set => Set(ref _timeSinceLastConnect, value);
        }

        public string ServerName
        {
            get => _serverName;
            set => Set(ref _serverName, value);
        }

        public string Username
        {
            get => _username;
            set => Set(ref _username, value);
        }

        public int MessagesSent
        {
            get => _messagesSent;
            set => Set(ref _messagesSent, value);
        }

        public int MessagesReceived
        {
            get => _messagesReceived;
            set => Set(ref _messagesReceived, value);
        }

        public string InTopic
        {
            get => _inTopic;
            set => Set(ref _inTopic, value);
        }

        public string OutTopic
        {
            get => _outTopic;
            set => Set(ref _outTopic, value);
        }

        public string ClientId
        {
            get => _clientId;
            set => Set(ref _clientId, value);
        }

        public TimeSpan? LastConnectingTime
        {
            get => _lastConnectingTime;
            set => Set(ref _lastConnectingTime, value);
        }

        public TimeSpan TotalOnlineTime
        {
            get => _totalOnlineTime;
            set => Set(ref _totalOnlineTime, value);
        }

        public TimeSpan TotalOfflineTime
        {
            get => _totalOfflineTime;
            set => Set(ref _totalOfflineTime, value);
        }

        public void Dispose()
        {
            // Drops the per-user subscription first, then the provider's three handlers.
            UnsubscribeFromUserEvents();
            UnsubscribeFromEvents();
        }
    }
}
