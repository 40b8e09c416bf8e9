/*
 * Carries out WiFi pairing of a new device and reports progress to the last wizard page.
 * PairingConfiguration holds the network name, BSSID and password chosen on the previous page.
 * Configure runs from the constructor and again on Retry. It creates a thing on the server, finds
 * the device on the network with ESP SmartConfig, and then sends the device the thing's token, an
 * API address and the WiFi credentials. Flags for progress, found address, success and error drive
 * the view. OK closes the popup.
 */
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Plugin.Permissions;
using System;
using Talvenor.Client.ZeroConfiguration;
using Talvenor.Client.Services;
using Talvenor.Client;
using Xamarin.Auth;
using Xamarin.Forms;
using System.Collections.Generic;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    /// <summary>
    /// Fixed credentials handed from the configuration page to this page's factory.
    /// </summary>
    class PairingConfiguration
    {
        public PairingConfiguration(string networkName, string bssid, string password)
        {
            NetworkName = networkName;
            Bssid = bssid;
            Password = password;
        }

        public string NetworkName { get; }
        public string Bssid { get; }
        public string Password { get; }
    }

    class WifiPairingViewModel : AddThingViewModelBase
    {
        private readonly Navigator _navigator;
        private readonly PairingConfiguration _pairingConfiguration;
        private readonly EspSmartConfigService _espSmartConfigService;
        /// <summary>
        /// Created here, not injected, so every page instance has its own zero-configuration
        /// client.
        /// </summary>
        private readonly ThingZeroConfigurationService _thingZeroConfigurationService = new ThingZeroConfigurationService();
        private RelayCommand _retryCommand;
        private RelayCommand _okCommand;
        private readonly PopupNavigationManager _popupNavigationManager;
        private readonly UserStateProvider _userStateProvider;
        private string _ipAddress;
        private bool _ipFound;
        private bool _isInProgress;
        private bool _isThingConfigured;
        private bool _isError;
        private string _errorString;

        public delegate WifiPairingViewModel Factory(Navigator navigator, PairingConfiguration pairingConfiguration);
        public WifiPairingViewModel(Navigator navigator,
            PopupNavigationManager popupNavigationManager,
            PairingConfiguration pairingConfiguration,
            EspSmartConfigService espSmartConfigService,
            UserStateProvider userStateProvider)
        {
            Title = "WiFi Pairing";
            _navigator = navigator;
            _pairingConfiguration = pairingConfiguration;
            _espSmartConfigService = espSmartConfigService;
            _userStateProvider = userStateProvider;
            _popupNavigationManager = popupNavigationManager;
            Configure();
        }

        /// <summary>
        /// Retry reruns the whole of Configure, so each attempt asks the server for a new thing.
        /// </summary>
        public RelayCommand RetryCommand => _retryCommand ?? (_retryCommand = new RelayCommand(Configure));
        public RelayCommand OkCommand => _okCommand ?? (_okCommand = new RelayCommand(OkClicked));

        /// <summary>
        /// Async void: the caller gets no result, and the outcome shows only through the flags.
        /// Each early return goes through SetError.
        /// </summary>
        public async void Configure()
        {
            // An error from any step (a network failure creating the thing, finding or configuring
            // the device) is shown like the other failures instead of escaping this async void.
            try
            {
                IsError = false;
                IsInProgress = true;
                // With no user or no ThingManagement, pairing stops before any network step.
                var thingManagement = _userStateProvider?.User?.ThingManagement;
                if (thingManagement == null)
                {
                    SetError("You are offline, please try again");
                    return;
                }

                var talvenorThing = await thingManagement.AddThing("");

                if (talvenorThing == null)
                {
                    SetError("Failed to create thing token");
                    return;
                }

                // SmartConfig takes the three credentials and yields the device address. A null
                // result is reported as the device not being found.
                var ip = await _espSmartConfigService.RunSmartConfig(_pairingConfiguration.NetworkName,
                    _pairingConfiguration.Bssid, _pairingConfiguration.Password);

                if (ip == null)
                {
                    SetError("Failed to find device. Make sure WiFi credentials provided in previous step are valid. Double check phone and device are close enough to WiFi router");
                    return;
                }

                // IpFound becomes true before the device is configured, so the view can show the
                // address while the last step is still running.
                IpAddress = ip.ToString();
                IpFound = true;


                var zeroConfiguration = new ZeroConfiguration()
                {
                    Token = talvenorThing.Token,
                    ApiAddress = "mqtt.example:1883",
                    WifiNetworks = new List<WifiNetwork>()
                    {
                        new WifiNetwork(_pairingConfiguration.NetworkName, _pairingConfiguration.Password),
                    }

                };

                // The configuration is sent to the found address on port 8888. An unsuccessful
                // result shows the service's own error text.
                var configurationResult = await _thingZeroConfigurationService.ConfigureThing(ip, 8888, zeroConfiguration);

                if(!configurationResult.IsSuccess)
                {
                    SetError(configurationResult.Error);
                    return;
                }

                // Reached only when every step has succeeded.
                IsInProgress = false;
                IsThingConfigured = true;
            }
            catch (Exception exception)
            {
                SetError($"Pairing failed: {exception.Message}");
            }
        }

        /// <summary>
        /// Async void; closes the popup through the popup navigation manager, whatever the pairing
        /// result.
        /// </summary>
        private async void OkClicked()
        {
            await _popupNavigationManager.PopAsync(true);
        }

        public string NetworkName => _pairingConfiguration.NetworkName;

        public string IpAddress
        {
            get => _ipAddress;
            set => Set(ref _ipAddress, value);
        }

        public bool IpFound
        {
            get => _ipFound;
            set => Set(ref _ipFound, value);
        }

        public bool IsInProgress
        {
            get => _isInProgress;
            set => Set(ref _isInProgress, value);
        }

        public bool IsThingConfigured
        {
            get => _isThingConfigured;
            set => Set(ref _isThingConfigured, value);
        }

        /// <summary>
        /// One flag covers every failure in Configure.
        /// </summary>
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

        /// <summary>
        /// Also clears IpFound and IsThingConfigured, so a failed retry never shows results left
        /// from an earlier attempt.
        /// </summary>
        private void SetError(string errorMessage)
        {
            ErrorString = errorMessage;
            IsError = true;
            IpFound = false;
            IsThingConfigured = false;
        }
    }
}
