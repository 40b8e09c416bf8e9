// ReSharper disable once CheckNamespace

using System.ComponentModel;
using M2MqttCommon;

namespace AsyncMqtt.Mqtt.M2MMqtt
{
   public static class M2MqttErrorExtensions
   {
      /// <summary>
      /// Maps library connect results to MqttResultType. AccessDenied and UserNameMalformed both
      /// become AccessDenied, while BadMqttProtocol, BadMqttVersion and ServerUnavailable collapse
      /// to Other and can no longer be told apart.
      /// </summary>
      public static MqttResultType ToMqttResultType(this M2MqttConnectResultType m2MqttConnectResult)
      {
         switch (m2MqttConnectResult)
         {
            case M2MqttConnectResultType.Success:
               return MqttResultType.Success;
            case M2MqttConnectResultType.AccessDenied:
            case M2MqttConnectResultType.UserNameMalformed:
               return MqttResultType.AccessDenied;
            case M2MqttConnectResultType.ConnectTimeout:
               return MqttResultType.ConnectTimeout;
            case M2MqttConnectResultType.ConnectionRefused:
               return MqttResultType.ConnectionRefused;
            case M2MqttConnectResultType.ConnectionFailed:
               return MqttResultType.ConnectionFailed;
            case M2MqttConnectResultType.HostNotFound:
               return MqttResultType.DnsError;
            case M2MqttConnectResultType.DnsResolveTimeout:
               return MqttResultType.DnsResolveTimeout;
            case M2MqttConnectResultType.BadMqttProtocol:
            case M2MqttConnectResultType.BadMqttVersion:
            case M2MqttConnectResultType.ServerUnavailable:
               return MqttResultType.Other;
            case M2MqttConnectResultType.Cancelled:
               return MqttResultType.Cancelled;
            default:
               // Any unlisted value throws; Connect calls this inside its try, so the exception is
               // logged and turned into a result there.
               throw new InvalidEnumArgumentException(nameof(m2MqttConnectResult));
         }
      }
   }
}
