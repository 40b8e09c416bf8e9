/*
 * Keeps one signed-in Talvenor user for the app and moves it through sign-in, pause, resume and
 * sign-out, raising StateChanged on each state transition. Begin reads the stored session token
 * and passes it to CreateUser. A successful sign-in keeps the user, saves the returned token and
 * subscribes to Authenticated so refreshed tokens are saved too. Pause stops the connection and
 * keeps the stop task, so a Resume arriving meanwhile waits for it before restarting. ShutdownUser
 * deletes the token, shuts the user down and clears it, which CreateUser needs before it will sign
 * in again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonLib.Extensions;
using CommonLib.Logging;
using Talvenor;
using Talvenor.Api.Login.Credentials;
using Talvenor.Client;
using Talvenor.Client.Services;
using Talvenor.Connection;
using Talvenor.Connection.DomainObjects;
using Talvenor.Helpers;
using BridaVo.Services.Login;
using Plugin.DeviceInfo;
using Xamarin.Forms;

namespace BridaVo.Services
{
    public class UserService: IDisposable
    {
        private readonly ILogger _logger = Logger.Get<UserService>("");
        
        /// <summary>
        /// Set only while Pause awaits StopInternal and cleared afterwards, so Resume can await a
        /// stop that is still running.
        /// </summary>
        private Task?               _stopUserTask;
        /// <summary>
        /// Replaced by Begin and by each Resume that has a user; Pause cancels the latest one to
        /// end a sign-in or start that is still running.
        /// </summary>
        private CancellationTokenSource? _ctsStartUser;

        private readonly TalvenorClient _talvenorClient        = new TalvenorClient();
        
        private TalvenorUser?     _user;
        private readonly TokenStorage _tokenStorage = new TokenStorage();

        public event EventHandler<UserServiceState> StateChanged;
        public event EventHandler<TalvenorUser>        UserCreated;
        public event EventHandler                   UserRemoved;

        public event EventHandler                   Resuming; 

        public UserService()
        {
            _logger.MethodName();
            MqttClientConnectionHandler.LogTagName = "ConnHandler";
        }

        /// <summary>
        /// Raises UserCreated again for the current user and does nothing when no user exists.
        /// </summary>
        public void FireUserCreated()
        {
            var user = _user;
            if (user != null)
                UserCreated.SafeRaiseEvent(this, user);
        }

        /// <summary>
        /// While true, Pause and Resume return at once and leave the state unchanged.
        /// </summary>
        public bool                                 PauseResumeSuspended { get; set; }
        public UserServiceState                     State                { get; private set; }
        public TalvenorConnectionResultType        LoginResult          { get; private set; }

        public TalvenorUser? User => _user;

        /// <summary>
        /// Being async void, this cannot be awaited, and an exception from CreateUser, such as the
        /// one for an existing user, is not surfaced through a task.
        /// </summary>
        public async void Begin()
        {
            _logger.MethodName();


            var sessionToken = await _tokenStorage.Get();

            // A missing or empty stored token ends at CredentialsMissing without any sign-in
            // attempt.
            if (string.IsNullOrEmpty(sessionToken))
            {
                SetState(UserServiceState.CredentialsMissing);
                return;
            }
           
           _ctsStartUser = new CancellationTokenSource();
           await CreateUser(new SessionTokenCredential(sessionToken), _ctsStartUser.Token);
        }

        /// <summary>
        /// Throws if a user already exists. On Success, the user is kept, the state becomes
        /// Started, the new token is saved and UserCreated is raised before subscribing. Any result
        /// other than Success or InvalidCredentials becomes LoginError only if the state is still
        /// SigningIn, so a state set elsewhere during the await is kept.
        /// </summary>
        public async Task<UserCreationResult> CreateUser(ITalvenorCredential credential, CancellationToken cancellationToken)
        {
            if (_user != null)
            {
                throw new InvalidOperationException("User is already created");
            }

            SetState(UserServiceState.SigningIn);

            // The broker address comes from the TALVENOR_BROKER environment variable when set,
            // otherwise from the built-in default.
            var config = new UserConfiguration()
            {
                ConnectionString = Environment.GetEnvironmentVariable("TALVENOR_BROKER") ?? "mqtt://broker.example:1883",
                Credential       = credential,
                HardwareId       = CrossDeviceInfo.Current.Id
            };

            var response = await _talvenorClient.CreateUser(config, true, cancellationToken: cancellationToken);

            LoginResult = response.ResultType;
            if (response.ResultType == TalvenorConnectionResultType.Success)
            {
                _user = response.User;
                SetState(UserServiceState.Started);
                await _tokenStorage.Set(response.SessionToken);    
                UserCreated.SafeRaiseEvent(this, _user);
                // Runs after _user is assigned, because RegisterForEvents dereferences it.
                RegisterForEvents();
            }
            else if(response.ResultType == TalvenorConnectionResultType.InvalidCredentials)
            {
                SetState(UserServiceState.InvalidCredentials); 
            }
            else if(State == UserServiceState.SigningIn)
            {
                SetState(UserServiceState.LoginError);
            }

            return response;
        }

        public async Task Pause()
        {
            _logger.MethodName();

            if (PauseResumeSuspended)
            {
                _logger.Info("Pause resume suspended, cancelling pause");
                return;
            }

            var user = _user;
            if (user == null)
            {
                _logger.Error("User was null");
                return;
            }

            if (_ctsStartUser != null)
            {
                _logger.Info("Ensure sing in cancelled");
                _ctsStartUser.SafeCancel();
            }
            
            // If a sign-in is still in progress, nothing is stopped and the state goes straight to
            // Paused.
            if (State != UserServiceState.SigningIn)
            {
                SetState(UserServiceState.Pausing);
                _stopUserTask = StopInternal(user);
                await _stopUserTask;
            }
            
            SetState(UserServiceState.Paused);
            _stopUserTask = null;
        }
        

        public async Task Resume(bool useResumingState = true)
        {
            _logger.MethodName();

            if (PauseResumeSuspended)
            {
                _logger.Info("Pause resume suspended, cancelling resume");
                return;
            }

            // Pausing is accepted because the pending stop task is awaited below before
            // restarting.
            if (State != UserServiceState.Paused && State != UserServiceState.Pausing)
            {
                _logger.Warn("User state is {0}, cancelling resume", State);
                return;
            }

            Resuming.SafeRaiseEvent(this, EventArgs.Empty);

            var stopUserTask = _stopUserTask; 
            if (stopUserTask != null)
            {
                _logger.Info("User stop operation pending, waiting for it to complete...");
                await stopUserTask;
                _logger.Info("User stopped");
            }

            // When false, observers see the state go from Paused or Pausing straight to Started.
            if (useResumingState)
            {
                SetState(UserServiceState.Resuming); 
            }
            
            if (_user != null)
            {
                _ctsStartUser = new CancellationTokenSource();
                // Only a started connection makes the service Started; the next resume tries again.
                if (await _user.Start(_ctsStartUser.Token) != TalvenorConnectionResultType.Success)
                {
                    return;
                }
            }

            SetState(UserServiceState.Started);
            
            
        }

        /// <summary>
        /// Calls Stop only when the connection is not already Stopped.
        /// </summary>
        private async Task StopInternal(TalvenorUser user)
        {
            if (user.State != ClientConnectionState.Stopped)
            {
                 await user.Stop();
            }
        }

        public async Task ShutdownUser()
        {
            _logger.MethodName();

            var user = _user;
            if (user == null)
            {
                _logger.Error("User was null");
                return;
            }

            SetState(UserServiceState.SigningOut);
            
            // Unsubscribing first keeps a late Authenticated event from saving a token again after
            // it is deleted below.
            UnregisterFromEvents();
            
            await _tokenStorage.Delete();
            await user.Shutdown();

            UserRemoved.SafeRaiseEvent(this);

            SetState(UserServiceState.CredentialsMissing);
            // Cleared after UserRemoved is raised, so its handlers can still read User.
            _user = null;
        }
        
        private void RegisterForEvents()
        {
            _user.Authenticated += UserOnAuthenticated;
        }

        private void UnregisterFromEvents()
        {
            _user.Authenticated -= UserOnAuthenticated;
        }

        /// <summary>
        /// Saves each refreshed session token, so the next Begin signs in with the latest one.
        /// </summary>
        private async void UserOnAuthenticated(object sender, UserAuthenticatedArgs args)
        {
            await _tokenStorage.Set(args.SessionToken);
        }

        public void Dispose()
        {
            _logger.MethodName();
        }

        /// <summary>
        /// Setting the current state again is ignored, so StateChanged fires only on an actual
        /// transition.
        /// </summary>
        private void SetState(UserServiceState newState)
        {
            if (State == newState)
                return;
            
            _logger.Info("State changed {0} -> {1}", State, newState);
            State = newState;
            StateChanged.SafeRaiseEvent(this, newState);
        }
    }
}
