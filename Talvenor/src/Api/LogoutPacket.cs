/*
 * Packet with no keyed data that is recognised only by its Logout type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class LogoutPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.Logout;

        public override string ToString() { return $"{PacketType}"; }
    }
}
