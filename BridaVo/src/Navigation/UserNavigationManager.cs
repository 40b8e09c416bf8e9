/*
 * Lets any code request a page push by raising OnPagePushRequested. If nothing is subscribed, the
 * request is dropped.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Navigation
{
    public class UserNavigationManager
    {
        public event EventHandler<Page> OnPagePushRequested;

        public void PushPage(Page page)
        {
            OnPagePushRequested?.Invoke(this, page);
        }
    }
}
