/*
 * Encodes a typed Talvenor value as a two-element MessagePack array of [type code, payload] and
 * decodes it back. The payload is a scalar for bool, int, string, float, date-time and time span,
 * a four-byte array for a color, and a two-double array for a location. An empty array stands for
 * a value of that type that holds nothing. Serialize and Deserialize must agree on this layout,
 * and each reports the bytes it used by measuring from its starting offset.
 */
using System;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using MessagePack;
using MessagePack.Formatters;

namespace Talvenor.Api.Helpers
{
    [MessagePackFormatter(typeof(ITalvenorValue))]
    public class TalvenorValueFormatter : IMessagePackFormatter<ITalvenorValue>
    {
        /// <summary>
        /// Each MessagePackBinary write returns its own length, which is added to offset so the
        /// next field lands after it; the return value is the total span from origOffset.
        /// </summary>
        public int Serialize(ref byte[] bytes, int offset, ITalvenorValue value, IFormatterResolver formatterResolver)
        {
            var origOffset = offset;
            // The header says 2 even when there is no value, because the empty array still fills
            // the second slot.
            offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, 2);

            // The type code comes first so that Deserialize can choose the null variant or the
            // decoder before it reads the payload.
            offset += MessagePackBinary.WriteInt32(ref bytes, offset, (int) value.Type);
            if (value.HasValue)
            {
                offset += WriteValue(ref bytes, offset, value);
            }
            else
            {
                // Deserialize treats only an array of size zero as the null marker, so this exact
                // form must be kept.
                offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, 0);
            }

            return offset - origOffset;
        }

        /// <summary>
        /// Returns the payload's byte count, not a new offset; the caller adds it to its own
        /// offset.
        /// </summary>
        private int WriteValue(ref byte[] bytes, int offset, ITalvenorValue value)
        {
            switch (value.Type)
            {
                case TalvenorType.Bool:
                    return MessagePackBinary.WriteBoolean(ref bytes, offset, value.As<TalvenorBool>().Value);

                case TalvenorType.Int:
                    return MessagePackBinary.WriteInt32(ref bytes, offset, value.As<TalvenorInt>().Value);

                case TalvenorType.String:
                    return MessagePackBinary.WriteString(ref bytes, offset, value.As<TalvenorString>().Value);

                case TalvenorType.Float:
                    // Float values are sent as doubles, and Deserialize narrows them back to
                    // float.
                    return MessagePackBinary.WriteDouble(ref bytes, offset, value.As<TalvenorFloat>().Value);
                case TalvenorType.DateTime:
                    // Only the ticks are written, so the DateTime kind is lost; decoding gives
                    // DateTimeKind.Unspecified.
                    return MessagePackBinary.WriteInt64(ref bytes, offset, value.As<TalvenorDateTime>().Value.Ticks);

                case TalvenorType.TimeSpan:
                    return MessagePackBinary.WriteInt64(ref bytes, offset, value.As<TalvenorTimeSpan>().Value.Ticks);

                // A color is a nested array of four bytes in R, G, B, A order. Each write's length
                // is added both to offset, to position the next byte, and to totalBytes, which is
                // returned as the payload size.
                case TalvenorType.Color:
                    var valueAsColor = value.As<TalvenorColor>();
                    var totalBytes = 0;

                    int written;
                    written = MessagePackBinary.WriteArrayHeader(ref bytes, offset, 4);
                    offset += written;
                    totalBytes += written;

                    written = MessagePackBinary.WriteByte(ref bytes, offset, valueAsColor.R);
                    offset += written;
                    totalBytes += written;

                    written = MessagePackBinary.WriteByte(ref bytes, offset, valueAsColor.G);
                    offset += written;
                    totalBytes += written;

                    written = MessagePackBinary.WriteByte(ref bytes, offset, valueAsColor.B);
                    offset += written;
                    totalBytes += written;

                    written = MessagePackBinary.WriteByte(ref bytes, offset, valueAsColor.A);
                    offset += written;
                    totalBytes += written;

                    return totalBytes;

                // Two doubles in an array, latitude then longitude; like a color it starts with an
                // array header.
                case TalvenorType.Location:
                    var valueAsLocation = value.As<TalvenorLocation>();
                    var locationBytes = MessagePackBinary.WriteArrayHeader(ref bytes, offset, 2);
                    // Offset is not advanced here; each write goes to offset plus the bytes
                    // counted so far, and that running count is the payload size.
                    locationBytes += MessagePackBinary.WriteDouble(ref bytes, offset + locationBytes, valueAsLocation.Latitude);
                    locationBytes += MessagePackBinary.WriteDouble(ref bytes, offset + locationBytes, valueAsLocation.Longitude);
                    return locationBytes;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Reads [type, payload] starting at offset. On success, readSize is set to the whole span
        /// from the outer header to the last payload byte, so the caller can step past the value.
        /// </summary>
        public ITalvenorValue Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            var origOffset = offset;

            var header = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
            offset += readSize;

            // An outer array of any other size returns null with readSize covering only that
            // header, so the rest of the value is left unread.
            if (header != 2) return null;

            var type = (TalvenorType) MessagePackBinary.ReadInt32(bytes, offset, out readSize);

            offset += readSize;

            // Only the empty array means null; a four-element array belongs to a color (a two-element
            // one to a location) and falls through to the switch below.
            if (MessagePackBinary.GetMessagePackType(bytes, offset) == MessagePackType.Array)
            {
                // Offset only moves when the size is zero. For a color or location it still points
                // at this header, which the Color and Location cases read again.
                var arraySize = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
                if (arraySize == 0)
                {
                    offset += readSize;
                    // Recomputed from origOffset so that readSize spans the outer header, the type
                    // code and the empty array together.
                    readSize = offset - origOffset;
                    // no value, so null of type
                    switch (type)
                    {
                        // A type code not listed here leaves this switch and reaches the decoding
                        // switch below, which throws for an unknown type.
                        case TalvenorType.Bool:
                            return TalvenorBool.Null;
                        case TalvenorType.Int:
                            return TalvenorInt.Null;
                        case TalvenorType.DateTime:
                            return TalvenorDateTime.Null;
                        case TalvenorType.Float:
                            return TalvenorFloat.Null;
                        case TalvenorType.String:
                            return TalvenorString.Null;
                        case TalvenorType.Color:
                            return TalvenorColor.Null;
                        case TalvenorType.TimeSpan:
                            return TalvenorTimeSpan.Null;
                        case TalvenorType.Location:
                            return TalvenorLocation.Null;
                    }
                }
            }

            ITalvenorValue result = null;

            switch (type)
            {
                // Each case advances offset by the bytes it read, so the total readSize can be
                // worked out after the switch.
                case TalvenorType.Bool:
                    var readBool = MessagePackBinary.ReadBoolean(bytes, offset, out readSize);
                    offset += readSize;
                    result = TalvenorBool.Create(readBool);
                    break;
                case TalvenorType.Int:
                    var readInt = MessagePackBinary.ReadInt32(bytes, offset, out readSize);
                    offset += readSize;
                    result = TalvenorInt.Create(readInt);
                    break;
                case TalvenorType.String:
                    var readString = MessagePackBinary.ReadString(bytes, offset, out readSize);
                    offset += readSize;
                    result = TalvenorString.Create(readString);
                    break;

                case TalvenorType.Float:
                    var readDouble = MessagePackBinary.ReadDouble(bytes, offset, out readSize);
                    offset += readSize;
                    // Narrowed from double to float, so any precision beyond float is lost.
                    result = TalvenorFloat.Create((float) readDouble);
                    break;

                case TalvenorType.DateTime:
                    var readLong = MessagePackBinary.ReadInt64(bytes, offset, out readSize);
                    offset += readSize;
                    // The ticks are rebuilt with DateTimeKind.Unspecified.
                    // TalvenorDateTimeFormatter, by contrast, marks the same tick encoding as UTC.
                    result = TalvenorDateTime.Create(DateTime.SpecifyKind(new DateTime(readLong), DateTimeKind.Unspecified));
                    break;
                case TalvenorType.TimeSpan:
                    var readTicks = MessagePackBinary.ReadInt64(bytes, offset, out readSize);
                    offset += readSize;
                    result = TalvenorTimeSpan.Create(new TimeSpan(readTicks));
                    break;

                case TalvenorType.Color:
                    // Reads the same header checked above; a non-empty array of any size other
                    // than four throws.
                    var arraySize = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
                    offset += readSize;

                    if (arraySize != 4)
                    {
                        throw new Exception("Color has invalid array size");
                    }

                    // Channels are read in the order Serialize writes them: R, G, B, A.
                    var r = MessagePackBinary.ReadByte(bytes, offset, out readSize);
                    offset += readSize;
                    var g = MessagePackBinary.ReadByte(bytes, offset, out readSize);
                    offset += readSize;
                    var b = MessagePackBinary.ReadByte(bytes, offset, out readSize);
                    offset += readSize;
                    var a = MessagePackBinary.ReadByte(bytes, offset, out readSize);
                    offset += readSize;

                    result = new TalvenorColor(r, g, b, a);
                    break;

                case TalvenorType.Location:
                    var locationSize = MessagePackBinary.ReadArrayHeader(bytes, offset, out readSize);
                    offset += readSize;

                    // Mirrors the color check: only a two-element array of latitude then longitude
                    // is accepted.
                    if (locationSize != 2)
                    {
                        throw new Exception("Location has invalid array size");
                    }

                    var latitude = MessagePackBinary.ReadDouble(bytes, offset, out readSize);
                    offset += readSize;
                    var longitude = MessagePackBinary.ReadDouble(bytes, offset, out readSize);
                    offset += readSize;

                    result = TalvenorLocation.Create(latitude, longitude);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Replaces the size of the last single read with the total span, e.g. for a bool it is
            // outer header plus type code plus the bool byte.
            readSize = offset - origOffset;
            return result;
        }
    }
}
