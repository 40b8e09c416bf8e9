/*
 * Pairs a node id with the outcome of updating that node. The two are serialized at keys 0 and 1.
 */
using Talvenor.Api.Helpers;
using Talvenor.Node;
using MessagePack;

namespace Talvenor.Api.NodeUpdates
{
    [MessagePackObject]
    public class NodeUpdateResultItem
    {
        public NodeUpdateResultItem(NodeId nodeId, DeviceNodeUpdateResult result)
        {
            NodeId = nodeId;
            Result = result;
        }

        [Key(0)]
        public NodeId NodeId { get; }

        [Key(1)]
        public DeviceNodeUpdateResult Result { get; }
    }
}
