using System;
using MessagePack;
using MessagePack.Formatters;

namespace Talvenor.Api.Helpers
{
    public class TalvenorDateTimeNullableFormatter : IMessagePackFormatter<DateTime?>
    {
        public int Serialize(ref byte[] bytes, int offset, DateTime? value, IFormatterResolver formatterResolver)
        {
            if (!value.HasValue)
                return MessagePackBinary.WriteNil(ref bytes, offset);

            return MessagePackBinary.WriteInt64(ref bytes, offset, value.Value.Ticks);
        }

        public DateTime? Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            // Checks the type byte first so that nil is consumed without being read as an integer;
            // readSize covers the nil byte in that case. Non-nil values come back with kind Utc,
            // the same as the non-nullable formatter.
            if (MessagePackBinary.GetMessagePackType(bytes, offset) == MessagePackType.Nil)
            {
                MessagePackBinary.ReadNil(bytes, offset, out readSize);
                return null;
            }

            var ticks = MessagePackBinary.ReadInt64(bytes, offset, out readSize);
            return new DateTime(ticks, DateTimeKind.Utc);
        }
    }
}
