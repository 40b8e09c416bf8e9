/*
 * Packet with no keyed data, because PacketType is left out of serialization. It is known only by
 * its ClientReceivedCreateSessionAck type.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class ClientReceivedSessionCreateAckPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ClientReceivedCreateSessionAck;
        
        public override string ToString() { return $"{PacketType}"; }
    }
}
