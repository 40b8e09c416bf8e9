/*
 * Declares a Button subtype with no added behaviour of its own.
 */
namespace BridaVo.Controls
{
    public class FacebookSignInButton
        : Xamarin.Forms.Button
    {
    }
}
