// Stands in for Google sign-in (Android.Gms.Auth.Api, Android.Gms.Auth.Api.SignIn). The account picker is SignInHubActivity, whose signed-in account comes from the host setting BRIDAVO_GOOGLE_ACCOUNT: "email[;display name[;id token]]" (unset: the user cancels).
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Runtime;

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api();

        public static readonly IGoogleSignInApi GoogleSignInApi = new GoogleSignInApiImpl();

        private sealed class GoogleSignInApiImpl : IGoogleSignInApi
        {
            public Intent GetSignInIntent(GoogleApiClient client)
            {
                var options = client.SignInOptions as GoogleSignInOptions ?? GoogleSignInOptions.DefaultSignIn;
                var intent = new Intent(client.Context, typeof(SignInHubActivity));
                if (options.ServerClientId != null)
                    intent.PutExtra(SignInHubActivity.ExtraServerClientId, options.ServerClientId);
                if (options.WantsEmail)
                    intent.PutExtra(SignInHubActivity.ExtraRequestEmail, "true");
                return intent;
            }

            public GoogleSignInResult GetSignInResultFromIntent(Intent data)
            {
                // The account id extra carries the email, and the account built below has no
                // separate id, unlike Google sign-in, whose account has the user's own Google id.
                var accountId = data?.GetStringExtra(SignInHubActivity.ExtraAccountId);
                if (accountId == null)
                    return new GoogleSignInResult(null, new Status(12501, "Sign-in cancelled"));

                var account = new GoogleSignInAccount(
                    data.GetStringExtra(SignInHubActivity.ExtraDisplayName),
                    data.GetStringExtra(SignInHubActivity.ExtraEmail),
                    data.GetStringExtra(SignInHubActivity.ExtraIdToken));
                return new GoogleSignInResult(account, new Status(0, "SUCCESS"));
            }
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    public sealed class GoogleSignInOptions : Java.Lang.Object
    {
        public static readonly GoogleSignInOptions DefaultSignIn = new GoogleSignInOptions(null, false);

        private GoogleSignInOptions(string serverClientId, bool wantsEmail)
        {
            ServerClientId = serverClientId;
            WantsEmail = wantsEmail;
        }

        internal string ServerClientId { get; }

        internal bool WantsEmail { get; }

        /// <summary>
        /// Only a copy constructor is offered here; Google's builder also has a parameterless one
        /// and RequestProfile, RequestScopes and RequestServerAuthCode.
        /// </summary>
        public class Builder : Java.Lang.Object
        {
            private string _serverClientId;
            private bool _wantsEmail;

            public Builder(GoogleSignInOptions options)
            {
                _serverClientId = options.ServerClientId;
                _wantsEmail = options.WantsEmail;
            }

            public Builder RequestIdToken(string serverClientId)
            {
                _serverClientId = serverClientId;
                return this;
            }

            public Builder RequestEmail()
            {
                _wantsEmail = true;
                return this;
            }

            public GoogleSignInOptions Build()
            {
                return new GoogleSignInOptions(_serverClientId, _wantsEmail);
            }
        }
    }

    public sealed class GoogleSignInResult : Java.Lang.Object
    {
        internal GoogleSignInResult(GoogleSignInAccount account, Status status)
        {
            SignInAccount = account;
            Status = status;
        }

        public bool IsSuccess => Status.IsSuccess;

        public Status Status { get; }

        public GoogleSignInAccount SignInAccount { get; }
    }

    public sealed class GoogleSignInAccount : Java.Lang.Object
    {
        internal GoogleSignInAccount(string displayName, string email, string idToken)
        {
            DisplayName = displayName;
            Email = email;
            IdToken = idToken;
        }

        public string DisplayName { get; }
        public string Email { get; }
        public string IdToken { get; }
    }

    /// <summary>
    /// The account picker. It signs in the account the host setting names and finishes at once
    /// with the result (Canceled when the setting is unset). The email is returned when asked
    /// for, the id token when a server client id asked for one.
    /// </summary>
    public class SignInHubActivity : Activity
    {
        internal const string ExtraServerClientId = "serverClientId";
        internal const string ExtraRequestEmail = "requestEmail";
        internal const string ExtraAccountId = "accountId";
        internal const string ExtraDisplayName = "displayName";
        internal const string ExtraEmail = "email";
        internal const string ExtraIdToken = "idToken";

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var account = HostSettings.GetAccount("BRIDAVO_GOOGLE_ACCOUNT");
            if (account == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            var (email, displayName, idToken) = account.Value;

            var data = new Intent();
            data.PutExtra(ExtraAccountId, email);
            data.PutExtra(ExtraDisplayName, displayName);
            if (Intent?.GetStringExtra(ExtraRequestEmail) != null)
                data.PutExtra(ExtraEmail, email);
            // The id token is the one stored in the host setting, returned whatever server client
            // id asked for it, unlike Google sign-in, which issues a token for that client id.
            if (Intent?.GetStringExtra(ExtraServerClientId) != null)
                data.PutExtra(ExtraIdToken, idToken);
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}
