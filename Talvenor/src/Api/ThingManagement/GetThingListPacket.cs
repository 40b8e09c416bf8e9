/*
 * Request for the list of things, with an optional tag filter at key 0.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ThingManagement
{
    [MessagePackObject]
    public class GetThingListPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.GetThingList;

        /// <summary>Gets or sets optional filter on thing Tag</summary>
        [Key(0)]
        public string ThingTag { get; set; }

        /// <summary>
        /// A null tag means no filter, so the text shows only the type; otherwise the filter value
        /// is appended.
        /// </summary>
        public override string ToString() { return ThingTag == null ? $"{PacketType}" : $"{PacketType} tag filter = {ThingTag}"; }
    }
}
