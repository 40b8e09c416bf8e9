// Stands in for android.app.Activity: lifecycle callbacks the system (the host, through Instrumentation) calls, activity results, window and back handling.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window();
        }

        public Application Application => Application.Instance;

        public override Context ApplicationContext => Application.Instance;

        public Window Window { get; }

        /// <summary>
        /// The intent the activity was started with (null for one the host created itself).
        /// </summary>
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        /// <summary>
        /// Set when the activity was started for a result: who asked and with which code.
        /// </summary>
        internal Instrumentation.ActivityStartRequest StartedFor { get; set; }

        /// <summary>
        /// True while Instrumentation.StartActivitySync runs OnCreate; a Finish meanwhile is
        /// reported once OnCreate has returned.
        /// </summary>
        internal bool Starting { get; set; }

        public void StartActivityForResult(Intent intent, int requestCode)
        {
            Instrumentation.ExecStartActivity(this, intent, requestCode);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// Marks the activity finishing and tells the system (Instrumentation.ActivityFinished),
        /// which hands the result back to the activity that started this one for a result.
        /// </summary>
        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            if (!Starting)
                Instrumentation.OnActivityFinished(this);
        }

        /// <summary>
        /// With nothing else to go back to, back finishes the activity.
        /// </summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        protected internal virtual void OnRestart()
        {
        }

        protected internal virtual void OnResume()
        {
        }

        protected internal virtual void OnPause()
        {
        }

        protected internal virtual void OnStop()
        {
        }

        protected internal virtual void OnDestroy()
        {
        }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }
}
