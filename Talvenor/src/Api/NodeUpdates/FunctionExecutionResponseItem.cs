/*
 * Reply to one function execution on a node. It pairs the node and function ids with a success
 * flag, a return value and an error message. The constructor takes all five values and does not
 * check whether they agree, for example a success that also carries a message.
 */
using Talvenor.Api.Helpers;
using Talvenor.Node;
using Talvenor.Value;
using MessagePack;

namespace Talvenor.Api.NodeUpdates
{
    [MessagePackObject]
    public class FunctionExecutionResponseItem
    {
        public FunctionExecutionResponseItem(
            NodeId nodeId,
            uint functionId,
            bool isSuccess, 
            ITalvenorValue returnValue,
            string errorMessage)
        {
            NodeId = nodeId;
            FunctionId = functionId;
            IsSuccess = isSuccess;
            ReturnValue = returnValue;
            ErrorMessage = errorMessage;
        }

        [Key(0)]
        public NodeId NodeId { get; }

        [Key(1)]
        public uint FunctionId { get; }

        [Key(2)]
        public bool IsSuccess { get; }

        [Key(3)]
        public ITalvenorValue ReturnValue { get; }

        [Key(4)]
        public string ErrorMessage { get; }
    }
}
