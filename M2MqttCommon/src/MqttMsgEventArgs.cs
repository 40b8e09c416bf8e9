/*
 * Event data of the MQTT client's events. A received publish carries its topic and payload, while
 * the publish, subscribe and unsubscribe acknowledgements carry the message id the starting call
 * returned, so a listener can match each acknowledgement to its request.
 */
using System;

namespace M2MqttCommon
{
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; }
        /// <summary>
        /// The array is stored as passed in the constructor, without a copy.
        /// </summary>
        public byte[] Message { get; }
    }

    public class MqttMsgPublishedEventArgs : EventArgs
    {
        /// <summary>
        /// IsPublished is false when the message could not be delivered to the broker.
        /// </summary>
        public MqttMsgPublishedEventArgs(ushort messageId, bool isPublished)
        {
            MessageId = messageId;
            IsPublished = isPublished;
        }

        public ushort MessageId { get; }
        public bool IsPublished { get; }
    }

    public class MqttMsgSubscribedEventArgs : EventArgs
    {
        public MqttMsgSubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        /// <summary>
        /// Equals the id that Subscribe returned, which tells the caller which subscribe request
        /// this acknowledgement closes.
        /// </summary>
        public ushort MessageId { get; }
    }

    public class MqttMsgUnsubscribedEventArgs : EventArgs
    {
        public MqttMsgUnsubscribedEventArgs(ushort messageId)
        {
            MessageId = messageId;
        }

        public ushort MessageId { get; }
    }
}
