using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// SERVER -> CLIENT
    /// Response Packet of all Firmware Transfer paket indices - so the server can increase the packet index or resend firmware packet
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareDataAckToUserPacket : IPacket
    {
        /// <summary>
        /// Same layout as UpdateFirmwareDataAck, with its own union code so the two directions stay
        /// apart.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareDataAckToUser;

        /// <summary>
        /// Correlation Id
        /// </summary>
        [Key(0)]
        public ushort CorrelationId { get; set; }

        /// <summary>
        /// is the transfer status good
        /// </summary>
        [Key(1)]
        public bool IsSuccess { get; set; }

        /// <summary>
        /// if not successful this shows why. can be null
        /// </summary>
        [Key(2)]
        public string ErrorString { get; set; }

        /// <summary>
        /// maximum size of consecutive packets
        /// </summary>
        [Key(3)]
        public uint MaxChunkSize { get; set; }
    }
}
