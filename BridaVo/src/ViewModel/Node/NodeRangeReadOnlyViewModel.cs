/*
 * Adds a read-only normalized form of the range node's value for display, refreshed after each
 * base update.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeRangeReadOnlyViewModel : NodeRangeViewModel
    {
        public NodeRangeReadOnlyViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            base.UpdateValueInternal(newValue);
            // NormalizedValue is derived from Value, MinValue and MaxValue, so bindings must be
            // told to re-read it after every update.
            RaisePropertyChanged(nameof(NormalizedValue));
        }

        public double NormalizedValue => (Value - MinValue) / (MaxValue - MinValue);
    }
}
