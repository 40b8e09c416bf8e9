/*
 * Value kinds a Talvenor value can have, numbered from zero.
 */
using MessagePack;

namespace Talvenor.Value
{
    public enum TalvenorType
    {
        Bool,
        Int,
        String,
        Float,
        Location,
        DateTime,
        TimeSpan,
        Color,
    }
}
