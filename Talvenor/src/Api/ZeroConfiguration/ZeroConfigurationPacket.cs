/*
 * Configuration packet holding a token, API address and list of wifi networks. It uses string
 * keys, so fields are matched by the names "token", "api_address" and "wifi_networks" rather than
 * by position.
 */
using System.Collections.Generic;
using Talvenor.Api.Enums;
using MessagePack;

namespace Talvenor.Api.ZeroConfiguration
{
    [MessagePackObject]
    public class ZeroConfigurationPacket : IPacket
    {
        [IgnoreMember]
        public TalvenorPacketType PacketType => TalvenorPacketType.ZeroConfiguration;
        
        [Key("token")]
        public string Token { get; set; }

        [Key("api_address")]
        public string ApiAddress { get; set; }

        [Key("wifi_networks")]
        public List<PacketWifiNetwork> WifiNetworks { get; set; }
        
        public override string ToString() { return $"{PacketType}"; }
    }
}
