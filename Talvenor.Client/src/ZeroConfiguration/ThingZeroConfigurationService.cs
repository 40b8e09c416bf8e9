/*
 * Pushes Wi-Fi networks, a token and an API address to a device over TCP and reports success or
 * failure. The request is serialized into a packet and sent as a two-byte big-endian length
 * followed by the packet bytes. The device must reply in the same framing with a
 * ZeroConfigurationResponsePacket. Each network step is limited to two seconds. Any exception
 * inside the exchange becomes a Failure response with its message; nothing from inside it is
 * thrown to the caller.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Talvenor.Api.ZeroConfiguration;
using Talvenor.Serialization;

namespace Talvenor.Client.ZeroConfiguration
{
    public class ThingZeroConfigurationService
    {
        private static readonly System.TimeSpan StepTimeout = System.TimeSpan.FromSeconds(2);

        public async Task<ZeroConfigurationResponse> ConfigureThing(IPAddress ip, int port, ZeroConfiguration zeroConfiguration)
        {
            var serializer = new NewPacketSerializer();

            // WifiNetworks must not be null: this Select runs before the try block, so a null list
            // throws to the caller instead of becoming a Failure.
            var zeroConfigurationPacket = new ZeroConfigurationPacket
                                          {
                                              ApiAddress = zeroConfiguration.ApiAddress,
                                              Token = zeroConfiguration.Token,
                                              WifiNetworks = zeroConfiguration.WifiNetworks.Select(n => new PacketWifiNetwork
                                                                                                        {
                                                                                                            Name = n.Name,
                                                                                                            Password = n.Password
                                                                                                        })
                                                                              .ToList()
                                          };

            var serializedPacket = serializer.SerializePacket(zeroConfigurationPacket);

            try
            {
                using (var tcpClient = new TcpClient())
                {
                    // Two-second limits on each step keep an unresponsive device from stalling the
                    // caller; the socket timeouts cover synchronous calls only, so each awaited
                    // step below has its own.
                    tcpClient.SendTimeout = 2000;
                    tcpClient.ReceiveTimeout = 2000;

                    // The 16-bit length is put in network byte order before its bytes are taken.
                    // Example: a 300-byte packet (0x012C) is sent as 01 2C.
                    var lengthBytes = System.BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short) serializedPacket.Length));

                    // WaitAsync throws TimeoutException after StepTimeout; the catch below turns
                    // that into a Failure.
                    await tcpClient.ConnectAsync(ip, port).WaitAsync(StepTimeout);

                    using NetworkStream networkStream = tcpClient.GetStream();
                    networkStream.ReadTimeout = 2000;
                    networkStream.WriteTimeout = 2000;

                    await networkStream.WriteAsync(lengthBytes, 0, lengthBytes.Length).WaitAsync(StepTimeout);
                    await networkStream.WriteAsync(serializedPacket, 0, serializedPacket.Length).WaitAsync(StepTimeout);

                    var responseLengthBytes = new byte[2];

                    // Reads until all bytes asked for are in, as a reply may come in several
                    // segments; fewer only when the device closes the connection first.
                    var readResult = await networkStream.ReadAtLeastAsync(responseLengthBytes, 2, false).AsTask().WaitAsync(StepTimeout);
                    if (readResult != 2)
                    {
                        return ZeroConfigurationResponse.Failure("Failed to read response header");
                    }
                    
                    // Decoded the same way as the request prefix, so the bytes 01 2C give a length
                    // of 300.
                    var packetResponseLength = IPAddress.NetworkToHostOrder(System.BitConverter.ToInt16(responseLengthBytes, 0));
                    // A length of 0 passes this check, and an empty array then goes to the
                    // deserializer.
                    if (packetResponseLength < 0 || packetResponseLength > 10000)
                    {
                        return ZeroConfigurationResponse.Failure($"Response packet length incorrect: {packetResponseLength}");
                    }

                    var responsePacketBytes = new byte[packetResponseLength];

                    var packetReadResult = await networkStream.ReadAtLeastAsync(responsePacketBytes, responsePacketBytes.Length, false).AsTask().WaitAsync(StepTimeout);
                    if (packetReadResult != responsePacketBytes.Length)
                    {
                        return ZeroConfigurationResponse.Failure("Failed to read response packet");
                    }

                    // Only the type of the reply is checked; its contents are not read.
                    var responsePacket = serializer.DeserializePacket(responsePacketBytes);
                    if (!(responsePacket is ZeroConfigurationResponsePacket))
                    {
                        // The null-conditional call avoids a throw when deserialization yields
                        // null; the type name is then empty.
                        return ZeroConfigurationResponse.Failure($"Wrong response packet type: {responsePacket?.GetType()}");
                    }

                    return ZeroConfigurationResponse.Success;
                }
            }
            catch (System.Exception ex)
            {
                // Covers refused connections, step timeouts, I/O errors and serializer exceptions
                // alike.
                return ZeroConfigurationResponse.Failure("Failed to perform zero configurtion: " + ex.Message);
            }
        }
    }
}
