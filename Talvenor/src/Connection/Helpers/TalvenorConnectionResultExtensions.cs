/*
 * Maps an MQTT client result code onto the library's own connection result category, one case per
 * code, so callers outside the MQTT layer see one set of failure kinds.
 */
using AsyncMqtt.Mqtt;
using System;

namespace Talvenor.Connection.Helpers
{
    internal static class TalvenorConnectionResultExtensions
    {
        public static DomainObjects.TalvenorConnectionResultType ToTalvenorConnectionResultType(this MqttResultType result)
        {
            switch (result)
            {
                case MqttResultType.Success:
                    // Success has no failure category, so only results that did not succeed may be
                    // converted; passing Success throws rather than picking a category.
                    throw new InvalidOperationException();

                // An operation timeout is the Timeout category, but ConnectTimeout stays separate.
                case MqttResultType.Timeout:
                    return DomainObjects.TalvenorConnectionResultType.Timeout;

                case MqttResultType.Cancelled:
                    return DomainObjects.TalvenorConnectionResultType.Cancelled;

                case MqttResultType.NetworkProblem:
                    return DomainObjects.TalvenorConnectionResultType.NetworkProblem;

                // Access denied is the only code whose category takes a different name, apart from
                // the DNS timeout merged below.
                case MqttResultType.AccessDenied:
                    return DomainObjects.TalvenorConnectionResultType.PermissionProblem;

                case MqttResultType.Other:
                    return DomainObjects.TalvenorConnectionResultType.Other;

                case MqttResultType.NotConnected:
                    return DomainObjects.TalvenorConnectionResultType.NotConnected;

                case MqttResultType.ConnectTimeout:
                    return DomainObjects.TalvenorConnectionResultType.ConnectTimeout;

                // A name lookup that timed out is reported as a DNS failure too.
                case MqttResultType.DnsError:
                case MqttResultType.DnsResolveTimeout:
                    return DomainObjects.TalvenorConnectionResultType.DnsError;

                case MqttResultType.ConnectionRefused:
                    return DomainObjects.TalvenorConnectionResultType.ConnectionRefused;

                case MqttResultType.ConnectionFailed:
                    return DomainObjects.TalvenorConnectionResultType.ConnectionFailed;

                default:
                    // Any value without a case, including an undefined integer cast to the enum,
                    // throws rather than being reported as Other.
                    throw new ArgumentOutOfRangeException(nameof(result), result, null);
            }
        }
    }
}
