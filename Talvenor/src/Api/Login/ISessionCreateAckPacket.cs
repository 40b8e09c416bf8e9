/*
 * Shared shape of session-create acknowledgements: the login outcome plus the two topic names used
 * for the session's traffic.
 */
using System;
using Talvenor.Api.Enums;

namespace Talvenor.Api.Login
{
    public interface ISessionCreateAckPacket : IPacket
    {
        LoginResponseType Type { get; set; }
        string ClientInServerOutTopic { get; set; }
        string ClientOutServerInTopic { get; set; }
    }
}
