/*
 * Last-will settings for Connect; without one, Connect passes a null topic and message, QoS 0 and
 * retain false.
 */
namespace AsyncMqtt.Mqtt
{
   public class MqttWill
   {
      public MqttWill(string topic, string message, MqttQos qos, bool willRetain)
      {
         Topic = topic;
         Message = message;
         Qos = qos;
         Retain = willRetain;
      }

      public string Topic { get; }
      public string Message { get; }
      public MqttQos Qos { get; }
      public bool Retain { get; }
   }
}
