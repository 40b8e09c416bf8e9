// Stands in for Rg.Plugins.Popup: PopupPage, PopupNavigation.Instance (IPopupNavigation) keeping a real popup stack over the current page, and Popup.Init.
// Host-facing: PopupNavigation.Instance.PopupStack (top popup is last), the Pushed/Popped events, and PopupPage.SendBackgroundClick() for a tap outside the popup.
// The assembly is named Rg.Plugins.Popup, since the XAML names it in clr-namespace:Rg.Plugins.Popup.Pages;assembly=Rg.Plugins.Popup.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PluginStandIns;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Events;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The context (activity) the popups are shown in.</summary>
        public static object Context { get; private set; }

        public static void Init(object context, object bundle)
        {
            Context = context;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>
    /// Where a popup's move animation starts or ends. The stand-in shows no animation; 005 only
    /// imports this namespace.
    /// </summary>
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Events
{
    public class PopupNavigationEventArgs : EventArgs
    {
        public PopupNavigationEventArgs(PopupPage page, bool isAnimated)
        {
            Page = page;
            IsAnimated = isAnimated;
        }

        public PopupPage Page { get; }
        public bool IsAnimated { get; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public event EventHandler BackgroundClicked;

        /// <summary>
        /// A tap outside the popup (the host delivers it): raises BackgroundClicked, then the popup
        /// closes.
        /// </summary>
        public void SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            PopupNavigation.Instance.RemovePageAsync(this);
        }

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
        event EventHandler<PopupNavigationEventArgs> Pushed;
        event EventHandler<PopupNavigationEventArgs> Popped;

        /// <summary>Open popups, the top one last.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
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

        public event EventHandler<PopupNavigationEventArgs> Pushed;
        public event EventHandler<PopupNavigationEventArgs> Popped;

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
                    if (_stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before pushing it again");
                    }
                    _stack.Add(page);
                }
                page.Parent = Application.Current;
                page.SendAppearing();
                Pushed?.Invoke(this, new PopupNavigationEventArgs(page, animate));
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
                Remove(page, animate);
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            return OnMainThread(() => Remove(page, animate));
        }

        private void Remove(PopupPage page, bool animate)
        {
            lock (_sync)
            {
                if (!_stack.Remove(page))
                {
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                }
            }
            page.SendDisappearing();
            page.Parent = null;
            Popped?.Invoke(this, new PopupNavigationEventArgs(page, animate));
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
