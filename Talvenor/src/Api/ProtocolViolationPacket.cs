/*
 * Packet with no keyed data that is recognised only by its ProtocolViolation type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class ProtocolViolationPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ProtocolViolation;

        public override string ToString() { return $"{PacketType}"; }
    }
}
