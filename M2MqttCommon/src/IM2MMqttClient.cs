using System;
using System.Threading.Tasks;

namespace M2MqttCommon
{
    /// <summary>
    /// The MQTT client of the M2Mqtt fork. Publish, Subscribe and Unsubscribe return the message id
    /// at once (0 when nothing was sent); the broker's acknowledgement arrives later through the
    /// matching event carrying the same id.
    /// </summary>
    public interface IM2MMqttClient
    {
        event EventHandler<MqttMsgPublishEventArgs> MqttMsgPublishReceived;
        event EventHandler ConnectionClosed;
        event EventHandler<MqttMsgSubscribedEventArgs> MqttMsgSubscribed;
        event EventHandler<MqttMsgPublishedEventArgs> MqttMsgPublished;
        event EventHandler<MqttMsgUnsubscribedEventArgs> MqttMsgUnsubscribed;

        Task<M2MqttConnectResultType> Connect(string host, int port, bool cleanSession, ushort keepAlive, string clientId,
            string willTopic, string willMessage, byte willQos, bool willRetain, string username, string password);

        ushort Publish(string topic, byte[] message, byte qosLevel, bool retain);
        ushort Subscribe(string[] topics, byte[] qosLevels);
        ushort Unsubscribe(string[] topics);

        Task Disconnect();

        bool IsConnected { get; }
    }
}
