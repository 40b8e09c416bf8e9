/*
 * Disposes a page's view model when the binding context implements IDisposable, then clears the
 * context. Null pages and non-disposable contexts are left as they are.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Helpers
{
    public static class PageHelpers
    {
        public static void DisposeViewModel(this Page page)
        {
            if (page == null)
                return;
            if (page.BindingContext is IDisposable disposableViewModel)
            {
                disposableViewModel.Dispose();
                page.BindingContext = null;
            }
        }
    }
}
