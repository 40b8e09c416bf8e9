/*
 * Builds the view model for a client node paired with its thing.
 */
using Talvenor.Client.Node;
using Talvenor.Node;

namespace BridaVo.ViewModel.Node
{
    interface INodeViewModelFactory
    {
        NodeBaseViewModel CreateNodeViewModel(ClientNode node, IThing thing);
    }
}
