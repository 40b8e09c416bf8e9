/*
 * Posts local notifications for shared code and clears them. AddNotification first makes sure the
 * notification channel exists on Android 8.0 and later. It then builds a notification that reopens
 * MainActivity when tapped and posts it under a fixed id. HideNotifications cancels every
 * notification the app has posted. The large icon is decoded once per instance and reused for each
 * notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using BridaVo.Services;
using Android.Support.V4.App;
using Android.OS;

namespace BridaVo.Droid.Services
{
    public class NotificationService : INotificationService
    {
        private readonly Context _context;
        private NotificationManager _notificationManager;
        private readonly Bitmap _largeIcon;
        
        private const string ChannelId = "com.talvenor.mobile.notifications.big2";
        private const string ChannelName = "Default Channel";

        public NotificationService()
        {
            _context = Android.App.Application.Context;
            _largeIcon = BitmapFactory.DecodeResource(_context.Resources, Resource.Drawable.Icon);
        }

        public void AddNotification(string title, string message)
        {
            _notificationManager = (NotificationManager)_context.GetSystemService(Context.NotificationService);
            
            // notification channels exist only from Android 8.0 on
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // check if channel exist
                var channel = _notificationManager.GetNotificationChannel(ChannelId);

                // The channel is created once and then left as is, so changing its name,
                // importance, color or sound here does not alter a channel that already exists on
                // a device.
                if (channel == null)
                {
                    channel = new NotificationChannel(ChannelId, ChannelName, NotificationImportance.Default)
                    {
                        LightColor = (int)Color.LightGreen
                    };

                    // A null sound makes the channel silent.
                    channel.SetSound(null, null);
                    _notificationManager.CreateNotificationChannel(channel);
                }
            }
            
            var intent = new Intent(_context, typeof(MainActivity));
            intent.SetAction("android.intent.action.MAIN");
            intent.AddCategory("android.intent.category.LAUNCHER");
            intent.AddFlags(ActivityFlags.NewTask);
            // With request code 0 and equal intents, repeated calls reuse one pending intent.
            var contentIntent = PendingIntent.GetActivity(_context, 0, intent, 0);

            var soundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            // On versions before 8.0 the builder ignores the channel id.
            var notification = new NotificationCompat.Builder(_context, ChannelId)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetColor((int)Color.LightBlue)
                .SetColorized(true)
                .SetSmallIcon(Resource.Drawable.Icon)
                .SetLargeIcon(_largeIcon)
                .SetContentIntent(contentIntent)
                .Build();

            // Every call uses id 0, so a new notification replaces the previous one instead of
            // stacking.
            _notificationManager.Notify(0, notification);
        }

        public void HideNotifications()
        {
            try
            {
                // Fetched here too, so notifications posted before this instance existed, such as
                // before a process restart, are cancelled as well.
                _notificationManager = (NotificationManager)_context.GetSystemService(Context.NotificationService);
                _notificationManager.CancelAll();
            }
            catch
            {
            }
        }
    }
}
