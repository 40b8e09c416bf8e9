/*
 * Builds AsyncMqtt clients, each labelled with a caller-supplied tag name.
 */
using AsyncMqtt.Mqtt;

namespace Talvenor.Connection
{
    public interface IMqttFactory 
    {
        IMqttClient Create(string tagName);
    }
}
