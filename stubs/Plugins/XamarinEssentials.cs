// Stands in for Xamarin.Essentials (the served package throws on net10.0): Preferences, kept in preferences.json in the data folder. BridaVo and BridaVo.Droid call nothing else of it.
using System.Collections.Generic;
using PluginStandIns;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        private const string FileName = "preferences.json";

        public static string Get(string key, string defaultValue)
        {
            return StandInData.Read<Dictionary<string, string>, string>(FileName,
                values => values.TryGetValue(key, out var value) ? value : defaultValue);
        }

        public static void Set(string key, string value)
        {
            StandInData.Update<Dictionary<string, string>, bool>(FileName, values =>
            {
                var changed = !values.TryGetValue(key, out var old) || old != value;
                values[key] = value;
                return (changed, true);
            });
        }
    }
}
