using System;
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Login
{
    [MessagePackObject]
    public class ThingSessionCreateAckPacket : ISessionCreateAckPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ThingSessionCreateAck;

        /// <summary>
        /// The login result; the topics are only meaningful when the login succeeded.
        /// </summary>
        [Key(0)]
        public LoginResponseType Type { get; set; }

        /// <summary>
        ///     Topic that Connection uses for outgoing messages (Device reads, connection writes)
        ///     This is configured based on device ID
        /// </summary>
        [Key(1)]
        public string ClientInServerOutTopic { get; set; }

        /// <summary>Topic that connection uses to read incoming messages (connection reads, device writes)</summary>
        [Key(2)]
        public string ClientOutServerInTopic { get; set; }

        /// <summary>
        /// The server time at acknowledgement, which lets a device set its clock.
        /// </summary>
        [Key(3)]
        public DateTime CurrentTime { get; set; }

        public override string ToString() { return $"{PacketType}"; }
    }
}
