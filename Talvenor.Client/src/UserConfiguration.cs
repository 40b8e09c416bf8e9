/*
 * Settings for creating a user: connection string, credential, hardware id, and a session-creation
 * timeout that defaults to ten seconds.
 */
using System;
using Talvenor.Api.Login.Credentials;

namespace Talvenor.Client
{
    public class UserConfiguration
    {
        public string ConnectionString;
        
        public ITalvenorCredential Credential { get; set; }
        
        public string HardwareId { get; set; }

        public TimeSpan TimeoutForSessionCreation = TimeSpan.FromSeconds(10);
    }
}
