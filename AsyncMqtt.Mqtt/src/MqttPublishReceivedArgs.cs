/*
 * Carries one incoming message's topic and payload as the PublishReceived event delivers them.
 */
using System;

namespace AsyncMqtt.Mqtt
{
   public class MqttPublishReceivedArgs : EventArgs
   {
      public MqttPublishReceivedArgs(string topic, byte[] payload)
      {
         Topic = topic;
         Payload = payload;
      }

      public string Topic { get; }
      public byte[] Payload { get; }
   }
}
