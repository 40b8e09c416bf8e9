/*
 * Serializes a DateTime as its raw tick count in a MessagePack int64 and reads it back marked as
 * UTC. The kind is not written, so a local or unspecified time returns as UTC with the same ticks.
 */
using System;
using MessagePack;
using MessagePack.Formatters;

namespace Talvenor.Api.Helpers
{
    public class TalvenorDateTimeFormatter : IMessagePackFormatter<DateTime>
    {
        public int Serialize(ref byte[] bytes, int offset, DateTime value, IFormatterResolver formatterResolver)
        {
            return MessagePackBinary.WriteInt64(ref bytes, offset, value.Ticks);
        }

        public DateTime Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            var ticks = MessagePackBinary.ReadInt64(bytes, offset, out readSize);
            return new DateTime(ticks, DateTimeKind.Utc);
        }
    }
}
