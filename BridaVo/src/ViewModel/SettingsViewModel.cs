using System.Linq;
using System.Windows.Input;
using BridaVo.Navigation;
using BridaVo.Preferences;
using BridaVo.Services;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.Logs;
using BridaVo.ViewModel.Mvvm;
using BridaVo.Views;

namespace BridaVo.ViewModel
{
    /// <summary>
    /// Each preference change is stored at once and the notification is refreshed from it.
    /// </summary>
    public class SettingsViewModel : ViewModelBase
    {
        private readonly IPlatformDialogs _platformDialogs;
        private readonly IPlatformMethods _platformMethods;
        private readonly UserNavigationManager _userNavigationManager;
        private readonly AppNotificationsService _appNotificationsService;
        private readonly UserPreferencesService _userPreferencesService;
        private readonly LogsViewModel.Factory _logsViewModelFactory;

        private bool _runAppNotificationEnabled;
        private bool _infoNotificationEnabled;
        private bool _isBatteryOptimized;

        public delegate SettingsViewModel Factory();

        public SettingsViewModel(IPlatformDialogs platformDialogs,
            IPlatformMethods platformMethods,
            UserNavigationManager userNavigationManager,
            AppNotificationsService appNotificationsService,
            UserPreferencesService userPreferencesService,
            AlertProviderViewModel alertProviderViewModel,
            LogsViewModel.Factory logsViewModelFactory)
        {
            _platformDialogs = platformDialogs;
            _platformMethods = platformMethods;
            _userNavigationManager = userNavigationManager;
            _appNotificationsService = appNotificationsService;
            _userPreferencesService = userPreferencesService;
            _logsViewModelFactory = logsViewModelFactory;
            AlertProvider = alertProviderViewModel;

            // The fields are set directly so loading the stored values does not store them again.
            var preferences = _userPreferencesService.Get();
            _runAppNotificationEnabled = preferences.RunAppNotificationEnabled;
            _infoNotificationEnabled = preferences.InfoNotificationEnabled;
            UpdateBatteryOptimization();

            DisableBatteryOptimizationCommand = new RelayCommand(DisableBatteryOptimization, () => CanDisableBatteryOptimization);
            OpenLogsCommand = new RelayCommand(OpenLogs);
        }

        public AlertProviderViewModel AlertProvider { get; }

        /// <summary>
        /// Keeps a notification shown while the app runs in the background.
        /// </summary>
        public bool RunAppNotificationEnabled
        {
            get => _runAppNotificationEnabled;
            set => Set(ref _runAppNotificationEnabled, value, StorePreferences);
        }

        /// <summary>
        /// Shows the connection details (online time, heartbeats, packets) in the notification.
        /// </summary>
        public bool InfoNotificationEnabled
        {
            get => _infoNotificationEnabled;
            set => Set(ref _infoNotificationEnabled, value, StorePreferences);
        }

        public bool IsBatteryOptimized
        {
            get => _isBatteryOptimized;
            private set => Set(ref _isBatteryOptimized, value, () =>
            {
                RaisePropertyChanged(nameof(BatteryOptimizationText));
                RaisePropertyChanged(nameof(CanDisableBatteryOptimization));
                (DisableBatteryOptimizationCommand as RelayCommand)?.RaiseCanExecuteChanged();
            });
        }

        public string BatteryOptimizationText => IsBatteryOptimized
            ? "Battery optimization is on: the system may stop the connection in the background"
            : "Battery optimization is off";

        /// <summary>
        /// Only offered while optimisation is on and the platform has a dialog to turn it off.
        /// </summary>
        public bool CanDisableBatteryOptimization => IsBatteryOptimized &&
            _platformDialogs.SupportedDialogs.Contains(PlatformDialogType.DisableBatteryOptimization);

        public ICommand DisableBatteryOptimizationCommand { get; }
        public ICommand OpenLogsCommand { get; }

        /// <summary>
        /// Called by the page each time it appears, so the state is read again after the user
        /// comes back from the system's battery dialog.
        /// </summary>
        public void OnAppeared()
        {
            UpdateBatteryOptimization();
        }

        private void UpdateBatteryOptimization()
        {
            IsBatteryOptimized = _platformMethods.IsBatteryOptimized();
        }

        private void DisableBatteryOptimization()
        {
            _platformDialogs.OpenDialog(PlatformDialogType.DisableBatteryOptimization);
        }

        /// <summary>
        /// Reads the stored preferences first so fields this page does not show (the pairing
        /// network) are kept.
        /// </summary>
        private void StorePreferences()
        {
            var preferences = _userPreferencesService.Get();
            preferences.RunAppNotificationEnabled = RunAppNotificationEnabled;
            preferences.InfoNotificationEnabled = InfoNotificationEnabled;
            _userPreferencesService.Set(preferences);
            _appNotificationsService.UpdateNotificationPreferences();
        }

        /// <summary>
        /// The log page is pushed on top of settings; its view model is disposed when it is popped.
        /// </summary>
        private void OpenLogs()
        {
            _userNavigationManager.PushPage(new LogsPage { BindingContext = _logsViewModelFactory() });
        }
    }
}
