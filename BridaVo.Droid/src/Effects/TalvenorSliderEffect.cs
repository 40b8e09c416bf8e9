/*
 * Replaces a SeekBar's thumb with the ThumbDesign drawable when the effect attaches. Other
 * controls are ignored, and nothing is undone on detach.
 */
using BridaVo.Droid.Effects;
using SeekBar = Android.Widget.SeekBar;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportEffect(typeof(TalvenorSliderEffect), "TalvenorSliderEffect")]
namespace BridaVo.Droid.Effects
{
    public class TalvenorSliderEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            if (!(Control is SeekBar seekBar))
            {
                return;
            }
            var thumb = Android.Support.V4.Content.ContextCompat.GetDrawable(seekBar.Context, Resource.Drawable.ThumbDesign);

            seekBar.SetThumb(thumb);
        }

        protected override void OnDetached()
        {
        }

    }
}
