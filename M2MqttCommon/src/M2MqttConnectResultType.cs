namespace M2MqttCommon
{
    /// <summary>
    /// Outcome of a connect: either the broker's answer or the reason no answer came.
    /// </summary>
    public enum M2MqttConnectResultType
    {
        Success,
        // Broker refused: unacceptable protocol version, bad user name or password, not authorized,
        // server unavailable.
        BadMqttVersion,
        UserNameMalformed,
        AccessDenied,
        ServerUnavailable,
        BadMqttProtocol,
        // No broker answer.
        ConnectionRefused,
        ConnectionFailed,
        ConnectTimeout,
        HostNotFound,
        DnsResolveTimeout,
        Cancelled
    }
}
