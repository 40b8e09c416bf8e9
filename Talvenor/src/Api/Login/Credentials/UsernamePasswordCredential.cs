/*
 * Credential carrying a username at key 0 and a password at key 1, both set only through the
 * constructor. The password is serialized exactly as given, and Type is not written.
 */
using System;
using MessagePack;

namespace Talvenor.Api.Login.Credentials
{
    [MessagePackObject()]
    public class UsernamePasswordCredential : ITalvenorCredential
    {
        public UsernamePasswordCredential(string username, string password)
        {
            Username = username;
            Password = password;
        }

        [Key(0)] public string Username { get; }

        [Key(1)] public string Password { get; }

        [IgnoreMember] public CredentialType Type => CredentialType.UsernamePassword;
    }
}
