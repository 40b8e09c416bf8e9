using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// SERVER -> CLIENT
    /// Announce new Update Firmware procedure with given length
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareBeginToThingPacket : IPacket
    {
        /// <summary>
        /// Unlike the packet from the user, this carries no ThingToken.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareBeginToThing;

        /// <summary>
        /// Correlation Id
        /// </summary>
        [Key(0)]
        public ushort CorrelationId { get; set; }

        /// <summary>
        /// Size of the firmware in bytes
        /// </summary>
        [Key(1)]
        public ulong FirmwareSize { get; set; }

        /// <summary>
        /// MD5 of the firmware that will be transferred
        /// </summary>
        [Key(2)]
        public string FirmwareMd5 { get; set; }
    }
}
