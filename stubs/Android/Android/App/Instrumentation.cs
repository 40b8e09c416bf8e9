// Stands in for android.app.Instrumentation: the seam between the app and the system. Activity starts the app asks for are recorded here for the host, and the host calls the app's lifecycle and result callbacks through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Host-facing. Call everything here on the main thread (Looper.MainLooper.Run).
    /// </summary>
    public static class Instrumentation
    {
        private static readonly ConcurrentQueue<ActivityStartRequest> PendingStarts = new ConcurrentQueue<ActivityStartRequest>();

        /// <summary>
        /// Activities created and not yet destroyed (main thread only).
        /// </summary>
        private static readonly List<Activity> Running = new List<Activity>();

        /// <summary>
        /// An activity start the app asked for: who asked, the intent, and the request code
        /// (-1 when no result is wanted).
        /// </summary>
        public sealed class ActivityStartRequest
        {
            internal ActivityStartRequest(Context source, Intent intent, int requestCode)
            {
                Source = source;
                Intent = intent;
                RequestCode = requestCode;
            }

            public Context Source { get; }
            public Intent Intent { get; }
            public int RequestCode { get; }

            /// <summary>
            /// True when the intent names an activity class of this process that
            /// <see cref="StartActivitySync"/> can run (such as the sign-in stand-ins' screens).
            /// </summary>
            public bool CanStartInProcess => typeof(Activity).IsAssignableFrom(Intent.Component?.ComponentType);
        }

        /// <summary>
        /// Raised for every StartActivity/StartActivityForResult; the request is also queued for
        /// <see cref="TryTakeActivityStart"/>.
        /// </summary>
        public static event EventHandler<ActivityStartRequest> ActivityStartRequested;

        /// <summary>
        /// Raised when an activity calls Finish (for the main activity: the app asks to close).
        /// </summary>
        public static event EventHandler<Activity> ActivityFinished;

        public static bool TryTakeActivityStart(out ActivityStartRequest request)
        {
            return PendingStarts.TryDequeue(out request);
        }

        internal static void ExecStartActivity(Context source, Intent intent, int requestCode)
        {
            var request = new ActivityStartRequest(source, intent, requestCode);
            PendingStarts.Enqueue(request);
            ActivityStartRequested?.Invoke(null, request);
        }

        /// <summary>
        /// Starts the activity class the request's intent names: creates it and runs OnCreate,
        /// OnStart and OnResume. When it finishes (at once or later) its result goes back to the
        /// activity that asked, through OnActivityResult. An activity of that class already running
        /// (created through CallActivityOnCreate and not destroyed) is returned as it is. Null when
        /// the intent names no activity class of this process.
        /// </summary>
        public static Activity StartActivitySync(ActivityStartRequest request)
        {
            if (!request.CanStartInProcess)
                return null;

            // One instance per activity class (single task): a running one is brought back as it is.
            var running = Running.Find(a => a.GetType() == request.Intent.Component.ComponentType);
            if (running != null)
                return running;

            var activity = (Activity)Activator.CreateInstance(request.Intent.Component.ComponentType);
            activity.Intent = request.Intent;
            activity.StartedFor = request;
            activity.Starting = true;
            try
            {
                CallActivityOnCreate(activity, null);
            }
            finally
            {
                activity.Starting = false;
            }

            if (activity.IsFinishing)
            {
                OnActivityFinished(activity);
            }
            else
            {
                activity.OnStart();
                activity.OnResume();
            }
            return activity;
        }

        internal static void OnActivityFinished(Activity activity)
        {
            var request = activity.StartedFor;
            if (request != null)
            {
                CallActivityOnDestroy(activity);
                if (request.RequestCode >= 0 && request.Source is Activity caller)
                    caller.OnActivityResult(request.RequestCode, activity.ResultCode, activity.ResultData);
            }
            ActivityFinished?.Invoke(null, activity);
        }

        public static void CallApplicationOnCreate(Application app)
        {
            app.OnCreate();
        }

        public static void CallActivityOnCreate(Activity activity, Bundle icicle)
        {
            if (!Running.Contains(activity))
                Running.Add(activity);
            activity.OnCreate(icicle);
        }

        public static void CallActivityOnStart(Activity activity)
        {
            activity.OnStart();
        }

        public static void CallActivityOnRestart(Activity activity)
        {
            activity.OnRestart();
        }

        public static void CallActivityOnResume(Activity activity)
        {
            activity.OnResume();
        }

        public static void CallActivityOnPause(Activity activity)
        {
            activity.OnPause();
        }

        public static void CallActivityOnStop(Activity activity)
        {
            activity.OnStop();
        }

        public static void CallActivityOnDestroy(Activity activity)
        {
            Running.Remove(activity);
            activity.OnDestroy();
        }

        /// <summary>
        /// Delivers a result to an activity (for a start the host answered itself).
        /// </summary>
        public static void DeliverActivityResult(Activity activity, int requestCode, Result resultCode, Intent data)
        {
            activity.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
