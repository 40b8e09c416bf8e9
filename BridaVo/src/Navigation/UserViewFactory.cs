/*
 * Creates the top-level page for each UserViewType and binds it to a new view model from the
 * matching injected factory delegate. Every call therefore yields a fresh page and view model
 * pair. UserNavigationExecutor disposes those view models when they are disposable and the page is
 * replaced.
 */
using System;
using BridaVo.ViewModel;
using BridaVo.ViewModel.About;
using BridaVo.Views;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    internal class UserViewFactory
    {
        /// <summary>
        /// Each field is a parameterless delegate, and each call to it produces a new view model
        /// instance.
        /// </summary>
        private readonly DeviceListPageViewModel.Factory _deviceListPageViewModel;
        private readonly ConnectionDetailsViewModel.Factory _connectionDetailsViewModel;
        private readonly SettingsViewModel.Factory _settingsViewModel;
        private readonly ThingManagementViewModel.Factory _thingManagementViewModel;
        private readonly AboutViewModel.Factory _aboutViewModel;

        public UserViewFactory(DeviceListPageViewModel.Factory deviceListPageViewModel,
            ConnectionDetailsViewModel.Factory connectionDetailsViewModel, SettingsViewModel.Factory settingsViewModel,
            ThingManagementViewModel.Factory thingManagementViewModel, AboutViewModel.Factory aboutViewModel)
        {
            _deviceListPageViewModel = deviceListPageViewModel;
            _connectionDetailsViewModel = connectionDetailsViewModel;
            _settingsViewModel = settingsViewModel;
            _thingManagementViewModel = thingManagementViewModel;
            _aboutViewModel = aboutViewModel;
        }

        /// <summary>
        /// For example, DeviceList gives a DeviceListPage bound to a new view model from the
        /// DeviceListPageViewModel factory. ThingManagement gives a ThingManagementView bound to a
        /// ThingManagementViewModel.
        /// </summary>
        public Page CreateView(UserViewType userViewType)
        {
            switch (userViewType)
            {
                case UserViewType.DeviceList:
                    return new DeviceListPage { BindingContext = _deviceListPageViewModel() };
                case UserViewType.ConnectionInfo:
                    return new ConnectionDetailsPage { BindingContext = _connectionDetailsViewModel() };
                case UserViewType.Settings:
                    return new SettingsPage { BindingContext = _settingsViewModel() };
                case UserViewType.About:
                    return new AboutPage { BindingContext = _aboutViewModel() };
                case UserViewType.ThingManagement:
                    return new ThingManagementView { BindingContext = _thingManagementViewModel() };
                default:
                    // An unlisted enum value throws, so a new UserViewType needs both a case here
                    // and a matching factory parameter.
                    throw new ArgumentOutOfRangeException(nameof(userViewType));
            }
        }
    }
}
