/*
 * Keeps a connection-status icon in step with the signed-in user's connection state. It subscribes
 * to the user state provider and the user service as soon as it is built, and it unsubscribes only
 * in Dispose. An instance that is never disposed stays attached to those events. A state change or
 * a new user picks an image and then assigns AlertIcon through the dispatcher. An app resume
 * clears the icon the same way.
 */
using System;
using Talvenor.Connection.DomainObjects;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;

namespace BridaVo.ViewModel.Common
{
    public class AlertProviderViewModel : ViewModelBase, IDisposable
    {
        private readonly UserStateProvider _userStateProvider;
        private readonly UserService _userService;
        private readonly IDispatcherService _dispatcher;
        private FileImageSource _alertIcon;

        public AlertProviderViewModel(UserStateProvider userStateProvider, UserService userService, IDispatcherService dispatcher)
        {
            _userStateProvider = userStateProvider;
            _userService = userService;
            _dispatcher = dispatcher;
            SubscribeToEvents();
        }

        public FileImageSource AlertIcon
        {
            get => _alertIcon;
            set => Set(ref _alertIcon, value);
        }

        /// <summary>
        /// No state yet and every failure state show alert.png. Authenticating shows sync.png. Any
        /// other state, Connected included, clears the icon.
        /// </summary>
        private FileImageSource GetAlertImage(ClientConnectionState? userState)
        {
            switch (userState)
            {
                case null:
                case ClientConnectionState.Connecting:
                case ClientConnectionState.ServiceUnavailable:
                case ClientConnectionState.Disconnected:
                case ClientConnectionState.ShuttingDown:
                    return new FileImageSource { File = "alert.png" };
                case ClientConnectionState.Authenticating:
                    return new FileImageSource { File = "sync.png" };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the image on the calling thread, then hands only the property write to the
        /// dispatcher. BeginInvokeIfRequired decides whether that write runs at once or is posted.
        /// </summary>
        private void UpdateAlertIcon(ClientConnectionState? userState)
        {
            var image = GetAlertImage(userState);

            _dispatcher.BeginInvokeIfRequired(() =>
            {
                AlertIcon = image;
            });
        }

        private void SubscribeToEvents()
        {
            _userStateProvider.UserStateChanged += UserOnStateChanged;
            _userStateProvider.UserCreated += OnUserCreated;
            _userService.Resuming += UserServiceOnResuming;
        }

        private void UnsubscribeFromEvents()
        {
            _userStateProvider.UserStateChanged -= UserOnStateChanged;
            _userStateProvider.UserCreated -= OnUserCreated;
            _userService.Resuming -= UserServiceOnResuming;
        }

        private void UserServiceOnResuming(object sender, EventArgs e)
        {
            OnAppResumed();
        }

        /// <summary>
        /// On resume the icon is cleared, not recomputed. It stays empty until the next state
        /// change or user creation event.
        /// </summary>
        private void OnAppResumed()
        {
            _dispatcher.BeginInvokeIfRequired(() =>
            {
                AlertIcon = null;
            });
        }

        /// <summary>
        /// The new user's current State is used at once, so the icon is right even before that user
        /// raises any state change.
        /// </summary>
        private void OnUserCreated(object sender, Talvenor.Client.Services.TalvenorUser talvenorUser)
        {
            UpdateAlertIcon(talvenorUser.State);
        }

        private void UserOnStateChanged(object sender, ClientConnectionState? userState)
        {
            UpdateAlertIcon(userState);
        }

        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
    }
}
