/*
 * Each value is cast to byte and passed to the library as the QoS level.
 */
namespace AsyncMqtt.Mqtt
{
   public enum MqttQos
   {
      AtMostOnce = 0,
      AtLeastOnce = 1,
      ExactlyOnce = 2
   }
}
