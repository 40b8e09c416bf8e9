using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommonLib.Logging;
using Talvenor.Api.Login.Credentials;
using Talvenor.Connection.DomainObjects;
using BridaVo.Navigation;
using BridaVo.Navigation.Arguments;
using BridaVo.Services;
using BridaVo.Services.Login;
using BridaVo.ViewModel.Common;
using BridaVo.ViewModel.Mvvm;

namespace BridaVo.ViewModel
{
    class SignInArguments : INavigationArgument
    {
        /// <summary>
        /// True while a sign-in started elsewhere (for example from a stored session) is still
        /// running, so the page shows its progress row.
        /// </summary>
        public bool IsSigningIn { get; set; }
        /// <summary>
        /// Shown on the page when not empty.
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Signs the user in with Google, Facebook or a username and password. The user service's
    /// state changes move the main page on (to the signing-in page, then the main page or a new
    /// sign-in page with the error), so this view model only starts the attempt. It is not
    /// disposable: disposing it with the page must not cancel the attempt it started.
    /// </summary>
    class SignInViewModel : TalvenorBaseViewModel, ITopViewModel
    {
        private const string GoogleProviderName = "Google";
        private const string FacebookProviderName = "Facebook";

        private readonly INotificationService _notificationService;
        private readonly UserService _userService;
        private readonly IGoogleManager _googleManager;
        private readonly IFacebookManager _facebookManager;
        private readonly ILogger _logger = Logger.Get<SignInViewModel>();

        private CancellationTokenSource _signInCts;
        private bool _isUsernamePasswordPopupVisible;
        private string _username;
        private string _password;

        public delegate SignInViewModel Factory();

        public SignInViewModel(INotificationService notificationService,
            UserService userService,
            MainNavigationManager mainNavigationManager,
            IPlatformMethods platformMethods,
            IGoogleManager googleManager,
            IFacebookManager facebookManager)
        {
            _notificationService = notificationService;
            _userService = userService;
            _googleManager = googleManager;
            _facebookManager = facebookManager;

            GoogleSignInCommand = new RelayCommand(GoogleSignIn, () => !IsProgress);
            SignInFacebookCommand = new RelayCommand(FacebookSignIn, () => !IsProgress);
            UsernamePasswordLoginCommand = new RelayCommand(() => IsUsernamePasswordPopupVisible = true);
            CloseUsernamePasswordCommand = new RelayCommand(() => IsUsernamePasswordPopupVisible = false);
            SignInCommand = new RelayCommand(UsernamePasswordSignIn, () => !IsProgress);
            CancelSignInCommand = new RelayCommand(CancelSignIn);
        }

        public ICommand GoogleSignInCommand { get; }
        public ICommand SignInFacebookCommand { get; }
        public ICommand UsernamePasswordLoginCommand { get; }
        public ICommand CloseUsernamePasswordCommand { get; }
        public ICommand SignInCommand { get; }
        public ICommand CancelSignInCommand { get; }

        public bool IsUsernamePasswordPopupVisible
        {
            get => _isUsernamePasswordPopupVisible;
            set => Set(ref _isUsernamePasswordPopupVisible, value);
        }

        public string Username
        {
            get => _username;
            set => Set(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => Set(ref _password, value);
        }

        /// <summary>
        /// A signed-out user gets no connection notifications, so any left from the last session
        /// are cleared when the page is shown.
        /// </summary>
        public void OnNavigated(INavigationArgument navigationArgument)
        {
            _notificationService.HideNotifications();
            if (navigationArgument is SignInArguments args)
            {
                SetProgress(args.IsSigningIn);
                ShowError(args.ErrorMessage);
            }
        }

        private async void GoogleSignIn()
        {
            await ThirdPartySignIn(_googleManager.IsSupported, () => _googleManager.Login(), GoogleProviderName);
        }

        private async void FacebookSignIn()
        {
            await ThirdPartySignIn(_facebookManager.IsSupported, () => _facebookManager.Login(), FacebookProviderName);
        }

        /// <summary>
        /// The provider's ID token is handed to the service, which checks it with the provider.
        /// </summary>
        private async Task ThirdPartySignIn(bool isSupported, Func<Task<OAuthResult>> login, string providerName)
        {
            if (!isSupported)
            {
                ShowError($"{providerName} sign in is not supported on this device");
                return;
            }

            ShowError(null);
            OAuthResult result;
            try
            {
                result = await login();
            }
            catch (Exception e)
            {
                _logger.Exception(e);
                ShowError($"{providerName} sign in failed: {e.Message}");
                return;
            }

            if (result?.User?.IdToken == null)
            {
                ShowError(string.IsNullOrEmpty(result?.Error) ? $"{providerName} sign in failed" : result.Error);
                return;
            }

            _logger.Info("Signed in to {0} as {1}", providerName, result.User.Email);
            await SignIn(new ThirdPartyTokenCredential(providerName, result.User.IdToken));
        }

        private async void UsernamePasswordSignIn()
        {
            if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
            {
                ShowError("Please enter username and password");
                return;
            }

            await SignIn(new UsernamePasswordCredential(Username.Trim(), Password));
        }

        /// <summary>
        /// On success the user service moves the main page on; only a failure or a cancellation
        /// leaves this page to show the outcome.
        /// </summary>
        private async Task SignIn(ITalvenorCredential credential)
        {
            if (_userService.User != null)
            {
                _logger.Warn("User already exists, sign in skipped");
                return;
            }

            ShowError(null);
            SetProgress(true);
            var cts = new CancellationTokenSource();
            _signInCts = cts;
            try
            {
                var result = await _userService.CreateUser(credential, cts.Token);
                if (result.ResultType == TalvenorConnectionResultType.Success)
                {
                    Password = null;
                    IsUsernamePasswordPopupVisible = false;
                }
                else if (cts.IsCancellationRequested || result.ResultType == TalvenorConnectionResultType.Cancelled)
                {
                    ShowError("Sign in cancelled");
                }
                else if (result.ResultType == TalvenorConnectionResultType.InvalidCredentials)
                {
                    ShowError("Invalid credentials");
                }
                else
                {
                    ShowError($"Failed to sign in: {result.ResultType}");
                }
            }
            catch (OperationCanceledException)
            {
                ShowError("Sign in cancelled");
            }
            catch (Exception e)
            {
                _logger.Exception(e);
                ShowError($"Failed to sign in: {e.Message}");
            }
            finally
            {
                if (_signInCts == cts)
                {
                    _signInCts = null;
                }
                cts.Dispose();
                SetProgress(false);
            }
        }

        private void CancelSignIn()
        {
            _signInCts?.Cancel();
        }

        private void SetProgress(bool isProgress)
        {
            IsProgress = isProgress;
            IsNeutral = !IsProgress && !IsError;
            ((RelayCommand)GoogleSignInCommand).RaiseCanExecuteChanged();
            ((RelayCommand)SignInFacebookCommand).RaiseCanExecuteChanged();
            ((RelayCommand)SignInCommand).RaiseCanExecuteChanged();
        }

        private void ShowError(string errorMessage)
        {
            ErrorMessage = errorMessage;
            IsError = !string.IsNullOrEmpty(errorMessage);
            IsNeutral = !IsProgress && !IsError;
        }
    }
}
