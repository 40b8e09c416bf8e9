/*
 * Asks the MQTT server whether the service is up. It listens for a message on the server status
 * topic, subscribes to that topic, then waits for the first status, a timeout or cancellation.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AsyncMqtt.Mqtt;
using Talvenor.Common;
using Talvenor.Connection.DomainObjects;
using CommonLib.Logging;
using CommonLib.Tasks;

namespace Talvenor.Connection.Helpers
{
    internal static class MqttNetworkExtensions
    {
        public static async Task<TalvenorConnectionResultType> CheckIfServiceIsAvailable(this IMqttClient mqttClient, TimeSpan timeout, ILogger logger, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return TalvenorConnectionResultType.Cancelled;
            
            // Timeout and Cancelled are passed in as the results this wait reports when time runs
            // out or the token is cancelled.
            var taskCompletionSource = new TimeoutTcs<TalvenorConnectionResultType>(timeout, TalvenorConnectionResultType.Timeout, cancellationToken,
                TalvenorConnectionResultType.Cancelled, null, null, "check_if_service_is_available");

            void handler(object sender, MqttPublishReceivedArgs args)
            {
                if (args.Topic != CommonConstants.ServerStatusTopic) return;

                // Only the exact payload "1" counts as online; any other text, empty included,
                // gives ServiceUnavailable.
                var status = Encoding.UTF8.GetString(args.Payload, 0, args.Payload.Length);
                // TrySetResult lets only the first status message decide the result; later ones
                // are ignored.
                taskCompletionSource.TrySetResult(
                    status == "1"
                        ? TalvenorConnectionResultType.Success
                        : TalvenorConnectionResultType.ServiceUnavailable);
            }

            // The handler is attached before subscribing so a status message arriving as soon as
            // the subscription takes effect is not missed.
            mqttClient.PublishReceived += handler;
            var result = await mqttClient.Subscribe(CommonConstants.ServerStatusTopic, MqttQos.ExactlyOnce, timeout, cancellationToken);
            // A failed subscribe is only logged, and the wait below still decides the result.
            if (result != MqttResultType.Success)
                logger.Warn("Suscribe to status topic failed: {0}", result);

            var res = await taskCompletionSource.Task;

            // The handler is removed once a result exists, so the client stops passing messages to
            // it.
            mqttClient.PublishReceived -= handler;

            return res;
        }
    }
}
