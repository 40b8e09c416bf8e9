/*
 * Wraps an underlying failure with a message, keeping it as the inner exception.
 */
using System;

namespace M2MqttCommon.Exceptions
{
    public class MqttConnectionException : Exception
    {
        public MqttConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
