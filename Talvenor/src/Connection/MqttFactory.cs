/*
 * Hands the tag name straight to the MQTT library's static client factory.
 */
using AsyncMqtt.Mqtt;

namespace Talvenor.Connection
{
    public class MqttFactory : IMqttFactory
    {
        public IMqttClient Create(string tagName)
        {
            return MqttClientFactory.Create(tagName);
        }
    }
}
