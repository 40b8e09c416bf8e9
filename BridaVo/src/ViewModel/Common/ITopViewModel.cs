/*
 * Contract for top-level view models notified with a navigation argument.
 */
using BridaVo.Navigation.Arguments;

namespace BridaVo.ViewModel.Common
{
    interface ITopViewModel
    {
        void OnNavigated(INavigationArgument navigationArgument);
    }
}
