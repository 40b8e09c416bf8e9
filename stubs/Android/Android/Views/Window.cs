// Stands in for android.view.Window and WindowManagerFlags: the activity window (nothing is shown here, so its flags and colours change nothing).
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x00000080,
        TranslucentStatus = 0x04000000,
        TranslucentNavigation = 0x08000000,
        DrawsSystemBarBackgrounds = unchecked((int)0x80000000),
    }

    public sealed class Window : Java.Lang.Object
    {
        internal Window()
        {
        }

        public void AddFlags(WindowManagerFlags flags)
        {
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
        }

        public void SetStatusBarColor(Android.Graphics.Color color)
        {
        }
    }
}
