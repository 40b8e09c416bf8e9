/*
 * Immutable snapshot of a thing as seen by the client: an optional token and last-online time, an
 * online flag, a name, a creation time and a tag, all set once through the constructor.
 */
using System;

namespace Talvenor.Client.Services;

public class TalvenorThing
{
    public TalvenorThing(string? token, DateTime? lastOnlineTime, bool isOnline, string name, DateTime creationTime, string tag)
    {
        Token = token;
        LastOnlineTime = lastOnlineTime;
        IsOnline = isOnline;
        Name = name;
        CreationTime = creationTime;
        Tag = tag;
    }

    public string? Token { get; }

    public DateTime? LastOnlineTime { get; }

    public bool IsOnline { get; }

    public string Name { get; }

    public DateTime CreationTime { get; }

    public string Tag { get; }
}
