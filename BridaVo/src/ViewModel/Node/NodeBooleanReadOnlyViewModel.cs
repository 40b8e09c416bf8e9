/*
 * Shows a boolean node as the text "Yes", "No" or "-" while reusing the editable boolean view
 * model's value tracking; each node update runs the base handler first and then rebuilds the
 * cached text.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeBooleanReadOnlyViewModel : NodeBooleanViewModel
    {
        private string _valueStr;

        public NodeBooleanReadOnlyViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            // The base constructor runs before _valueStr can be set, so without this call ValueStr
            // stays null until the first node update.
            UpdateUiValue(node.Value);
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            base.UpdateValueInternal(newValue);

            UpdateUiValue(newValue);
        }

        private void UpdateUiValue(ITalvenorValue value)
        {
            if (!value.HasValue)
            {
                _valueStr = "-";
            }
            else
            {
                _valueStr = value.AsBool() ? "Yes" : "No";
            }

            RaisePropertyChanged(nameof(ValueStr));
        }

        public override string ValueStr => _valueStr;
    }
}
