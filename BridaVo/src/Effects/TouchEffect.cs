/*
 * Carries touch input into shared code. A caller builds a TouchActionEventArgs with an id, an
 * action type, a location and a contact flag, then calls OnTouchAction, which raises TouchAction
 * with the given element as sender.
 */
using System;
using Xamarin.Forms;

namespace BridaVo.Effects
{
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(long id, TouchActionType type, Point location, bool isInContact)
        {
            Id = id;
            Type = type;
            Location = location;
            IsInContact = isInContact;
        }

        public long Id { private set; get; }

        public TouchActionType Type { private set; get; }

        public Point Location { private set; get; }

        public bool IsInContact { private set; get; }
    }

    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("BridaVo.TouchEffect")
        {
        }

        /// <summary>
        /// Capture is only stored here, and nothing in this class reads it.
        /// </summary>
        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            // With no subscribers, the null-conditional call makes raising a no-op.
            TouchAction?.Invoke(element, args);
        }
    }
}
