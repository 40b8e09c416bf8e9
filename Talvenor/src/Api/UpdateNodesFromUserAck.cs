/*
 * Acknowledgement of a user update packet, echoing its id at key 0. For example, id 7 prints
 * "AckToClient id: 7".
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class UpdateNodesFromUserAck : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.AckToClient;

        [Key(0)]
        public int PacketId { get; set; }

        public override string ToString() { return $"{PacketType} id: {PacketId}"; }
    }
}
