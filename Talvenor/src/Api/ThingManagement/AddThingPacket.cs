/*
 * Request to add a thing, carrying only a tag at key 0. ToString leaves the tag out.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class AddThingPacket : IPacket
    {
        public AddThingPacket(string tag)
        {
            Tag = tag;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.AddThingPacket;

        [Key(0)]
        public string Tag { get; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
