/*
 * Builds the app's whole object graph by hand and returns the App, and DisposeApp later tears down
 * the long-lived parts. CreateApp first fetches platform singletons and DependencyService
 * implementations, throwing at once when any of them is missing. It then builds the shared
 * services a single time and passes those same instances into every view model factory. View
 * models are built lazily inside lambdas. The static disposables list is the only state shared
 * between CreateApp and DisposeApp.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using BridaVo.Navigation;
using BridaVo.Preferences;
using BridaVo.Services;
using BridaVo.Services.Login;
using BridaVo.ViewModel;
using BridaVo.ViewModel.About;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.ModalDialogs;
using BridaVo.ViewModel.Node;
using BridaVo.Views.ModalDialogs;
using BridaVo.Views.ModalDialogs.AddThing;
using Plugin.Permissions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace BridaVo
{
	public static class BridaVoBootstrapper
	{
		/// <summary>
		/// Replaced as a whole at the end of CreateApp rather than appended to, so DisposeApp only
		/// reaches the objects registered by the most recent CreateApp call.
		/// </summary>
		private static List<IDisposable> _disposables = new List<IDisposable>();

		public static App CreateApp(UserService userService)
		{
			// The null-coalescing throw turns an uninitialised plugin into an immediate exception
			// that names the missing piece, instead of a null reference surfacing later inside
			// some view model.
			var logGrabber = LogGrabberService.Instance ?? throw new NullReferenceException("LogGrabberService.Instance");
			var popupNavigation = PopupNavigation.Instance ?? throw new NullReferenceException("PopupNavigation.Instance");
			var userDialogs = UserDialogs.Instance ?? throw new NullReferenceException("UserDialogs.Instance");
			// Unlike the three plugin singletons above, CrossPermissions.Current is not
			// null-checked here.
			var permissions = CrossPermissions.Current;

			// DependencyService.Get returns null when no platform project registered an
			// implementation, so each lookup is checked before anything depends on it.
			var notificationService = DependencyService.Get<INotificationService>() ?? throw new NullReferenceException(nameof(INotificationService));
			var facebookManager = DependencyService.Get<IFacebookManager>() ?? throw new NullReferenceException(nameof(IFacebookManager));
			var googleManager = DependencyService.Get<IGoogleManager>() ?? throw new NullReferenceException(nameof(IGoogleManager));
			var platformMethods = DependencyService.Get<IPlatformMethods>() ?? throw new NullReferenceException(nameof(IPlatformMethods));
			var platformDialogs = DependencyService.Get<IPlatformDialogs>() ?? throw new NullReferenceException(nameof(IPlatformDialogs));
			var diagnosticsService = DependencyService.Get<IDiagnosticsService>() ?? throw new NullReferenceException(nameof(IDiagnosticsService));
			var smartConfigRaw = DependencyService.Get<IEspSmartConfig>() ?? throw new NullReferenceException(nameof(IEspSmartConfig));

			// One dispatcher instance is shared by the popup manager, the alert provider and every
			// view model that needs the UI thread.
			var dispatcherService = new DispatcherService();

			var permissionService = new PermissionService(permissions);
			var mainNavigationManager = new MainNavigationManager();

			var preferencesProvider = new DefaultUserPreferencesProvider();
			var userNavigationManager = new UserNavigationManager();
			var nodeIconProvider = new NodeIconProvider();
			var popupNavigationManager = new PopupNavigationManager(popupNavigation, dispatcherService);
			var nodeViewModelFactory = new NodeViewModelFactory(userDialogs, popupNavigationManager, nodeIconProvider);
			var userPreferencesService = new UserPreferencesService(preferencesProvider);
			var navigationViewUpdater = new NavigationViewUpdater(mainNavigationManager, userService, facebookManager);
			var userStateProvider = new UserStateProvider(userService);
			var alertProvider = new AlertProviderViewModel(userStateProvider, userService, dispatcherService);
			var smartConfigService = new EspSmartConfigService(smartConfigRaw, platformMethods, permissionService);
			var appNotificationService = new AppNotificationsService(notificationService, userPreferencesService, userStateProvider);
			// Each named lambda runs whenever its page is requested, so every call builds a fresh
			// view model, while captured services such as popupNavigationManager and
			// userStateProvider stay single shared instances. The nested Factory objects defer
			// creation again. For example, a ThingViewModel gets its ThingMoreViewModel only when
			// one is asked for with a specific thing, and the add-thing flow chains AddThing, then
			// pairing choice, then Wi-Fi configuration, then Wi-Fi pairing or token generation in
			// the same way.
			var userViewFactory = new UserViewFactory(deviceListPageViewModel: () => new DeviceListPageViewModel(userStateProvider, dispatcherService, alertProvider, nodeViewModelFactory, new ThingViewModel.Factory(
				thing => new ThingViewModel(thing, popupNavigationManager, new ViewModel.ModalDialogs.ThingMore.ThingMoreViewModel.Factory(
					t => new ViewModel.ModalDialogs.ThingMore.ThingMoreViewModel(t, popupNavigationManager, userStateProvider, userService, nodeViewModelFactory, dispatcherService))))), 
				connectionDetailsViewModel: () => new ConnectionDetailsViewModel(alertProvider, userStateProvider, dispatcherService),
				settingsViewModel: () => new SettingsViewModel(platformDialogs, platformMethods, userNavigationManager, 
					appNotificationService, userPreferencesService, alertProvider, new ViewModel.Logs.LogsViewModel.Factory(() => new ViewModel.Logs.LogsViewModel(dispatcherService, logGrabber))),
				thingManagementViewModel: () => new ThingManagementViewModel(userStateProvider, userDialogs, platformMethods, alertProvider, 
					popupNavigationManager, new ViewModel.ModalDialogs.ThingMore.ThingMoreViewModel.Factory(t => new ViewModel.ModalDialogs.ThingMore.ThingMoreViewModel(t, popupNavigationManager, userStateProvider, 
						userService, nodeViewModelFactory, dispatcherService)), new ViewModel.ModalDialogs.AddThing.AddThingViewModel.Factory(thingAddedAction => new ViewModel.ModalDialogs.AddThing.AddThingViewModel(
							thingAddedAction, new ViewModel.ModalDialogs.AddThing.PairingMethodChoiceViewModel.Factory((addThingAction, navigator) => 
								new ViewModel.ModalDialogs.AddThing.PairingMethodChoiceViewModel(addThingAction, navigator, new ViewModel.ModalDialogs.AddThing.WifiPairingConfigurationViewModel.Factory(nav => 
									new ViewModel.ModalDialogs.AddThing.WifiPairingConfigurationViewModel(nav, new ViewModel.ModalDialogs.AddThing.WifiPairingViewModel.Factory((pairingNavigator, configuration) => 
										new ViewModel.ModalDialogs.AddThing.WifiPairingViewModel(pairingNavigator, popupNavigationManager, configuration, smartConfigService, userStateProvider)), userPreferencesService, 
									permissionService, platformMethods)), new ViewModel.ModalDialogs.AddThing.GenerateTokenViewModel.Factory(at => new ViewModel.ModalDialogs.AddThing.GenerateTokenViewModel(userStateProvider, at, popupNavigationManager))))))),
				aboutViewModel: () => new AboutViewModel(alertProvider, diagnosticsService, platformMethods));

			var userNavigationExecutor = new UserNavigationExecutor(userViewFactory, userNavigationManager);
			// Created once outside the lambdas, so every MainPageViewModel built by
			// mainViewFactory shares this same master page view model.
			var masterPageViewModel = new MasterPageViewModel(userService, userNavigationExecutor);
			var mainViewFactory = new MainViewFactory(signInViewModel: () => new SignInViewModel(notificationService, userService, mainNavigationManager, platformMethods, googleManager, facebookManager), 
				mainPageViewModel: () => new MainPageViewModel(masterPageViewModel, userViewFactory, userNavigationExecutor), userNavigationExecutor);

			// Nothing else references this executor, so the _disposables list is what keeps it
			// reachable until DisposeApp.
			var mainNavigationExecutor = new MainNavigationExecutor(mainNavigationManager, userNavigationExecutor, dispatcherService, mainViewFactory);

			var app = new App(userService, alertProvider, navigationViewUpdater, popupNavigationManager, diagnosticsService);
			// Registers the popup views on the same manager that the view models received, so
			// their popup requests resolve to these views.
			SetupPopups(popupNavigationManager);
			// List order is dispose order. The app comes last, after the services and executors it
			// uses.
			_disposables = new List<IDisposable>
			{
				navigationViewUpdater,
				userStateProvider,
				appNotificationService,
				userNavigationExecutor,
				masterPageViewModel,
				popupNavigationManager,
				mainNavigationExecutor,
				alertProvider,
				app
			};
			return app;
		}

		/// <summary>
		/// Maps each popup view model type to a constructor for its view, so a new view is created
		/// each time a popup of that type is shown.
		/// </summary>
		private static void SetupPopups(PopupNavigationManager popupNavigation)
		{
			popupNavigation.AddPopup<ViewModel.ModalDialogs.ThingMore.ThingMoreViewModel>(() => new ThingMoreView());
			popupNavigation.AddPopup<ColorPickerDialogViewModel>(() => new ColorPickerDialog());
			popupNavigation.AddPopup<UpdateFirmwareDialogViewModel>(() => new UpdateFirmwareDialog());
			popupNavigation.AddPopup<ViewModel.ModalDialogs.AddThing.AddThingViewModel>(() => new AddThingDialog());
		}

		public static void DisposeApp()
		{
			// Disposes in registration order. If one Dispose throws, the loop stops, the later
			// items stay undisposed, and Clear is never reached.
			foreach(var disposable in _disposables)
			{
				disposable.Dispose();
			}
			// Emptying the list makes a second DisposeApp call do nothing until CreateApp fills it
			// again.
			_disposables.Clear();
		}
	}
}
