// Stands in for Android itself, the system that runs the app: starts BridaVoApplication and MainActivity on the main thread, drives their lifecycle, back presses, activity starts and widget broadcasts, and shows the screen (Screen.cs) to a person typing commands.
using System;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using BridaVo.Droid;
using PluginStandIns;
using Application = Android.App.Application;

namespace AndroidHost
{
    /// <summary>
    /// Drives the app from typed commands and runs every lifecycle call on the main looper through
    /// Instrumentation; unlike Android, the app goes to the background and comes back only on the
    /// pause and resume commands, and the process ends on quit, Ctrl+C, end of input or once the
    /// main activity finishes.
    /// </summary>
    internal static class Program
    {
        private const string Help = @"Commands (N = line number on the screen):
  tap N            press a button, row, toolbar item, menu or tappable view
  type N text      type text into an entry (replaces what it holds)
  toggle N         flip a switch
  set N value      move a slider to the value
  pick N item      choose a picker item by number or text
  back             the phone's back button
  answer ok [text] / answer cancel    answer the dialog on top
  clipboard        show what the clipboard holds (as a paste would)
  widget           put the home-screen widget up (update broadcast) and show it
  widget tap [N]   tap the widget's view N (default: the last one listed)
  setting NAME [value]   change a device setting the stand-ins read (e.g. BRIDAVO_WIFI_ENABLED 0); no value clears it
  pause / resume   the app goes to the background / comes back
  wait [seconds | text]   wait (for the text to appear on screen, up to 30 s)
  refresh          show the screen again
  refresh N        pull the list at line N down to refresh it
  help             this list
  quit             close the app (pause, stop, destroy) and exit";

        private static readonly Looper Ui = Looper.MainLooper;
        private static readonly object Gate = new object();
        private static BridaVoApplication _application;
        private static MainActivity _activity;
        private static NotificationManager _notifications;
        private static Screen _shown;
        private static string _shownText;
        private static DateTime _shownAt;
        private static bool _stopped;
        private static volatile bool _closing;

        private static int Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable("BRIDAVO_LOGCAT") == "1")
                CommonLib.Logging.Logger.OnLog += (sender, entry) => Console.Error.WriteLine(entry);

            Instrumentation.ActivityStartRequested += (sender, request) => new Handler(Ui).Post(TakeActivityStarts);
            Instrumentation.ActivityFinished += (sender, activity) => _closing |= activity == _activity;
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Quit();
            };

            try
            {
                // As Android starts an app's process: the Application first, then the launcher activity.
                Ui.Run(() =>
                {
                    _application = new BridaVoApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
                    Instrumentation.CallApplicationOnCreate(_application);
                    _notifications = (NotificationManager)_application.GetSystemService(Context.NotificationService);

                    _activity = new MainActivity { Intent = new Intent("android.intent.action.MAIN").AddCategory("android.intent.category.LAUNCHER") };
                    Instrumentation.CallActivityOnCreate(_activity, null);
                    Instrumentation.CallActivityOnStart(_activity);
                    Instrumentation.CallActivityOnResume(_activity);
                });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("The app failed to start: " + e);
                return 1;
            }

            Settle();
            Print(force: true);
            Console.WriteLine("Type help for the commands.");
            new Thread(Watch) { IsBackground = true, Name = "screen watch" }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                lock (Gate)
                {
                    if (!Execute(line.Trim()))
                        break;
                    if (_closing)
                    {
                        Console.WriteLine("The activity finished: the app is closed.");
                        break;
                    }
                    Settle();
                    Print(force: true);
                }
            }
            Quit();
            return 0;
        }

        /// <summary>
        /// Runs one command; false for quit.
        /// </summary>
        private static bool Execute(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var command = parts[0].ToLowerInvariant();
            var rest = parts.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : "";
            Console.WriteLine("> " + line);
            try
            {
                switch (command)
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "help":
                        Console.WriteLine(Help);
                        break;
                    case "refresh":
                        if (parts.Length > 1)
                            Act(parts, t => t.Pull, (t, a) => a());
                        break;
                    case "tap":
                        Act(parts, t => t.Tap, (t, a) => a());
                        break;
                    case "toggle":
                        Act(parts, t => t.Toggle, (t, a) => a());
                        break;
                    case "type":
                        Act(parts, t => t.Type, (t, a) => a(parts.Length > 2 ? parts[2] : ""));
                        break;
                    case "set":
                        Act(parts, t => t.Set, (t, a) => a(Argument(parts)));
                        break;
                    case "pick":
                        Act(parts, t => t.Pick, (t, a) => a(Argument(parts)));
                        break;
                    case "back":
                        Ui.Run(() => _activity.OnBackPressed());
                        break;
                    case "answer":
                        var ok = parts.Length > 1 && parts[1].Equals("ok", StringComparison.OrdinalIgnoreCase);
                        if (!ok && !(parts.Length > 1 && parts[1].Equals("cancel", StringComparison.OrdinalIgnoreCase)))
                            throw new ArgumentException("answer ok [text] or answer cancel");
                        if (!Ui.Run(() => HostDialogs.Answer(ok, ok && parts.Length > 2 ? parts[2] : null)))
                            Console.WriteLine("No dialog is open.");
                        break;
                    case "clipboard":
                        Console.WriteLine("clipboard: " + Ui.Run(() => ((ClipboardManager)_application.GetSystemService(Context.ClipboardService)).Text));
                        break;
                    case "widget":
                        Widget(rest);
                        break;
                    case "setting":
                        Environment.SetEnvironmentVariable(parts.Length > 1 ? parts[1] : throw new ArgumentException("setting NAME [value]"), parts.Length > 2 ? parts[2] : null);
                        break;
                    case "pause":
                        Ui.Run(Pause);
                        break;
                    case "resume":
                        Ui.Run(Resume);
                        break;
                    case "wait":
                        Wait(rest);
                        break;
                    default:
                        Console.WriteLine("Unknown command; type help.");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + (e is ArgumentException || e is FormatException ? e.Message : e.ToString()));
            }
            return true;
        }

        private static string Argument(string[] parts)
        {
            if (parts.Length < 3)
                throw new ArgumentException($"{parts[0]} N value");
            return parts[2];
        }

        /// <summary>
        /// Runs what line N of the screen last shown takes for this command, on the main thread.
        /// </summary>
        private static void Act<T>(string[] parts, Func<Target, T> pick, Action<Target, T> run) where T : Delegate
        {
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || _shown == null || !_shown.Targets.TryGetValue(number, out var target))
                throw new ArgumentException($"{parts[0]}: no line {(parts.Length > 1 ? parts[1] : "N")} on the screen");
            var action = pick(target) ?? throw new ArgumentException($"line {number} doesn't take {parts[0]}");
            Ui.Run(() => run(target, action));
        }

        private static void Pause()
        {
            // Runs OnPause and OnStop together, as when the app leaves the screen entirely;
            // Android can also pause an activity without stopping it, which never happens here.
            if (_stopped)
                return;
            Instrumentation.CallActivityOnPause(_activity);
            Instrumentation.CallActivityOnStop(_activity);
            _stopped = true;
        }

        private static void Resume()
        {
            if (!_stopped)
                return;
            Instrumentation.CallActivityOnRestart(_activity);
            Instrumentation.CallActivityOnStart(_activity);
            Instrumentation.CallActivityOnResume(_activity);
            _stopped = false;
        }

        private static void Quit()
        {
            lock (Gate)
            {
                try
                {
                    Ui.Run(() =>
                    {
                        Pause();
                        Instrumentation.CallActivityOnDestroy(_activity);
                    });
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Closing the app failed: " + e);
                }
                Console.WriteLine("Bye.");
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Activities the app starts: the in-process ones (sign-in screens) run at once; anything
        /// else (browser, system settings) has no app here, so a request for a result gets Canceled.
        /// </summary>
        private static void TakeActivityStarts()
        {
            while (Instrumentation.TryTakeActivityStart(out var request))
            {
                if (request.CanStartInProcess)
                {
                    Console.WriteLine($"(system: activity start {request.Intent.Component})");
                    Instrumentation.StartActivitySync(request);
                    continue;
                }
                Console.WriteLine($"(system: the app asked to open {request.Intent}; nothing here handles it)");
                if (request.RequestCode >= 0 && request.Source is Activity caller)
                    Instrumentation.DeliverActivityResult(caller, request.RequestCode, Result.Canceled, null);
            }
        }

        /// <summary>
        /// "widget": the home screen adds the app's widget, sending its provider the update
        /// broadcast; "widget tap N": a tap on the widget's view N sends that view's click intent.
        /// </summary>
        private static void Widget(string rest)
        {
            var provider = typeof(MainActivity).Assembly.GetTypes().First(t => typeof(AppWidgetProvider).IsAssignableFrom(t));
            var component = new ComponentName(_application, Java.Lang.Class.FromType(provider).Name);
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 0)
            {
                Ui.Run(() =>
                {
                    // The widget always gets id 1, where on Android the home screen allocates the
                    // id; adding it again reuses the same id.
                    AppWidgetManager.GetInstance(_application).BindAppWidgetIdIfAllowed(1, component);
                    var update = new Intent(_application, provider).SetAction(AppWidgetManager.ActionAppwidgetUpdate);
                    update.PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { 1 });
                    ((BroadcastReceiver)Activator.CreateInstance(provider)).OnReceive(_application, update);
                });
            }
            else if (args[0] == "tap")
            {
                var clicks = AppWidgetManager.GetInstance(_application).GetShownViews(component)?.ClickIntents.ToList();
                if (clicks == null || clicks.Count == 0)
                    throw new ArgumentException("the widget isn't up or has nothing to tap; type widget first");
                var index = args.Length > 1 && int.TryParse(args[1], out var n) ? n : clicks.Count;
                if (index < 1 || index > clicks.Count)
                    throw new ArgumentException($"widget tap 1..{clicks.Count}");
                Ui.Run(clicks[index - 1].Value.Send);
            }
            else
            {
                throw new ArgumentException("widget or widget tap [N]");
            }

            var views = AppWidgetManager.GetInstance(_application).GetShownViews(component);
            Console.WriteLine($"-- home-screen widget {provider.Name} --");
            if (views == null)
            {
                Console.WriteLine("   (nothing shown)");
                return;
            }
            Console.WriteLine($"   layout {ResourceName("Layout", views.LayoutId)}");
            foreach (var text in views.Texts)
                Console.WriteLine($"   {ResourceName("Id", text.Key)}: {text.Value}");
            var number = 0;
            foreach (var click in views.ClickIntents)
                Console.WriteLine($"   tap {++number}: {ResourceName("Id", click.Key)}");
        }

        private static string ResourceName(string kind, int id)
        {
            var ids = typeof(MainActivity).Assembly.GetTypes().FirstOrDefault(t => t.Name == kind && t.DeclaringType?.Name == "Resource");
            return ids?.GetFields().FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name ?? $"0x{id:x8}";
        }

        private static void Wait(string rest)
        {
            if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var seconds))
            {
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                return;
            }
            var until = DateTime.UtcNow.AddSeconds(30);
            while (!Look().Text.Contains(rest, StringComparison.OrdinalIgnoreCase))
            {
                if (DateTime.UtcNow > until)
                {
                    Console.WriteLine($"(\"{rest}\" did not appear within 30 s)");
                    return;
                }
                Thread.Sleep(200);
            }
        }

        private static Screen Look()
        {
            return Ui.Run(() => Screen.Build(_notifications));
        }

        /// <summary>
        /// Waits until the screen stays the same for 300 ms (at most 5 s), as a person would
        /// before reading it.
        /// </summary>
        private static void Settle()
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            var last = Look().Text;
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < until && DateTime.UtcNow - stableSince < TimeSpan.FromMilliseconds(300))
            {
                Thread.Sleep(100);
                var now = Look().Text;
                if (now != last)
                {
                    last = now;
                    stableSince = DateTime.UtcNow;
                }
            }
        }

        private static void Print(bool force)
        {
            var screen = Look();
            if (!force && screen.Text == _shownText)
                return;
            _shown = screen;
            _shownText = screen.Text;
            _shownAt = DateTime.UtcNow;
            Console.WriteLine("┌─ screen " + new string('─', 50));
            Console.WriteLine(screen.Text);
            Console.WriteLine("└" + new string('─', 59));
        }

        /// <summary>
        /// Shows the screen again when it changed on its own and then stayed put for 300 ms: at
        /// once for another page, popup, dialog or set of elements; for texts and values alone
        /// (clocks, counters, values the things report) at most every 5 s.
        /// </summary>
        private static void Watch()
        {
            string previous = null;
            while (true)
            {
                Thread.Sleep(300);
                if (!Monitor.TryEnter(Gate))
                    continue;
                try
                {
                    var screen = Look();
                    var changed = screen.Text != _shownText && screen.Text == previous;
                    if (changed && (screen.Shape != _shown?.Shape || DateTime.UtcNow - _shownAt > TimeSpan.FromSeconds(5)))
                        Print(force: false);
                    previous = screen.Text;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Could not look at the screen: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(Gate);
                }
            }
        }
    }
}
