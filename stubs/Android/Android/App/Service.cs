// Stands in for android.app.Service and its start-command enums.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public abstract class Service : Context
    {
        public override Context ApplicationContext => Application.Instance;

        public virtual void OnCreate()
        {
        }

        public abstract IBinder OnBind(Intent intent);

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>
    /// Only Sticky is defined here; Android also has NotSticky and RedeliverIntent.
    /// </summary>
    public enum StartCommandResult
    {
        Sticky = 1,
    }

    [Flags]
    public enum StartCommandFlags
    {
    }
}
