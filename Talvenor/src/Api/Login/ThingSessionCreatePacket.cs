/*
 * Login request from a thing, carrying its thing token, login token, firmware version and node
 * groups at keys 0 to 3. Renumbering a key changes the wire layout that the other side reads.
 */
using System.Collections.Generic;
using Talvenor.Api.Enums;
using Talvenor.Api.Node;
using MessagePack;

namespace Talvenor.Api.Login
{
    [MessagePackObject]
    public class ThingSessionCreatePacket : ISessionCreatePacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ThingSessionCreate;

        [Key(0)]
        public string ThingToken { get; set; }

        [Key(1)]
        public string LoginToken { get; set; }

        [Key(2)]
        public string FirmwareVersion { get; set; }

        [Key(3)]
        public IReadOnlyList<NodeGroup> Nodes { get; set; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
