/*
 * Packet with no keyed data that is recognised only by its ZeroConfigurationResponse type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ZeroConfiguration
{
    [MessagePackObject]
    public class ZeroConfigurationResponsePacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ZeroConfigurationResponse;

        public override string ToString() { return $"{PacketType}"; }
    }
}
