using System;
using AsyncMqtt.Mqtt;
using Talvenor.Api.Login.Credentials;
using Talvenor.Common;
using MqttCredential = AsyncMqtt.Mqtt.MqttCredential;

namespace Talvenor.Connection
{
    /// <summary>
    /// Turns an ITalvenorCredential into the client id and credential types the MQTT client
    /// accepts.
    /// </summary>
    internal static class MqttClientConnectionHandlerUtils
    {
        private static readonly RandomStringGenerator ClientIdGenerator = new RandomStringGenerator();

        /// <summary>
        /// A "d_" (thing) or "c_" (user) prefix, as in the request topics, then random letters and
        /// digits: the id is appended to the last-will topic, so it holds no token or password and
        /// no topic wildcard, and a user signed in on two phones gets two ids.
        /// </summary>
        public static string ToMqttClientId(this ITalvenorCredential credential)
        {
            var prefix = credential.Type == CredentialType.DeviceToken ? "d_" : "c_";
            return prefix + ClientIdGenerator.GetRandomString(20);
        }

        /// <summary>
        /// The broker login carries who connects as the username and the secret as the password;
        /// a credential kind without a case throws.
        /// </summary>
        public static MqttCredential ToMqttCredential(this ITalvenorCredential talvenorCredential)
        {
            switch (talvenorCredential.Type)
            {
                case CredentialType.UsernamePassword:
                    var usernamePassword = (UsernamePasswordCredential) talvenorCredential;
                    return new MqttCredential(usernamePassword.Username, usernamePassword.Password);
                case CredentialType.SessionToken:
                    var sessionToken = (SessionTokenCredential) talvenorCredential;
                    return new MqttCredential(nameof(CredentialType.SessionToken), sessionToken.SessionToken);
                case CredentialType.ThirdParty:
                    var thirdParty = (ThirdPartyTokenCredential) talvenorCredential;
                    return new MqttCredential(thirdParty.ProviderName, thirdParty.Token);
                case CredentialType.DeviceToken:
                    var deviceToken = (DeviceTokenCredential) talvenorCredential;
                    return new MqttCredential(nameof(CredentialType.DeviceToken), deviceToken.Token);
                default:
                    throw new ArgumentOutOfRangeException(nameof(talvenorCredential), talvenorCredential.Type, null);
            }
        }
    }
}
