/*
 * Maps each main page type to a newly built page. Sign-in and main pages take their view models
 * from factory delegates held since construction. The main page also receives the user navigation
 * executor.
 */
using System.ComponentModel;
using Talvenor.Client.Services;
using CommonLib;
using BridaVo.Preferences;
using BridaVo.ViewModel;
using BridaVo.Views.Main;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    class MainViewFactory
    {
        private readonly SignInViewModel.Factory _signInViewModel;
        private readonly MainPageViewModel.Factory _mainPageViewModel;
        private readonly UserNavigationExecutor _userNavigationExecutor;

        public MainViewFactory(SignInViewModel.Factory signInViewModel, MainPageViewModel.Factory mainPageViewModel, 
            UserNavigationExecutor userNavigationExecutor)
        {
            _signInViewModel = signInViewModel;
            _mainPageViewModel = mainPageViewModel;
            _userNavigationExecutor = userNavigationExecutor;
        }

        /// <summary>
        /// Builds a new page with a new view model from the factory delegates on each call. Any
        /// unlisted page type throws.
        /// </summary>
        public Page CreateView(MainPageType viewType)
        {
            switch (viewType)
            {
                case MainPageType.SignIn:
                    return new SignInPage { BindingContext = _signInViewModel()};
                case MainPageType.MainPage:
                    // The main page is the only page handed the user navigation executor.
                    return new Views.Main.MainPage(_userNavigationExecutor){BindingContext = _mainPageViewModel()};
                case MainPageType.SigningOut:
                    // The signing-out page is given no binding context.
                    return new Views.SigningOutPage { BindingContext = null };
                case MainPageType.SigningIn:
                    // No binding context is assigned here, unlike the other three cases.
                    return new Views.SigningInPage();
                default:
                    // The single-string constructor treats the parameter name as the exception
                    // message, so the message reads "viewType" and not the unexpected value.
                    throw new InvalidEnumArgumentException(nameof(viewType));
            }
        }
    }
}
