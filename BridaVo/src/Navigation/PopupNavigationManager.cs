/*
 * Shows popup pages for view models through Rg.Plugins.Popup and tears them down when they close.
 * Popups are registered per view model type with a page factory. Push finds the factory by the
 * view model's runtime type, binds the new page to that view model and pushes it. Every exit path
 * (background tap, PopAsync, Dispose) goes through CleanupPage, which detaches the tap handler and
 * disposes both view model and page. OnBackPressed gives the top popup the first chance to handle
 * the back button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    class PopupNavigationManager : IDisposable
    {
        private readonly IPopupNavigation _popupNavigation;
        private readonly IDispatcherService _dispatcherService;
        /// <summary>
        /// Keyed by exact view model type, so a subclass needs its own registration. Dictionary.Add
        /// throws if the same type is registered twice.
        /// </summary>
        private Dictionary<Type, Func<PopupPage>> _popupViewFactories = new Dictionary<Type, Func<PopupPage>>();

        public PopupNavigationManager(IPopupNavigation popupNavigation, IDispatcherService dispatcherService)
        {
            _popupNavigation = popupNavigation;
            _dispatcherService = dispatcherService;
        }

        public void AddPopup<TViewModel>(Func<PopupPage> popupViewFactory) where TViewModel : ViewModelBase
        {
            var popupType = typeof(TViewModel);
            _popupViewFactories.Add(popupType, popupViewFactory);
        }

        public async Task Push(ViewModelBase popupViewModel, bool animate = true)
        {
            var type = popupViewModel.GetType();
            // GetType returns the runtime type, so a view model derived from a registered type
            // still ends up in this throw.
            if (!_popupViewFactories.TryGetValue(type, out var factory))
            {
                throw new Exception($"Failed to find view factory for popup type {type}");
            }

            var popupPage = factory();
            // Detached again in CleanupPage. Until then the page keeps a reference to this
            // manager.
            popupPage.BackgroundClicked += PopupBackgroundClicked;
            popupPage.BindingContext = popupViewModel;
            await _popupNavigation.PushAsync(popupPage, animate);
        }

        private void PopupBackgroundClicked(object sender, EventArgs e)
        {
            var popupPage = (PopupPage)sender;
            CleanupPage(popupPage);
        }

        internal async Task PopAsync(bool animate = true)
        {
            // The top page is taken before popping so the same instance can be cleaned up
            // afterwards. With an empty stack nothing happens.
            var popupPage = _popupNavigation.PopupStack.LastOrDefault();
            if (popupPage == null)
            {
                return;
            }

            await _popupNavigation.PopAsync(animate);
            CleanupPage(popupPage);
        }

        private void CleanupPage(PopupPage page)
        {
            page.BackgroundClicked -= PopupBackgroundClicked;
            (page.BindingContext as IDisposable)?.Dispose();
            try
            {
                // For some reason Dispose doesn't set BindingContext to null
                // and after first modal visit (in settings) main screen binding context is missing
                // so added this as workaround
                page.BindingContext = null;
            }
            catch
            {
                // ignored
            }

            (page as IDisposable)?.Dispose();
        }

        internal bool OnBackPressed()
        {
            var popupPage = _popupNavigation.PopupStack.LastOrDefault();
            if (popupPage == null)
            {
                return false;
            }

            // SendBackButtonPressed returns true when the popup handles back itself. Otherwise the
            // top popup is popped on the dispatcher. Either way a popup was present, so the press
            // counts as consumed; false is returned only when the stack is empty.
            if (!popupPage.SendBackButtonPressed())
            {
                _dispatcherService.BeginInvokeIfRequired(async () =>
                {
                    await PopAsync();
                });
            }

            return true;
        }

        public void Dispose()
        {
            // Cleans up pages still on the popup stack without popping them.
            foreach (var page in _popupNavigation.PopupStack)
            {
                CleanupPage(page);
            }
        }
    }
}
