/*
 * Acknowledgement packet whose key 0 holds the packet id being acknowledged. Its type reports
 * AckToDevice, and ToString shows only that type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class AckToThingPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.AckToDevice;

        [Key(0)]
        public int PacketId { get; set; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
