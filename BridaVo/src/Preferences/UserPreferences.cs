/*
 * Plain settings object that UserPreferencesService writes and reads as one JSON value under a
 * single key.
 */
namespace BridaVo.Preferences
{
    public class UserPreferences
    {
        public bool RunAppNotificationEnabled { get; set; }
        public bool InfoNotificationEnabled { get; set; }
        public string WifiPairingNetworkName { get; set; }
        public string WifiPairingNetworkPassword { get; set; }
    }
}
