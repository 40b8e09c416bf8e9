/*
 * Follows the current user object reported by UserService and republishes its changes as this
 * provider's own events. On creation it stores the user, subscribes to its state,
 * authentication-failure and heartbeat events, raises UserCreated and then adopts the user's
 * state. On removal it unsubscribes, resets the state to null, raises UserRemoved with the old
 * user and forgets it. UserStateChanged fires only when the state value actually changes. Dispose
 * detaches from both the user and the service.
 */
using System;
using Talvenor.Client;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;
using Talvenor.Helpers;
using CommonLib.Logging;

namespace BridaVo.Services
{
    // Stores user state in a sense that it knows if user exists and its current state.
    // Along with that user state provider entitiy provides simple events enabling 
    // clients to subscribe and unsubscribe.

    public class UserStateProvider : IDisposable
    {
        private readonly UserService _userService;
        /// <summary>
        /// Set when UserService reports a created user and cleared after removal. This is the user
        /// whose events are subscribed.
        /// </summary>
        private TalvenorUser _user;
        private readonly ILogger _logger = Logger.Get<UserStateProvider>();

        public UserStateProvider(UserService userService)
        {
            _userService = userService;
            RegisterForUserStateEvents();
        }

        public TalvenorUser User => _user;
        /// <summary>
        /// Nullable so that holding no user is distinct from every connection state. It starts as
        /// null.
        /// </summary>
        public ClientConnectionState? UserState { get; private set; }

        public event EventHandler<ClientConnectionState?> UserStateChanged;
        public event EventHandler<TalvenorConnectionResultType> UserAuthenticationFailed;
        public event EventHandler<TalvenorUser> UserCreated;
        public event EventHandler<TalvenorUser> UserRemoved;

        #region User Service events

        void RegisterForUserStateEvents()
        {
            _userService.UserCreated += UserServiceOnUserCreated;
            _userService.UserRemoved += UserServiceOnUserRemoved;
        }

        void UnregisterFromUserStateEvents()
        {
            _userService.UserCreated -= UserServiceOnUserCreated;
            _userService.UserRemoved -= UserServiceOnUserRemoved;
        }

        void UserServiceOnUserCreated(object sender, TalvenorUser talvenorUser)
        {
            _user = talvenorUser;
            RegisterForUserEvents(_user);
            // UserCreated is raised before the state changes. For a new user in state Connected,
            // subscribers get UserCreated while UserState is still null, then
            // UserStateChanged(Connected).
            UserCreated.SafeRaiseEvent(this, talvenorUser);
            ChangeState(talvenorUser.State);
        }

        void UserServiceOnUserRemoved(object sender, EventArgs eventArgs)
        {
            // With no user held, this logs an error and returns. The state is still reset and
            // UserRemoved is raised with null.
            UnregisterFromUserEvents(_user);
            ChangeState(null);
            // Raised after the state is cleared, so handlers see UserState as null but still
            // receive the removed user object.
            UserRemoved.SafeRaiseEvent(this, _user);
            // We need to do it because of possible case of client reregistration, 
            //       server restartialization and client update without client restart
            _user = null;
        }

        #endregion

        #region User events

        void RegisterForUserEvents(TalvenorUser user)
        {
            if (user == null)
            {
                _logger.Error(nameof(RegisterForUserEvents) + ", user was null");
                return;
            }

            user.StateChanged += UserOnStateChanged;
            user.AuthenticationFailed += UserOnAuthenticationFailed;
            user.Heartbeat += UserOnHeartbeat;
        }

        void UnregisterFromUserEvents(TalvenorUser user)
        {
            if (user == null)
            {
                _logger.Error(nameof(UnregisterFromUserEvents) + ", user was null");
                return;
            }

            user.StateChanged -= UserOnStateChanged;
            user.AuthenticationFailed -= UserOnAuthenticationFailed;
            user.Heartbeat -= UserOnHeartbeat;
        }

        private void UserOnHeartbeat(object sender, EventArgs e)
        {
            _logger.Info("Heartbeat received");
        }

        void UserOnAuthenticationFailed(object sender, TalvenorConnectionResultType e)
        {
            UserAuthenticationFailed.SafeRaiseEvent(this, e);
        }

        void UserOnStateChanged(object sender, ClientConnectionState userState)
        {
            ChangeState(userState);
        }

        #endregion

        void ChangeState(ClientConnectionState? state)
        {
            // Lifted nullable comparison, so null equals null and repeated removals don't raise
            // again. For example, Connected reported twice in a row raises UserStateChanged once.
            if (UserState == state)
            {
                return;
            }

            UserState = state;
            UserStateChanged.SafeRaiseEvent(this, state);
        }

        public void Dispose()
        {
            // The check avoids the error log in UnregisterFromUserEvents when no user is held.
            if (_user != null)
            {
                UnregisterFromUserEvents(_user);
            }

            UnregisterFromUserStateEvents();
        }
    }
}
