/*
 * A node limited to a fixed list of allowed values. The constructor requires every allowed value
 * to share the initial value's type, and each later change is refused unless it equals a list
 * entry.
 */
using System.Collections.Generic;
using System.Linq;
using Talvenor.Value;

namespace Talvenor.Node
{
    public class EnumNode : TalvenorNode
    {
        public EnumNode(string name, ITalvenorValue initialValue, IReadOnlyList<ITalvenorValue> allowedValues, TalvenorUnit unit = TalvenorUnit.None, bool isReadOnly = true, NodeKind kind = NodeKind.Normal, IThing thing = null)
            : base(name, initialValue, NodeType.Enum, kind, unit, isReadOnly, thing)
        {
            // An empty allowed list passes this loop, and then every later change is rejected.
            foreach (ITalvenorValue allowedValue in allowedValues)
            {
                if (initialValue.Type != allowedValue.Type)
                {
                    throw new System.ArgumentException("Allowed values mismatch with value type");
                }
            }
            AllowedValues = allowedValues;
        }

        protected override void SetValueInternal(ITalvenorValue value)
        {
            // Membership uses each entry's IsEqualTo, so float entries match within their
            // tolerance. A refused value throws before the base stores it, so no change event
            // fires.
            if (AllowedValues.Any(av => av.IsEqualTo(value)) == false)
            {
                throw new System.InvalidOperationException($"{value} is not permitted for enum node {Name}");
            }

            base.SetValueInternal(value);
        }

        public IReadOnlyList<ITalvenorValue> AllowedValues { get; set; }
    }
}
