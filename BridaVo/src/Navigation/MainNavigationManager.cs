/*
 * Records the requested main page type and raises ViewRequested with that type and an optional
 * argument. A subscriber such as MainNavigationExecutor performs the actual page change.
 */
using System;
using Talvenor.Helpers;
using CommonLib;
using CommonLib.Logging;
using BridaVo.Navigation.Arguments;

namespace BridaVo.Navigation
{
    public class MainNavigationManager
    {
        readonly ILogger _logger = Logger.Get<MainNavigationManager>();
        public void Navigate(MainPageType pageType, INavigationArgument navigationArgument = null)
        {
            _logger.Info("Navigate page = {0}", pageType);
            // Set before the event is raised, so handlers that read CurrentPageType already see
            // the new type.
            CurrentPageType = pageType;
            ViewRequested.SafeRaiseEvent(this, new NavigationEventArgs(pageType, navigationArgument));
        }

        public MainPageType CurrentPageType { get; private set; }
        public event EventHandler<NavigationEventArgs> ViewRequested;
    }
}
