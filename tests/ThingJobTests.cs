/*
 * Exercises thing management in the app. Each test signs in and opens the Things page through
 * OpenThings, then acts by text commands and checks both the screen and the server's data. Server
 * data is read or changed only through OnServer, which posts the work to the server's worker and
 * waits up to ten seconds for the result. The Wi-Fi pairing test starts its own server with
 * pairing listeners and feeds Wi-Fi state to the app through environment variables, changing them
 * mid-test with the setting command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Talvenor.Server;
using Xunit;

namespace Tests
{
    /// <summary>Thing jobs (thing management, adding a thing by token or Wi-Fi pairing), run from the start program as a user would.</summary>
    [Collection("app")]
    public class ThingJobTests
    {
        /// <summary>Signs alice in and opens Thing management from the side menu.</summary>
        private static AppSession OpenThings(TalvenorServer server = null, IDictionary<string, string> environment = null)
        {
            // Passes server and environment straight through to AppSession; both may be null.
            var app = new AppSession(server, environment);
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} alice");
            app.Do($"type {app.Line("(Password)")} alice-pass");
            app.Do($"tap {app.Line("[Sign In]")}");
            app.WaitFor("Online Things");
            app.Do($"tap {app.Line("menu")}");
            app.Do($"tap {app.Line("Things")}");
            // Waits for a thing from the data file, so the list has loaded before the test acts.
            app.WaitFor("Living room lamp");
            return app;
        }

        /// <summary>Runs on the service's worker and returns what it read.</summary>
        private static T OnServer<T>(AppSession app, Func<ServerData, T> read)
        {
            // The TaskCompletionSource carries the value from the worker back to the test thread.
            var result = new TaskCompletionSource<T>();
            app.Server.Post(() =>
            {
                // read may also change the data, as the rename test does, and runs on the worker
                // rather than the test thread.
                result.SetResult(read(app.Server.Data));
                return Task.CompletedTask;
            });
            // The timeout fails the test instead of hanging when the callback never runs; once it
            // passes, Result is already set.
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(10)));
            return result.Task.Result;
        }

        private static bool AliceOwns(AppSession app, string token) =>
            OnServer(app, data => data.FindUser("alice").Things.Any(t => t.Token == token));

        [Fact]
        public void ListShowsTheThingsAndPullToRefreshAsksTheServiceAgain()
        {
            using var app = OpenThings();
            Assert.Contains("Hall thermostat", app.Screen);
            // Renames the thing on the server only; the screen shows the new name only after the
            // refresh asks again.
            OnServer(app, data => data.Things.First(t => t.Token == "lamp-0001").Name = "Reading lamp");
            app.Do($"refresh {app.Line("Living room lamp")}");
            app.WaitFor("Reading lamp");
        }

        [Fact]
        public void CopyTokenPutsTheTokenOnTheClipboard()
        {
            using var app = OpenThings();
            var screen = app.Do($"tap {app.Line("Copy Token")}");
            Assert.Contains("toast: Token copied to clipboard", screen);
            app.Do("clipboard");
            Assert.Contains("clipboard: lamp-0001", app.Output);
        }

        [Fact]
        public void RemoveNeedsTheTokensFirstCharactersAndKeepsTheThingOnCancelOrWrongOnes()
        {
            using var app = OpenThings();
            // Removing an online thing first warns about it, and cancel closes the dialog without
            // asking further.
            Assert.Contains("It's currently online!", app.Do($"tap {app.Line("Remove")}"));
            Assert.DoesNotContain("-- confirm", app.Do("answer cancel"));
            app.Do($"tap {app.Line("Remove")}");
            app.Do("answer ok");
            Assert.Contains("first two characters", app.Screen);
            // xx does not match the first two characters of lamp-0001, so the thing stays listed
            // and owned.
            app.Do("answer ok xx");
            Assert.Contains("Living room lamp", app.Screen);
            Assert.True(AliceOwns(app, "lamp-0001"));

            app.Do($"tap {app.Line("Remove")}");
            app.Do("answer ok");
            // la matches the start of lamp-0001, so the thing is removed for the user while the
            // thermostat remains.
            var screen = app.Do("answer ok la");
            Assert.DoesNotContain("Living room lamp", screen);
            Assert.False(AliceOwns(app, "lamp-0001"));
            Assert.Contains("Hall thermostat", screen);
        }

        [Fact]
        public void CreateTokenAddsANewThingAndListsItsToken()
        {
            using var app = OpenThings();
            app.Do($"tap {app.Line("[add new thing]")}");
            app.Do($"tap {app.Line("[Create Token]")}");
            var screen = app.WaitFor("Never online");
            // The new thing is the last one in the user's list; its token must differ from the
            // existing thermostat and appear on screen.
            var token = OnServer(app, data => data.FindUser("alice").Things.Last().Token);
            Assert.NotEqual("thermostat-0001", token);
            Assert.Contains(token, screen);
        }

        [Fact]
        public void WifiPairingChecksTheNetworkThenPairsANewThingThatComesOnline()
        {
            // The app sends the zero configuration to TCP 8888; SmartConfig goes to a free port.
            using var server = TalvenorServer.Start(0, Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json"));
            // The zero configuration port is fixed to the default because the app sends there,
            // while SmartConfig takes a free port passed in through the environment.
            var pairing = server.StartPairing(ThingPairing.DefaultZeroConfigurationPort, 0);
            var log = new ConcurrentQueue<string>();
            server.Log = log.Enqueue;
            // Wi-Fi starts disabled. 5180 MHz is a 5 GHz channel, so the first check fails; 2437
            // MHz, set later, is in the 2.4 GHz band.
            using var app = OpenThings(server, new Dictionary<string, string>
            {
                [ThingPairing.SmartConfigPortVariable] = pairing.SmartConfigPort.ToString(),
                ["BRIDAVO_WIFI_ENABLED"] = "0",
                ["BRIDAVO_WIFI_SSID"] = "home",
                ["BRIDAVO_WIFI_BSSID"] = "aa:bb:cc:dd:ee:ff",
                ["BRIDAVO_WIFI_FREQUENCY"] = "5180",
            });
            app.Do($"tap {app.Line("[add new thing]")}");
            app.Do($"tap {app.Line("[WiFi pairing]")}");
            app.WaitFor("You are not connected to any WiFi network");

            // Once Wi-Fi is enabled the frequency is still 5180 MHz, so the app rejects the
            // network and keeps Next disabled.
            app.Do("setting BRIDAVO_WIFI_ENABLED 1");
            app.Do($"tap {app.Line("[Try again]")}");
            app.Do("answer ok");
            app.WaitFor("only 2.4Ghz networks are supported");
            Assert.Contains("[Next] (disabled)", app.Screen);

            // With a 2.4 GHz frequency, the network is accepted and its name is shown in quotes.
            app.Do("setting BRIDAVO_WIFI_FREQUENCY 2437");
            app.Do($"tap {app.Line("[Try again]")}");
            app.WaitFor("\"home\"");
            app.Do($"type {app.Line("(Password)")} home-pass");
            app.Do($"tap {app.Line("[Next]")}");
            app.WaitFor("Device configured");
            // The thing is given the network the person chose and no other.
            Assert.Contains(log, line => line.Contains("(1 networks): accepted"));
            app.Do($"tap {app.Line("[Ok]")}");

            app.Do($"tap {app.Line("menu")}");
            app.Do($"tap {app.Line("Devices")}");
            // The nodes of the paired thing must reach the Devices page under the name New thing.
            app.WaitFor("New thing");

            // The password is remembered for the next pairing on this network.
            app.Do($"tap {app.Line("menu")}");
            app.Do($"tap {app.Line("Things")}");
            app.Do($"tap {app.Line("[add new thing]")}");
            app.Do($"tap {app.Line("[WiFi pairing]")}");
            // The field comes back masked with asterisks rather than empty.
            app.WaitFor("\"*********\"");
        }
    }
}
