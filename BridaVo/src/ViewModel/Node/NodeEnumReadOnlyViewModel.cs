/*
 * Inherits every behaviour of NodeEnumViewModel unchanged, including the Value setter that writes
 * to the node; only the type differs.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeEnumReadOnlyViewModel : NodeEnumViewModel
    {
        public NodeEnumReadOnlyViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
        }
    }
}
