namespace Talvenor.Connection.DomainObjects
{
    /// <summary>
    /// Stopped is zero and so the default; members carry implicit values, so append new ones.
    /// </summary>
    public enum ClientConnectionState
    {
        Stopped,
        Connected,
        Disconnected,
        ServiceUnavailable,
        Connecting,
        Authenticating,

        /// <summary>
        /// Waiting for client to shut down the connection (Either it lost the session, or stopped or was replaced by another connection
        /// </summary>
        ShuttingDown,
    }
}
