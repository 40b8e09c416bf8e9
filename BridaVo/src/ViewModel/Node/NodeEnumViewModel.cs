/*
 * Binds an enum node to a selectable Value and to the list of allowed values read from the node at
 * construction. Node updates replace Value without writing back, while setting Value from the UI
 * sends the new value to the node and raises the change.
 */
using System.Collections.Generic;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeEnumViewModel : NodeBaseViewModel
    {
        private readonly ClientNode _node;
        private ITalvenorValue _value;
        private IEnumerable<ITalvenorValue> _allowedValues;

        public NodeEnumViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            _node = node;
            // The cast throws if the client node's base node is not an EnumNode, so this view
            // model only works for enum nodes.
            var enumNode = (EnumNode) node.BaseNode;
            UpdateUiValue(enumNode.Value);
            AllowedValues = enumNode.AllowedValues;
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            UpdateUiValue(newValue);
        }

        private void UpdateUiValue(ITalvenorValue value)
        {
            _value = value; 
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(ValueStr));
        }

        public ITalvenorValue Value
        {
            get => _value;
            set
            {
                // Null and unchanged selections are ignored, so only a real change reaches
                // _node.SetValue.
                if (value is null)
                {
                    return;
                }
                
                if (_value.IsEqualTo(value))
                {
                    return;
                }
                
                _value = value;
                _node.SetValue(_value);
                RaisePropertyChanged(nameof(Value));
            }
        }

        public IEnumerable<ITalvenorValue> AllowedValues
        {
            get => _allowedValues;
            set
            {
                _allowedValues = value;
                RaisePropertyChanged(nameof(AllowedValues));
            }
        }

        /// <summary>
        /// Uses the value's own ToString, or "-" when the node reports no value.
        /// </summary>
        public override string ValueStr => _value.HasValue ? _value.ToString() : "-";
    }
}
