/*
 * Main-thread dispatch behind an interface, so callers need not touch Xamarin.Forms Device
 * directly.
 */
using System;

namespace BridaVo.Services
{
    public interface IDispatcherService
    {
        void BeginInvokeIfRequired(Action action);
        void BeginInvoke(Action action);
        bool InvokeRequired { get; }
    }
}
