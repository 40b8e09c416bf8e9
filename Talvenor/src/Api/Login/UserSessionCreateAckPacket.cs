/*
 * A MessagePack-serializable reply to a client session-create request, carrying the login result
 * and, on success, the two message topics, the node groups, the server time, a session token and
 * the user's names. The numbered keys fix each field's place in the serialized form, so both ends
 * must use the same numbering.
 */
using System.Collections.Generic;
using System;
using Talvenor.Api.Enums;
using Talvenor.Api.Node;
using MessagePack;

namespace Talvenor.Api.Login {

    [MessagePackObject]
    public class UserSessionCreateAckPacket : ISessionCreateAckPacket {
        /// <summary>
        /// Not serialized, because its value is fixed for this class.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ClientSessionCreateAck;

        [Key(0)]
        public LoginResponseType Type { get; set; }

        [Key (1)]
        public string ClientInServerOutTopic { get; set; }

        [Key(2)]
        public string ClientOutServerInTopic { get; set; }

        [Key(3)]
        public IReadOnlyList<NodeGroup> Nodes { get; set; }

        [Key(4)]
        public DateTime CurrentTime { get; set; }

        [Key(5)]
        public string SessionToken { get; set; }

        [Key(6)]
        public string Username { get; set; }

        [Key(7)]
        public string DisplayName { get; set; }
        

        /// <summary>
        /// Sets every keyed member, for successful responses.
        /// </summary>
        public UserSessionCreateAckPacket (LoginResponseType type, string clientInServerOutTopic, string clientOutServerInTopic, IReadOnlyList<NodeGroup> nodes, DateTime currentTime, string sessionToken, string username, string displayName)
        {

            Type = type;
            ClientInServerOutTopic = clientInServerOutTopic;
            ClientOutServerInTopic = clientOutServerInTopic;
            Nodes = nodes;
            CurrentTime = currentTime;
            SessionToken = sessionToken;
            Username = username;
            DisplayName = displayName;
        }

        /// <summary>
        /// Constructor for unsuccessful responses - DO NOT USE FOR MessagePack
        /// </summary>
        public UserSessionCreateAckPacket (LoginResponseType type)
        {
            // Only the result is set: the strings and Nodes stay null and CurrentTime stays
            // default(DateTime).
            Type = type;
        }

        public override string ToString()
        {
            // Prints only the packet type and the result, such as "ClientSessionCreateAck type:
            // …", so the token and names never show up in logs.
            return $"{this.PacketType} type: {this.Type}";
        }
    }
}
