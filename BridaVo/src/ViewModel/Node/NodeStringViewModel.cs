/*
 * Row view model for a writable string node. UpdateUiValue copies each node value into the Text
 * buffer and announces ValueStr, while SetValueCommand sends the buffer back to the node as a
 * TalvenorString. ValueStr reads the node's own value and not Text, so edits that have not been
 * sent do not change it.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using BridaVo.Helpers;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel.Node
{
    /// <summary>
    /// Shows a node's value as text. Text is an edit buffer: the node gets it only when
    /// SetValueCommand runs.
    /// </summary>
    internal class NodeStringViewModel : NodeBaseViewModel
    {
        private readonly ClientNode _node;
        private readonly UnitStringProvider _unitStringProvider = new UnitStringProvider();
        private string _text;
        private RelayCommand _setValueCommand;

        public NodeStringViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            _node = node;
            UpdateUiValue(node.Value);
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            UpdateUiValue(newValue);
        }

        private void UpdateUiValue(ITalvenorValue value)
        {
            // An incoming value replaces the buffer, so an edit that has not been sent is lost
            // when the server reports a value. An empty value gives an empty buffer, not "-".
            Text = value.HasValue ? value.ToString() : string.Empty;
            // ValueStr has no field and is computed from the node, so its change has to be raised
            // by hand.
            RaisePropertyChanged(nameof(ValueStr));
        }

        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        /// <summary>
        /// Created on first read and reused after that.
        /// </summary>
        public RelayCommand SetValueCommand => _setValueCommand ?? (_setValueCommand = new RelayCommand(SetValue));

        private void SetValue()
        {
            // A null buffer is sent as an empty string.
            _node.SetValue(TalvenorString.Create(Text ?? string.Empty));
        }

        /// <summary>
        /// An empty value is shown as "-"; a time span is shown in its canonic form.
        /// </summary>
        public override string ValueStr
        {
            get
            {
                var value = _node.Value;
                if (!value.HasValue)
                {
                    return "-";
                }

                // A time span is checked for before the general case, because its plain ToString
                // form is not used for display.
                string text = value is TalvenorTimeSpan timeSpan ? timeSpan.Value.ToCanonicString() : value.ToString();
                string unit = _unitStringProvider.GetUnitString(_node.UnitType);

                return string.IsNullOrEmpty(unit) ? text : text + " " + unit;
            }
        }
    }
}
