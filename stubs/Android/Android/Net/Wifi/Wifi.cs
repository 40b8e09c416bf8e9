// Stands in for android.net.wifi WifiManager and WifiInfo: the Wi-Fi radio, answered from host settings BRIDAVO_WIFI_ENABLED (default on), BRIDAVO_WIFI_SSID (no network when unset), BRIDAVO_WIFI_BSSID, BRIDAVO_WIFI_FREQUENCY (MHz, default 2437).
using Android.Runtime;

namespace Android.Net.Wifi
{
    public sealed class WifiManager : Java.Lang.Object
    {
        private const string UnknownSsid = "<unknown ssid>";
        private const string UnknownBssid = "02:00:00:00:00:00";

        internal WifiManager()
        {
        }

        internal static bool IsEnabled => HostSettings.GetBool("BRIDAVO_WIFI_ENABLED", true);

        internal static bool IsJoined => IsEnabled && HostSettings.Get("BRIDAVO_WIFI_SSID") != null;

        /// <summary>
        /// The current connection; with none, Android's placeholders (unknown SSID, zero BSSID,
        /// frequency -1).
        /// </summary>
        public WifiInfo ConnectionInfo
        {
            get
            {
                if (!IsJoined)
                    return new WifiInfo(UnknownSsid, UnknownBssid, -1);
                return new WifiInfo("\"" + HostSettings.Get("BRIDAVO_WIFI_SSID") + "\"",
                    HostSettings.Get("BRIDAVO_WIFI_BSSID") ?? UnknownBssid,
                    HostSettings.GetInt("BRIDAVO_WIFI_FREQUENCY", 2437));
            }
        }
    }

    public sealed class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ssid, string bssid, int frequency)
        {
            SSID = ssid;
            BSSID = bssid;
            Frequency = frequency;
        }

        /// <summary>
        /// The network name in double quotes, as Android reports a name it can decode.
        /// </summary>
        public string SSID { get; }

        public string BSSID { get; }

        /// <summary>
        /// In MHz.
        /// </summary>
        public int Frequency { get; }
    }
}
