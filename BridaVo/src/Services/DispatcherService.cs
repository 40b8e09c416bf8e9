/*
 * Runs actions on the Xamarin.Forms main thread: BeginInvokeIfRequired runs inline when already
 * there and queues otherwise, while BeginInvoke always queues.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Services
{
    public class DispatcherService : IDispatcherService
    {
        public void BeginInvokeIfRequired(Action action)
        {
            if (Device.IsInvokeRequired)
            {
                Device.BeginInvokeOnMainThread(action);
                return;
            }

            action.Invoke();
        }

        public void BeginInvoke(Action action)
        {
            Device.BeginInvokeOnMainThread(action);
        }

        public bool InvokeRequired => Device.IsInvokeRequired;
    }
}
