/*
 * Creates a user from a configuration, starts its connection, and returns either the failure type
 * or the started user with the session token from the server's acknowledgement. A local packet
 * handler is attached only while Start runs, so the token comes from an acknowledgement that
 * arrives during startup.
 */
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommonLib.Logging;
using Talvenor.Api;
using Talvenor.Api.Login;
using Talvenor.Api.Login.Credentials;
using Talvenor.Client.Node;
using Talvenor.Client.Services;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using Talvenor.Serialization;
using Talvenor.Value;

namespace Talvenor.Client
{
    public partial class TalvenorClient : ITalvenorClient
    {
        private readonly ILogger _logger = Logger.Get<TalvenorClient>();

        public TalvenorClient()
        {
            _logger.MethodName();
        }

        public async Task<UserCreationResult> CreateUser(UserConfiguration userConfiguration,
                                                         bool failOnNetworkError = true,
                                                         CancellationToken cancellationToken = default)
        {
            var user = new TalvenorUser(userConfiguration);

            SubscribeToEvents(user);

            // Stays null if no acknowledgement arrives before Start returns, and is then passed as
            // null to the success result.
            string sessionToken = null;

            // Captures the session token from the acknowledgement; it must be subscribed before
            // Start so an early acknowledgement is not missed.
            void OnPacketReceived(object sender, IPacket packet)
            {
                if (packet is UserSessionCreateAckPacket createAckPacket)
                {
                    sessionToken = createAckPacket.SessionToken;
                }
            }

            user.OnPacketReceived += OnPacketReceived;

            var clientConnectionResult = await user.Start(cancellationToken);
            // Detached straight after Start, so acknowledgements that arrive later no longer
            // change the token.
            user.OnPacketReceived -= OnPacketReceived;
            if (clientConnectionResult != TalvenorConnectionResultType.Success)
            {
                // After a failed start, the user goes to UnregisterUser only when
                // failOnNetworkError is true; otherwise it is left as it is and only the failure
                // type is reported.
                if (failOnNetworkError)
                {
                    UnregisterUser(user);
                }

                return UserCreationResult.Failure(clientConnectionResult);
            }

            return UserCreationResult.Success(user, sessionToken);
        }

        public Task RegisterNewUser(ITalvenorCredential credential)
        {
            return Task.FromResult(0);
        }
    }
}
