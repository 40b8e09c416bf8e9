// Stands in for what a device knows about itself and the installed app: settings given by the host (environment variables), the app's data folder and its manifest.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Runtime
{
    /// <summary>
    /// The stand-ins read the device's answers (signed-in accounts, Wi-Fi, battery optimisation)
    /// from environment variables at every call, so a host can change them while the app runs.
    /// </summary>
    internal static class HostSettings
    {
        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        private static readonly object Sync = new object();
        private static XElement _manifest;

        internal static string Get(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }

        /// <summary>
        /// A sign-in stand-in's account, "email[;name[;token]]": the name defaults to the email's
        /// local part and the token to the email; null when the setting is unset (sign-in cancelled).
        /// </summary>
        internal static (string Email, string Name, string Token)? GetAccount(string name)
        {
            var setting = Get(name);
            if (setting == null)
                return null;
            var parts = setting.Split(';');
            string Part(int index, string fallback) => parts.Length > index && parts[index].Trim().Length > 0 ? parts[index].Trim() : fallback;
            var email = parts[0].Trim();
            return (email, Part(1, email.Split('@')[0]), Part(2, email));
        }

        internal static bool GetBool(string name, bool defaultValue)
        {
            var value = Get(name);
            if (value == null)
                return defaultValue;
            switch (value.ToLowerInvariant())
            {
                case "1": case "true": case "yes": case "on": return true;
                case "0": case "false": case "no": case "off": return false;
                default: return defaultValue;
            }
        }

        internal static int GetInt(string name, int defaultValue)
        {
            return int.TryParse(Get(name), out var value) ? value : defaultValue;
        }

        /// <summary>
        /// The folder of the application's private files (/data/data/&lt;package&gt; on a device):
        /// BRIDAVO_DATA_DIR, else ~/.bridavo (the same folder the plugin stand-ins keep their files in).
        /// </summary>
        internal static string DataDirectory
        {
            get
            {
                var dir = Get("BRIDAVO_DATA_DIR")
                          ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".bridavo");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// The app's resources as shipped beside the program (Resources/ under the base directory).
        /// </summary>
        internal static string ResourcesDirectory => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static string PackageName => (string)Manifest.Attribute("package") ?? AppAssemblyName.ToLowerInvariant();

        internal static int VersionCode => int.TryParse((string)Manifest.Attribute(AndroidNs + "versionCode"), out var code) ? code : 1;

        private static string AppAssemblyName => Android.App.Application.Context?.GetType().Assembly.GetName().Name ?? "app";

        private static XElement Manifest
        {
            get
            {
                lock (Sync)
                {
                    if (_manifest == null)
                    {
                        var path = Path.Combine(ResourcesDirectory, "AndroidManifest.xml");
                        if (!File.Exists(path))
                            return new XElement("manifest");
                        _manifest = XDocument.Load(path).Root;
                    }
                    return _manifest;
                }
            }
        }
    }
}
