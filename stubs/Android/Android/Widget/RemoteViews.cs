// Stands in for android.widget.RemoteViews: a layout id plus the text and click actions set on its views, which the home screen (the host) applies.
using System.Collections.Generic;
using Android.App;

namespace Android.Widget
{
    public class RemoteViews : Java.Lang.Object
    {
        private readonly Dictionary<int, string> _texts = new Dictionary<int, string>();
        private readonly Dictionary<int, PendingIntent> _clickIntents = new Dictionary<int, PendingIntent>();

        public RemoteViews(string packageName, int layoutId)
        {
            PackageName = packageName;
            LayoutId = layoutId;
        }

        public string PackageName { get; }

        public int LayoutId { get; }

        public IReadOnlyDictionary<int, string> Texts => _texts;

        /// <summary>
        /// Pending intent sent when the view with this id is tapped (PendingIntent.Send).
        /// </summary>
        public IReadOnlyDictionary<int, PendingIntent> ClickIntents => _clickIntents;

        public void SetTextViewText(int viewId, string text)
        {
            _texts[viewId] = text;
        }

        public void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent)
        {
            _clickIntents[viewId] = pendingIntent;
        }

        /// <summary>
        /// Applies this update's actions over other views.
        /// </summary>
        internal void ReapplyOnto(RemoteViews shown)
        {
            foreach (var text in _texts)
                shown._texts[text.Key] = text.Value;
            foreach (var click in _clickIntents)
                shown._clickIntents[click.Key] = click.Value;
        }

        internal RemoteViews Copy()
        {
            var copy = new RemoteViews(PackageName, LayoutId);
            ReapplyOnto(copy);
            return copy;
        }
    }
}
