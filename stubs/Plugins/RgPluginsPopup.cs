// Stands in for Rg.Plugins.Popup: PopupPage, PopupNavigation.Instance (IPopupNavigation) keeping a real popup stack over the current page, and Popup.Init.
// The host shows PopupNavigation.Instance.PopupStack (top popup is last).
// The assembly is named Rg.Plugins.Popup, since the XAML names it in clr-namespace:Rg.Plugins.Popup.Pages;assembly=Rg.Plugins.Popup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PluginStandIns;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The popups show on the host's screen, so the context is not kept.</summary>
        public static void Init(object context, object bundle)
        {
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>
    /// BridaVo.Droid only imports this namespace, so it holds this one type and no values.
    /// </summary>
    public enum MoveAnimationOptions
    {
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public event EventHandler BackgroundClicked;

        /// <summary>
        /// A popup does not handle back itself, so whoever delivers the back press closes it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>Open popups, the top one last.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> LazyInstance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => LazyInstance.Value;
    }

    /// <summary>
    /// Changes to the stack are made on the Forms main thread; the returned task completes once
    /// the change is made. A pushed page joins the application (its resources and styles apply) and
    /// gets Appearing; a removed one gets Disappearing and leaves it.
    /// </summary>
    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object _sync = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (_sync) return _stack.ToArray(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() =>
            {
                lock (_sync)
                {
                    _stack.Add(page);
                }
                page.Parent = Application.Current;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnMainThread(() =>
            {
                PopupPage page;
                lock (_sync)
                {
                    page = _stack.LastOrDefault() ?? throw new InvalidOperationException("No Page in PopupStack");
                }
                Remove(page);
            });
        }

        private void Remove(PopupPage page)
        {
            lock (_sync)
            {
                _stack.Remove(page);
            }
            page.SendDisappearing();
            page.Parent = null;
        }

        private static Task OnMainThread(Action action)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiThread.Run(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            return tcs.Task;
        }
    }
}
