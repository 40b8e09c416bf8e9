/*
 * New value for one node. NodeId is fixed after construction, while Value can still be replaced
 * before sending.
 */
using Talvenor.Api.Helpers;
using Talvenor.Node;
using Talvenor.Value;
using MessagePack;

namespace Talvenor.Api.NodeUpdates
{
    [MessagePackObject]
    public class ValueUpdateItem
    {
        public ValueUpdateItem(NodeId nodeId, ITalvenorValue value)
        {
            NodeId = nodeId;
            Value = value;
        }

        [Key(0)]
        public NodeId NodeId { get; }
        
        [Key(1)]
        public ITalvenorValue Value { get; set; }
    }
}
