/*
 * Supplies the fallback preferences used when nothing is stored or the stored value can't be read.
 * These have both notifications off and an empty Wi-Fi pairing name and password.
 */
namespace BridaVo.Preferences
{
    public class DefaultUserPreferencesProvider
    {
        public UserPreferences GetDefaultUserPreferences()
        {
            return new UserPreferences
            {
                RunAppNotificationEnabled = false,
                InfoNotificationEnabled = false,
                WifiPairingNetworkName = string.Empty,
                WifiPairingNetworkPassword = string.Empty
            };
        }
    }
}
