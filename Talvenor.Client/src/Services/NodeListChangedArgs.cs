/*
 * Carries one node-list change, holding the added nodes, the removed node ids and the value
 * updates, each exposed as a non-null read-only list.
 */
using System;
using System.Collections.Generic;
using Talvenor.Client.Node;
using Talvenor.Node;

namespace Talvenor.Client.Services
{
    public class NodeListChangedArgs : EventArgs
    {
        /// <summary>
        /// Shared empty arrays replace any null list passed to the constructor, so handlers can
        /// iterate without null checks and no new array is allocated per event.
        /// </summary>
        static ClientNode[]              EmptyNodeList              = new ClientNode[0];
        static NodeId[]                  EmptyNodeId                = new NodeId[0];
        static Api.NodeUpdates.ValueUpdateItem[] EmptyValueUpdateItems = new Api.NodeUpdates.ValueUpdateItem[0];
        public NodeListChangedArgs(IReadOnlyList<ClientNode>? newNodes, IReadOnlyList<NodeId>? removedNodes, IReadOnlyList<Api.NodeUpdates.ValueUpdateItem>? valueUpdates)
        {
            NewNodes      = newNodes ?? EmptyNodeList;
            RemovedNodes  = removedNodes ?? EmptyNodeId;
            ValueUpdates  = valueUpdates ?? EmptyValueUpdateItems;
        }

        public IReadOnlyList<ClientNode> NewNodes { get; }
        public IReadOnlyList<NodeId> RemovedNodes { get; }
        public IReadOnlyList<Api.NodeUpdates.ValueUpdateItem> ValueUpdates { get; }
    }
}
