/*
 * Carries the state a client connection left and the state it entered, both set once in the
 * constructor and read-only afterwards.
 */
using Talvenor.Connection.DomainObjects;
using System;

namespace Talvenor.Connection
{
    public class ConnectionStateChangedArgs : EventArgs
    {
        public ClientConnectionState PreviousState { get; }

        public ClientConnectionState CurrentState { get; }

        public ConnectionStateChangedArgs(ClientConnectionState previousState, ClientConnectionState currentState)
        {
            PreviousState = previousState;
            CurrentState = currentState;
        }
    }
}
