/*
 * Converts packets to and from MessagePack bytes, optionally through the LZ4 serializer. The
 * static constructor runs once before first use and installs a process-wide composite resolver. As
 * a result, these formatters also apply to every other MessagePack call in the process.
 */
using System;
using Talvenor.Api;
using Talvenor.Api.Helpers;
using MessagePack;
using MessagePack.Formatters;
using MessagePack.Resolvers;

namespace Talvenor.Serialization
{
    public class NewPacketSerializer : IPacketSerializer
    {
        public NewPacketSerializer()
        {
        }

        static NewPacketSerializer()
        {
            // The custom formatters are consulted before StandardResolver, so they take over the
            // types they handle.
            CompositeResolver.RegisterAndSetAsDefault(
                new IMessagePackFormatter[]
                {
                    new TalvenorValueFormatter(),
                    new TalvenorDateTimeFormatter(),
                    new TalvenorDateTimeNullableFormatter(),
                    new TalvenorDictionaryFormatter()
                },
                new IFormatterResolver[] {StandardResolver.Instance});
        }

        public byte[] SerializePacket(IPacket packet, bool compress = false)
        {
            // Throws a plain Exception rather than a typed one.
            if (MessagePackSerializer.DefaultResolver == null)
            {
                throw new Exception("DefaultResolver is null");
            }

            if (compress)
            {
                // The generic type is inferred as IPacket, so MessagePack uses the formatter for
                // the interface rather than one for the packet's runtime class.
                return LZ4MessagePackSerializer.Serialize(packet);
            }
            
            return MessagePackSerializer.Serialize(packet);
        }

        /// <summary>
        /// Any failure returns null rather than throwing, so callers must check for null. The error
        /// and the bytes (as hex, which any data can be written as) are logged.
        /// </summary>
        public IPacket DeserializePacket(byte[] data, bool compress = false)
        {
            try
            {
                if (compress)
                {
                    return LZ4MessagePackSerializer.Deserialize<IPacket>(data);
                }

                return MessagePackSerializer.Deserialize<IPacket>(data);
            }
            catch (Exception exception)
            {
                Console.WriteLine($"Failed to deserialize ({exception.Message}): " + BitConverter.ToString(data));
                return null;
            }
        }
    }
}
