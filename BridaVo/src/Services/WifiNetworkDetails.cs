/*
 * Immutable description of a Wi-Fi network: its SSID, BSSID and frequency in gigahertz held as a
 * decimal.
 */
namespace BridaVo.Services
{
    public class WifiNetworkDetails
    {
        public WifiNetworkDetails(string ssid, string bssid, decimal frequencyInGhz)
        {
            Ssid = ssid;
            Bssid = bssid;
            FrequencyInGhz = frequencyInGhz;
        }

        public string Ssid { get; }
        public string Bssid { get; }
        public decimal FrequencyInGhz { get; }
    }
}
