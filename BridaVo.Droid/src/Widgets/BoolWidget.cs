/*
 * Home-screen widget that shows a fixed object name and an ON/OFF value backed by the
 * switch.enabled shared preference. OnUpdate and the click handler both build a full RemoteViews
 * with the name and two click intents. Tapping the layout rebroadcasts an update for the widget
 * ids. Tapping the value text sends BUTTON_CLICK, which OnReceive handles by flipping the stored
 * flag and pushing the new text.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Preferences;
using Android.Widget;
using Java.Lang;

namespace BridaVo.Droid.Widgets
{
    [BroadcastReceiver(Label = @"Talvenor Switch Widget")]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/boolwidgetprovider")]
    public class BoolWidget : AppWidgetProvider
    {
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // Updating by component name applies the same views to every instance of this widget,
            // not only to appWidgetIds.
            var thisWidget = new ComponentName(context, Class.FromType(typeof(BoolWidget)).Name);
            appWidgetManager.UpdateAppWidget(thisWidget, BuildRemoteViews(context, appWidgetIds));
        }

        private RemoteViews BuildRemoteViews(Context context, int[] appWidgetIds)
        {
            var remoteViews = new RemoteViews(context.PackageName, Resource.Layout.BoolWidgetLayout);
            SetTextViewText(remoteViews);
            RegisterClicks(context, appWidgetIds, remoteViews);
            return remoteViews;
        }

        private void SetTextViewText(RemoteViews widgetView)
        {
            widgetView.SetTextViewText(Resource.Id.objectNameText, "Device/Switch.1");
        }

        private void RegisterClicks(Context context, int[] appWidgetIds, RemoteViews widgetView)
        {
            var intent = new Intent(context, typeof(BoolWidget));

            intent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            intent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, appWidgetIds);

            // UpdateCurrent refreshes the ids extra on the existing pending intent. It shares
            // request code 0 with the click intent below but has a different action, so the two
            // stay distinct.
            var pendingIntent = PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent);
            widgetView.SetOnClickPendingIntent(Resource.Id.widgetLayout, pendingIntent);
            widgetView.SetOnClickPendingIntent(Resource.Id.objectValueText, GetPendingSelfIntent(context, "BUTTON_CLICK"));
        }

        private PendingIntent GetPendingSelfIntent(Context context, string action)
        {
            Intent intent = new Intent(context, typeof(BoolWidget));
            intent.SetAction(action);
            return PendingIntent.GetBroadcast(context, 0, intent, 0);
        }

        private void UpdateWidget(Context context, RemoteViews remoteViews)
        {
            string appWidgetName = Class.FromType(typeof(BoolWidget)).Name;
            var thisWidget = new ComponentName(context.PackageName, appWidgetName);
            AppWidgetManager.GetInstance(context).UpdateAppWidget(thisWidget, remoteViews);
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The base class routes the standard update action to OnUpdate; BUTTON_CLICK is not a
            // standard action, so only the branch below handles it.
            base.OnReceive(context, intent);
            RemoteViews remoteView = new RemoteViews(context.PackageName, Resource.Layout.BoolWidgetLayout);
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            if (intent.Action == "BUTTON_CLICK")
            {
                // A missing value reads as false, so the first click stores true and shows ON, and
                // the next click stores false and shows OFF.
                bool value = prefs.GetBoolean("switch.enabled", false);
                value = !value;
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("switch.enabled", value);
                // Commit writes synchronously, so the value is saved before the widget changes.
                editor.Commit();
                var text = value ? "ON" : "OFF";
                remoteView.SetTextViewText(Resource.Id.objectValueText, text);
                // The update replaces the whole widget, so it carries the name text and the click
                // intents as well.
                SetTextViewText(remoteView);
                // The ids are looked up again because the click broadcast carries none.
                RegisterClicks(context, AppWidgetManager.GetInstance(context).GetAppWidgetIds(new ComponentName(context, Class.FromType(typeof(BoolWidget)).Name)), remoteView);
                UpdateWidget(context, remoteView);
            }
        }
    }
}
