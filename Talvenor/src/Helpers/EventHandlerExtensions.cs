/*
 * Invokes event delegates only when they are non-null; the sender-only overload supplies
 * EventArgs.Empty.
 */
using System;

namespace Talvenor.Helpers
{
    public static class EventHandlerExtensions
    {
        public static void SafeRaiseEvent(this EventHandler eventHandler, object sender, EventArgs args)
        {
            // The parameter holds the delegate reference as passed, so unsubscribing after the
            // call began cannot make it null between check and invoke.
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }

        public static void SafeRaiseEvent(this EventHandler eventHandler, object sender)
        {
            eventHandler.SafeRaiseEvent(sender, EventArgs.Empty);
        }

        public static void SafeRaiseEvent<T>(this EventHandler<T> eventHandler, object sender, T args)
        {
            if (eventHandler != null)
            {
                eventHandler(sender, args);
            }
        }
    }
}
