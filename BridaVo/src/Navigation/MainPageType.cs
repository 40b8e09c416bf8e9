/*
 * Top-level page states, including transitional signing-in and signing-out pages.
 */
namespace BridaVo.Navigation
{
    public enum MainPageType
    {
        SignIn,
        MainPage,
        SigningOut,
        SigningIn
    }
}
