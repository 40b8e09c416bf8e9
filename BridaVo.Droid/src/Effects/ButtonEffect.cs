/*
 * Gives an Android Button the shared button background drawable and a 2-pixel elevation when the
 * effect is attached. The assembly attributes set the resolution group and export the effect under
 * its class name.
 */
using BridaVo.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Button = Android.Widget.Button;
using ResolutionGroupName = BridaVo.Effects.ResolutionGroupName;

[assembly: Xamarin.Forms.ResolutionGroupName(ResolutionGroupName.Name)]
[assembly: ExportEffect(typeof(ButtonEffect), nameof(ButtonEffect))]
namespace BridaVo.Droid.Effects
{
    public class ButtonEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            // Any control that is not a Button is left unchanged.
            if (!(Control is Button button))
            {
                return;
            }
            
            button.Background = Android.Support.V4.Content.ContextCompat.GetDrawable(button.Context, Resource.Drawable.CommonButtonBackground);
            Android.Support.V4.View.ViewCompat.SetElevation(button, 2f);
        }

        /// <summary>
        /// Nothing is restored on detach, so the background and elevation stay on the button.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
