/*
 * Hosts the Xamarin.Forms app as the launcher activity. OnCreate first resumes the application's
 * user service if it is stopped or paused, then registers platform services, initializes Forms and
 * plugins, sets window flags, builds the Forms App from the user service created by the
 * application class, and loads it, timing each step with ElapsedLogger. OnDestroy disposes that
 * App. The back button is offered to the Forms App first, and permission and activity results are
 * forwarded to the permissions plugin and the Google and Facebook login managers.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.OS;
using Android.Runtime;
using Android.Views;
using CommonLib.Extensions;
using CommonLib.Logging;
using BridaVo.Helpers.Logging;
using BridaVo.Droid.Services;
using BridaVo.Droid.Services.Login;
using BridaVo.Services;
using Rg.Plugins.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using CurrentActivityPlugin = Plugin.CurrentActivity.CrossCurrentActivity;
using FormsApplication = Xamarin.Forms.Forms;
using FormsPlatform = Xamarin.Forms.Device;

namespace BridaVo.Droid
{
    /// <summary>
    /// SingleTask makes a relaunch reuse the running instance, and declaring orientation and screen
    /// size changes means rotation does not recreate the activity, so OnCreate and CreateApp do not
    /// run again on rotation.
    /// </summary>
    [Activity(Label = "Talvenor",
        Icon = "@drawable/icon",
        Theme = "@style/MyTheme",
        MainLauncher = true,
        LaunchMode = LaunchMode.SingleTask,
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize
    )]
    public class MainActivity : FormsAppCompatActivity
    {
        private readonly ILogger _logger = Logger.Get(nameof(MainActivity));


        public MainActivity()
        {
            _logger.MethodName();
            DiagnosticsService.ReportEventInternal("MainActivity .ctor");
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            _logger.Info(nameof(OnCreate));

            DiagnosticsService.ReportEventInternal("MainActivity OnCreate");

            // ResumeUserIfNeeded is async void, so OnCreate does not wait for Resume to finish and
            // startup continues while it is pending.
            this.ResumeUserIfNeeded();

            
            // Not wrapped in using. It is closed by the matching End call near the end of
            // OnCreate, so it measures the whole method.
            ElapsedLogger.Begin(OperationType.MainActivityOnCreate);

            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // Set before the services are registered and Forms is loaded, so the Facebook manager
            // has an activity when login code uses it.
            FacebookManager.Activity = this;

            using (ElapsedLogger.Begin(OperationType.AndroidBootstrapper))
            {
                // Runs before LoadApplication, so shared code that resolves services through
                // DependencyService finds the Android implementations.
                AndroidBootstrapper.Initialize();
            }
            
            base.OnCreate(savedInstanceState);

            
            // Forms flags must be set before Forms.Init, which follows.
            FormsApplication.SetFlags("FastRenderers_Experimental", "CollectionView_Experimental");

            using (ElapsedLogger.Begin(OperationType.FormsInit))
            {
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
            }

            using (ElapsedLogger.Begin(OperationType.MaterialInit))
            {
                // Material initialization comes after Forms.Init.
                Xamarin.Forms.FormsMaterial.Init(this, savedInstanceState);
            }

            CurrentActivityPlugin.Current.Init(this, savedInstanceState);

            using (ElapsedLogger.Begin(OperationType.InitLibraries))
            {
                Rg.Plugins.Popup.Popup.Init(this, savedInstanceState);
                UserDialogs.Init(this);
            }

            SetWindowFlags();

            // Relies on the manifest using BridaVoApplication; the cast throws otherwise.
            var app = (BridaVoApplication)ApplicationContext;

            App formsApp;
            using (ElapsedLogger.Begin(OperationType.Bootstrapper))
            {
                // Receives the UserService that BridaVoApplication.OnCreate created and began. The
                // application object exists before any activity, so the property is already set.
                formsApp = BridaVoBootstrapper.CreateApp(app.TalvenorUserService);
            }

            using (ElapsedLogger.Begin(OperationType.LoadApplication))
            {
                // Fired after the Forms App is built from the user service and before that App is
                // loaded into the activity.
                app.TalvenorUserService.FireUserCreated();

                LoadApplication(formsApp);
            }

            ElapsedLogger.End(OperationType.MainActivityOnCreate);

            DiagnosticsService.ReportEventInternal("MainActivity OnCreate (finished)");
        }

        /// <summary>
        /// If State is Stopped, Pausing or Paused the user is resumed; in any other
        /// state nothing happens.
        /// </summary>
        private async void ResumeUserIfNeeded()
        {
            // Makes the same BridaVoApplication cast as OnCreate. It fails if the manifest uses
            // another application class.
            var app = (BridaVoApplication)this.Application;
            
            var userState = app.TalvenorUserService.State;

            bool resumeUser = userState.IsOneOf(
                UserServiceState.Stopped,
                UserServiceState.Pausing,
                UserServiceState.Paused
            );
            
            if (resumeUser)
            {
                _logger.Info("User service state is {0}, resuming user...", userState);
                // The await yields back to OnCreate, which carries on with startup. Logging and
                // the rest of the resume happen later.
                await app.TalvenorUserService.Resume();
            }
            else
            {
                _logger.Info("User service state is {0}, no need to resume user", userState);
            }
        }

        private void SetWindowFlags()
        {
            // Setting the status bar color needs API level 21 or later, and it only takes effect
            // when DrawsSystemBarBackgrounds is set.
            if (IsLollipopOrLater)
            {
                // "Maintain system ui visibility on activity getting paused (Windows.AddFlags) to prevent it from resetting to visible.
                // https://stackoverflow.com/a/32584026
                // http://developer.android.com/reference/android/view/WindowManager.LayoutParams.html#FLAG_DRAWS_SYSTEM_BAR_BACKGROUNDS
                // http://developer.android.com/reference/android/view/View.html#SYSTEM_UI_FLAG_VISIBLE
                this.Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
                this.Window.SetStatusBarColor(Android.Graphics.Color.Transparent);
            }

            // Keeps the display on while this window is visible. This runs on every API level.
            this.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
            /* The device may allow the user to change these settings and these controls may therefore not be effective.
             * In some cases the System may choose to force hide the Status or Navigation bar controlled by these flags at certain times. 
             * In such cases these flags will be ignored by the System.*/
            this.Window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            // Translucent status and navigation would override the bar color set above, so both
            // flags are cleared after it.
            this.Window.ClearFlags(WindowManagerFlags.TranslucentNavigation);
        }

        [SuppressMessage("Style", "IDE0022:Use expression body for methods")]
        public bool IsLollipopOrLater => (int)Build.VERSION.SdkInt >= 21;

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnDestroy()
        {
            _logger.MethodName();
            // Pairs with CreateApp in OnCreate. A later OnCreate builds a fresh App.
            BridaVoBootstrapper.DisposeApp();

            base.OnDestroy();
        }

        protected override void OnPause()
        {
            _logger.MethodName();

            base.OnPause();
        }

        protected override void OnResume()
        {
            _logger.MethodName();

            base.OnResume();
        }

        protected override void OnRestart()
        {
            _logger.MethodName();
            base.OnRestart();
        }

        public override void OnBackPressed()
        {
            _logger.MethodName();

            // Give application opportunity to react itself (e.g. close opened popup)
            bool handled = ((App)Xamarin.Forms.Application.Current)?.SendBackPressed() == true;
            // If Application.Current is null, the ?. gives null and the comparison with true is
            // false, so the default back handling runs. If SendBackPressed returns true, the event
            // is consumed here.
            if (handled)
            {
                return;
            }

            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Lets the permissions plugin complete its pending request with these results before
            // the base class handles them.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only request code 1 is read as a Google sign-in result. Any other code skips this
            // block.
            if (requestCode == 1)
            {
                GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                GoogleManager.Instance.OnAuthCompleted(result);
            }

            // The Facebook callback manager sees every activity result, whatever its request code.
            // The as-cast yields null when the registered implementation is not a FacebookManager,
            // and the call is then skipped.
            var facebookManager = DependencyService.Get<BridaVo.Services.Login.IFacebookManager>() as FacebookManager;
            facebookManager?.CallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
        }
    }
}
