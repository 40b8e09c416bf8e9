/*
 * Immutable event payload carrying the requested main page type and its argument. The argument is
 * null when Navigate is called without one.
 */
using System;
using BridaVo.Navigation.Arguments;

namespace BridaVo.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(MainPageType pageType, INavigationArgument argument)
        {
            PageType = pageType;
            Argument = argument;
        }

        public MainPageType PageType { get; }
        public INavigationArgument Argument { get; }
    }
}
