/*
 * Holds the outcome of an OAuth sign-in as a user and an error string, both fixed at construction.
 */
namespace BridaVo.Services.Login
{
    public class OAuthResult
    {
        public OAuthResult(OAuthUser user, string error)
        {
            User = user;
            Error = error;
        }

        public OAuthUser User { get; }
        public string Error { get; }
    }
}
