using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// CLIENT -> SERVER
    /// Finish the update process and apply the firmware if the firmware was transferred successfully
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareCommitFromUserPacket : IPacket
    {
        /// <summary>
        /// The commit names only its correlation and thing; it carries no MD5 or size to check
        /// against.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareCommitFromUser;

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
    }
}
