/*
 * Inherits all behaviour from NodeStringViewModel unchanged; the class adds no members of its own
 * and differs only by type.
 */
using Talvenor.Client.Node;
using Talvenor.Node;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Talvenor.Value;
using Plugin.FilePicker.Abstractions;

namespace BridaVo.ViewModel.Node
{
    internal class NodeStringReadOnly : NodeStringViewModel
    {
        public NodeStringReadOnly(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider) 
            : base(node, thing, nodeIconProvider)
        {
        }
    }
}
