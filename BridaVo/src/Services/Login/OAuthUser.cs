/*
 * Mutable holder for the name, email and ID token of a signed-in OAuth user.
 */
namespace BridaVo.Services.Login
{
    public class OAuthUser
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string IdToken { get; set; }
    }
}
