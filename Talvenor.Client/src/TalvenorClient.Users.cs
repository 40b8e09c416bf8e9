using System;
using CommonLib.Logging;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;

namespace Talvenor.Client
{
    /// <summary>
    /// The users this client created: it follows their state in its log until they shut down.
    /// </summary>
    public partial class TalvenorClient
    {
        private void SubscribeToEvents(TalvenorUser user)
        {
            user.StateChanged += UserOnStateChanged;
            user.AuthenticationFailed += UserOnAuthenticationFailed;
            user.ShutDown += UserOnShutDown;
        }

        private void UnsubscribeFromEvents(TalvenorUser user)
        {
            user.StateChanged -= UserOnStateChanged;
            user.AuthenticationFailed -= UserOnAuthenticationFailed;
            user.ShutDown -= UserOnShutDown;
        }

        /// <summary>
        /// Shuts down a user whose creation failed, which releases its connection; the caller does
        /// not wait for it, so a failure is only logged.
        /// </summary>
        private async void UnregisterUser(TalvenorUser user)
        {
            _logger.MethodName();
            try
            {
                await user.Shutdown();
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
            }
        }

        private void UserOnStateChanged(object sender, ClientConnectionState state)
        {
            _logger.Info("User state changed: {0}", state);
        }

        private void UserOnAuthenticationFailed(object sender, TalvenorConnectionResultType result)
        {
            _logger.Warn("User authentication failed: {0}", result);
        }

        private void UserOnShutDown(object sender, EventArgs args)
        {
            _logger.Info("User shut down");
            UnsubscribeFromEvents((TalvenorUser) sender);
        }
    }
}
