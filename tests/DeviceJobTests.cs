/*
 * Runs the app's device jobs through AppSession text commands such as tap, type, set, toggle,
 * pick, answer and wait. Each command refers to a line number in a screen dump. The tests check
 * both the rendered screen and the values the server's data then holds. LineAfter and Line find a
 * control's line number by its text, and Row cuts out one node's row. Value reads a node straight
 * from server data, and TakeOffline marks a thing offline on the server. The "app" collection
 * stops xUnit from running these tests in parallel with the others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BridaVo.Services;
using Talvenor.Node;
using Talvenor.Server;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using Xunit;

namespace Tests
{
    /// <summary>Device jobs (device list, node controls, thing details, firmware update), run from the start program as a user would.</summary>
    [Collection("app")]
    public class DeviceJobTests
    {
        /// <summary>
        /// Fills the username/password form with the seeded "-pass" password and waits for the
        /// thermostat's group title, so the device list has loaded. Passing a server lets a second
        /// session share it.
        /// </summary>
        private static AppSession SignIn(string user = "alice", TalvenorServer server = null)
        {
            var app = new AppSession(server);
            app.Do($"tap {app.Line("[Username/Password]")}");
            app.Do($"type {app.Line("(Username)")} {user}");
            app.Do($"type {app.Line("(Password)")} {user}-pass");
            app.Do($"tap {app.Line("[Sign In]")}");
            app.WaitFor("Hall thermostat");
            return app;
        }

        /// <summary>The number of the first line holding the text after the line holding the anchor.</summary>
        private static int LineAfter(AppSession app, string anchor, string text)
        {
            var lines = app.Screen.Split('\n');
            // SkipWhile starts at the anchor line itself. The regex keeps only lines that start
            // with a line number. For example, anchor "brightness" with text "slider" gives the
            // slider line under the brightness label.
            var line = lines.SkipWhile(l => !l.Contains(anchor)).FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+\s"));
            Assert.True(line != null, $"no line with '{text}' after '{anchor}':\n{app.Screen}");
            // The leading digits of that line are the number the tap, set and toggle commands
            // expect.
            return int.Parse(Regex.Match(line, @"^\s*(\d+)").Groups[1].Value);
        }

        /// <summary>The screen's text of the row that starts at the line holding the node's name.</summary>
        private static string Row(AppSession app, string name)
        {
            // Starts at the label line that ends with the node's name.
            var lines = app.Screen.Split('\n').SkipWhile(l => !Regex.IsMatch(l, $@"label\s+{name}\s*$")).ToList();
            Assert.True(lines.Count > 0, $"no row '{name}':\n{app.Screen}");
            // Keeps the label line, then the following lines up to the next numbered line that
            // opens a row or a group, so the result holds only that node's controls.
            return string.Join("\n", lines.Take(1).Concat(lines.Skip(1).TakeWhile(l => !Regex.IsMatch(l, @"^\s*\d+\s+(row|group)\b"))));
        }

        private static ITalvenorValue Value(AppSession app, string token, string node) =>
            app.Server.Data.Things.First(t => t.Token == token).Find(node).Value;

        /// <summary>
        /// The change goes through the server's Post, which takes an async delegate; the flag is
        /// set synchronously, so the lambda returns a completed task.
        /// </summary>
        private static void TakeOffline(AppSession app, string token) =>
            app.Server.Post(() =>
            {
                app.Server.Data.Things.First(t => t.Token == token).IsOnline = false;
                return Task.CompletedTask;
            });

        [Fact]
        public void DeviceListShowsThingsAndNodeRowsAndAnotherUsersChange()
        {
            using var alice = SignIn();
            // The thermostat's group comes before the lamp's.
            Assert.Matches(@"group(.|\n)*Hall thermostat(.|\n)*group(.|\n)*Living room lamp", alice.Screen);
            Assert.Matches(@"icon\s+<ThermometerFull>\s*\n.*label\s+target temperature\s*\n.*slider\s+21\.5.*\n.*21\.50 °C", alice.Screen);
            Assert.Matches(@"icon\s+<Eye>\s*\n.*label\s+brightness\s*\n.*slider\s+60.*\n.*60 %", alice.Screen);
            // Uptime belongs to the thing details, not the device list.
            Assert.DoesNotContain("uptime", alice.Screen);

            // Bob shares the thermostat: his change reaches Alice's row without her doing anything.
            using var bob = SignIn("bob", alice.Server);
            // Bob's slider is found on his own screen, whose line numbers can differ from Alice's.
            bob.Do($"set {LineAfter(bob, "target temperature", "slider")} 24");
            // Alice only waits; the value reaches her screen through the server.
            alice.WaitFor("24.00 °C");
        }

        [Fact]
        public void TimeUnitsAreNotLabelledAsLengths()
        {
            Assert.Equal("min", new UnitStringProvider().GetUnitString(TalvenorUnit.Minute));
        }

        [Fact]
        public void BoolSwitchSendsTheValueAndShowsTheThingsValue()
        {
            using var app = SignIn();
            // The anchor includes the label keyword and the screen's padding so that it matches
            // the power label line and no other line containing "power".
            app.Do($"toggle {LineAfter(app, "label    power", "switch")}");
            Assert.Matches(@"switch\s+off", Row(app, "power"));
            // No "busy" marker means the request has ended.
            Assert.DoesNotContain("busy", Row(app, "power"));
            Assert.False(Value(app, "lamp-0001", "power").AsBool());
        }

        [Fact]
        public void RangesTakeValuesInRangeAndARefusedValueLeavesTheRowWithoutCrash()
        {
            using var app = SignIn();
            // 72 is shown and stored as 70, and 27.3 below as 27.5, so set values are snapped
            // before they are sent.
            app.Do($"set {LineAfter(app, "brightness", "slider")} 72");
            Assert.Contains("70 %", Row(app, "brightness"));
            app.Do($"set {LineAfter(app, "target temperature", "slider")} 27.3");
            Assert.Contains("27.50 °C", Row(app, "target temperature"));
            Assert.Equal(70m, Value(app, "lamp-0001", "brightness").AsDecimal());
            Assert.Equal(27.5m, Value(app, "thermostat-0001", "target temperature").AsDecimal());

            // The lamp drops off the network: it refuses the next value (Failure result).
            TakeOffline(app, "lamp-0001");
            app.Do($"set {LineAfter(app, "brightness", "slider")} 30");
            // Gives the refused request time to come back before the row is checked.
            app.Do("wait 1");
            Assert.DoesNotContain("busy", Row(app, "brightness"));
            // The lamp keeps the last value it accepted.
            Assert.Equal(70m, Value(app, "lamp-0001", "brightness").AsDecimal());
            // The thermostat still takes a value after the lamp's failure, showing the app carried
            // on without a crash.
            app.Do($"set {LineAfter(app, "target temperature", "slider")} 20");
            Assert.Contains("20.00 °C", Row(app, "target temperature"));
        }

        [Fact]
        public void EnumPicksAnAllowedValue()
        {
            using var app = SignIn();
            app.Do($"pick {LineAfter(app, "mode", "picker")} party");
            Assert.Matches(@"picker\s+party", Row(app, "mode"));
            Assert.Equal("party", Value(app, "lamp-0001", "mode").ToString());
        }

        [Fact]
        public void ColourPickerSendsColourAndBrightnessAndCloses()
        {
            using var app = SignIn();
            // The row's [Pick] button opens the ColorPickerDialog popup.
            app.Do($"tap {LineAfter(app, "color", "[Pick]")}");
            Assert.Contains("popup (ColorPickerDialog)", app.Screen);
            app.Do($"tap {app.Line("[#00FF00]")}");
            app.Do($"set {LineAfter(app, "Brightness:", "slider")} 128");
            var colour = (TalvenorColor)Value(app, "lamp-0001", "color");
            // The swatch fixes the colour and the dialog's Brightness slider fixes the alpha, 128
            // here.
            Assert.Equal((0, 255, 0, 128), (colour.R, colour.G, colour.B, colour.A));
            app.Do($"tap {app.Line("[Done]")}");
            Assert.DoesNotContain("popup", app.Screen);
            Assert.Contains("#FF00FF00", Row(app, "color"));
        }

        [Fact]
        public void FunctionShowsItsReturnValueThenStopsSpinningAndShowsAnError()
        {
            using var app = SignIn();
            app.Do($"tap {LineAfter(app, "label    add", "[Execute]")}");
            app.WaitFor("Return value: 0");
            Assert.DoesNotContain("busy", Row(app, "add"));

            TakeOffline(app, "lamp-0001");
            app.Do($"tap {LineAfter(app, "label    add", "[Execute]")}");
            // An offline thing turns the call into this error text, and the row stops showing
            // busy.
            app.WaitFor("Failed to execute function Thing is offline");
            Assert.DoesNotContain("busy", Row(app, "add"));
        }

        [Fact]
        public void ThingDetailsShowNameTokenAndUptimeThenCancelCloses()
        {
            using var app = SignIn();
            // The button on the lamp's group line opens its details popup.
            app.Do($"tap {LineAfter(app, "Living room lamp", "[<U+F142>]")}");
            Assert.Matches(@"popup \(ThingMoreView\)(.|\n)*Living room lamp(.|\n)*Token\s*\n.*lamp-0001", app.Screen);
            Assert.Matches(@"label\s+uptime\s*\n.*label\s+1\.00:\d\d:\d\d", app.Screen);
            app.Do($"tap {app.Line("[Cancel]")}");
            Assert.DoesNotContain("popup", app.Screen);
        }

        [Fact]
        public void FirmwareUpdateShowsProgressThenSuccessAfterRestartAndARefusedFileShowsTheError()
        {
            using var app = SignIn();
            // A long restart keeps the screen on its restart phase while the test checks it.
            app.Server.RestartDuration = TimeSpan.FromSeconds(6);
            var firmware = Path.Combine(app.DataDir, "firmware.bin");
            // 40000 bytes counting up through 0–255 and wrapping.
            File.WriteAllBytes(firmware, Enumerable.Range(0, 40000).Select(i => (byte)i).ToArray());

            app.Do($"tap {LineAfter(app, "Living room lamp", "[<U+F142>]")}");
            app.Do($"tap {app.Line("[Update firmware]")}");
            // Answers the file dialog with OK and the path of the file just written.
            app.Do($"answer ok {firmware}");
            app.WaitFor("Restarting thing...");
            Assert.Matches(@"progress\s+\d+%", app.Screen);
            app.WaitFor("Firmware of 'Living room lamp' updated");
            app.Do($"tap {app.Line("[Close]")}");
            app.Do($"tap {LineAfter(app, "Living room lamp", "[<U+F142>]")}");
            // An uptime under an hour, after the day-long one shown earlier, shows the thing
            // restarted.
            Assert.Matches(@"label\s+uptime\s*\n.*label\s+00:00:\d\d", app.Screen);

            // More than the thing's 16 MiB of flash: the thing refuses it at the start.
            var tooBig = Path.Combine(app.DataDir, "too-big.bin");
            using (var file = File.Create(tooBig))
                file.SetLength(17 * 1024 * 1024);
            app.Do($"tap {app.Line("[Update firmware]")}");
            app.Do($"answer ok {tooBig}");
            app.WaitFor("Firmware update failed: Invalid firmware size");
        }
    }
}
