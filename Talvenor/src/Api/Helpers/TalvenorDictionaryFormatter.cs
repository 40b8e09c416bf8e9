/*
 * Writes a node-id-to-value dictionary as a MessagePack map and reads it back, with a null
 * dictionary as nil. Keys go through the resolver's NodeId formatter and values through a private
 * TalvenorValueFormatter, each call moving the offset by the bytes it wrote or read. Both methods
 * report the total size of the map so the caller can move past it.
 */
using System.Collections.Generic;
using Talvenor.Node;
using Talvenor.Value;
using MessagePack;
using MessagePack.Formatters;

namespace Talvenor.Api.Helpers
{
    /// <summary>
    /// A ChangeSet's node-id-to-value dictionary as a MessagePack map.
    /// </summary>
    public class TalvenorDictionaryFormatter : IMessagePackFormatter<IReadOnlyDictionary<NodeId, ITalvenorValue>>
    {
        private readonly TalvenorValueFormatter _valueFormatter = new TalvenorValueFormatter();

        public int Serialize(ref byte[] bytes, int offset, IReadOnlyDictionary<NodeId, ITalvenorValue> value, IFormatterResolver formatterResolver)
        {
            // A null dictionary becomes the single nil byte, which Deserialize turns back into
            // null.
            if (value == null)
                return MessagePackBinary.WriteNil(ref bytes, offset);

            var origOffset = offset;
            var keyFormatter = formatterResolver.GetFormatterWithVerify<NodeId>();

            // The header holds the entry count, so it must match the pairs written below; two
            // entries give a header of 2 followed by key, value, key, value.
            offset += MessagePackBinary.WriteMapHeader(ref bytes, offset, value.Count);
            foreach (var item in value)
            {
                offset += keyFormatter.Serialize(ref bytes, offset, item.Key, formatterResolver);
                offset += _valueFormatter.Serialize(ref bytes, offset, item.Value, formatterResolver);
            }

            // Returns the number of bytes written since origOffset, not the end offset.
            return offset - origOffset;
        }

        public IReadOnlyDictionary<NodeId, ITalvenorValue> Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                // Nil takes exactly one byte in MessagePack, so one byte was read.
                readSize = 1;
                return null;
            }

            var origOffset = offset;
            var keyFormatter = formatterResolver.GetFormatterWithVerify<NodeId>();

            // readSize is reused for each element below and set to the whole span of the map at
            // the end.
            var count = MessagePackBinary.ReadMapHeader(bytes, offset, out readSize);
            offset += readSize;

            var result = new Dictionary<NodeId, ITalvenorValue>(count);
            for (var i = 0; i < count; i++)
            {
                var key = keyFormatter.Deserialize(bytes, offset, formatterResolver, out readSize);
                offset += readSize;
                var item = _valueFormatter.Deserialize(bytes, offset, formatterResolver, out readSize);
                offset += readSize;

                // A key sent twice keeps its last value, as ChangeSet.SetValue does.
                result[key] = item;
            }

            readSize = offset - origOffset;
            return result;
        }
    }
}
