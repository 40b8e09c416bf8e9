using System;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class PacketThing
    {
        /// <param name="name">Thing Name that can be changed by user</param>
        public PacketThing(string token, DateTime? lastOnlineTime, string name, bool isOnline, DateTime creationTime, string tag)
        {
            Token = token;
            LastOnlineTime = lastOnlineTime;
            Name = name;
            IsOnline = isOnline;
            CreationTime = creationTime;
            Tag = tag;
        }

        [Key(0)]
        public string Token { get; }

        /// <summary>
        /// Null when the thing has never been online.
        /// </summary>
        [Key(1)]
        public DateTime? LastOnlineTime { get; }
        
        [Key(2)]
        public string Name { get; }
        
        [Key(3)]
        public bool IsOnline { get; }
        
        [Key(4)]
        public DateTime CreationTime { get; }

        /// <summary>Gets custom property that can be used as additional "id" for device, this can be used for mapping to some external systems.
        /// This will be transferred in packets related to specific device.</summary>
        /// <value>Stored string as property.</value>
        [Key(5)]
        public string Tag { get; }
    }
}
