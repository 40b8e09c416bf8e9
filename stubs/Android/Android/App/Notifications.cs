// Stands in for android.app NotificationManager, NotificationChannel and Notification: posted notifications are kept (GetActiveNotifications) and announced (Changed) so the host can show them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Android.Media;
using Android.Service.Notification;

namespace Android.App
{
    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; internal set; }
        public NotificationImportance Importance { get; }
        public int LightColor { get; set; }
        public Android.Net.Uri Sound { get; private set; }
        public AudioAttributes AudioAttributes { get; private set; }

        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
        {
            Sound = sound;
            AudioAttributes = audioAttributes;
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

        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public int Color { get; internal set; }
        public bool Colorized { get; internal set; }
        public int SmallIcon { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public int Visibility { get; internal set; }
        public long When { get; internal set; }
    }

    public sealed class NotificationManager : Java.Lang.Object
    {
        private readonly object _sync = new object();
        private readonly Dictionary<string, NotificationChannel> _channels = new Dictionary<string, NotificationChannel>();
        private readonly List<StatusBarNotification> _active = new List<StatusBarNotification>();

        internal NotificationManager()
        {
        }

        /// <summary>
        /// Raised after a notification is posted, replaced or cancelled.
        /// </summary>
        public static event EventHandler Changed;

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (_sync)
                return _channels.TryGetValue(channelId, out var channel) ? channel : null;
        }

        /// <summary>
        /// For an id that exists already only the name is updated; sound and importance stay as
        /// first created.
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
                _active.Add(new StatusBarNotification(id, Android.Runtime.HostSettings.PackageName, notification, DateTimeOffset.Now.ToUnixTimeMilliseconds()));
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void CancelAll()
        {
            lock (_sync)
                _active.Clear();
            Changed?.Invoke(this, EventArgs.Empty);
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
        internal StatusBarNotification(int id, string packageName, Android.App.Notification notification, long postTime)
        {
            Id = id;
            PackageName = packageName;
            Notification = notification;
            PostTime = postTime;
        }

        public int Id { get; }
        public string PackageName { get; }
        public Android.App.Notification Notification { get; }
        public long PostTime { get; }
    }
}
