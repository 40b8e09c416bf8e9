/*
 * Creates IMqttClient instances by reflection from the type chosen with SetFactory, which defaults
 * to the M2MMqttClient wrapper.
 */
using AsyncMqtt.Mqtt.M2MMqtt;
using System;

namespace AsyncMqtt.Mqtt
{
   public static class MqttClientFactory
   {
      private static Type _type;

      static MqttClientFactory()
      {
         SetFactory<M2MMqttClient<uPLibrary.Networking.M2Mqtt.MqttClient>>();
      }

      public static void SetFactory<T>() where T : IMqttClient
      {
         _type = typeof(T);
      }

      public static IMqttClient Create(string logSubtag = null)
      {
         if (_type == null)
         {
            throw new InvalidOperationException("Mqtt client factory is null");
         }

         // The chosen type needs a public constructor taking one string, which receives logSubtag
         // even when it is null.
         return (IMqttClient)Activator.CreateInstance(_type, logSubtag);
      }
   }
}
