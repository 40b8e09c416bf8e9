// Stands in for the Android Support Library v4 parts BridaVo.Droid uses: NotificationCompat (builder), ContextCompat.GetDrawable and ViewCompat.SetElevation.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public const int VisibilityPublic = 1;

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// Only title, text and content intent reach the notification; visibility, colour and
            /// icons are dropped, unlike Android's builder.
            /// </summary>
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
            }

            public Builder SetVisibility(int visibility)
            {
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetColor(int argb)
            {
                return this;
            }

            public Builder SetColorized(bool colorize)
            {
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return _notification;
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id)
        {
            return context.Resources.GetDrawable(id);
        }
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
        /// <summary>
        /// Does nothing; Android sets the elevation from API 21.
        /// </summary>
        public static void SetElevation(Android.Views.View view, float elevation)
        {
        }
    }
}
