/*
 * Reply to an add-thing request that carries the created thing at key 0. ToString shows only the
 * packet type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class AddThingResponsePacket : IPacket
    {
        public AddThingResponsePacket(PacketThing thing)
        {
            Thing = thing;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.AddThingResponse;

        [Key(0)]
        public PacketThing Thing { get; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
