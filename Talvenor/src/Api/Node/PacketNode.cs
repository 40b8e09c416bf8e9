/*
 * Description of one node as sent over the wire. It holds the name, unit, type, optional
 * attributes, read-only flag, current value and kind at fixed keys 0 to 6. The constructor only
 * stores its arguments and checks nothing, so a null attributes or value object passes straight to
 * serialization.
 */
using Talvenor.Api.Helpers;
using Talvenor.Node;
using Talvenor.Value;
using MessagePack;

namespace Talvenor.Api.Node
{
    [MessagePackObject]
    public class PacketNode
    {
        public PacketNode(
            string name,
            TalvenorUnit unit,
            NodeType type,
            INodeAttributes nodeAttributes,
            bool isReadOnly,
            ITalvenorValue value,
            NodeKind kind)
        {
            Name = name;
            Unit = unit;
            Type = type;
            NodeAttributes = nodeAttributes;
            IsReadOnly = isReadOnly;
            Value = value;
            Kind = kind;
        }

        [Key(0)]
        public string Name { get; }
        
        [Key(1)]
        public TalvenorUnit Unit { get; }

        [Key(2)]
        public NodeType Type { get; }

        [Key(3)]
        public INodeAttributes NodeAttributes { get; }

        [Key(4)]
        public bool IsReadOnly { get; }

        [Key(5)]
        public ITalvenorValue Value { get; }

        [Key(6)]
        public NodeKind Kind { get; }
    }
}
