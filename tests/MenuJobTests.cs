/*
 * Runs the app's menu jobs through AppSession, checking both screen dumps and the app's Output. It
 * covers side-menu pages, connection details, settings, logs, About, the status notification and
 * the home-screen widget. SignedIn signs in as alice and waits for "Online Things". Menu and
 * OpenSettings open the side menu and return the screen after tapping an entry. Some tests quit
 * and restart the app to check that settings persist. One test disposes its own server to watch
 * the notification follow the lost connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Talvenor.Server;
using Xunit;

namespace Tests
{
    /// <summary>Menu jobs: side menu pages, settings and logs, about, notifications, the home-screen widget.</summary>
    [Collection("app")]
    public class MenuJobTests
    {
        private static AppSession SignedIn(TalvenorServer server = null)
        {
            var app = new AppSession(server);
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} alice");
            app.Do($"type {app.Line("(Password)")} alice-pass");
            app.Do($"tap {app.Line("[Sign In]")}");
            // "Online Things" marks the signed-in start page.
            app.WaitFor("Online Things");
            return app;
        }

        private static string Menu(AppSession app, string entry)
        {
            app.Do($"tap {app.Line("menu")}");
            return app.Do($"tap {app.Line(entry)}");
        }

        private static string OpenSettings(AppSession app)
        {
            app.Do($"tap {app.Line("menu")}");
            // Settings are reached by the menu line showing gear.png rather than a text entry.
            return app.Do($"tap {app.Line("gear.png")}");
        }

        [Fact]
        public void SideMenuEntriesOpenTheirPagesAndMarkTheActiveOne()
        {
            using var app = SignedIn();
            foreach (var (entry, page) in new[] { ("Things", "(ThingManagementView)"), ("Connection Info", "(ConnectionDetailsPage)"), ("About", "(AboutPage)"), ("Devices", "(DeviceListPage)") })
            {
                Assert.Contains(page, Menu(app, entry));
                var menu = app.Do($"tap {app.Line("menu")}");
                // Cuts the dump at the marker so only the menu, not the page under it, is
                // searched.
                menu = menu.Substring(0, menu.IndexOf("-- under the menu --", StringComparison.Ordinal));
                Assert.Matches($@"row\s+\(selected\)\s*\r?\n\s*\d+\s+label\s+{entry}\r?\n", menu);
                Assert.Single(Regex.Matches(menu, @"\(selected\)"));
                // Closes the menu again so the next entry starts from the page.
                app.Do($"tap {app.Line("menu")}");
            }
            Assert.Contains("(SettingsPage)", OpenSettings(app));
        }

        [Fact]
        public void ConnectionDetailsShowTheSessionAndUpdateWhileShown()
        {
            using var app = SignedIn();
            var screen = Menu(app, "Connection Info");
            Assert.Contains($"Server — mqtt://127.0.0.1:{app.Server.Port}", screen);
            Assert.Contains("Username — alice", screen);
            Assert.Contains("Connection Status — Connected", screen);
            Assert.Matches(@"Client Id — \S+", screen);
            Assert.Matches(@"In Topic — \S+", screen);
            // At least one packet has been sent once signed in.
            Assert.Matches(@"Sent Packets — [1-9]", screen);
            var startup = Regex.Match(screen, "Time Since Startup — (.*)").Groups[1].Value;
            app.Do("wait 2");
            // A different startup age after two seconds shows the page updates while it is shown.
            Assert.NotEqual(startup, Regex.Match(app.Do("refresh"), "Time Since Startup — (.*)").Groups[1].Value);
        }

        [Fact]
        public void SettingsAreSavedAndAppliedAtOnceAndOpenBatteryDialogAndLogs()
        {
            using var app = SignedIn();
            OpenSettings(app);
            Assert.DoesNotContain("notice", app.Screen);
            // The switch sits on the line after its label, hence the +1; switching it on shows the
            // notice at once.
            var screen = app.Do($"toggle {app.Line("Show connection details") + 1}");
            Assert.Contains("notice   Online for", screen);

            app.Do($"tap {app.Line("[Disable battery optimization]")}");
            // Output records the intent the app launched for the battery dialog.
            Assert.Contains("act=android.settings.IGNORE_BATTERY_OPTIMIZATION_SETTINGS", app.Output);
            Assert.Contains("(LogsPage)", app.Do($"tap {app.Line("[Show logs]")}"));

            app.Quit();
            // The restarted app keeps the same data directory, so the setting read back below must
            // have been saved.
            app.Start();
            app.WaitFor("Online Things");
            OpenSettings(app);
            Assert.Matches(@"Show connection details in the notification\s*\r?\n\s*\d+\s+switch\s+on", app.Screen);
        }

        [Fact]
        public void LogsShowRecentEntriesWithTheirLevelAndTakeNewOnes()
        {
            using var app = SignedIn();
            OpenSettings(app);
            var screen = app.Do($"tap {app.Line("[Show logs]")}");
            Assert.Matches(@"label\s+\d\d:\d\d:\d\d\.\d{3} I \[LogGrabberService\] Log grabber started", screen);
            Assert.Contains("switch   on", screen);
            var heartbeats = Regex.Matches(screen, "Heartbeat received").Count;
            // Long enough for at least one more heartbeat entry, which the refreshed log page must
            // then show.
            app.Do("wait 11");
            Assert.True(Regex.Matches(app.Do("refresh"), "Heartbeat received").Count > heartbeats, app.Screen);
        }

        [Fact]
        public void AboutShowsVersionFingerprintStartupTimeAndTimings()
        {
            using var app = SignedIn();
            var screen = Menu(app, "About");
            Assert.Matches(@"Version:\s*\r?\n\s*\d+\s+label\s+\d+", screen);
            // Twenty colon-separated pairs of upper-case hex digits.
            Assert.Matches(@"App fingerprint:\s*\r?\n\s*\d+\s+label\s+([0-9A-F]{2}:){19}[0-9A-F]{2}", screen);
            Assert.Matches(@"Pid:\s*\r?\n\s*\d+\s+label\s+\d+", screen);
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), screen);
            Assert.Matches(@"label\s+App OnStart\s*\r?\n\s*\d+\s+label\s+\d\d:\d\d:\d\d", screen);
        }

        [Fact]
        public void StatusNotificationFollowsTheStateAndHidesWhenTurnedOff()
        {
            // Started here rather than inside AppSession so the test can dispose it partway
            // through.
            var server = TalvenorServer.Start(0, Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json"));
            using var app = SignedIn(server);
            OpenSettings(app);
            app.Do($"toggle {app.Line("Show notification while the app runs") + 1}");
            app.Do($"toggle {app.Line("Show connection details") + 1}");
            Assert.Contains("notice   Online for", app.Screen);

            server.Dispose();
            // With the server gone, the notice falls back to the general text.
            Assert.Contains("notice   Talvenor IOT — Tap to see your things", app.WaitFor("Talvenor IOT"));

            app.Do($"toggle {app.Line("Show connection details") + 1}");
            app.Do($"toggle {app.Line("Show notification while the app runs") + 1}");
            app.Do("wait 2");
            // With both switches off and a refresh, no notice is left.
            Assert.DoesNotContain("notice", app.Do("refresh"));
        }

        [Fact]
        public void WidgetTapFlipsTheStoredValueAndShowsIt()
        {
            // The widget needs no sign-in.
            using var app = new AppSession();
            string Widget(string command)
            {
                app.Do(command);
                var output = app.Output;
                // Takes the last widget block in Output, so text from earlier commands is not
                // matched.
                return output.Substring(output.LastIndexOf("-- home-screen widget", StringComparison.Ordinal));
            }
            Assert.Contains("objectNameText: Device/Switch.1", Widget("widget"));
            var prefs = Path.Combine(app.DataDir, "shared_prefs");

            // The widget keeps its name and its taps after a tap.
            var afterTap = Widget("widget tap");
            Assert.Contains("objectValueText: ON", afterTap);
            Assert.Contains("objectNameText: Device/Switch.1", afterTap);
            // shared_prefs holds a single file whose switch.enabled entry flips with each tap.
            Assert.Contains("name=\"switch.enabled\" value=\"true\"", File.ReadAllText(Directory.GetFiles(prefs).Single()));
            Assert.Contains("objectValueText: OFF", Widget("widget tap"));
            Assert.Contains("name=\"switch.enabled\" value=\"false\"", File.ReadAllText(Directory.GetFiles(prefs).Single()));
        }
    }
}
