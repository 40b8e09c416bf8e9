/*
 * First page of the add-thing wizard. It offers two routes, and each pushes a new page on the
 * shared navigator. The token route hands over the add-thing callback. The WiFi route passes only
 * the navigator to the configuration page.
 */
using System;
using BridaVo.Navigation;
using BridaVo.ViewModel.Mvvm;
using BridaVo.Views.ModalDialogs.AddThing;
using Talvenor.Client.Services;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    class PairingMethodChoiceViewModel : AddThingViewModelBase
    {
        private readonly WifiPairingConfigurationViewModel.Factory _wifiPairingConfigurationViewModelFactory;
        private readonly GenerateTokenViewModel.Factory _generateTokenViewModelFactory;
        private readonly Action<TalvenorThing> _addThingAction;
        private readonly Navigator _navigator;
        public delegate PairingMethodChoiceViewModel Factory(Action<TalvenorThing> addThingAction, Navigator navigator);

        public RelayCommand _runWifiPairingCommand;
        public RelayCommand _generateTokenCommand;
        public PairingMethodChoiceViewModel(Action<TalvenorThing> addThingAction, Navigator navigator, WifiPairingConfigurationViewModel.Factory wifiPairingConfigurationViewModelFactory, GenerateTokenViewModel.Factory generateTokenViewModelFactory)
        {
            _navigator = navigator;
            _wifiPairingConfigurationViewModelFactory = wifiPairingConfigurationViewModelFactory;
            Title = "Add new thing";
            _generateTokenViewModelFactory = generateTokenViewModelFactory;
            _addThingAction = addThingAction;
        }

        /// <summary>
        /// Each command is created on first read and then reused, so every binding gets the same
        /// instance.
        /// </summary>
        public RelayCommand RunWifiPairingCommand => _runWifiPairingCommand ?? (_runWifiPairingCommand = new RelayCommand(RunWifiPairing));
        public RelayCommand GenerateTokenCommand => _generateTokenCommand ?? (_generateTokenCommand = new RelayCommand(GenerateToken));

        /// <summary>
        /// GenerateTokenViewModel starts its token request from its constructor, so navigating here
        /// begins that work at once.
        /// </summary>
        private void GenerateToken()
        {
            _navigator.NavigateTo(_generateTokenViewModelFactory.Invoke(_addThingAction));
        }

        /// <summary>
        /// The same navigator is passed forward, so later pages still replace CurrentView in the
        /// hosting dialog.
        /// </summary>
        private void RunWifiPairing()
        {
            _navigator.NavigateTo(_wifiPairingConfigurationViewModelFactory.Invoke(_navigator));
        }

    }
}
