/*
 * Keeps a notification in step with the current user's connection state and traffic statistics.
 * The constructor subscribes to the state provider, and each created user's Statistics.Changed is
 * attached until that user is removed. A state change, a statistics change or a preference reload
 * all lead to UpdateNotification. That method does nothing until both a state and a user are
 * known, then chooses the text from the state and the preference flags. Dispose detaches the
 * provider handlers and then the user handler.
 */
using System;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;
using BridaVo.Helpers;
using BridaVo.Preferences;
using Xamarin.Forms;

namespace BridaVo.Services
{
    public class AppNotificationsService : IDisposable
    {
        private readonly INotificationService _notificationService;
        private readonly UserPreferencesService _userPreferencesService;
        private readonly UserStateProvider _userStateProvider;
        private UserPreferences _currentPreferences;
        /// <summary>
        /// Null until the provider first reports a state; while null, UpdateNotification posts
        /// nothing.
        /// </summary>
        private ClientConnectionState? _currentUserState;
        /// <summary>
        /// The user whose statistics are watched; null before the first UserCreated and after
        /// UserRemoved.
        /// </summary>
        private TalvenorUser _user;

        public AppNotificationsService(
            INotificationService notificationService,
            UserPreferencesService userPreferencesService,
            UserStateProvider userStateProvider)
        {
            _notificationService = notificationService;
            _userPreferencesService = userPreferencesService;
            _userStateProvider = userStateProvider;
            SubscribeToEvents();

            _currentPreferences = _userPreferencesService.Get();
        }

        private void SubscribeToEvents()
        {
            _userStateProvider.UserStateChanged += UserStateProviderOnUserStateChanged;

            _userStateProvider.UserCreated += OnUserCreated;
            _userStateProvider.UserRemoved += OnUserRemoved;
        }

        private void UnsubscribeFromEvents()
        {
            _userStateProvider.UserStateChanged -= UserStateProviderOnUserStateChanged;
            _userStateProvider.UserCreated -= OnUserCreated;
            _userStateProvider.UserRemoved -= OnUserRemoved;
        }

        private void OnUserCreated(object sender, TalvenorUser user)
        {
            _user = user;
            RegisterForUserEvents();
        }

        /// <summary>
        /// Detaches before clearing _user, because UnsubscribeFromUserEvents finds the handler's
        /// owner through _user.
        /// </summary>
        private void OnUserRemoved(object sender, TalvenorUser e)
        {
            UnsubscribeFromUserEvents();
            _user = null;
        }


        private void StatisticsOnChanged(object sender, EventArgs e)
        {
            UpdateNotification();
        }

        private void RegisterForUserEvents()
        {
            // Copied to a local so the null check and the subscription use the same object even if
            // _user is replaced meanwhile.
            TalvenorUser user = _user;
            if (user == null)
            {
                return;
            }

            user.Statistics.Changed += StatisticsOnChanged;
        }


        private void UnsubscribeFromUserEvents()
        {
            TalvenorUser user = _user;
            if (user == null)
            {
                return;
            }

            user.Statistics.Changed -= StatisticsOnChanged;
        }

        /// <summary>
        /// Stores the state and refreshes the notification at once, since statistics may have
        /// stopped changing.
        /// </summary>
        private void UserStateProviderOnUserStateChanged(object sender, ClientConnectionState? e)
        {
            _currentUserState = e;
            UpdateNotification();
        }

        /// <summary>
        /// Existing notifications are hidden first, so one whose flag was just turned off does not
        /// stay visible; UpdateNotification then posts again under the new preferences.
        /// </summary>
        public void UpdateNotificationPreferences()
        {
            _currentPreferences = _userPreferencesService.Get();
            _notificationService.HideNotifications();
            UpdateNotification();
        }

        private void UpdateNotification()
        {
            if (!_currentUserState.HasValue)
            {
                return;
            }

            if (_user == null)
            {
                return;
            }

            // Connected shows uptime, heartbeats and in/out message counts when
            // InfoNotificationEnabled is set. Disconnected shows a fixed launcher text when
            // RunAppNotificationEnabled is set. Each flag gates only its own branch, so with both
            // flags off nothing is posted.
            switch (_currentUserState.Value)
            {
                case ClientConnectionState.Connected:
                    if (_currentPreferences.InfoNotificationEnabled)
                    {
                        string onlineTime = _user.Statistics.OnlineTime.ToCanonicString();
                        IUserStatistics statistics = _user.Statistics;
                        _notificationService.AddNotification($"Online for {onlineTime}, " +
                                                             $"HB: {statistics.HeartbeatsReceived}, " +
                                                             $"In/Out: {statistics.MessagesReceived}/{statistics.MessagesSent}",
                            "Tap to control your things");
                    }

                    break;

                case ClientConnectionState.Disconnected:
                    if (_currentPreferences.RunAppNotificationEnabled)
                    {
                        _notificationService.AddNotification("Talvenor IOT", "Tap to see your things");
                    }

                    break;

                // Any state other than Connected or Disconnected, shown with the user's own
                // State text.
                default:
                    if (_currentPreferences.InfoNotificationEnabled)
                    {
                        _notificationService.AddNotification($"Connection status: {_user.State}",
                            $"Connected for: {_user.Statistics.OnlineTime.ToCanonicString()}, " +
                            $"HB: {_user.Statistics.HeartbeatsReceived}, " + $"InPkts: {_user.Statistics.MessagesReceived}");
                    }

                    break;
            }
        }

        /// <summary>
        /// Provider events go first so no new user can be attached while the current user's
        /// statistics handler is being removed.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromEvents();
            UnsubscribeFromUserEvents();
        }
    }
}
