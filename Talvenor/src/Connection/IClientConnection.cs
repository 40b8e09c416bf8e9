/*
 * Exposes a connection's current state and raises an event whenever it changes.
 */
using Talvenor.Connection.DomainObjects;
using System;

namespace Talvenor.Connection
{
    public interface IClientConnection
    {
        ClientConnectionState State { get; }

        event EventHandler<ClientConnectionState> StateChanged;
    }
}
