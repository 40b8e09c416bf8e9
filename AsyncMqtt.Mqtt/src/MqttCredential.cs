/*
 * Pairs a username and password for Connect; both must be non-null, but empty strings are
 * accepted.
 */
using System;

namespace AsyncMqtt.Mqtt
{
   public class MqttCredential
   {
      public MqttCredential(string username, string password)
      {
         Username = username ?? throw new ArgumentNullException(nameof(username));
         Password = password ?? throw new ArgumentNullException(nameof(password));
      }

      public string Username { get; }
      public string Password { get; }
   }
}
