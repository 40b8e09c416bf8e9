/*
 * A SeekBar whose pressed state can be set only while a touch that began on it is in progress, and
 * which does not take its pressed look from its parent.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace BridaVo.Droid.ControlRenderers
{
    internal sealed class FormsSeekBar : SeekBar
    {
        /// <summary>
        /// Set true by a Down event. While it is false, the Pressed setter ignores every write.
        /// </summary>
        bool isTouching;

        public FormsSeekBar(Context context) : base(context)
        {
            DuplicateParentStateEnabled = false;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    isTouching = true;
                    break;
                case MotionEventActions.Up:
                    // Going through the Pressed setter on Up also sets isTouching to false, which
                    // ends the touch.
                    Pressed = false;
                    break;
            }
            return base.OnTouchEvent(e);
        }

        public override bool Pressed
        {
            get { return base.Pressed; }
            set 
            {
                if (isTouching)
                {
                    base.Pressed = value;
                    isTouching = value;
                }
            }
        }
    }
}
