using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// CLIENT -> SERVER
    /// Announce new Update Firmware procedure with given length
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareBeginFromUserPacket : IPacket
    {
        /// <summary>
        /// CorrelationId is a ushort, so it wraps after 65535.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareBeginFromUser;

        /// <summary>
        /// Correlation Id
        /// </summary>
        [Key(0)]
        public ushort CorrelationId { get; set; }

        /// <summary>
        /// Client ThingToken
        /// </summary>
        [Key(1)]
        public string ThingToken { get; set; }

        /// <summary>
        /// Size of the firmware in bytes
        /// </summary>
        [Key(2)]
        public ulong FirmwareSize { get; set; }

        /// <summary>
        /// MD5 of the firmware that will be transferred
        /// </summary>
        [Key(3)]
        public string FirmwareMd5 { get; set; }
    }
}
