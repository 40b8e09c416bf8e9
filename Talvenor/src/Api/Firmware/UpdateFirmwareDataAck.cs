using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// CLIENT -> SERVER
    /// Response Packet of all Firmware Transfer paket indices - so the server can increase the packet index or resend firmware packet
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareDataAck : IPacket
    {
        /// <summary>
        /// Keys 0 to 3 must match the packet sent to the user, as both carry the same fields in the
        /// same order.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareDataAck;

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
