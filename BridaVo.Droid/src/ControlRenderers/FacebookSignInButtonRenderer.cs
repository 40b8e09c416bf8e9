/*
 * Renders the shared sign-in button as a native Facebook LoginButton and passes its clicks to the
 * shared element. OnElementChanged builds the native button once, copying the element's text, then
 * moves the click listener from the old element to the new one. OnClick relays each click through
 * SendClicked.
 */
using Android.Content;
using Android.Views;
using Xamarin.Facebook.Login.Widget;
using BridaVo.Controls;
using BridaVo.Droid.ControlRenderers;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(FacebookSignInButton), typeof(FacebookSignInButtonRenderer))]
namespace BridaVo.Droid.ControlRenderers
{
    public class FacebookSignInButtonRenderer : ViewRenderer<FacebookSignInButton, LoginButton>, View.IOnClickListener
    {
        public FacebookSignInButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<FacebookSignInButton> e)
        {
            base.OnElementChanged(e);

            // The native button is built only on the first attach, so a later element reuses it
            // and keeps the text copied here.
            if (Control == null)
            {
                var button = CreateNativeControl();
                button.Text = Element.Text; 
                button.TextAlignment = global::Android.Views.TextAlignment.Center;
                SetNativeControl(button);
            }

            if (e.OldElement != null)
            {
                Control.SetOnClickListener(null);
            }

            if (e.NewElement != null)
            {
                Control.SetOnClickListener(this);
            }
        }

        protected override LoginButton CreateNativeControl() {
            return new LoginButton(Context);
        }

        public void OnClick(View v)
        {
            Element.SendClicked();
        }
    }
}
