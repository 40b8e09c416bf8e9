/*
 * Converts packets to and from byte arrays, with optional compression.
 */
using Talvenor.Api;

namespace Talvenor.Serialization
{
    public interface IPacketSerializer
    {
        byte[] SerializePacket(IPacket packet, bool compress = false);

        IPacket DeserializePacket(byte[] data, bool compress = false);
    }
}
