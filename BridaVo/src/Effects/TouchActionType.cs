/*
 * Touch phases a touch effect reports, with the delegate that receives them.
 */
using Xamarin.Forms;

namespace BridaVo.Effects
{
    public enum TouchActionType
    {
        Entered,
        Pressed,
        Moved,
        Released,
        Exited,
        Cancelled
    }

    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);
}
