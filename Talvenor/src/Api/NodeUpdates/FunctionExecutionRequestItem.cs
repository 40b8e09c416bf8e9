/*
 * Request to run function FunctionId on node NodeId with the given arguments. The three members
 * keep keys 0 to 2, and the argument list is stored exactly as passed.
 */
using System.Collections.Generic;
using Talvenor.Api.Helpers;
using Talvenor.Node;
using Talvenor.Value;
using MessagePack;

namespace Talvenor.Api.NodeUpdates
{
    [MessagePackObject]
    public class FunctionExecutionRequestItem
    {
        public FunctionExecutionRequestItem(
            NodeId nodeId, 
            uint functionId,
            IReadOnlyList<ITalvenorValue> arguments)
        {
            NodeId = nodeId;
            FunctionId = functionId;
            Arguments = arguments;
        }

        [Key(0)]
        public NodeId NodeId { get; }

        [Key(1)]
        public uint FunctionId { get; }

        [Key(2)]
        public IReadOnlyList<ITalvenorValue> Arguments { get; }
    }
}
