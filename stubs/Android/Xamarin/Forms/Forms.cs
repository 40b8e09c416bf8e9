// Stands in for Xamarin.Forms.Forms and FormsMaterial of Xamarin.Forms.Platform.Android: initialising Forms on the Android stand-in, with the main looper's thread as Forms' main thread.
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        private static IReadOnlyList<string> _flags;

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// The activity Forms was last initialised with.
        /// </summary>
        public static Context Context { get; private set; }

        /// <summary>
        /// Flags set after Init have no effect.
        /// </summary>
        public static void SetFlags(params string[] flags)
        {
            if (!IsInitialized)
                _flags = flags;
        }

        /// <summary>
        /// Call on the main thread. Sets Device.PlatformServices (main thread = Looper.MainLooper's
        /// thread: BeginInvokeOnMainThread, StartTimer, animations' ticker), Device.Info and the
        /// idiom (phone), registers the services Forms resolves through DependencyService and
        /// the renderers, effects and dependencies the loaded assemblies export.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            Device.PlatformServices = new AndroidPlatformServices(Looper.MainLooper);
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            if (_flags != null)
                Device.SetFlags(_flags);

            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            IsInitialized = true;
        }
    }

    public static class FormsMaterial
    {
        /// <summary>
        /// Marks the Material visual as available, so pages using Visual="Material" don't warn.
        /// </summary>
        public static void Init(Context context, Bundle bundle)
        {
            typeof(VisualMarker).GetMethod("RegisterMaterial", BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
        }
    }
}
