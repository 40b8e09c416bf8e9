/*
 * Names the four credential kinds used when logging in.
 */
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    public enum CredentialType
    {
        UsernamePassword,
        SessionToken,
        ThirdParty,
        DeviceToken,
    }
}
