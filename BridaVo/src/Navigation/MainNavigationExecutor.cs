/*
 * Swaps the application's main page when MainNavigationManager raises ViewRequested. The
 * constructor subscribes to that event. Each request then takes one of two paths. If the requested
 * page type is already shown, the current top view model just receives the new argument. Otherwise
 * the executor disposes the user navigation stack's view models, builds a view through
 * MainViewFactory and installs it as MainPage on the dispatcher. Dispose disposes the current
 * page's view model and detaches the handler.
 */
using System;
using System.Diagnostics;
using BridaVo.Helpers;
using Xamarin.Forms;
using CommonLib;
using CommonLib.Logging;
using Talvenor.Client.Services;
using Talvenor.Connection;
using Talvenor.Helpers;
using BridaVo.Preferences;
using BridaVo.Services;
using BridaVo.Services.Login;
using BridaVo.ViewModel;
using BridaVo.ViewModel.Common;

namespace BridaVo.Navigation
{
    class MainNavigationExecutor : IDisposable
    {
        private readonly MainNavigationManager _mainNavigationManager;
        private readonly UserNavigationExecutor _userNavigationExecutor;
        private readonly IDispatcherService _dispatcherService;
        private readonly MainViewFactory _mainViewFactory;

        /// <summary>
        /// Page type last installed as MainPage, compared with each request to choose between reuse
        /// and replacement. It is written only inside the dispatched block, so it can lag behind a
        /// request until that block runs.
        /// </summary>
        private MainPageType _currentPageType;
        private readonly ILogger _logger = Logger.Get<MainNavigationExecutor>();

        public MainNavigationExecutor(MainNavigationManager mainNavigationManager, UserNavigationExecutor userNavigationExecutor, IDispatcherService dispatcherService, MainViewFactory mainViewFactory)
        {
            _mainNavigationManager = mainNavigationManager;
            _userNavigationExecutor = userNavigationExecutor;
            _dispatcherService = dispatcherService;
            _mainViewFactory = mainViewFactory;
            // Subscribing here makes the executor react as soon as it exists. Dispose removes the
            // handler again.
            RegisterForEvents();
        }

        void MainNavigationManagerOnViewRequested(object sender, NavigationEventArgs args)
        {
            // Stopped inside the dispatched callback, so the logged time covers view creation plus
            // any wait for the dispatcher.
            var sw = Stopwatch.StartNew();
            var currentApplication = Application.Current;
            if (currentApplication == null)
            {
                _logger.Warn("Current application is null, navigation skipped");
                return;
            }

            // Reuse path: for example, Navigate(Home, arg) while Home is shown builds no view and
            // only calls OnNavigated(arg) on the existing top view model.
            if (currentApplication.MainPage != null && _currentPageType == args.PageType)
            {
                var viewModel = currentApplication.MainPage.BindingContext as ITopViewModel;
                viewModel?.OnNavigated(args.Argument);
                return;
            }

            // The page hosting the user navigation stack is about to be replaced, so that stack's
            // view models are disposed first.
            _userNavigationExecutor.DisposeViewModelsOfNavigationStack();

            // The view is built on the calling thread. Only the MainPage assignment and the steps
            // after it go through the dispatcher.
            var view = _mainViewFactory.CreateView(args.PageType);
                    
            _dispatcherService.BeginInvokeIfRequired(() =>
            {
                // The old page is captured before assignment so its view model can be disposed
                // after the new page is in place.
                var oldView = currentApplication.MainPage;
                currentApplication.MainPage = view;
                _currentPageType = args.PageType;
                oldView.DisposeViewModel();

                // The new view model is notified only after it is on screen and the old view model
                // has been disposed.
                var viewModel = view.BindingContext as ITopViewModel;
                viewModel?.OnNavigated(args.Argument);
                   
                sw.Stop();
                _logger.Info($"Seting view to {args.PageType} took {sw.ElapsedMilliseconds} ms");
            });
        }

        void RegisterForEvents()
        {
            _mainNavigationManager.ViewRequested += MainNavigationManagerOnViewRequested;
          
        }

        void UnregisterFromEvents()
        {
            _mainNavigationManager.ViewRequested -= MainNavigationManagerOnViewRequested;
        }

        public void Dispose()
        {
            Application.Current.MainPage.DisposeViewModel();
            UnregisterFromEvents();
        }
    }
}
