/*
 * Possible outcomes of a connection attempt, from success through specific network, credential,
 * protocol and timeout failures.
 */
namespace Talvenor.Connection.DomainObjects
{
    public enum TalvenorConnectionResultType
    {
        /// <summary>
        /// Success is the first member, so its implicit numeric value is zero.
        /// </summary>
        Success,
        InvalidCredentials,
        ServiceUnavailable,
        NetworkProblem,
        DnsError,
        Cancelled,
        Timeout,
        Other,
        PermissionProblem,
        NotConnected,
        ConnectTimeout,
        ConnectionRefused,
        ConnectionFailed,
        ProtocolViolation,
    }
}
