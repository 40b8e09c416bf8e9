/*
 * Runs Google sign-in through GoogleApiClient and resolves a task with the account's name, email
 * and ID token. The parameterless constructor stores the object in the static Instance, so the
 * sign-in result can be routed back to OnAuthCompleted. Login builds sign-in options requesting an
 * ID token and email, builds a new static client on the main activity's application context,
 * starts the sign-in activity and connects the client. Connection suspension or failure can also
 * resolve the task, and TrySetResult keeps only the first outcome.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;
using BridaVo.Services.Login;
using Java.Lang;
using Object = Java.Lang.Object;

namespace BridaVo.Droid.Services.Login
{
    public class GoogleManager : Object, IGoogleManager, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        /// <summary>
        /// Static and replaced on every Login, so Logout acts on the most recent client.
        /// </summary>
        static GoogleApiClient _googleApiClient;
        TaskCompletionSource<OAuthResult> _loginCompletionSource;
        static string ServerClientId = "YOUR_SERVER_CLIENT_ID";
        public static GoogleManager Instance { get; private set; }

        public GoogleManager()
        {
            Instance = this;
        }

        /// <summary>
        /// Used when the runtime wraps an existing Java object; it does not set Instance.
        /// </summary>
        public GoogleManager(System.IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public Task<OAuthResult> Login()
        {
            _loginCompletionSource = new TaskCompletionSource<OAuthResult>();
            GoogleSignInOptions gso = new GoogleSignInOptions
                    .Builder(GoogleSignInOptions.DefaultSignIn)
                    .RequestIdToken(ServerClientId)
                    .RequestEmail()
                    .Build();
            
            MainActivity mainActivity = GetMainActivity();
            _googleApiClient = new GoogleApiClient
                    .Builder(mainActivity.ApplicationContext)
                    .AddConnectionCallbacks(this)
                    .AddOnConnectionFailedListener(this)
                    .AddApi(Auth.GOOGLE_SIGN_IN_API, gso)
                    .AddScope(new Android.Gms.Common.Apis.Scope("profile"))
                    .Build();
            
            Intent signInIntent = Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            // Request code 1 is what the activity's result handler receives for this sign-in.
            mainActivity.StartActivityForResult(signInIntent, 1);
            _googleApiClient.Connect();

            return _loginCompletionSource.Task;
        }

        public void Logout()
        {
            _googleApiClient.Disconnect();
        }

        public bool IsSupported => true;
        
        /// <summary>
        /// Resolves the pending task from the sign-in activity's result, passing the status message
        /// on failure.
        /// </summary>
        public void OnAuthCompleted(GoogleSignInResult result)
        {
            if (!result.IsSuccess)
            {
                _loginCompletionSource.TrySetResult(new OAuthResult(null, result.Status.StatusMessage));
                return;
            }
            GoogleSignInAccount googleUser = result.SignInAccount;
            var user = new OAuthUser
            {
                Name = googleUser.DisplayName,
                Email = googleUser.Email,
                IdToken = googleUser.IdToken
            };
            
            _loginCompletionSource.TrySetResult(new OAuthResult(user, null));

        }

        #region IConnectionCallbacks


        public void OnConnected(Bundle connectionHint)
        {
            // Clearing the default account and reconnecting keeps a later sign-in from reusing the
            // previously chosen account.
            if (_googleApiClient.IsConnected)
            {
                _googleApiClient.ClearDefaultAccountAndReconnect();
            }

        }

        public void OnConnectionSuspended(int cause)
        {
            _loginCompletionSource.TrySetResult(new OAuthResult(null, "Cancelled"));
        }

        public void OnConnectionFailed(Android.Gms.Common.ConnectionResult result)
        {
            // A failure with error code 2 returns early, leaving the task pending.
            if (result.ErrorCode == 2)
                return;
            
            _loginCompletionSource.TrySetResult(new OAuthResult(null, result.ErrorMessage));

        }

        #endregion

        MainActivity GetMainActivity()
        {
            // Casts the Forms context, which throws if that context is not the MainActivity.
            return (MainActivity) Xamarin.Forms.Forms.Context;
        }
    }
}
