/*
 * Heartbeat packet that carries one sequence number at key 0, set once through the constructor.
 * For example, number 5 gives the text "Heartbeat seq: 5".
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api
{
    [MessagePackObject]
    public class HeartbeatPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.Heartbeat;

        public HeartbeatPacket(int heartbeatNumber)
        {
            HeartbeatNumber = heartbeatNumber;
        }

        [Key(0)]
        public int HeartbeatNumber { get; }

        public override string ToString() { return $"{PacketType} seq: {HeartbeatNumber}"; }
    }
}
