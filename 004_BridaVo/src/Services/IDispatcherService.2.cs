using System;

namespace BridaVo.Services
{
    /// <summary>
    /// Marshals work onto the UI thread, which Xamarin.Forms views require for updates.
    /// </summary>
    public interface IDispatcherService
    {
        void BeginInvoke(Action action);
        /// <summary>
        /// Runs the action directly when already on the UI thread, otherwise queues it.
        /// </summary>
        void BeginInvokeIfRequired(Action action);

        bool InvokeRequired { get; }
    }
}
