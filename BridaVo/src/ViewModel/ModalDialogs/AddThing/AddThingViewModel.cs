/*
 * Hosts the add-thing dialog as a small wizard. The navigator's callback puts each page view model
 * into CurrentView, starting with the pairing method choice. ViewFactory maps each of the four
 * page view model types to its view. The callback casts to AddThingViewModelBase, so any page
 * pushed on this navigator must derive from it, or the cast throws.
 */
using Talvenor.Client.Services;
using BridaVo.Navigation;
using BridaVo.ViewModel.Mvvm;
using System;
using BridaVo.Views.ModalDialogs.AddThing;

namespace BridaVo.ViewModel.ModalDialogs.AddThing
{
    public class AddThingViewModel : ViewModelBase
    {
        private Navigator _navigator;
        public ViewFactory ViewFactory { get; set; }
        private AddThingViewModelBase _currentView;


        public delegate AddThingViewModel Factory(Action<TalvenorThing> addThingAction);
        internal AddThingViewModel(Action<TalvenorThing> addThingAction, PairingMethodChoiceViewModel.Factory pairingMethodChoiceFactory)
        {
            _navigator = new Navigator(vm => CurrentView = (AddThingViewModelBase)vm);
            _navigator.NavigateTo(pairingMethodChoiceFactory.Invoke(addThingAction, _navigator));
            ViewFactory = new ViewFactory()
                .Add<PairingMethodChoiceViewModel, PairingMethodChoiceView>()
                .Add<WifiPairingConfigurationViewModel, WifiPairingConfigurationView>()
                .Add<GenerateTokenViewModel, GenerateTokenView>()
                .Add<WifiPairingViewModel, WifiPairingView>();
        }
        
        public AddThingViewModelBase CurrentView
        {
            get => _currentView;
            set => Set(ref _currentView, value);
        }
    }
}
