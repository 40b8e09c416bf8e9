/*
 * Request to remove the thing identified by a token at key 0. ToString leaves the token out.
 */
using Talvenor.Api.Enums;
using Talvenor.Common;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class RemoveThingPacket : IPacket
    {
        public RemoveThingPacket(string token)
        {
            Token = token;
        }

        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.RemoveThing;

        [Key(0)]
        public string Token { get; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
