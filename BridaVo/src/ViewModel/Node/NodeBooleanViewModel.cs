/*
 * Mirrors a boolean node into a bindable Value and writes user changes back to the node. Node
 * updates arrive through UpdateValueInternal and refresh both Value and ValueStr, while setting
 * Value sends a new boolean to the node without raising change notifications itself.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeBooleanViewModel : NodeBaseViewModel
    {
        private readonly ITalvenorNode _node;
        private bool _value;

        public NodeBooleanViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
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
            // An empty value leaves the previous boolean in place and notifies nothing.
            if (!value.HasValue)
            {
                return;
            }

            _value = value.AsBool();

            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(ValueStr));
        }

        public bool Value
        {
            get => _value;
            set
            {
                // Skipping equal values keeps a binding that echoes the current state from sending
                // a redundant write to the node.
                if (_value == value)
                {
                    return;
                }
                
                _value = value;

                ITalvenorValue newValue = TalvenorBool.Create(_value);
                _node.SetValue(newValue);
            }
        }

        public override string ValueStr => Value ? "True" : "False";
    }
}
