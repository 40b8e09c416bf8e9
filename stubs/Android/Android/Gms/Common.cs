// Stands in for Google Play services' common parts (Android.Gms.Common, Android.Gms.Common.Apis): the API client the sign-in code connects, ConnectionResult, Status, Scope and the Google sign-in button.
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.Gms.Common
{
    public sealed class ConnectionResult : Java.Lang.Object
    {
        public int ErrorCode { get; }

        public string ErrorMessage { get; }
    }

    /// <summary>
    /// The Google sign-in button: a frame holding one button with the caption.
    /// </summary>
    public class SignInButton : ViewGroup
    {
        public SignInButton(Context context) : base(context)
        {
            AddView(new Button(context) { Text = "Sign in" });
        }
    }
}

namespace Android.Gms.Common.Apis
{
    public class Api : Java.Lang.Object
    {
        internal Api()
        {
        }
    }

    public sealed class Scope : Java.Lang.Object
    {
        public Scope(string scopeUri)
        {
        }
    }

    public sealed class Status : Java.Lang.Object
    {
        internal Status(int statusCode, string statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public int StatusCode { get; }

        public string StatusMessage { get; }

        public bool IsSuccess => StatusCode <= 0;
    }

    /// <summary>
    /// Play services are always available on the stand-in device: Connect succeeds and reports
    /// OnConnected on the main thread.
    /// </summary>
    public class GoogleApiClient : Java.Lang.Object
    {
        private IConnectionCallbacks _connectionCallbacks;

        private GoogleApiClient(Context context)
        {
            Context = context;
        }

        public interface IConnectionCallbacks
        {
            void OnConnected(Bundle connectionHint);
            void OnConnectionSuspended(int cause);
        }

        public interface IOnConnectionFailedListener
        {
            void OnConnectionFailed(ConnectionResult result);
        }

        public bool IsConnected { get; private set; }

        internal Context Context { get; }

        internal Java.Lang.Object SignInOptions { get; private set; }

        public void Connect()
        {
            new Handler(Looper.MainLooper).Post(() =>
            {
                if (IsConnected)
                    return;
                IsConnected = true;
                _connectionCallbacks?.OnConnected(null);
            });
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        /// <summary>
        /// Forgets the account chosen before, so the next sign-in asks again; the stand-in keeps
        /// no chosen account (every sign-in asks the host settings), so the connection just stays.
        /// </summary>
        public void ClearDefaultAccountAndReconnect()
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly GoogleApiClient _client;

            public Builder(Context context)
            {
                _client = new GoogleApiClient(context);
            }

            public Builder AddConnectionCallbacks(IConnectionCallbacks listener)
            {
                _client._connectionCallbacks = listener;
                return this;
            }

            public Builder AddOnConnectionFailedListener(IOnConnectionFailedListener listener)
            {
                return this;
            }

            public Builder AddApi(Api api, Java.Lang.Object options)
            {
                _client.SignInOptions = options;
                return this;
            }

            public Builder AddScope(Scope scope)
            {
                return this;
            }

            public GoogleApiClient Build()
            {
                return _client;
            }
        }
    }
}
