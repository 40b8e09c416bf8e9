// Stands in for android.content.Context: package name, package manager, resources, system services and starting activities.
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string PowerService = "power";
        public const string ConnectivityService = "connectivity";
        public const string WifiService = "wifi";
        public const string NotificationService = "notification";
        public const string ClipboardService = "clipboard";

        private static readonly Dictionary<string, Java.Lang.Object> SystemServices = new Dictionary<string, Java.Lang.Object>();

        public virtual string PackageName => HostSettings.PackageName;

        public virtual PackageManager PackageManager => PackageManager.Instance;

        public virtual Resources Resources => Resources.Instance;

        public virtual Context ApplicationContext => Application.Context;

        /// <summary>
        /// One instance per service name for the whole device; null for a name no stand-in serves.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            lock (SystemServices)
            {
                if (!SystemServices.TryGetValue(name, out var service))
                {
                    switch (name)
                    {
                        case PowerService: service = new PowerManager(); break;
                        case ConnectivityService: service = new ConnectivityManager(); break;
                        case WifiService: service = new WifiManager(); break;
                        case NotificationService: service = new NotificationManager(); break;
                        case ClipboardService: service = new ClipboardManager(); break;
                        default: return null;
                    }
                    SystemServices[name] = service;
                }
                return service;
            }
        }

        /// <summary>
        /// Hands the intent to the system (the host), see <see cref="Instrumentation"/>.
        /// </summary>
        public virtual void StartActivity(Intent intent)
        {
            Instrumentation.ExecStartActivity(this, intent, -1);
        }
    }

    [System.Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
    }

    public sealed class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager()
        {
        }

        public ClipData PrimaryClip { get; set; }

        /// <summary>The primary clip's text, as a paste would take it (null when empty).</summary>
        public string Text => PrimaryClip?.Text;
    }

    public sealed class ClipData : Java.Lang.Object
    {
        private ClipData(string text)
        {
            Text = text;
        }

        public static ClipData NewPlainText(string label, string text)
        {
            return new ClipData(text);
        }

        internal string Text { get; }
    }
}
