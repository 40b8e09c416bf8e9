/*
 * Constructing the updater subscribes it to UserService.StateChanged. Each UserServiceState is
 * turned into a MainNavigationManager.Navigate call with a page type and, for the sign-in and main
 * pages, an argument object. The event handler and UpdateCurrentView both go through
 * SetCurrentView, so the state-to-page mapping lives in one switch. Dispose detaches the handler,
 * and after that only explicit UpdateCurrentView calls navigate.
 */
using System;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;
using BridaVo.Navigation;
using BridaVo.Services.Login;
using BridaVo.ViewModel;
using CommonLib.Logging;

namespace BridaVo.Services
{
    /// <summary>
    /// Maps each user service state to the main page shown, on every state change or when asked.
    /// </summary>
    public class NavigationViewUpdater : IDisposable
    {
        private readonly MainNavigationManager _navigationManager;
        private readonly UserService _userService;
        private readonly IFacebookManager _facebookManager;

        private readonly ILogger _logger = Logger.Get<NavigationViewUpdater>();

        public NavigationViewUpdater(MainNavigationManager navigationManager, UserService userService, IFacebookManager facebookManager)
        {
            _navigationManager = navigationManager;
            _userService = userService;
            _facebookManager = facebookManager;
            // A state the service reached before this constructor ran is not shown until
            // UpdateCurrentView is called; only later changes arrive through the event.
            SubscribeToUserServiceEvents();
        }

        private void SubscribeToUserServiceEvents()
        {
            _userService.StateChanged += UserServiceOnStateChanged;
        }

        private void UnsubscribeFromUserServiceEvents()
        {
            _userService.StateChanged -= UserServiceOnStateChanged;
        }

        private void UserServiceOnStateChanged(object sender, UserServiceState state)
        {
            SetCurrentView(state);
        }

        /// <summary>
        /// Lets a caller show the page for the current state without waiting for the next change.
        /// </summary>
        public void UpdateCurrentView()
        {
            // The service's State is read at call time; for example, Started gives MainPage with
            // the left menu closed.
            SetCurrentView(_userService.State);
        }

        private void SetCurrentView(UserServiceState state)
        {
            // States with no case here leave the current page unchanged.
            switch (state)
            {
                // SigningIn and Resuming fall through to one Navigate call, so both show the same
                // progress page.
                case UserServiceState.SigningIn:
                case UserServiceState.Resuming:
                    _navigationManager.Navigate(MainPageType.SigningIn);
                    break;
                // CredentialsMissing and InvalidCredentials both open SignIn with IsSigningIn
                // false; only InvalidCredentials adds an error message.
                case UserServiceState.CredentialsMissing:
                    _navigationManager.Navigate(MainPageType.SignIn, new SignInArguments
                        {
                            IsSigningIn = false
                        }
                    );
                    break;
                case UserServiceState.InvalidCredentials:
                    _navigationManager.Navigate(MainPageType.SignIn, new SignInArguments
                        {
                            IsSigningIn = false,
                            ErrorMessage = "Credentials invalid, please login again"
                        }
                    );
                    break;
                case UserServiceState.Started:
                    // IsLeftMenuPresented is false on every arrival at Started, so the menu starts
                    // closed each time.
                    _navigationManager.Navigate(MainPageType.MainPage, new MainPageArguments
                    {
                        IsLeftMenuPresented = false
                    });
                    break;
                case UserServiceState.SigningOut:
                    _navigationManager.Navigate(MainPageType.SigningOut);
                    break;
                // Unlike the other sign-in cases, IsSigningIn is left at its default here; the
                // message embeds the service's LoginResult.
                case UserServiceState.LoginError:
                    _navigationManager.Navigate(MainPageType.SignIn, new SignInArguments
                    {
                        ErrorMessage = $"Failed to login: {_userService.LoginResult}"
                    });
                    break;
            }
        }

        /// <summary>
        /// The service's delegate keeps a reference to this instance until the handler is removed
        /// here.
        /// </summary>
        public void Dispose()
        {
            UnsubscribeFromUserServiceEvents();
        }
    }
}
