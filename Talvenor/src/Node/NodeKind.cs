/*
 * Classifies nodes as normal, statistics or settings nodes.
 */
namespace Talvenor.Node
{
    public enum NodeKind
    {
        Normal,
        Statistics,
        Settings,
    }
}
