/*
 * Declares the login credential contract that MessagePack serializes polymorphically, using union
 * tags 0–3 to pick the concrete credential class.
 */
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    /// <summary>
    /// Union tags are written into the serialized data, so changing them breaks data already
    /// stored.
    /// </summary>
    [Union(0, typeof(UsernamePasswordCredential))]
    [Union(1, typeof(SessionTokenCredential))]
    [Union(2, typeof(ThirdPartyTokenCredential))]
    [Union(3, typeof(DeviceTokenCredential))]
    public interface ITalvenorCredential
    {
        CredentialType Type { get; }
    }
}
