/*
 * Mutable settings pushed to a device: Wi-Fi networks, a token and an API address.
 */
using System.Collections.Generic;

namespace Talvenor.Client.ZeroConfiguration
{
    public class ZeroConfiguration
    {
        public List<WifiNetwork> WifiNetworks { get; set; }

        public string Token { get; set; }

        public string ApiAddress { get; set; }
    }
}
