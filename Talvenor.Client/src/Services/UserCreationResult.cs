/*
 * Holds result objects for user login and creation. UserAuthenticatedArgs carries a session token
 * that must not be null. UserCreationResult can only be built through Success, which requires a
 * user, or Failure, which requires a non-Success type and leaves user and token null.
 */
using System;
using AsyncMqtt;
using AsyncMqtt.Mqtt;
using Talvenor.Api;
using Talvenor.Api.Login;
using Talvenor.Client.Helpers;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using CommonLib.Logging;
using Talvenor.Helpers;

namespace Talvenor.Client.Services
{
    public class UserAuthenticatedArgs
    {
        public UserAuthenticatedArgs(string sessionToken)
        {
            SessionToken = sessionToken ?? throw new ArgumentNullException(nameof(sessionToken));
        }

        public string SessionToken { get; }
    }

    public class UserCreationResult
    {
        private UserCreationResult(TalvenorConnectionResultType resultType, TalvenorUser user, string sessionToken)
        {
            ResultType = resultType;
            User = user;
            SessionToken = sessionToken;
        }

        public static UserCreationResult Success(TalvenorUser user, string sessionToken)
        {
            // Only the user is checked; the session token may be null.
            if (user == null)
            {
                throw new InvalidOperationException();
            }

            return new UserCreationResult(TalvenorConnectionResultType.Success, user, sessionToken);
        }

        public static UserCreationResult Failure(TalvenorConnectionResultType errorType)
        {
            // Keeps Success paired with a user, since a failure always leaves User null.
            if (errorType == TalvenorConnectionResultType.Success)
            {
                throw new InvalidOperationException();
            }

            return new UserCreationResult(errorType, null, null);
        }

        public TalvenorUser User { get; }
        public string SessionToken { get; }
        public TalvenorConnectionResultType ResultType { get; }
    }
}
