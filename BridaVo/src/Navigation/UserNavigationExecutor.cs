/*
 * Drives master-detail navigation. SelectPage builds a top-level page through UserViewFactory and
 * shows it wrapped in a NavigationPage as the detail. Push requests from UserNavigationManager
 * push more pages onto that NavigationPage. _navigationStack tracks pages whose view models are
 * disposed when they are popped, replaced by a new selection, or when the executor is disposed.
 * SetMainPage must run before SelectPage, which dereferences the master-detail page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using CommonLib.Logging;
using Talvenor.Helpers;
using BridaVo.Helpers;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    internal class UserNavigationExecutor : IDisposable
    {
        private readonly UserViewFactory _userViewFactory;
        private readonly UserNavigationManager _userNavigationManager;
        /// <summary>
        /// Holds the current top-level content page plus any pushed pages that have not yet been
        /// popped.
        /// </summary>
        private readonly List<Page> _navigationStack = new List<Page>();

        private ILogger _logger = Logger.Get<UserNavigationExecutor>();

        private UserViewType? _currentViewType;
        private MasterDetailPage _masterDetailPage;
        private NavigationPage _currentNavigationPage;

        public event EventHandler<UserViewType> SelectedViewChanged;

        public UserNavigationExecutor(UserViewFactory userViewFactory, UserNavigationManager userNavigationManager)
        {
            _userViewFactory = userViewFactory;
            _userNavigationManager = userNavigationManager;
            RegisterForEvents();
        }

        public void SetMainPage(MasterDetailPage masterDetailPage)
        {
            _masterDetailPage = masterDetailPage;
        }

        public void HideLeftMenu()
        {
            if (_masterDetailPage?.CanChangeIsPresented == true)
            {
                _masterDetailPage.IsPresented = false;
            }
        }

        public void SelectPage(UserViewType userViewType)
        {
            // Reselecting the current view is ignored once a detail exists, so its view model
            // survives. The Detail check lets the first selection through even when the type
            // already matches.
            if (_masterDetailPage.Detail != null && _currentViewType == userViewType)
                return;

            _currentViewType = userViewType;
            SelectedViewChanged.SafeRaiseEvent(this, userViewType);

            Page contentPage = _userViewFactory.CreateView(userViewType);
            var navigationPage = new NavigationPage(contentPage)
            {
                BarTextColor = (Color)Application.Current.Resources["PrimaryColor"],
                BarBackgroundColor = Color.White,
                BackgroundColor = Color.White
            };
            // The Popped handler is moved to the new NavigationPage, so pops on the old one no
            // longer change the tracked list.
            UnsubscribeFromNavigationPageEvents(_currentNavigationPage);
            _currentNavigationPage = navigationPage;
            SubscribeToNavigationPageEvents(_currentNavigationPage);
            ShowPage(navigationPage, userViewType);

            // Old view models are disposed after the new page is shown. The new content page is
            // added only after the list is cleared, so it stays alive until the next selection.
            DisposeViewModelsOfNavigationStack();
            _navigationStack.Add(contentPage);
        }

        private void SubscribeToNavigationPageEvents(NavigationPage page)
        {
            if (page == null)
                return;

            page.Popped += NavigationPagePopped;
        }

        private void UnsubscribeFromNavigationPageEvents(NavigationPage page)
        {
            if (page == null)
                return;

            page.Popped -= NavigationPagePopped;
        }

        private void NavigationPagePopped(object sender, Xamarin.Forms.NavigationEventArgs e)
        {
            var poppedPage = e.Page;
            // List.Remove ignores a page that is not tracked, and the popped page's view model is
            // disposed in either case.
            _navigationStack.Remove(poppedPage);
            poppedPage.DisposeViewModel();
        }

        public void DisposeViewModelsOfNavigationStack()
        {
            foreach (var page in _navigationStack)
            {
                page.DisposeViewModel();
            }

            _navigationStack.Clear();
        }

        private async void ShowPage(NavigationPage page, UserViewType userViewType)
        {
            var sw = Stopwatch.StartNew();

            // ShowPage is async void, so SelectPage moves on to disposing the old view models
            // without waiting for the Android delay.
            _masterDetailPage.Detail = page;
            if (_masterDetailPage.CanChangeIsPresented)
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android the menu closes 100 ms after the detail is set, and the logged
                    // elapsed time includes this delay.
                    await Task.Delay(100);
                }

                _masterDetailPage.IsPresented = false;
            }

            sw.Stop();
            _logger.Info("Switch to {0}, elapsed {1}", userViewType, sw.Elapsed.ToCanonicString(5));
        }

        private async void PushPage(Page page)
        {
            // The page is recorded before the push, so its view model is tracked for disposal even
            // while the push is still running.
            _navigationStack.Add(page);
            await _currentNavigationPage.PushAsync(page);
        }

        private void RegisterForEvents()
        {
            _userNavigationManager.OnPagePushRequested += UserNavigationManagerOnOnPagePushRequested;
        }

        private void UnregisterFromEvents()
        {
            _userNavigationManager.OnPagePushRequested -= UserNavigationManagerOnOnPagePushRequested;
        }

        private void UserNavigationManagerOnOnPagePushRequested(object sender, Page e)
        {
            PushPage(e);
        }

        /// <summary>
        /// Disposes the tracked view models and stops handling push requests. The Popped
        /// subscription on the current NavigationPage is not removed here.
        /// </summary>
        public void Dispose()
        {
            DisposeViewModelsOfNavigationStack();
            UnregisterFromEvents();
        }
    }
}
