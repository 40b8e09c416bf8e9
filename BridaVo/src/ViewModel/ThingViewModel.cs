/*
 * Presents one thing as an observable collection of node view models and opens a popup with more
 * options for it. The instance itself is the collection, exposed again as Nodes, and the thing's
 * name is shown as DeviceName.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Talvenor.Node;
using BridaVo.Navigation;
using BridaVo.ViewModel.ModalDialogs.ThingMore;
using BridaVo.ViewModel.Mvvm;
using BridaVo.ViewModel.Node;

namespace BridaVo.ViewModel
{
    internal class ThingViewModel : ObservableCollectionViewModelBase<NodeBaseViewModel>
    {
        private readonly IThing _thing;
        private readonly PopupNavigationManager _popupNavigation;
        private readonly ThingMoreViewModel.Factory _thingMoreViewModelFactory;

        private bool _isDisplayedOnTop;

        /// <summary>
        /// Delegate for creating an instance from a thing alone; whoever implements it supplies the
        /// other constructor arguments.
        /// </summary>
        public delegate ThingViewModel Factory(IThing thing);

        internal ThingViewModel(IThing thing,
                                PopupNavigationManager popupNavigation,
                                ThingMoreViewModel.Factory thingMoreViewModelFactory)
        {
            _thing = thing;
            _popupNavigation = popupNavigation;
            _thingMoreViewModelFactory = thingMoreViewModelFactory;

            OpenMoreCommand = new RelayCommand(OpenMore);
        }

        /// <summary>
        /// Each call builds a fresh options view model for this thing and pushes it as a popup.
        /// </summary>
        private async void OpenMore()
        {
            var viewModel = _thingMoreViewModelFactory(_thing);
            await _popupNavigation.Push(viewModel);
        }

        public bool IsDisplayedOnTop
        {
            get => _isDisplayedOnTop;
            set => Set(ref _isDisplayedOnTop, value);
        }

        public ObservableCollection<NodeBaseViewModel> Nodes => this;
        public IThing Thing => _thing;
        public string DeviceName => _thing.Name;
        public ICommand OpenMoreCommand { get; }
    }
}
