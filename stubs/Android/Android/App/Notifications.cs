// Stands in for android.app NotificationManager, NotificationChannel and Notification: posted notifications are kept (GetActiveNotifications) so the host can show them.
using System.Collections.Generic;
using Android.Media;
using Android.Service.Notification;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance argument is dropped in this stub, unlike Android, where the channel keeps
        /// it and reports it through its importance getter.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; internal set; }
        public int LightColor { get; set; }

        /// <summary>
        /// This stub keeps neither the sound nor its audio attributes, whereas Android stores both
        /// on the channel.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
        {
        }
    }

    /// <summary>
    /// Built with NotificationCompat.Builder.
    /// </summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification()
        {
        }

        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly List<StatusBarNotification> _active = new List<StatusBarNotification>();

        internal NotificationManager()
        {
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_sync)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>
        /// For an id that exists already only the name is updated.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_sync)
            {
                if (_channels.TryGetValue(channel.Id, out var existing))
                    existing.Name = channel.Name;
                else
                    _channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Posts the notification; one already showing under the same id is replaced.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            lock (_sync)
            {
                _active.RemoveAll(n => n.Id == id);
                _active.Add(new StatusBarNotification(id, notification));
            }
        }

        public void CancelAll()
        {
            lock (_sync)
                _active.Clear();
        }

        public StatusBarNotification[] GetActiveNotifications()
        {
            lock (_sync)
                return _active.ToArray();
        }
    }
}

namespace Android.Service.Notification
{
    /// <summary>
    /// Stands in for android.service.notification.StatusBarNotification: one notification showing.
    /// </summary>
    public sealed class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}
