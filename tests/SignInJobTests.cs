/*
 * Drives the app through AppSession with text commands such as tap, type, toggle, answer, back,
 * refresh, pause and resume, and checks the rendered screen and output. The tests cover sign-in
 * with a password or a provider, session reuse on restart, sign-out, pause and resume, losing the
 * server, and the back button. Elements are found with app.Line, whose result is placed into the
 * command, and WaitFor blocks until a text appears. The class belongs to the "app" collection, so
 * xUnit never runs it in parallel with other classes in that collection.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Talvenor.Server;
using Talvenor.Value;
using Xunit;

namespace Tests
{
    /// <summary>Sign-in jobs, run from the start program as a user would.</summary>
    [Collection("app")]
    public class SignInJobTests
    {
        /// <summary>
        /// Fills the username/password form and taps Sign In without waiting; each caller waits for
        /// the outcome it expects.
        /// </summary>
        private static void SignIn(AppSession app, string user = "alice", string password = "alice-pass")
        {
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} {user}");
            app.Do($"type {app.Line("(Password)")} {password}");
            app.Do($"tap {app.Line("[Sign In]")}");
        }

        /// <summary>
        /// Passes the optional server through to AppSession, signs in with the default user, and
        /// returns once the device list text Online Things shows.
        /// </summary>
        private static AppSession SignedIn(TalvenorServer server = null)
        {
            var app = new AppSession(server);
            SignIn(app);
            app.WaitFor("Online Things");
            return app;
        }

        [Fact]
        public void UsernameAndPasswordSignInShowsTheMainPageWithTheUsersName()
        {
            using var app = new AppSession();
            // The sign-in page must offer both provider buttons before anything is tapped.
            Assert.Contains("[Google]", app.Screen);
            Assert.Contains("[Facebook]", app.Screen);
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} alice");
            app.Do($"type {app.Line("(Password)")} alice-pass");
            app.Do($"tap {app.Line("[Sign In]")}");
            app.WaitFor("Online Things");
            app.Do($"tap {app.Line("menu")}");
            // The side menu must show the signed-in user's name.
            Assert.Contains("alice", app.Screen);
        }

        [Fact]
        public void WrongPasswordReturnsToTheSignInPageWithTheError()
        {
            using var app = new AppSession();
            SignIn(app, "alice", "wrong-pass");
            // The error text is awaited first; after it appears, the sign-in page must be the
            // current page again.
            app.WaitFor("Credentials invalid, please login again");
            Assert.Contains("(SignInPage)", app.Screen);
        }

        [Fact]
        public void CancelledProviderSignInReturnsToTheSignInPage()
        {
            // No stand-in account set: the person backs out of the Google and Facebook screens.
            using var app = new AppSession();
            app.Do($"tap {app.Line("[Google]")}");
            app.WaitFor("Sign-in cancelled");
            app.Do($"tap {app.Line("[Facebook]")}");
            app.WaitFor("Login Cancelled");
            Assert.Contains("(SignInPage)", app.Screen);
        }

        [Theory]
        [InlineData("BRIDAVO_GOOGLE_ACCOUNT", "alice@example.com;Alice Example;google-token-alice", "[Google]", "alice")]
        [InlineData("BRIDAVO_FACEBOOK_ACCOUNT", "bob@example.com;Bob Example;facebook-token-bob", "[Facebook]", "bob")]
        public void ThirdPartySignInSignsInTheProvidersUser(string setting, string account, string button, string user)
        {
            // The setting holds the provider account as semicolon-separated fields; each row pairs
            // the provider button with the user name the menu must then show.
            using var app = new AppSession(environment: new Dictionary<string, string> { [setting] = account });
            app.Do($"tap {app.Line(button)}");
            app.WaitFor("Online Things");
            app.Do($"tap {app.Line("menu")}");
            // The regex needs the name alone at the end of its label line, so a longer name that
            // starts with it does not match.
            Assert.Matches($@"label\s+{user}\s*\n", app.Screen);
        }

        [Fact]
        public void StartingAgainSignsInWithTheStoredSessionWithoutTheSignInPage()
        {
            using var app = SignedIn();
            app.Quit();
            app.Start();
            app.WaitFor("Online Things");
            // The sign-in page marker must not appear in the output after the restart.
            Assert.DoesNotContain("(SignInPage)", app.Output);
        }

        [Fact]
        public void SignOutShowsTheSignInPageAlsoAfterStartingAgain()
        {
            using var app = SignedIn();
            app.Do($"tap {app.Line("menu")}");
            app.Do($"tap {app.Line("[Sign Out]")}");
            app.WaitFor("[Username/Password]");
            app.Quit();
            app.Start();
            // After sign-out, a restart must land on the sign-in page, so no stored session may be
            // left.
            Assert.Contains("(SignInPage)", app.Screen);
        }

        [Fact]
        public void PauseStopsTheConnectionAndResumeRestartsIt()
        {
            using var app = SignedIn();
            Assert.DoesNotContain("toolbar", app.Do("refresh"));
            // While paused, the sync icon must not show.
            Assert.DoesNotContain("toolbar  sync.png", app.Do("pause"));
            var log = new ConcurrentQueue<string>();
            // The log is hooked only now, so the lines awaited below come from the sign-in after
            // resume.
            app.Server.Log = log.Enqueue;
            app.Do("resume");
            var end = DateTime.UtcNow + TimeSpan.FromSeconds(20);
            // Polls every 50 ms for up to twenty seconds for the server's record that the session
            // ack arrived.
            while (!log.Any(line => line.Contains("alice -> ClientReceivedCreateSessionAck")))
            {
                Assert.True(DateTime.UtcNow < end, "the app did not sign in again");
                Thread.Sleep(50);
            }
            app.Do("wait 1");
            // Finds the first switch line after the power label; the first field of that line is
            // the id that toggle takes.
            var power = app.Screen.Split('\n').SkipWhile(l => !l.Contains("label    power")).First(l => l.Contains("switch"));
            app.Do("toggle " + power.Trim().Split(' ')[0]);
            app.Do("wait 1");
            // The value on the server must now be false, which shows that the toggle went through
            // the restored connection.
            Assert.False(app.Server.Data.Things.First(t => t.Token == "lamp-0001").Find("power").Value.AsBool());
            // Connected again: no alert or sync icon is left on the toolbar.
            Assert.DoesNotContain("toolbar", app.Do("refresh"));
        }

        [Fact]
        public void LostConnectionShowsTheAlertAndClearsItOnReconnect()
        {
            var dataFile = Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json");
            var server = TalvenorServer.Start(0, dataFile);
            try
            {
                using var app = SignedIn(server);
                Assert.DoesNotContain("notice", app.Screen);
                app.Do($"tap {app.Line("menu")}");
                app.Do($"tap {app.Line("gear.png")}");
                // The +1 aims at the toggle on the line below each setting's label.
                app.Do($"toggle {app.Line("Show notification while the app runs") + 1}");
                app.Do($"toggle {app.Line("Show connection details in the notification") + 1}");

                // Disposing the server cuts the connection, after which the app must show the
                // alert icon and a notification.
                server.Dispose();
                app.WaitFor("toolbar  alert.png");
                app.WaitFor("notice   Talvenor IOT");
                // Restarts on the same port with the same data file, so the app can reconnect to
                // its old address.
                server = TalvenorServer.Start(server.Port, dataFile);
                app.WaitFor("notice   Online for");
                app.Do("wait 1");
                Assert.DoesNotContain("toolbar", app.Do("refresh"));
            }
            finally
            {
                server.Dispose();
            }
        }

        [Fact]
        public void BackClosesTheOpenPopupElseTheActivityHandlesIt()
        {
            using var app = SignedIn();
            // The button with this glyph label opens a popup.
            app.Do($"tap {app.Line("[<U+F142>]")}");
            Assert.Contains("== popup", app.Screen);
            // The first back closes only the popup and leaves the device list in place.
            Assert.DoesNotContain("== popup", app.Do("back"));
            Assert.Contains("(DeviceListPage)", app.Screen);
            app.Do("back");
            // With no popup open, the second back goes to the activity, which finishes.
            Assert.Contains("The activity finished", app.Output);
        }
    }
}
