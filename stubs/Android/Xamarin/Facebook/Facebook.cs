// Stands in for the Facebook Android SDK bindings (Xamarin.Facebook, .Login, .Login.Widget). The login screen is FacebookActivity, whose signed-in account comes from the host setting BRIDAVO_FACEBOOK_ACCOUNT: "email[;first last[;access token]]" (unset: the user cancels).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Xamarin.Facebook
{
    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create()
        {
            return new CallbackManagerImpl();
        }
    }

    /// <summary>
    /// Routes activity results to the SDK part that started the activity, by request code;
    /// results for other codes are left alone (false).
    /// </summary>
    internal sealed class CallbackManagerImpl : ICallbackManager
    {
        private readonly Dictionary<int, Func<int, Intent, bool>> _callbacks = new Dictionary<int, Func<int, Intent, bool>>();

        internal void Register(int requestCode, Func<int, Intent, bool> callback)
        {
            _callbacks[requestCode] = callback;
        }

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            return _callbacks.TryGetValue(requestCode, out var callback) && callback(resultCode, data);
        }
    }

    public class FacebookException : Java.Lang.Throwable
    {
        public FacebookException(string message) : base(message)
        {
        }
    }

    public sealed class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId, string email, string firstName, string lastName, ICollection<string> permissions)
        {
            Token = token;
            UserId = userId;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            Permissions = permissions;
        }

        public string Token { get; }
        public string UserId { get; }
        public ICollection<string> Permissions { get; }
        internal string Email { get; }
        internal string FirstName { get; }
        internal string LastName { get; }
    }

    public class GraphResponse : Java.Lang.Object
    {
        internal GraphResponse()
        {
        }
    }

    /// <summary>
    /// Graph API requests, answered from the signed-in account the access token belongs to.
    /// </summary>
    public class GraphRequest : Java.Lang.Object
    {
        private readonly AccessToken _accessToken;
        private readonly IGraphJSONObjectCallback _callback;

        private GraphRequest(AccessToken accessToken, IGraphJSONObjectCallback callback)
        {
            _accessToken = accessToken;
            _callback = callback;
        }

        public interface IGraphJSONObjectCallback
        {
            void OnCompleted(Org.Json.JSONObject p0, GraphResponse p1);
        }

        public Bundle Parameters { get; set; } = new Bundle();

        public static GraphRequest NewMeRequest(AccessToken accessToken, IGraphJSONObjectCallback callback)
        {
            return new GraphRequest(accessToken, callback);
        }

        /// <summary>
        /// Answers on the main thread with the requested fields of the user ("fields", default
        /// "id,name"); email only when the email permission was granted. Fields the stand-in
        /// account doesn't have (picture) are left out.
        /// </summary>
        public void ExecuteAsync()
        {
            var fields = (Parameters?.GetString("fields") ?? "id,name")
                .Split(',')
                .Select(f => f.Trim().Split('.', '{')[0])
                .Where(f => f.Length > 0);

            var me = new JsonObject();
            foreach (var field in fields)
            {
                switch (field)
                {
                    case "id": me["id"] = _accessToken.UserId; break;
                    case "first_name": me["first_name"] = _accessToken.FirstName; break;
                    case "last_name": me["last_name"] = _accessToken.LastName; break;
                    case "name": me["name"] = (_accessToken.FirstName + " " + _accessToken.LastName).Trim(); break;
                    case "email":
                        if (_accessToken.Permissions.Contains("email"))
                            me["email"] = _accessToken.Email;
                        break;
                }
            }

            var json = me.ToJsonString();
            new Handler(Looper.MainLooper).Post(() => _callback.OnCompleted(new Org.Json.JSONObject(json), new GraphResponse()));
        }
    }

    /// <summary>
    /// The Facebook login screen. It logs in the account the host setting names with the
    /// permissions asked for and finishes at once with the result (Canceled when unset).
    /// </summary>
    public class FacebookActivity : Activity
    {
        internal const string ExtraPermissions = "permissions";
        internal const string ExtraToken = "accessToken";
        internal const string ExtraEmail = "email";
        internal const string ExtraName = "name";

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            var account = HostSettings.GetAccount("BRIDAVO_FACEBOOK_ACCOUNT");
            if (account == null)
            {
                SetResult(Result.Canceled);
                Finish();
                return;
            }

            var data = new Intent();
            data.PutExtra(ExtraEmail, account.Value.Email);
            data.PutExtra(ExtraName, account.Value.Name);
            data.PutExtra(ExtraToken, account.Value.Token);
            data.PutExtra(ExtraPermissions, Intent?.GetStringExtra(ExtraPermissions) ?? "public_profile");
            SetResult(Result.Ok, data);
            Finish();
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public enum LoginBehavior
    {
        NativeWithFallback,
    }

    public sealed class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken)
        {
            AccessToken = accessToken;
        }

        public AccessToken AccessToken { get; }
    }

    public sealed class LoginManager : Java.Lang.Object
    {
        /// <summary>
        /// The request code the login screen is started with (the SDK's login offset, 0xface).
        /// </summary>
        internal const int LoginRequestCode = 0xface;

        private LoginManager()
        {
        }

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback)
        {
            ((CallbackManagerImpl)callbackManager).Register(LoginRequestCode, (resultCode, data) => OnActivityResult(resultCode, data, callback));
        }

        public void SetLoginBehavior(LoginBehavior loginBehavior)
        {
        }

        public void LogOut()
        {
        }

        /// <summary>
        /// Starts the login screen for a result; the answer reaches the registered callback when
        /// the activity's result is passed to the callback manager.
        /// </summary>
        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            var intent = new Intent(activity, typeof(FacebookActivity));
            intent.PutExtra(FacebookActivity.ExtraPermissions, string.Join(",", permissions));
            activity.StartActivityForResult(intent, LoginRequestCode);
        }

        private bool OnActivityResult(int resultCode, Intent data, IFacebookCallback callback)
        {
            if (resultCode == (int)Result.Canceled)
            {
                callback.OnCancel();
                return true;
            }

            var token = data?.GetStringExtra(FacebookActivity.ExtraToken);
            if (resultCode != (int)Result.Ok || token == null)
            {
                callback.OnError(new FacebookException("Unexpected call to LoginManager.onActivityResult"));
                return true;
            }

            var email = data.GetStringExtra(FacebookActivity.ExtraEmail);
            var name = (data.GetStringExtra(FacebookActivity.ExtraName) ?? string.Empty).Split(new[] { ' ' }, 2);
            var permissions = data.GetStringExtra(FacebookActivity.ExtraPermissions).Split(',').Select(p => p.Trim()).ToList();
            var accessToken = new AccessToken(token, email, email, name[0], name.Length > 1 ? name[1] : string.Empty, permissions);
            callback.OnSuccess(new LoginResult(accessToken));
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login.Widget
{
    public class LoginButton : Button
    {
        public LoginButton(Android.Content.Context context) : base(context)
        {
            Text = "Log in with Facebook";
        }
    }
}
