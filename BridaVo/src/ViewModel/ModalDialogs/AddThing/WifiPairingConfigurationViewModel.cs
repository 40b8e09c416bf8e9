/*
 * First WiFi page of the add-thing wizard. It reads the phone's current WiFi network, prefills the
 * password remembered for that network, and passes name, BSSID and password on to the pairing
 * page. Filling starts in the constructor and runs again on Retry, and it stops at the first
 * failed check with an error message. Every password change is written to user preferences
 * together with the network name. Next stays disabled while the password is empty.
 */
using System;
using BridaVo.Navigation;
using BridaVo.Preferences;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Plugin.Permissions.Abstractions;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    class WifiPairingConfigurationViewModel : AddThingViewModelBase
    {
        #region Command declarations
        private RelayCommand _nextCommand;
        private RelayCommand _retryCommand;
        #endregion
        #region Backing fields
        private string _password;
        private readonly Navigator _navigator;
        private readonly UserPreferencesService _userPreferencesService;
        private readonly IPlatformMethods _platformMethods;
        private string _networkName;
        private readonly PermissionService _permissionService;
        private bool _isError;
        private string _errorString;
        private string _bssid;
        #endregion
        public WifiPairingViewModel.Factory WifiPairingFactory { get; }
        public WifiPairingConfigurationViewModel(Navigator navigator, WifiPairingViewModel.Factory wifiPairingFactory, UserPreferencesService userPreferencesService, PermissionService permissionService, IPlatformMethods platformMethods)
        {
            Title = "WiFi pairing";
            _navigator = navigator;
            WifiPairingFactory = wifiPairingFactory;
            _userPreferencesService = userPreferencesService;
            _platformMethods = platformMethods;
            _permissionService = permissionService;
            FillWifiCredentials();
        }

        /// <summary>
        /// Async void. The checks run in order: WiFi connected, location permission granted,
        /// details available, frequency in band. The first failure sets its message and leaves
        /// name, BSSID and password untouched.
        /// </summary>
        private async void FillWifiCredentials()
        {
            if(!_platformMethods.IsWifiConnected())
            {
                SetError("You are not connected to any WiFi network");
                return;
            }

            var permissionResult = await _permissionService.EnsurePermission(Permission.Location);
            if(!permissionResult)
            {
                SetError("Location permission is needed to access WiFi network name and bssid");
                return; 
            }

            var wifiDetails = _platformMethods.GetWifiNetworkDetails();
            if (wifiDetails == null)
            {
                SetError("Failed to get WiFi network name and bssid");
                return;
            }

            // Only 2.4 to 2.5 GHz, both ends included, passes. For example, 2.437 is accepted,
            // while 5.18 fails with a message naming the network and its frequency.
            if(wifiDetails.FrequencyInGhz < 2.4M || wifiDetails.FrequencyInGhz > 2.5M)
            {
                SetError(
                    $"You are connected to {wifiDetails.Ssid} network which operates at {wifiDetails.FrequencyInGhz} Ghz frequency, only 2.4Ghz networks are supported");
                return;
            }
            // NetworkName is set before Password because setting Password saves both. In the other
            // order, the saved password would be stored under the previous network name.
            Bssid = wifiDetails.Bssid;
            NetworkName = wifiDetails.Ssid;

            var preferences = _userPreferencesService.Get();
            // A remembered password is reused only when the saved network name matches this SSID
            // exactly. Otherwise the field is emptied, and that also overwrites the stored pair
            // with this SSID and an empty password.
            if (string.Equals(preferences?.WifiPairingNetworkName, wifiDetails.Ssid))
            {
                Password = preferences.WifiPairingNetworkPassword ?? string.Empty;
            }
            else
            {
                Password = string.Empty;
            }
        }

        public bool IsError
        {
            get => _isError;
            set => Set(ref _isError, value);
        }

        public string ErrorString
        {
            get => _errorString;
            set => Set(ref _errorString, value);
        }

        public string NetworkName
        {
            get => _networkName;
            set => Set(ref _networkName, value);
        }

        public string Password
        {
            get => _password;
            // Each write refreshes NextCommand's enabled state and saves the pair to preferences,
            // so every change is persisted at once.
            set
            {
                Set(ref _password, value);
                NextCommand.RaiseCanExecuteChanged();
                SavePasswordAndNetworkName();
            }
        }

        public string Bssid
        {
            get => _bssid;
            set => Set(ref _bssid, value);
        }

        private void SetError(string errorMessage)
        {
            ErrorString = errorMessage;
            IsError = true;
        }

        private void SavePasswordAndNetworkName()
        {
            var preferences = _userPreferencesService.Get();
            preferences.WifiPairingNetworkName = NetworkName;
            preferences.WifiPairingNetworkPassword = Password;
            _userPreferencesService.Set(preferences);
        }

        public RelayCommand NextCommand => _nextCommand ?? (_nextCommand = new RelayCommand(Next, CanNext));
        public RelayCommand RetryCommand => _retryCommand ?? (_retryCommand  = new RelayCommand(Retry));

        /// <summary>
        /// Saves once more before leaving, then builds the pairing page from the current name,
        /// BSSID and password.
        /// </summary>
        public void Next()
        {
            SavePasswordAndNetworkName();
            _navigator.NavigateTo( WifiPairingFactory.Invoke(_navigator, new PairingConfiguration(NetworkName, Bssid, Password)) );
        }

        public bool CanNext()
        {
            return !string.IsNullOrEmpty(Password);
        }

        /// <summary>
        /// Clears the error flag but leaves ErrorString as it was; the next failure overwrites it.
        /// </summary>
        public void Retry()
        {
            IsError = false;
            FillWifiCredentials();
        }

        public delegate WifiPairingConfigurationViewModel Factory(Navigator navigator);
    }
}
