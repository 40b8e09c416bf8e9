/*
 * Holds the pair of topics for a client session, plus the result of creating one. The result holds
 * either the session with its packet bytes, or a connection error type.
 */
using Talvenor.Common;

namespace Talvenor.Connection.DomainObjects
{
    public class ClientSession
    {
        public ClientSession(string clientInServerOutTopic, string clientOutServerInTopic)
        {
            ClientInServerOutTopic = clientInServerOutTopic;
            ClientOutServerInTopic = clientOutServerInTopic;
        }

        public string ClientInServerOutTopic { get; }

        public string ClientOutServerInTopic { get; }
    }

    /// <summary>
    /// On success, Result and Packet are set. On error, both stay null and Error holds the reason.
    /// </summary>
    public class CreateSessionResult : GenericResult<ClientSession, TalvenorConnectionResultType>
    {
        public byte[] Packet { get; }

        public CreateSessionResult(ClientSession result, byte[] packet) : base(result)
        {
            Packet = packet;
        }

        public CreateSessionResult(TalvenorConnectionResultType error) : base(error) { }

        /// <summary>
        /// Factory wrappers that name which of the two constructors is meant.
        /// </summary>
        public static CreateSessionResult FromError(TalvenorConnectionResultType error)
        {
            return new CreateSessionResult(error);
        }

        public static CreateSessionResult FromSuccess(ClientSession result, byte[] packet)
        {
            return new CreateSessionResult(result, packet);
        }
    }
}
