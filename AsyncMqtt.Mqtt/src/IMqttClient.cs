/*
 * Defines an asynchronous MQTT client. After Connect takes a configuration, Publish, Subscribe and
 * Unsubscribe report each outcome as an MqttResultType. Incoming messages and dropped connections
 * arrive as events, and counters plus lists of acknowledged ids expose state. MqttClientFactory
 * creates the implementations.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace AsyncMqtt.Mqtt
{
   public interface IMqttClient : IDisposable
   {
      Task<MqttResultType> Connect(MqttClientConfiguration mqttClientConfiguration, CancellationToken cancellationToken = default);

      Task<MqttResultType> Publish(string topic, byte[] message, MqttQos qos, bool retain,
         CancellationToken cancellationToken = default);
      /// <summary>
      /// A null timeout lets the implementation pick its own default.
      /// </summary>
      Task<MqttResultType> Subscribe(string topic, MqttQos qos, TimeSpan? timeout = null, CancellationToken cancellationToken = default);
      Task<MqttResultType> Subscribe(string[] topics, MqttQos qos, TimeSpan? timeout = null, CancellationToken cancellationToken = default);
      Task<MqttResultType> Unsubscribe(string topic, CancellationToken cancellationToken = default);



      event EventHandler<MqttPublishReceivedArgs> PublishReceived;
      event EventHandler ConnectionClosed;

      Task<MqttResultType> Disconnect();

      bool IsConnected { get; }
      int MessagesReceived { get; }
      int MessagesSent { get; }
      MqttClientConfiguration Configuration { get; }


      IReadOnlyList<uint> ReceivedSubscribeIds { get; }
      IReadOnlyList<uint> ReceivedPublishIds { get; }

      /// <summary>
      /// Sends synchronously and does not wait for any acknowledgement.
      /// </summary>
      MqttResultType PublishForget(string topic, byte[] message, MqttQos qos, bool retain);
   }
}
