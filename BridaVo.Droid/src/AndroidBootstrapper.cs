/*
 * Registers the Android implementations of the app's platform services with the Xamarin.Forms
 * DependencyService, so shared code can later fetch each one by its interface through
 * DependencyService.Get.
 */
using BridaVo.Droid.Services;
using BridaVo.Droid.Services.Login;
using BridaVo.Services;
using BridaVo.Services.Login;
using Xamarin.Forms;
using IDiagnosticsService = BridaVo.Services.IDiagnosticsService;

namespace BridaVo.Droid
{
    public static class AndroidBootstrapper
    {
        public static void Initialize()
        {
            // Registered under its own type rather than an interface, so lookups must ask for
            // NotificationService itself.
            DependencyService.Register<NotificationService>();

            // Common
            DependencyService.Register<IPlatformDialogs, AndroidPlatformDialogs>();
            DependencyService.Register<IPlatformMethods, AndroidPlatformMethods>();
            DependencyService.Register<IEspSmartConfig, EspSmartConfig>();

            // Login 
            DependencyService.Register<IGoogleManager, GoogleManager>();
            DependencyService.Register<IFacebookManager, FacebookManager>();

            // Diagnostics
            DependencyService.Register<IDiagnosticsService, DiagnosticsService>();
        }
    }
}
