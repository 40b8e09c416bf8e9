// Stands in for the Android part of Xamarin.Auth: OAuth2Authenticator.GetUI(Context), the intent that opens the authorize page. Kept apart so the rest of the stand-ins need no Android.
using Android.Content;

namespace Xamarin.Auth
{
    public static class OAuth2AuthenticatorDroid
    {
        /// <summary>An intent to view the authorize page, its address in the "url" extra.</summary>
        public static Intent GetUI(this OAuth2Authenticator authenticator, Context context)
        {
            return new Intent(Intent.ActionView).PutExtra("url", authenticator.GetInitialUrl().AbsoluteUri);
        }
    }
}
