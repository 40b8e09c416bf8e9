using AsyncMqtt.Mqtt;
using Talvenor.Api.Login.Credentials;
using MqttCredential = AsyncMqtt.Mqtt.MqttCredential;

namespace Talvenor.Connection
{
    /// <summary>
    /// Turns an ITalvenorCredential into the client id and credential types the MQTT client
    /// accepts.
    /// </summary>
    internal static class MqttClientConnectionHandlerUtils
    {
        public static string ToMqttClientId(this ITalvenorCredential credential)
        {
            return null;
        }

        public static MqttCredential ToMqttCredential(this ITalvenorCredential talvenorCredential)
        {
            return null;
        }
    }
}
