// Stands in for android.media RingtoneManager (default sound URIs) and AudioAttributes.
namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2,
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            switch (type)
            {
                case RingtoneType.Notification: return Android.Net.Uri.Parse("content://settings/system/notification_sound");
                // Any other type gives the ringtone here; Android returns null for unknown types.
                default: return Android.Net.Uri.Parse("content://settings/system/ringtone");
            }
        }
    }

    public class AudioAttributes : Java.Lang.Object
    {
    }
}
