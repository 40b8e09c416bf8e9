// Stands in for android.appwidget AppWidgetManager and AppWidgetProvider: the home screen's widgets, their ids and the views (RemoteViews per provider) the host shows and taps.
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
        private readonly Dictionary<ComponentName, List<int>> _ids = new Dictionary<ComponentName, List<int>>();

        private AppWidgetManager()
        {
        }

        public static AppWidgetManager GetInstance(Context context)
        {
            return Instance;
        }

        /// <summary>
        /// The home screen puts a widget of the provider up under the id.
        /// </summary>
        public bool BindAppWidgetIdIfAllowed(int appWidgetId, ComponentName provider)
        {
            lock (_shown)
            {
                if (!_ids.TryGetValue(provider, out var ids))
                    _ids[provider] = ids = new List<int>();
                if (!ids.Contains(appWidgetId))
                    ids.Add(appWidgetId);
            }
            return true;
        }

        public int[] GetAppWidgetIds(ComponentName provider)
        {
            lock (_shown)
                return _ids.TryGetValue(provider, out var ids) ? ids.ToArray() : new int[0];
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
        /// Sets the views of every widget of the provider: they replace what was shown, as the
        /// complete representation of the widget (views they don't touch lose their text and click
        /// actions).
        /// </summary>
        public void UpdateAppWidget(ComponentName provider, RemoteViews views)
        {
            lock (_shown)
                _shown[provider] = views.Copy();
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
