using System;
using Android.App;
using Android.OS;
using Android.Runtime;
using CommonLib.Logging;
using BridaVo.Droid.Services;
using BridaVo.Services;

namespace BridaVo.Droid
{
    // You can specify additional application information in this attribute
    [Application(Theme = "@android:style/Theme.Holo.Light")]
    public class BridaVoApplication : Application
    {
        private readonly ILogger _logger = Logger.Get<BridaVoApplication>();


        /// <summary>
        /// Runs before OnCreate, so log capture starts ahead of every other startup step, including
        /// the first logger call.
        /// </summary>
        public BridaVoApplication(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
        {
            LogGrabberService.Instance.Start();
            _logger.MethodName();
            DiagnosticsService.ReportEventInternal("Application .ctor");
        }


        /// <summary>
        /// Settable static with no owner in this class; it stays null until something assigns it.
        /// </summary>
        public static Activity CurrentActivity { get; set; }


        public UserService TalvenorUserService { get; private set; }


        /// <summary>
        /// Runs before any activity is created, so TalvenorUserService exists by the time MainActivity
        /// reads it.
        /// </summary>
        public override void OnCreate()
        {
            DiagnosticsService.ReportEventInternal("Application OnCreate");

            _logger.MethodName();

            base.OnCreate();

            // Set after the constructor has already logged, so those earliest lines are not
            // filtered by this level.
            Logger.LogLevel = LogLevel.Information;

            this.TalvenorUserService = new UserService();
            // Begin starts here, and MainActivity later reads State and may call Resume on this
            // instance.
            this.TalvenorUserService.Begin();
        }
    }
}
