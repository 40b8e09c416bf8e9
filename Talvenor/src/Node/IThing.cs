/*
 * A thing, identified by a token and carrying a display name.
 */
namespace Talvenor.Node
{
    public interface IThing
    {
        string Token { get; }

        string Name { get; }
    }
}
