/*
 * Credential that logs in with a single device token; Token is the only serialized field, and Type
 * is computed.
 */
using System;
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    [MessagePackObject()]
    public class DeviceTokenCredential : ITalvenorCredential
    {
        public DeviceTokenCredential(string token)
        {
            Token = token;
        }

        [Key(0)] public string Token { get; }

        [IgnoreMember] public CredentialType Type => CredentialType.DeviceToken;
    }
}
