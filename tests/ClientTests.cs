/*
 * Drives the client library's sign-in, thing management, node values, functions and firmware
 * update against an in-process server. Each server is started on port 0 from a JSON data file next
 * to the test binaries. xUnit builds a new instance for every test, so each test gets its own
 * server and user list. The SignIn helpers build a configuration with an mqtt connection string
 * for the server's port, then record every user created. DisposeAsync shuts those users down
 * before disposing the server. Until polls a condition every 20 ms up to Wait for values that
 * arrive asynchronously.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Talvenor.Api.Login.Credentials;
using Talvenor.Client;
using Talvenor.Client.Firmware;
using Talvenor.Client.Node;
using Talvenor.Client.Services;
using Talvenor.Connection.DomainObjects;
using Talvenor.Server;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The Talvenor.Client services against the service stand-in, started in-process on loopback for each test.
    /// </summary>
    public class ClientTests : IAsyncLifetime
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Port 0 lets the server pick a free port, read back through _server.Port when SignIn
        /// builds the connection string.
        /// </summary>
        private readonly TalvenorServer _server = TalvenorServer.Start(0, Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json"));
        /// <summary>
        /// Every user a sign-in creates, so DisposeAsync can shut each one down before the server
        /// goes away.
        /// </summary>
        private readonly List<TalvenorUser> _users = new List<TalvenorUser>();

        [Fact]
        public async Task SignInWithPasswordThenWithTheReturnedSessionToken()
        {
            var first = await SignIn(new UsernamePasswordCredential("alice", "alice-pass"));
            Assert.Equal(TalvenorConnectionResultType.Success, first.ResultType);
            // The node list arrives with the sign-in, including the lamp's brightness node.
            Assert.Contains(first.User.Nodes.All, n => n.Name == "brightness" && n.Thing.Token == "lamp-0001");

            // The session token from the password sign-in is enough to sign in again and get the
            // same number of nodes.
            var again = await SignIn(new SessionTokenCredential(first.SessionToken));
            Assert.Equal(TalvenorConnectionResultType.Success, again.ResultType);
            Assert.Equal(first.User.Nodes.All.Count, again.User.Nodes.All.Count);
        }

        [Theory]
        [InlineData("alice", "wrong-pass")]
        [InlineData("nobody", "alice-pass")]
        public async Task SignInIsRefusedForWrongPasswordOrUnknownUser(string username, string password)
        {
            // Both a wrong password and an unknown user give InvalidCredentials and no user.
            var result = await SignIn(new UsernamePasswordCredential(username, password));
            Assert.Equal(TalvenorConnectionResultType.InvalidCredentials, result.ResultType);
            Assert.Null(result.User);
        }

        [Fact]
        public async Task ThingsAreListedAddedAndRemoved()
        {
            var things = (await SignIn("alice")).ThingManagement;
            Assert.Equal(new[] { "lamp-0001", "thermostat-0001" }, (await things.GetThings()).Select(t => t.Token));
            Assert.Equal(new[] { "lamp-0001" }, (await things.GetThings("lamp")).Select(t => t.Token));

            var added = await things.AddThing("plug");
            // The string passed to AddThing comes back as the new thing's Tag.
            Assert.Contains(await things.GetThings(), t => t.Token == added.Token && t.Tag == "plug");

            await things.RemoveThing(added);
            Assert.DoesNotContain(await things.GetThings(), t => t.Token == added.Token);
        }

        [Fact]
        public async Task ThingRequestsThatGetNoReplyGiveNullAndChangeNothing()
        {
            var alice = await SignIn("alice");
            var lamp = (await alice.ThingManagement.GetThings()).First();
            // After Stop, requests get no reply.
            await alice.Stop();

            // AddThing gives null after Stop.
            Assert.Null(await alice.ThingManagement.AddThing("plug"));
            await alice.ThingManagement.RemoveThing(lamp);
            // RemoveThing leaves the local Things list unchanged when no reply arrives.
            Assert.Contains(lamp, alice.ThingManagement.Things);
        }

        [Fact]
        public async Task NodeValueReachesTheThingAndOutOfRangeFails()
        {
            var alice = await SignIn("alice");
            var bob = await SignIn("bob");
            var target = alice.Nodes["target temperature"];
            // SetValue returns at once; the update is sent in the background.
            target.SetValue(TalvenorFloat.Create(23.5f));
            // Bob shares the thermostat, so the thing's new value reaches his session too.
            await Until(() => bob.Nodes["target temperature"].Value.IsEqualTo(TalvenorFloat.Create(23.5f)));
            // Idle shows the request ended without error.
            await Until(() => target.NodeState == ClientNodeState.Idle);

            var brightness = alice.Nodes["brightness"];
            // 150 lies outside the range the server's data allows for brightness, so the node ends
            // in Error.
            brightness.SetValue(TalvenorInt.Create(150));
            await Until(() => brightness.NodeState == ClientNodeState.Error);
        }

        [Fact]
        public async Task ManualUpdatesGoOutOneAfterAnother()
        {
            var alice = await SignIn("alice");
            // With automatic updates off, SetValue only stages the value until SendUpdates is
            // called.
            alice.Nodes.AutomaticUpdatesEnabled = false;
            var target = alice.Nodes["target temperature"];
            // Reads the value straight from the server's data, so the test checks what arrived
            // rather than what the client shows.
            var onThing = _server.Data.Things.First(t => t.Token == "thermostat-0001").Find("target temperature");

            target.SetValue(TalvenorFloat.Create(22.5f));
            alice.Nodes.SendUpdates();
            // Waiting for Idle as well keeps the second change from starting while the first is
            // still in flight.
            await Until(() => onThing.Value.IsEqualTo(TalvenorFloat.Create(22.5f)) && target.NodeState == ClientNodeState.Idle);
            target.SetValue(TalvenorFloat.Create(24.5f));
            alice.Nodes.SendUpdates();
            await Until(() => onThing.Value.IsEqualTo(TalvenorFloat.Create(24.5f)));
        }

        [Fact]
        public async Task FunctionReturnsItsResultOrFails()
        {
            var add = (await SignIn("alice")).Nodes["add"];
            Assert.Equal(5, (await add.Execute(TalvenorInt.Create(2), TalvenorInt.Create(3))).AsInt());
            // ThrowsAnyAsync accepts any exception type, so only the fact of failure for a string
            // argument is checked.
            await Assert.ThrowsAnyAsync<Exception>(() => add.Execute(TalvenorString.Create("two")));
        }

        [Fact]
        public async Task FirmwareUpdateReportsProgressAndRestartsTheThing()
        {
            // A short restart keeps the update's wait for the thing to come back brief.
            _server.RestartDuration = TimeSpan.FromMilliseconds(300);
            var alice = await SignIn("alice");
            var uptime = alice.Nodes.All.First(n => n.Name == "uptime" && n.Thing.Token == "lamp-0001");
            var uptimeBefore = uptime.Value.AsTimeSpan();
            // Seed 7 fills the same 50000 bytes on every run.
            var firmware = new byte[50000];
            new Random(7).NextBytes(firmware);
            var progress = new List<int>();

            var result = await alice.FirmwareService.Update("lamp-0001", firmware, true, default, (percent, _) => progress.Add(percent));

            Assert.Equal(UpdateFirmwareResultType.Success, result.Type);
            // Comparing with a sorted copy checks that the reported percentages never go down.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Contains(80, progress);
            // A smaller uptime than before shows the thing restarted and the session picked up the
            // new value.
            Assert.True(uptime.Value.AsTimeSpan() < uptimeBefore);
        }

        [Fact]
        public async Task ConnectToClosedPortFailsWithoutThrowing()
        {
            // Same free-port approach as FreePort in the MQTT tests: nothing listens on the port
            // afterwards.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();

            var result = await SignIn(new UsernamePasswordCredential("alice", "alice-pass"), closedPort);
            // CreateUser reports a non-success result and no user instead of throwing.
            Assert.NotEqual(TalvenorConnectionResultType.Success, result.ResultType);
            Assert.Null(result.User);
        }

        private async Task<UserCreationResult> SignIn(ITalvenorCredential credential, int? port = null)
        {
            // The port argument overrides the server's port, which is how a closed port is tested.
            var configuration = new UserConfiguration { ConnectionString = $"mqtt://127.0.0.1:{port ?? _server.Port}", Credential = credential, HardwareId = "tests" };
            var result = await new TalvenorClient().CreateUser(configuration);
            if (result.User != null)
                _users.Add(result.User);
            return result;
        }

        private async Task<TalvenorUser> SignIn(string username)
        {
            // The seeded accounts use the username followed by "-pass" as password.
            var result = await SignIn(new UsernamePasswordCredential(username, username + "-pass"));
            Assert.Equal(TalvenorConnectionResultType.Success, result.ResultType);
            return result.User;
        }

        private static async Task Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow + Wait;
            // Polls every 20 ms and fails the test once Wait has passed without the condition
            // holding.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "condition not met in time");
                await Task.Delay(20);
            }
        }

        public Task InitializeAsync() => Task.CompletedTask;

        /// <summary>
        /// Users are shut down first so their sessions close while the server still runs.
        /// </summary>
        public async Task DisposeAsync()
        {
            foreach (var user in _users)
                await user.Shutdown();
            _server.Dispose();
        }
    }
}
