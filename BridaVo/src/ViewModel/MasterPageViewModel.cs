using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using CommonLib.Logging;
using Talvenor.Client.Services;
using BridaVo.Navigation;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Xamarin.Forms;

namespace BridaVo.ViewModel
{
    /// <summary>
    /// One entry of the side menu. IsActive marks the section shown in the detail area.
    /// </summary>
    public class MenuItemViewModel : ViewModelBase
    {
        private bool _isActive;

        public MenuItemViewModel(UserViewType viewType, string title, string image)
        {
            ViewType = viewType;
            Title = title;
            Image = image;
        }

        public UserViewType ViewType { get; }
        public string Title { get; }
        /// <summary>
        /// Image file name, turned into a source by ImageNameToSourceConverter.
        /// </summary>
        public string Image { get; }

        public bool IsActive
        {
            get => _isActive;
            set => Set(ref _isActive, value);
        }
    }

    /// <summary>
    /// Side menu of the main page: the signed-in user's name, the sections to switch between,
    /// settings and sign out. It lives as long as the app, so it follows the user service rather
    /// than one user, and must be disposed to detach from it.
    /// </summary>
    internal class MasterPageViewModel : ViewModelBase, IDisposable
    {
        private readonly UserService _userService;
        private readonly UserNavigationExecutor _userNavigationExecutor;
        private readonly ILogger _logger = Logger.Get<MasterPageViewModel>();

        private TalvenorUser _user;
        private string _connectedUsername;
        private MenuItemViewModel _selectedPage;

        public MasterPageViewModel(UserService userService, UserNavigationExecutor userNavigationExecutor)
        {
            _userService = userService;
            _userNavigationExecutor = userNavigationExecutor;

            MenuItems = new ObservableCollection<MenuItemViewModel>
            {
                new MenuItemViewModel(UserViewType.DeviceList, "Devices", "menu_devices.png"),
                new MenuItemViewModel(UserViewType.ThingManagement, "Things", "menu_things.png"),
                new MenuItemViewModel(UserViewType.ConnectionInfo, "Connection Info", "menu_connection.png"),
                new MenuItemViewModel(UserViewType.About, "About", "menu_about.png")
            };

            OpenSettingsCommand = new RelayCommand(() => _userNavigationExecutor.SelectPage(UserViewType.Settings));
            SignOutCommand = new RelayCommand(SignOut);

            _userNavigationExecutor.SelectedViewChanged += UserNavigationExecutorOnSelectedViewChanged;
            _userService.UserCreated += UserServiceOnUserCreated;
            _userService.UserRemoved += UserServiceOnUserRemoved;
            // The user may already exist when the menu is built.
            SetUser(_userService.User);
        }

        public ObservableCollection<MenuItemViewModel> MenuItems { get; }

        public ICommand OpenSettingsCommand { get; }
        public ICommand SignOutCommand { get; }

        public string ConnectedUsername
        {
            get => _connectedUsername;
            set => Set(ref _connectedUsername, value);
        }

        /// <summary>
        /// Set by the menu list when the user taps an entry; switching the section then comes back
        /// through SelectedViewChanged, which marks the entry active.
        /// </summary>
        public MenuItemViewModel SelectedPage
        {
            get => _selectedPage;
            set
            {
                if (!Set(ref _selectedPage, value) || value == null)
                {
                    return;
                }

                _userNavigationExecutor.SelectPage(value.ViewType);
            }
        }

        /// <summary>
        /// Raised from SelectPage before the new page is built. The field is set directly, not
        /// through SelectedPage, so the selection made here does not select the page again. A
        /// section without a menu entry (settings) clears the selection.
        /// </summary>
        private void UserNavigationExecutorOnSelectedViewChanged(object sender, UserViewType viewType)
        {
            foreach (var menuItem in MenuItems)
            {
                menuItem.IsActive = menuItem.ViewType == viewType;
            }

            _selectedPage = MenuItems.FirstOrDefault(m => m.IsActive);
            RaisePropertyChanged(nameof(SelectedPage));
        }

        private async void SignOut()
        {
            _logger.Info("Sign out requested");
            _userNavigationExecutor.HideLeftMenu();
            // The user service's state change to SigningOut swaps the main page, so nothing else
            // is navigated here.
            await _userService.ShutdownUser();
        }

        private void UserServiceOnUserCreated(object sender, TalvenorUser user)
        {
            SetUser(user);
        }

        private void UserServiceOnUserRemoved(object sender, EventArgs e)
        {
            SetUser(null);
        }

        private void SetUser(TalvenorUser user)
        {
            if (_user != null)
            {
                _user.Statistics.Changed -= StatisticsOnChanged;
            }

            _user = user;
            if (_user != null)
            {
                _user.Statistics.Changed += StatisticsOnChanged;
            }

            UpdateConnectedUsername();
        }

        private void StatisticsOnChanged(object sender, EventArgs e)
        {
            UpdateConnectedUsername();
        }

        /// <summary>
        /// Statistics change on the connection's threads, so the label is set on the UI thread.
        /// </summary>
        private void UpdateConnectedUsername()
        {
            var username = _user?.Statistics.Username ?? string.Empty;
            if (username == _connectedUsername)
            {
                return;
            }

            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(() => ConnectedUsername = username);
                return;
            }

            ConnectedUsername = username;
        }

        public void Dispose()
        {
            _userNavigationExecutor.SelectedViewChanged -= UserNavigationExecutorOnSelectedViewChanged;
            _userService.UserCreated -= UserServiceOnUserCreated;
            _userService.UserRemoved -= UserServiceOnUserRemoved;
            if (_user != null)
            {
                _user.Statistics.Changed -= StatisticsOnChanged;
                _user = null;
            }
        }
    }
}
