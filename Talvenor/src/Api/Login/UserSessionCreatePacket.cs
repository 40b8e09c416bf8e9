using Talvenor.Api.Enums;
using Talvenor.Api.Login.Credentials;
using MessagePack;

namespace Talvenor.Api.Login
{
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject]
    // ReSharper disable once InconsistentNaming
    public class UserSessionCreatePacket : ISessionCreatePacket
    {
        /// <summary>
        /// Not written to the wire; the type is carried by the union code of IPacket, so this only
        /// reports it in code.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UserSessionCreate;

        /// <summary>
        /// All packets sent to the thing have to include a thing token.
        /// This is the central identification for the device and used to identify the thing on the central aggregator server.
        /// </summary>
        [Key(0)]
        public string ThingToken { get; set; }

        /// <summary>
        /// Key numbers are the wire order; renumbering or reusing one breaks peers built against
        /// the old layout.
        /// </summary>
        [Key(1)]
        public string LoginToken { get; set; }

        /// <summary>
        /// Credentials for the login
        /// </summary>
        [Key(2)]
        public ITalvenorCredential Credential { get; set; }

        /// <summary>
        /// If enabled any change to a thing node the user requested to see will be published to him
        /// </summary>
        [Key(3)]
        public bool NodeValueChangeSubscriptionEnabled { get; set; }

        /// <summary>
        /// Optional parameter to track the device this session was created for.
        /// </summary>
        [Key(4)]
        public string HardwareId { get; set; }

        /// <summary>
        /// Prints only the packet type, so logging a packet never shows the tokens or the
        /// credential.
        /// </summary>
        public override string ToString()
        {
            return $"{PacketType}";
        }
    }
}
