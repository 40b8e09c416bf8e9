/*
 * Defines the contract for a disposable client connection, which is started with a connection
 * string and credential, sends and receives packets, and reports state changes through events.
 */
using Talvenor.Api;
using Talvenor.Api.Login.Credentials;
using Talvenor.Connection.DomainObjects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Talvenor.Connection
{
    public interface IClientConnectionHandler : IDisposable
    {
        /// <summary>
        /// Returns a result type instead of throwing on failure; retry is off by default and
        /// cancellation is optional.
        /// </summary>
        Task<TalvenorConnectionResultType> Start(string connectionString, ITalvenorCredential credential, bool retryOnFailure = false, CancellationToken cancellationToken = default);

        Task Stop();

        ClientConnectionState State { get; }

        /// <summary>
        /// The bool result reports whether the send succeeded.
        /// </summary>
        Task<bool> SendPacketAsync(IPacket packet, CancellationToken token = default);

        event EventHandler<IPacket> OnIncomingPacket;

        event EventHandler<IPacket> OnPacketSending;

        event EventHandler<ConnectionStateChangedArgs> StateChanged;
    }
}
