/*
 * Credential that logs in with a session token, serialized alone at key 0; its Type is fixed and
 * never written to the wire.
 */
using System;
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    [MessagePackObject()]
    public class SessionTokenCredential : ITalvenorCredential
    {
        public SessionTokenCredential(string sessionToken)
        {
            SessionToken = sessionToken;
        }

        [Key(0)] public string SessionToken { get; }

        [IgnoreMember] public CredentialType Type => CredentialType.SessionToken;
    }
}
