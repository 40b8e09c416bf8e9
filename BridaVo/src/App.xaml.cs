/*
 * The Xamarin.Forms application object: the internal constructor stores the user service, alert
 * view model, diagnostics service and popup manager, loads the XAML inside a timed scope and
 * refreshes the current view. Lifecycle overrides log each call; OnStart starts App Center
 * analytics and crash reporting, and OnSleep and OnResume pause and resume the user service except
 * on the desktop idiom.
 */
using System;
using CommonLib.Logging;
using BridaVo.Converters;
using BridaVo.Helpers.Logging;
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.Common;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BridaVo
{
    public partial class App : Application, IDisposable
    {
        private readonly UserService _userService;
        private readonly AlertProviderViewModel _alertProviderViewModel;
        private readonly IDiagnosticsService _diagnosticsService;

        private readonly ILogger _logger = Logger.Get<App>();
        private readonly PopupNavigationManager _popupNavigationManager;

        /// <summary>
        /// Loads only the XAML and assigns none of the services.
        /// </summary>
        public App()
        {
            InitializeComponent();
        }

        internal App(UserService userService,
                    AlertProviderViewModel alertProviderViewModel,
                    NavigationViewUpdater navigationViewUpdater,
                    PopupNavigationManager popupNavigationManager,
                    IDiagnosticsService diagnosticsService)
        {
            _userService = userService;
            _alertProviderViewModel = alertProviderViewModel;
            _diagnosticsService = diagnosticsService;
            _diagnosticsService.ReportEvent("App .ctor");

            // The timed scope covers XAML loading and the first view update, not the diagnostics
            // events around it.
            using (ElapsedLogger.Begin(OperationType.AppConstructor))
            {
                _logger.MethodName();
                InitializeComponent();
                // Runs after InitializeComponent, once the application XAML has loaded.
                navigationViewUpdater.UpdateCurrentView();
            }

            _diagnosticsService.ReportEvent("App .ctor (finished)");

            // SendBackPressed reads this field.
            _popupNavigationManager = popupNavigationManager;
        }

        protected override void OnStart()
        {
            _diagnosticsService.ReportEvent("App OnStart");
            _logger.MethodName();


            AppCenter.Start("android={Your Android App secret here};uwp={Your UWP App secret here};ios={Your iOS App secret here}", typeof(Analytics), typeof(Crashes));
        }

        /// <summary>
        /// Being async void, the platform gets control back before Pause completes.
        /// </summary>
        protected override async void OnSleep()
        {
            _logger.MethodName();

            // On desktop the user service is left running while the app sleeps.
            if (Device.Idiom == TargetIdiom.Desktop)
            {
                return;
            }

            await _userService.Pause();
        }

        protected override async void OnResume()
        {
            _logger.MethodName();

            if (Device.Idiom == TargetIdiom.Desktop)
            {
                return;
            }

            await _userService.Resume(useResumingState: false);
        }

        public void Dispose()
        {
            _logger.MethodName();
        }

        /// <summary>
        /// Hands the popup manager's result straight back to the caller.
        /// </summary>
        public bool SendBackPressed()
        {
            return _popupNavigationManager.OnBackPressed();
        }
    }
}
