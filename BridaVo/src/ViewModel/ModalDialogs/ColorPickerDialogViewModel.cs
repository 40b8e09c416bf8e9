using System;
using System.Windows.Input;
using CommonLib.Logging;
using Talvenor.Client.Node;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using BridaVo.Helpers;
using BridaVo.Navigation;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;

namespace BridaVo.ViewModel.ModalDialogs
{
    /// <summary>
    /// Picks the colour of a colour node. The node's fourth channel (alpha) is its brightness: the
    /// picker shows the colour opaque and the slider sets the brightness from 0 to 255. Every
    /// change made here is sent to the node at once; values coming from the node only update
    /// what is shown.
    /// </summary>
    internal class ColorPickerDialogViewModel : ViewModelBase
    {
        private readonly ClientNode _node;
        private readonly PopupNavigationManager _popupNavigation;
        private readonly ILogger _logger = Logger.Get<ColorPickerDialogViewModel>();

        private Color _value;
        private double _brightnessSliderValue;

        internal ColorPickerDialogViewModel(ClientNode node, PopupNavigationManager popupNavigation)
        {
            _node = node;
            _popupNavigation = popupNavigation;
            UpdateValue(node.Value.AsColor());
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// The colour without its brightness, always opaque.
        /// </summary>
        public Color Value
        {
            get => _value;
            set => Set(ref _value, value, SendValue);
        }

        /// <summary>
        /// 0 to 255, the node colour's alpha channel.
        /// </summary>
        public double BrightnessSliderValue
        {
            get => _brightnessSliderValue;
            set => Set(ref _brightnessSliderValue, value, SendValue);
        }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// Shows a colour reported by the node. The fields are set directly, so the value is not
        /// sent back to the node.
        /// </summary>
        public void UpdateValue(TalvenorColor color)
        {
            _value = color.WithAlpha(255).ToXfColor();
            _brightnessSliderValue = color.A;
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(BrightnessSliderValue));
        }

        /// <summary>
        /// The node ignores a value equal to its current one, so re-sending an unchanged colour
        /// sends nothing.
        /// </summary>
        private void SendValue()
        {
            var brightness = (byte)Math.Round(Math.Max(0, Math.Min(255, BrightnessSliderValue)));
            var color = Value.ToTalvenorColor().WithAlpha(brightness);
            try
            {
                _node.SetValue(color);
            }
            catch (Exception e)
            {
                _logger.Exception(e);
            }
        }

        private async void Close()
        {
            await _popupNavigation.PopAsync();
        }
    }
}
