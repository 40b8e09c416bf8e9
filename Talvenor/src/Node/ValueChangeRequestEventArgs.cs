/*
 * Read-only pair of the node being changed and the value requested for it, built by
 * TalvenorNode.SetValue for OnValueRequest.
 */
namespace Talvenor.Node
{
    using Talvenor.Value;

    public class ValueChangeRequestEventArgs
    {
        private readonly ITalvenorNode _node;
        private readonly ITalvenorValue _value;
        
        public ValueChangeRequestEventArgs(ITalvenorNode node, ITalvenorValue value)
        {
            _node = node;
            _value = value;
        }
        
        public ITalvenorNode Node => _node;
        public ITalvenorValue Value => _value;

    }
}
