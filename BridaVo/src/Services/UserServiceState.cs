/*
 * User service states, covering steady, transitional and failed sign-in states.
 */
namespace BridaVo.Services
{
    public enum UserServiceState
    {
        Stopped,
        SigningIn,
        InvalidCredentials,
        CredentialsMissing,
        Started,
        Paused,
        SigningOut,
        Pausing,
        Resuming,
        LoginError,
    }
}
