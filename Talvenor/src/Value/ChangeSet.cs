/*
 * Collects pending value updates keyed by node id through chained SetValue calls; a second update
 * for the same node replaces the first.
 */
using System.Collections.Generic;
using Talvenor.Node;
using Talvenor.Value;

namespace Talvenor.Value
{
    public class ChangeSet
    {
        private readonly Dictionary<NodeId, ITalvenorValue> _valueUpdates = new Dictionary<NodeId, ITalvenorValue>();

        /// <summary>
        /// Each access returns a fresh set.
        /// </summary>
        public static ChangeSet New => new ChangeSet();

        public IReadOnlyDictionary<NodeId, ITalvenorValue> ValueUpdates => _valueUpdates;

        public ChangeSet SetValue(ITalvenorNode node, ITalvenorValue value)
        {
            // A node without a thing has a null NodeId, which the dictionary rejects with
            // ArgumentNullException.
            if (_valueUpdates.ContainsKey(node.NodeId))
            {
                _valueUpdates[node.NodeId] = value;
            }
            else
            {
                _valueUpdates.Add(node.NodeId, value);
            }

            return this;
        }
    }
}
