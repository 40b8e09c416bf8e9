/*
 * Holds the settings Connect passes to the library: host, port, optional credential and last will,
 * clean-session flag, keep-alive and client id.
 */
using System;

namespace AsyncMqtt.Mqtt
{
   public class MqttClientConfiguration
   {
      /// <summary>
      /// Clean session is on and keep-alive is 10 by default, and each instance gets a fresh GUID
      /// client id.
      /// </summary>
      public MqttClientConfiguration()
      {
         CleanSession = true;
         KeepAlive = 10;
         ClientId = Guid.NewGuid().ToString();
      }
      public string Hostname { get; set; }
      public int Port { get; set; }
      public MqttCredential Credential { get; set; }
      public MqttWill LastWill { get; set; }
      public bool CleanSession { get; set; }
      public ushort KeepAlive { get; set; }
      public string ClientId { get; set; }

      public MqttClientConfiguration WithCredential(MqttCredential credential)
      {
         // MemberwiseClone is shallow: the clone keeps this ClientId and LastWill object and
         // differs only in Credential.
         var clone = (MqttClientConfiguration)MemberwiseClone();
         clone.Credential = credential;
         return clone;
      }

      public MqttClientConfiguration WithCredential(string username, string password)
      {
         return WithCredential(new MqttCredential(username, password));
      }
   }
}
