/*
 * Collects value changes and function execution requests so they can be sent together as one
 * update. Value changes are keyed by node id, so a later SetValue for the same node replaces the
 * earlier value. Function requests are appended in order, and duplicates are kept.
 */
using System.Collections.Generic;
using System.Linq;
using Talvenor.Api.NodeUpdates;
using Talvenor.Client.Node;
using Talvenor.Value;

namespace Talvenor.Client.ValueUpdates
{
    public class ClientChangeSet
    {
        private readonly List<ValueChangeRequest> _valueUpdates = new List<ValueChangeRequest>();
        private readonly List<FunctionExecutionRequestItem> _functionExecutionRequests = new List<FunctionExecutionRequestItem>();

        public ClientChangeSet()
        {
        }

        public static ClientChangeSet New => new ClientChangeSet();

        internal IReadOnlyList<ValueChangeRequest> ValueUpdates => _valueUpdates;

        public IReadOnlyList<FunctionExecutionRequestItem> FunctionExecutionRequest => _functionExecutionRequests;

        /// <summary>
        /// True only when both lists are empty; a set holding just function requests still counts
        /// as non-empty.
        /// </summary>
        public bool IsEmpty => ValueUpdates.Count == 0 && _functionExecutionRequests.Count == 0;
        
        public bool IsNotEmpty => !IsEmpty;


        public void AddFunctionExecution(FunctionExecutionRequestItem functionExecutionRequest)
        {
            _functionExecutionRequests.Add(functionExecutionRequest);
        }
        
        public ClientChangeSet SetValue(ClientNode node, ITalvenorValue value)
        {
            // Linear search by NodeId using static Equals, so null ids compare without throwing.
            // Example: SetValue(a, 1) then SetValue(a, 2) leaves one entry for a, with value 2.
            var existingValue = _valueUpdates.FirstOrDefault(vu => Equals(vu.Node.NodeId, node.NodeId));
            if (existingValue != null)
            {
                existingValue.Value = value;
                return this;
            }

            _valueUpdates.Add(new ValueChangeRequest(node, value));
            return this;
        }
    }
}
