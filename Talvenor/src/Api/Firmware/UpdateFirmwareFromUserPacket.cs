using System;
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// CLIENT -> SERVER
    /// firmware transfer protocol
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareFromUserPacket : IPacket
    {
        /// <summary>
        /// PacketIndex is a ushort and wraps after 65535; DataIndex is a uint, so byte offsets stop
        /// at 4 GiB.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareFromUser;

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
        /// Index of packet in stream
        /// </summary>
        [Key(2)]
        public ushort PacketIndex { get; set; }

        /// <summary>
        /// Index of byte in stream
        /// </summary>
        [Key(3)]
        public uint DataIndex { get; set; }

        /// <summary>
        /// Firmware data
        /// </summary>
        [Key(4)]
        public byte[] FirmwareData { get; set; }
    }
}
