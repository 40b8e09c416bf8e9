// Stands in for android.appwidget AppWidgetManager and AppWidgetProvider: the home screen's widgets, whose current views (RemoteViews per provider) the host shows and taps.
using System.Collections.Generic;
using Android.Content;
using Android.Widget;

namespace Android.Appwidget
{
    public sealed class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        private static readonly AppWidgetManager Instance = new AppWidgetManager();
        private readonly Dictionary<ComponentName, RemoteViews> _shown = new Dictionary<ComponentName, RemoteViews>();

        private AppWidgetManager()
        {
        }

        public static AppWidgetManager GetInstance(Context context)
        {
            return Instance;
        }

        /// <summary>
        /// What the provider's widgets show now (null before its first update).
        /// </summary>
        public RemoteViews GetShownViews(ComponentName provider)
        {
            lock (_shown)
                return _shown.TryGetValue(provider, out var views) ? views.Copy() : null;
        }

        /// <summary>
        /// Sets the views of every widget of the provider. An update for the layout already
        /// showing is applied over it (views it doesn't touch keep their text and click
        /// actions); another layout replaces it.
        /// </summary>
        public void UpdateAppWidget(ComponentName provider, RemoteViews views)
        {
            lock (_shown)
            {
                if (_shown.TryGetValue(provider, out var shown) && shown.LayoutId == views.LayoutId)
                    views.ReapplyOnto(shown);
                else
                    _shown[provider] = views.Copy();
            }
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        /// <summary>
        /// Turns the update broadcast into OnUpdate for the widget ids it carries.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate)
            {
                var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
                if (ids != null && ids.Length > 0)
                    OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
        }
    }
}
