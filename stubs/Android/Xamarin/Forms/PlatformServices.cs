// Stands in for the platform services Xamarin.Forms.Platform.Android gives Forms core: IPlatformServices on the main looper, DeviceInfo, the animation ticker, system styles and the app's isolated storage.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Posts Forms' main-thread work and timers to a handler on the given looper, as Xamarin.Forms
    /// does; unlike it, the theme and view sizes here come from fixed values and text lengths
    /// rather than from the device and native views.
    /// </summary>
    internal sealed class AndroidPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly Looper _looper;
        private readonly Handler _handler;

        public AndroidPlatformServices(Looper looper)
        {
            _looper = looper;
            _handler = new Handler(looper);
        }

        public bool IsInvokeRequired => !_looper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light, whereas Xamarin.Forms reads the night mode of the device's configuration
        /// and can answer Dark.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action)
        {
            _handler.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new LooperTicker(_handler);
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        /// <summary>
        /// Android's text sizes (sp) for the named sizes.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default:
                    if (typeof(Entry).IsAssignableFrom(targetElementType) || typeof(Editor).IsAssignableFrom(targetElementType))
                        return 18;
                    return 14;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return useOldSizes ? 12 : 14;
                case NamedSize.Medium: return useOldSizes ? 18 : 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }

        /// <summary>
        /// The stand-in has no platform colour resources: every name is unknown (Color.Default).
        /// </summary>
        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        /// <summary>
        /// Files and loopback addresses only; for any other address, as for a failed request,
        /// the answer is null.
        /// </summary>
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            if (uri.IsFile)
                return File.OpenRead(uri.LocalPath);
            if (!uri.IsLoopback)
            {
                Console.Error.WriteLine("Could not retrieve {0}: the stand-in device reaches loopback addresses only", uri);
                return null;
            }

            var response = await Http.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            return new AppStorage(Path.Combine(HostSettings.DataDirectory, "files"));
        }

        /// <summary>
        /// Asks the system to view the address (an activity start the host sees).
        /// </summary>
        public void OpenUriAction(Uri uri)
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri.ToString()));
            intent.SetFlags(ActivityFlags.NewTask);
            (Forms.Context ?? global::Android.App.Application.Context).StartActivity(intent);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            _handler.PostDelayed(() =>
            {
                if (callback())
                    StartTimer(interval, callback);
            }, (long)interval.TotalMilliseconds);
        }

        /// <summary>
        /// Android has no way for an app to quit itself; as on Android, this only warns.
        /// </summary>
        public void QuitApplication()
        {
            Console.Error.WriteLine("Platform doesn't implement QuitApp");
        }

        /// <summary>
        /// No native views measure here: a view's size comes from its text (Text, else
        /// Placeholder) at its font size, wrapped to the width given, and interactive controls
        /// are at least Android's 48dp touch target high.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var type = view.GetType();
            var text = type.GetProperty("Text")?.GetValue(view) as string;
            if (string.IsNullOrEmpty(text))
                text = type.GetProperty("Placeholder")?.GetValue(view) as string ?? string.Empty;
            var fontSize = type.GetProperty("FontSize")?.GetValue(view) is double size && size > 0 ? size : 14d;

            var width = text.Length * fontSize * 0.55;
            var lines = 1d;
            if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && width > widthConstraint)
            {
                lines = Math.Ceiling(width / widthConstraint);
                width = widthConstraint;
            }
            var height = lines * fontSize * 1.2;

            if (view is Button || view is InputView || view is Picker || view is Switch || view is Slider || view is Stepper
                || view is DatePicker || view is TimePicker || view is CheckBox || view is ActivityIndicator)
            {
                height = Math.Max(height, 48);
                width = Math.Max(width, 48);
            }
            return new SizeRequest(new Size(width, height), new Size(Math.Min(width, 48), height));
        }
    }

    internal sealed class AndroidDeviceInfo : DeviceInfo
    {
        private static readonly DisplayMetrics Metrics = DisplayMetrics.Device;

        public AndroidDeviceInfo()
        {
            // Set once and never changed, whereas in Xamarin.Forms the orientation follows the
            // device's configuration changes.
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

        public override double ScalingFactor => Metrics.Density;
    }

    /// <summary>
    /// Signals animations about 60 times a second on the main thread while any are running.
    /// </summary>
    internal sealed class LooperTicker : Ticker
    {
        private readonly Handler _handler;
        private Timer _timer;
        private int _signalPending;

        public LooperTicker(Handler handler)
        {
            _handler = handler;
        }

        protected override void EnableTimer()
        {
            _timer?.Dispose();
            // A timer every 16 ms drives the signals, where Xamarin.Forms ticks with Android's
            // animator on display frames; while one signal still waits on the main thread, later
            // ticks are dropped rather than queued.
            _timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref _signalPending, 1) == 1)
                    return;
                _handler.Post(() =>
                {
                    Interlocked.Exchange(ref _signalPending, 0);
                    SendSignals(-1);
                });
            }, null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    /// <summary>
    /// The device styles (Device.Styles) with Android's text sizes.
    /// </summary>
    internal sealed class ResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = LabelStyle(24),
                [Device.Styles.SubtitleStyleKey] = LabelStyle(16),
                [Device.Styles.BodyStyleKey] = LabelStyle(16),
                [Device.Styles.CaptionStyleKey] = LabelStyle(12),
                [Device.Styles.ListItemTextStyleKey] = LabelStyle(16),
                [Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(14),
            };
        }

        private static Style LabelStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }

    /// <summary>
    /// The app's private files folder, for Application.Properties and friends.
    /// </summary>
    internal sealed class AppStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public AppStorage(string root)
        {
            _root = root;
            Directory.CreateDirectory(root);
        }

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(Full(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path)
        {
            return Task.FromResult(Directory.Exists(Full(path)));
        }

        public Task<bool> GetFileExistsAsync(string path)
        {
            return Task.FromResult(File.Exists(Full(path)));
        }

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path)
        {
            return Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access));
        }

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
        }

        private string Full(string path)
        {
            return Path.Combine(_root, path);
        }
    }
}
