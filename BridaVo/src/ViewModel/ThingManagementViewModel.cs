using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CommonLib.Logging;
using Talvenor.Connection.DomainObjects;
using Talvenor.Client.Services;
using Talvenor.Node;
using BridaVo.Navigation;
using BridaVo.ViewModel.Common;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using BridaVo.ViewModel.ModalDialogs.AddThing;
using BridaVo.ViewModel.ModalDialogs.ThingMore;

namespace BridaVo.ViewModel
{
    /// <summary>
    /// View model for a list of things belonging to the current user, with commands to add, remove,
    /// copy a token from and open more details for each. It builds the list once after a short
    /// delay at construction, then again each time the user provider reports a connected state or a
    /// connected new user; removal asks for confirmation before the call to the server.
    /// </summary>
    public class ThingManagementViewModel:ViewModelBase, IDisposable
    {
        private readonly UserStateProvider _userStateProvider;
        private readonly IUserDialogs _dialogs;
        private readonly IPlatformMethods _platformMethods;
        private readonly PopupNavigationManager _popupNavigationManager;
        private readonly ThingMoreViewModel.Factory _thingMoreViewModelFactory;
        private readonly AddThingViewModel.Factory _addThingViewModelFactory;

        internal ThingManagementViewModel(UserStateProvider userStateProvider,
            IUserDialogs dialogs,
            IPlatformMethods platformMethods,
            AlertProviderViewModel alertProviderViewModel,
            PopupNavigationManager popupNavigationManager,
            ThingMoreViewModel.Factory thingMoreViewModelFactory,
            AddThingViewModel.Factory addThingViewModelFactory)
        {
            // Field initializers run before the constructor body, so _logger is already set here.
            _logger.MethodName();
            _userStateProvider = userStateProvider;
            _dialogs = dialogs;
            _platformMethods = platformMethods;
            AlertProvider = alertProviderViewModel;
            
            Things = new ObservableCollection<ThingManagementItemViewModel>();
            SubscribeToEvents();

            // LoadThings is async void and returns at its first await, so the constructor
            // continues at once and the list is filled about 600 ms later.
            LoadThings();
            _popupNavigationManager = popupNavigationManager;
            _thingMoreViewModelFactory = thingMoreViewModelFactory;
            _addThingViewModelFactory = addThingViewModelFactory;
        }

        /// <summary>
        /// Sets IsRefreshing itself so the indicator shows during the delay; Refresh then sets it
        /// again and clears it when the load finishes.
        /// </summary>
        private async void LoadThings()
        {
            IsRefreshing = true;
            await Task.Delay(600);
            Refresh();
        }
        
        private void SubscribeToEvents()
        {
            _userStateProvider.UserStateChanged += UserStateChanged;
            _userStateProvider.UserCreated += OnUserCreated;
        }
        
        private void UnsubscribeFromEvents()
        {
            _userStateProvider.UserStateChanged -= UserStateChanged;
            _userStateProvider.UserCreated -= OnUserCreated;
        }

        public AlertProviderViewModel AlertProvider { get; }

        /// <summary>
        /// Only a change to Connected triggers a reload; other states and null leave the current
        /// list as it is. This path does not touch IsRefreshing.
        /// </summary>
        private async void UserStateChanged(object sender, ClientConnectionState? state)
        {
            if (state == ClientConnectionState.Connected)
            {
                _logger.Info("Call RefreshThings from UserStateChanged:Connected");
                await RefreshThings();
            }
        }
        
        /// <summary>
        /// Passed as a callback to the add-thing dialog; the new item is appended at the end and is
        /// not sorted by Order until the next full refresh.
        /// </summary>
        private void OnThingAdded(TalvenorThing addedThing)
        {
            if (addedThing is null)
            {
                return;
            }
            Things.Add(new ThingManagementItemViewModel(addedThing));
        }
        
        /// <summary>
        /// Covers a user that is already connected when created, which may not raise a separate
        /// state change.
        /// </summary>
        private async void OnUserCreated(object sender, TalvenorUser talvenorUser)
        {
            if (talvenorUser.State == ClientConnectionState.Connected)
            {
                _logger.Info("Call RefreshThings from OnUserCreated");
                await RefreshThings();
            }
        }

        /// <summary>
        /// Replaced as a whole by RefreshThings, so bindings depend on the property change raised
        /// by the setter and not on collection change events alone.
        /// </summary>
        private ObservableCollection<ThingManagementItemViewModel> _things;
        
        public ObservableCollection<ThingManagementItemViewModel> Things
        {
            get => _things;
            set
            {
                _things = value;
                RaisePropertyChanged(nameof(Things));
            }
        }

        private ICommand _addThingCommand;
        
        /// <summary>
        /// Commands are created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public ICommand AddThingCommand => _addThingCommand ?? (_addThingCommand = new RelayCommand(AddThing));

        private async void AddThing()
        {
            var vm = _addThingViewModelFactory.Invoke(OnThingAdded);
            await _popupNavigationManager.Push(vm, true);
        }

        private ICommand _refreshCommand;

        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new RelayCommand(Refresh));
        
        /// <summary>
        /// IsRefreshing is cleared only after RefreshThings completes; if it throws, the flag stays
        /// true.
        /// </summary>
        private async void Refresh()
        {
            IsRefreshing = true;
            await RefreshThings();
            IsRefreshing = false;
        }

        private bool _isRefreshing;
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set { Set(ref _isRefreshing, value); }
        }

        private ICommand _removeThingCommand;
        
        public ICommand RemoveThingCommand => _removeThingCommand ?? (_removeThingCommand = new RelayCommand<ThingManagementItemViewModel>(RemoveThing));
        /// <summary>
        /// Completes through the dialog callback rather than a return value; a cancelled prompt
        /// gives false.
        /// </summary>
        private Task<bool> ValidateRemoval(TalvenorThing thing)
        {
            var tcs = new TaskCompletionSource<bool>();
            _dialogs.Prompt(new PromptConfig().SetMessage("To confirm removing this thing please enter first two characters if its token")
                .SetMaxLength(2)
                .SetAction(result =>
                {
                    if (result.Ok == false)
                    {
                        tcs.TrySetResult(false);
                        return;
                    }

                    if (result.Text == thing.Token.Substring(0, 2))
                    { 
                        // TrySetResult completes the task only once, so after a match the
                        // following TrySetResult(false) has no effect and the result stays true.
                        tcs.TrySetResult(true);
                    }
                    // Wrong characters keep the thing and end the removal instead of leaving it waiting.
                    tcs.TrySetResult(false);
                }));
            return tcs.Task;
        }
        
        /// <summary>
        /// Two steps: a yes/no confirm, and for a thing that has ever been online, a prompt for the
        /// first two token characters. A thing with no LastOnlineTime skips the prompt, so one
        /// "Yes" is enough.
        /// </summary>
        private async Task<bool> AskUserIfHeIsOkWithRemoving(TalvenorThing thing)
        {
            var tcs = new TaskCompletionSource<bool>();
            // An online thing gets a warning that names it; an offline thing gets a generic
            // question.
            var confirmationString = thing.IsOnline?
                "Are you sure you want to remove thing '" + thing.Name + "'?\n" +
                "It's currently online!"
                : "Are you sure you want to remove this thing?";
                
            _dialogs.Confirm(new ConfirmConfig
            {
                Message = confirmationString,
                OkText = "Yes",
                CancelText = "Nope",
                OnAction = b => tcs.TrySetResult(b)
            });

            var userConfirmed = await tcs.Task;
            if (userConfirmed == false)
            {
                return false;
            }

            if (thing.LastOnlineTime == null)
            {
                return true;
            }

            return await ValidateRemoval(thing);
        }

        /// <summary>
        /// The item leaves the list only after the server call completes; if there is no current
        /// user or thing management, nothing is removed.
        /// </summary>
        private async void RemoveThing(ThingManagementItemViewModel thingViewModel)
        {
            var userConfirmed = await AskUserIfHeIsOkWithRemoving(thingViewModel.Thing);
            if (!userConfirmed)
            {
                return;
            }

            var tms = _userStateProvider.User?.ThingManagement;
            if (tms is null)
            {
                return;
            }

            // Disposing the loading dialog closes it when the block exits, including when
            // RemoveThing throws.
            using (_dialogs.Loading("Removing thing. Please wait..."))
            {
                await tms.RemoveThing(thingViewModel.Thing);
                Things.Remove(thingViewModel);
            }
        }

        private ICommand _openThingMoreCommand;
        
        public ICommand OpenThingMoreCommand => _openThingMoreCommand ?? (_openThingMoreCommand = new RelayCommand<ThingManagementItemViewModel>(OpenThingMore));

        private async void OpenThingMore(ThingManagementItemViewModel thingViewModel)
        {
            var vm = _thingMoreViewModelFactory.Invoke(thingViewModel);
            await _popupNavigationManager.Push(vm, true);
        }
        
        private ICommand _copyTokenCommand;

        public ICommand CopyTokenCommand => _copyTokenCommand ?? (_copyTokenCommand = new RelayCommand<ThingManagementItemViewModel>(CopyToken));

        /// <summary>
        /// Copies the raw token from the item, so nothing here checks for a null token.
        /// </summary>
        private void CopyToken(ThingManagementItemViewModel thingViewModel)
        {
            _platformMethods.CopyToClipboard(thingViewModel.Token);
            _dialogs.Toast("Token copied to clipboard");
        }

        /// <summary>
        /// Builds a fresh collection and assigns it through the Things setter, dropping any items
        /// added locally in the meantime. A null result from GetThings keeps the old list.
        /// </summary>
        private async Task RefreshThings()
        {
            _logger.MethodName();
            var tms = _userStateProvider.User?.ThingManagement;
            if (tms is null)
            {
                return;
            }

            var things = await tms.GetThings(null);
            if (things==null)
            {
                return;
            }

            var thingVms = new ObservableCollection<ThingManagementItemViewModel>();
            foreach (var thing in things)
            {
                thingVms.Add(new ThingManagementItemViewModel(thing));
            }

            // Sorts by Order, then by creation time, and OrderBy keeps ties in input order.
            // Example: an online thing with no name created today (Order 0) comes before a named
            // offline thing created last year (Order 1).
            thingVms = new ObservableCollection<ThingManagementItemViewModel>(thingVms.OrderBy(t => t.Order).ThenBy(t => t.CreationTime));
            Things = thingVms;
        }

        /// <summary>
        /// Removes both handlers so the user state provider no longer calls into this view model.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromEvents();
        }
        
        public delegate ThingManagementViewModel Factory();

        private readonly ILogger _logger = Logger.Get<ThingManagementViewModel>();
    }

    /// <summary>
    /// Wraps one TalvenorThing; every value apart from Order and LastOnlineTimeStr is read through
    /// from the thing on each access.
    /// </summary>
    public class ThingManagementItemViewModel:IThing
    {
        private readonly TalvenorThing _thing;

        public ThingManagementItemViewModel(TalvenorThing thing)
        {
            _thing = thing;
        }

        public TalvenorThing Thing => _thing;

        public string Token => _thing.Token;
        public string Name => _thing.Name;

        public bool IsOnline => _thing.IsOnline;
        public bool NameIsNull => string.IsNullOrEmpty(_thing.Name);

        /// <summary>
        /// Online ranks first whatever the name, then named offline things, then offline things
        /// with a null or empty name.
        /// </summary>
        public int Order
        {
            get
            {
                if (IsOnline) return 0;
                if (!string.IsNullOrEmpty(Name)) return 1;
                return 2;
            }
        }

        public DateTime CreationTime => _thing.CreationTime;
        public string LastOnlineTimeStr
        {
            get
            {
                // A null LastOnlineTime is checked before IsOnline, so such a thing shows "Never
                // online" even if IsOnline is true.
                var time = _thing.LastOnlineTime;
                if (time == null)
                {
                    return "Never online";
                }
                if (IsOnline)
                {
                    return "Online";
                }
                // Converted to local time and formatted with the invariant culture, so the text
                // looks the same on every device language.
                return time.Value.ToLocalTime().ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
