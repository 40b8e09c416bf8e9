/*
 * Credential pairing a provider name (key 0) with that provider's token (key 1). Both are set only
 * through the constructor, and Type is fixed and not serialized.
 */
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    [MessagePackObject()]
    public class ThirdPartyTokenCredential : ITalvenorCredential
    {
        public ThirdPartyTokenCredential(string providerName, string token)
        {
            ProviderName = providerName;
            Token = token;
        }

        [Key(0)] public string ProviderName { get; }

        [Key(1)] public string Token { get; }

        [IgnoreMember] public CredentialType Type => CredentialType.ThirdParty;
    }
}
