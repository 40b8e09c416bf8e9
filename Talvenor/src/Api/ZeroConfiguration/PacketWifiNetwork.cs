/*
 * Wifi network name and password, keyed by the strings "name" and "password" rather than by index.
 */
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ZeroConfiguration
{
    [MessagePackObject]
    public class PacketWifiNetwork
    {
        [Key("name")]
        public string Name { get; set; }

        [Key("password")]
        public string Password { get; set; }
    }
}
