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

        /// <summary>
        /// Connects, then asks the server for a session; the user is registered before connecting
        /// so events raised during setup reach it. With failOnNetworkError false, a user whose
        /// connection failed stays registered.
        /// </summary>
        public async Task<UserCreationResult> CreateUser(UserConfiguration userConfiguration,
                                                         bool failOnNetworkError = true,
                                                         CancellationToken cancellationToken = default)
        {
            var user = new TalvenorUser(userConfiguration.HardwareId,
                                     userConfiguration.Credential,
                                     new IPEndPoint(IPAddress.Loopback, 0), // Use loopback as dummy
                                     userConfiguration.ConnectionString,
                                     _hardwareConfiguration,
                                     InternalTalvenorClient);

            SubscribeToEvents(user);

            InternalTalvenorClient.RegisterUser(user);

            // A non-connected result is returned as the failure reason; the user is only
            // unregistered when failOnNetworkError is true.
            var clientConnectionResult = await _clientConnectionHandler.ConnectAsync(userConfiguration.ConnectionString, cancellationToken);
            if (clientConnectionResult != TalvenorConnectionResultType.Connected)
            {
                if (failOnNetworkError)
                {
                    UnregisterUser(user);
                }

                return UserCreationResult.Failure(clientConnectionResult);
            }

            string sessionToken = null;

            // Captures the session token from the acknowledgement; it must be subscribed before
            // CreateUserOnServer so an early acknowledgement is not missed.
            void OnPacketReceived(object sender, IPacket packet)
            {
                if (packet is UserSessionCreateAckPacket createAckPacket)
                {
                    sessionToken = createAckPacket.SessionToken;
                }
            }

            _clientConnectionHandler.PacketReceived += OnPacketReceived;

            var createUserResult = await CreateUserOnServer(userConfiguration.Credential);

            switch (createUserResult)
            {
                case CreateSessionResult.Success:
                    // The session token doubles as the user id.
                    user.UserId = sessionToken;
                    user.SessionToken = sessionToken;
                    break;

                case CreateSessionResult.NetworkError:
                    if (failOnNetworkError)
                    {
                        UnregisterUser(user);
                    }

                    return UserCreationResult.Failure(UserCreationResultType.NetworkError);

                case CreateSessionResult.UserNotFound:
                    return UserCreationResult.Failure(UserCreationResultType.UserNotFound);

                case CreateSessionResult.WrongPassword:
                    return UserCreationResult.Failure(UserCreationResultType.WrongPassword);
            }

            // Reached only on success; every failure branch returns before this line, leaving the
            // handler subscribed.
            _clientConnectionHandler.PacketReceived -= OnPacketReceived;

            return UserCreationResult.Success(user);
        }

        /// <summary>
        /// Completes at once without contacting the server.
        /// </summary>
        public Task RegisterNewUser(ITalvenorCredential credential)
        {
            return Task.FromResult(0);
        }
    }
}
