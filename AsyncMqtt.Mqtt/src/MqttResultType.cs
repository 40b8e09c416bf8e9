/*
 * Outcome codes the client operations return; the members take implicit values, so Success is 0.
 */
namespace AsyncMqtt.Mqtt
{
   public enum MqttResultType
   {
      Success,
      Timeout,
      Cancelled,
      NetworkProblem,
      AccessDenied,
      NotConnected,
      ConnectTimeout,
      DnsError,
      DnsResolveTimeout,
      Other,
      ConnectionRefused,
      ConnectionFailed,
   }
}
