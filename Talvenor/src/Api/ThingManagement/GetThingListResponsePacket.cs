/*
 * Reply that carries the list of things at key 0.
 */
using System.Collections.Generic;
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class GetThingListResponsePacket : IPacket
    {
        public GetThingListResponsePacket(IReadOnlyList<PacketThing> things)
        {
            Things = things;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.GetThingListResponse;

        [Key(0)]
        public IReadOnlyList<PacketThing> Things { get; }

        /// <summary>
        /// The null-conditional Count means a null list prints "things: " with nothing after it,
        /// rather than throwing.
        /// </summary>
        public override string ToString() { return $"{PacketType} things: {Things?.Count}"; }
    }
}
