/*
 * Shows a color node as an opaque Xamarin.Forms color and lets the user change it through a popup
 * picker. The picker's view model is kept after it opens, so later node updates are forwarded to
 * it. The swatch itself is refreshed both from confirmed updates and from requested values.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Helpers;
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.ModalDialogs;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;
using Color = SkiaSharp.SKColor;

namespace BridaVo.ViewModel.Node
{
    internal class NodeColorViewModel : NodeBaseViewModel
    {
        private readonly PopupNavigationManager _popupNavigation;

        private RelayCommand _pickColorCommand;
        /// <summary>
        /// Set when the picker opens; from then on it receives each incoming node color through
        /// UpdateValueInternal.
        /// </summary>
        private ColorPickerDialogViewModel _currentPopupViewModel;

        internal NodeColorViewModel(ClientNode clientNode, IThing thing, NodeIconProvider nodeIconProvider, PopupNavigationManager popupNavigation)
            : base(clientNode, thing, nodeIconProvider)
        {
            _popupNavigation = popupNavigation;
            UpdateDisplayValue(clientNode.Value);
        }

        public RelayCommand PickColorCommand => _pickColorCommand ?? (_pickColorCommand = new RelayCommand(PickColor));

        private async void PickColor()
        {
            var viewModel = new ColorPickerDialogViewModel(Node, _popupNavigation);
            _currentPopupViewModel = viewModel;

            await _popupNavigation.Push(viewModel);
        }

        public Xamarin.Forms.Color Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            UpdateDisplayValue(newValue);

            _currentPopupViewModel?.UpdateValue(newValue.AsColor());
        }

        /// <summary>
        /// Refreshes the swatch from a requested value as well, not only from values reported back
        /// through UpdateValueInternal.
        /// </summary>
        protected override void NewValueRequested(ITalvenorValue value)
        {
            UpdateDisplayValue(value);
        }

        private void UpdateDisplayValue(ITalvenorValue value)
        {
            // Alpha is forced to 255, so a stored color with any transparency is displayed fully
            // opaque.
            Value = value.AsColor().WithAlpha(255).ToXfColor();
        }

        public override string ValueStr => Value.ToString();

        private Xamarin.Forms.Color _value;
    }
}
