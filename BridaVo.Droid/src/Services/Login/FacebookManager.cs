/*
 * Signs in with Facebook and resolves a task with the user's name, email and access token. The
 * constructor creates a callback manager and registers this object for login results. The SDK
 * reports to this object only through that manager, which the hosting activity has to feed with
 * its activity results. Login needs the static Activity set first. Cancel or error resolves the
 * task with a message, while success stores the token and sends a Graph "me" request whose
 * OnCompleted builds the user. TrySetResult lets only the first outcome for a task count.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using BridaVo.Droid.Helpers;
using BridaVo.Services.Login;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Forms;
using LoginManager = Xamarin.Facebook.Login.LoginManager;

namespace BridaVo.Droid.Services.Login
{
    public class FacebookManager : Java.Lang.Object, IFacebookManager, IFacebookCallback, GraphRequest.IGraphJSONObjectCallback
    {
        public ICallbackManager CallbackManager;
        /// <summary>
        /// Static, so one activity is shared by all instances, and Login launches the login screen
        /// from it.
        /// </summary>
        public static Activity Activity;
        public bool IsSupported => true;
        /// <summary>
        /// Replaced on each Login, so later callbacks resolve the newest attempt's task.
        /// </summary>
        TaskCompletionSource<OAuthResult> _tcs;
        /// <summary>
        /// Holds the token between OnSuccess and OnCompleted, because the Graph callback receives
        /// only the profile.
        /// </summary>
        string _lastToken;

        public FacebookManager()
        {
            CallbackManager = CallbackManagerFactory.Create();
            LoginManager.Instance.RegisterCallback(CallbackManager, this);
        }

        public Task<OAuthResult> Login()
        {
            _tcs = new TaskCompletionSource<OAuthResult>();
            // Clears any current session so each call goes through a fresh login.
            LoginManager.Instance.LogOut();
            // Uses the installed Facebook app when available and falls back to a web dialog
            // otherwise.
            LoginManager.Instance.SetLoginBehavior(LoginBehavior.NativeWithFallback);
            LoginManager.Instance.LogInWithReadPermissions(Activity, new List<string> { "public_profile", "email" });
            return _tcs.Task;
        }
        
        public void Logout()
        {
            LoginManager.Instance.LogOut();
        }

        #region IFacebookCallback
        public void OnCancel()
        {
            _tcs.TrySetResult(new OAuthResult(null, "Login Cancelled"));
        }

        public void OnError(FacebookException error)
        {
            _tcs.TrySetResult(new OAuthResult(null, error.LocalizedMessage));
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            // Results that are not a LoginResult leave the task unresolved.
            if (result is LoginResult loginResult)
            {
                _lastToken = loginResult.AccessToken.Token;
                var request = GraphRequest.NewMeRequest(loginResult.AccessToken, this);
                Bundle parameters = new Bundle();
                // Limits the profile to these fields, with the picture requested at 500 by 500.
                parameters.PutString("fields", "id, first_name, email, last_name, picture.width(500).height(500)");
                request.Parameters = parameters;
                // Runs the request in the background, and the SDK then calls OnCompleted on this
                // object.
                request.ExecuteAsync();
            }
        }
        #endregion

        public void OnCompleted(Org.Json.JSONObject profile, GraphResponse response)
        {
            // A failed profile request gives no JSON object; the login then fails instead of
            // waiting.
            if (profile == null)
            {
                _tcs.TrySetResult(new OAuthResult(null, "Failed to read the Facebook profile"));
                return;
            }

            // Fields absent from the profile stay empty strings.
            string FacebookID = string.Empty;
            string FirstName = string.Empty;
            string Email = string.Empty;
            string LastName = string.Empty;
            string ImageURL = string.Empty;

            if (profile.Has("id"))
                FacebookID = profile.GetString("id");

            if (profile.Has("first_name"))
                FirstName = profile.GetString("first_name");

            if (profile.Has("email"))
                Email = profile.GetString("email");

            if (profile.Has("last_name"))
                LastName = profile.GetString("last_name");

            if (profile.Has("picture"))
            {
                Org.Json.JSONObject profilePicture = profile.GetJSONObject("picture");
                if (profilePicture.Has("data"))
                {
                    Org.Json.JSONObject picture = profilePicture.GetJSONObject("data");
                    if (picture.Has("url"))
                    {
                        var value = picture.GetString("url");
                    }
                }
            }

            // IdToken carries the Facebook access token saved in OnSuccess; with only a first name
            // present, Name is that name followed by a space.
            var user = new OAuthUser
            {
                Email = Email,
                IdToken = _lastToken,
                Name = FirstName + " " + LastName
            };

            _tcs.TrySetResult(new OAuthResult(user, null));
        }
    }
}
