using System;
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.Firmware
{
    /// <summary>
    /// SERVER -> CLIENT
    /// Firmware transfer protocol
    /// </summary>
    [JetBrains.Annotations.UsedImplicitly]
    [MessagePackObject()]
    public class UpdateFirmwareToThingPacket : IPacket
    {
        /// <summary>
        /// DataLength is sent alongside FirmwareData; nothing here checks that the two agree.
        /// </summary>
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.UpdateFirmwareToThing;

        /// <summary>
        /// Correlation Id
        /// </summary>
        [Key(0)]
        public ushort CorrelationId { get; set; }

        /// <summary>
        /// Index of packet in stream
        /// </summary>
        [Key(1)]
        public ushort PacketIndex { get; set; }

        /// <summary>
        /// Index of byte in stream
        /// </summary>
        [Key(2)]
        public uint DataIndex { get; set; }

        /// <summary>
        /// Bytes which are transferred in this packet
        /// </summary>
        [Key(3)]
        public uint DataLength { get; set; }

        /// <summary>
        /// Firmware data
        /// </summary>
        [Key(4)]
        public byte[] FirmwareData { get; set; }
    }
}
