// Stands in for android.os Bundle, Build.VERSION, PowerManager, IBinder and Binder.
using System.Collections.Generic;
using Android.Runtime;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value)
        {
            _values[key] = value;
        }

        public string GetString(string key)
        {
            return _values.TryGetValue(key, out var value) ? value as string : null;
        }
    }

    public enum BuildVersionCodes
    {
        P = 28,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// The stand-in device runs Android 9 (API 28).
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager()
        {
        }

        /// <summary>
        /// Whether the user exempted the app from battery optimisation: host setting
        /// BRIDAVO_IGNORING_BATTERY_OPTIMIZATIONS (default no, the app is optimised).
        /// </summary>
        public bool IsIgnoringBatteryOptimizations(string packageName)
        {
            return packageName == HostSettings.PackageName && HostSettings.GetBool("BRIDAVO_IGNORING_BATTERY_OPTIMIZATIONS", false);
        }
    }

    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }
}
