using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// SERVER -> CLIENT
    /// Finish the update process and apply the firmware if the firmware was transferred successfully
    /// </summary>
    [MessagePackObject()]
    public class UpdateFirmwareCommitToThingPacket : IPacket
    {
        /// <summary>
        /// Carries only the correlation id; the thing has to hold the begin state itself.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareCommitToThing;

        /// <summary>
        /// Correlation Id
        /// </summary>
        [Key(0)]
        public ushort CorrelationId { get; set; }
    }
}
