/*
 * Loads and saves UserPreferences as one JSON string in Xamarin.Essentials Preferences under the
 * key "Preferences". A read falls back to a fresh default object when no value is stored or when
 * reading or deserializing throws. A write swallows any exception, so a failed save leaves the
 * previously stored value unchanged.
 */
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace BridaVo.Preferences
{
    public class UserPreferencesService
    {
        private readonly DefaultUserPreferencesProvider _defaultUserPreferencesProvider;
        private const string PreferencesKey = "Preferences";

        public UserPreferencesService(DefaultUserPreferencesProvider defaultUserPreferencesProvider)
        {
            _defaultUserPreferencesProvider = defaultUserPreferencesProvider;
        }

        public UserPreferences Get()
        {
            try
            {
                // Passing null as the default lets a missing key be told apart from a stored
                // value.
                var json = Xamarin.Essentials.Preferences.Get(PreferencesKey, null);
                if (json == null)
                {
                    return _defaultUserPreferencesProvider.GetDefaultUserPreferences();
                }

                // Properties absent from the stored JSON keep their C# defaults, not the
                // provider's. For example, JSON lacking WifiPairingNetworkName yields null rather
                // than an empty string.
                return JsonConvert.DeserializeObject<UserPreferences>(json);
            }
            catch
            {
                return _defaultUserPreferencesProvider.GetDefaultUserPreferences();
            }
        }

        public void Set(UserPreferences preferences)
        {
            try
            {
                var json = JsonConvert.SerializeObject(preferences);
                Xamarin.Essentials.Preferences.Set(PreferencesKey, json);
            }
            catch
            {
                // Can throw NotSupportedException
            }
        }
    }
}
