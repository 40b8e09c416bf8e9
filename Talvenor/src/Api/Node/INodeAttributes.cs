using MessagePack;

namespace Talvenor.Api.Node
{
    /// <summary>
    /// The extra data a range or enum node carries. Union keys identify the concrete attributes on
    /// the wire; never renumber or reuse a key.
    /// </summary>
    [Union(0, typeof(RangeNodeAttributes))]
    [Union(1, typeof(EnumNodeAttributes))]
    public interface INodeAttributes
    {
    }
}
