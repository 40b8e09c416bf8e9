// Stands in for android.app.PendingIntent: an intent the app hands to the system (notification, widget) to be sent later on its behalf.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000,
    }

    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind
        {
            Activity,
            Broadcast,
        }

        private static readonly List<PendingIntent> Issued = new List<PendingIntent>();

        private readonly Kind _kind;
        private readonly int _requestCode;

        private PendingIntent(Kind kind, int requestCode, Intent intent)
        {
            _kind = kind;
            _requestCode = requestCode;
            Intent = intent;
        }

        internal Intent Intent { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Activity, requestCode, intent, flags);
        }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return Get(Kind.Broadcast, requestCode, intent, flags);
        }

        /// <summary>
        /// Performs the operation: starts the activity (through Instrumentation) or delivers the
        /// broadcast to the receiver class the intent names, a new receiver per broadcast, on
        /// the calling thread.
        /// </summary>
        public void Send()
        {
            var intent = Intent.CloneIntent();
            var context = Application.Context;
            if (_kind == Kind.Activity)
            {
                context.StartActivity(intent);
            }
            else if (typeof(BroadcastReceiver).IsAssignableFrom(intent.Component?.ComponentType))
            {
                var receiver = (BroadcastReceiver)Activator.CreateInstance(intent.Component.ComponentType);
                receiver.OnReceive(context, intent);
            }
        }

        /// <summary>
        /// A pending intent equal in kind, request code and intent (extras aside) to one issued
        /// before is that same one: UpdateCurrent gives it the new extras.
        /// </summary>
        private static PendingIntent Get(Kind kind, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            lock (Issued)
            {
                var existing = Issued.Find(p => p._kind == kind && p._requestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null)
                {
                    if (flags.HasFlag(PendingIntentFlags.UpdateCurrent))
                        existing.Intent.CopyExtrasFrom(intent);
                    return existing;
                }

                var created = new PendingIntent(kind, requestCode, intent.CloneIntent());
                Issued.Add(created);
                return created;
            }
        }
    }
}
