/*
 * Reply to a remove request that echoes the token of the removed thing at key 0.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class RemoveThingResponsePacket : IPacket
    {
        public RemoveThingResponsePacket(string token)
        {
            Token = token;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.RemoveThingResponse;

        [Key(0)]
        public string Token { get; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
