/*
 * Runs Wi-Fi pairing end to end against a real server on loopback. Each test instance starts its
 * own server and pairing listeners on free ports, and puts the SmartConfig port in an environment
 * variable before any test body runs. The main test creates a user and asks for a new thing token.
 * It then runs SmartConfig to learn the thing's address, sends the zero configuration with that
 * token to the pairing port, and polls until the thing's nodes reach the user. The other tests
 * check that an unknown token is refused and that a silent peer makes zero configuration fail
 * rather than hang.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using EspTouchMultiPlatformLIbrary;
using Talvenor.Api;
using Talvenor.Api.Login.Credentials;
using Talvenor.Client;
using Talvenor.Client.ZeroConfiguration;
using Talvenor.Connection.DomainObjects;
using Talvenor.Server;
using Talvenor.Value;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wi-Fi pairing as the app runs it: a new thing token from the service, SmartConfig through the
    /// EspTouch task the Android head hands out, then Talvenor.Client's zero configuration, against the
    /// thing side of the service stand-in (free loopback ports).
    /// </summary>
    public class PairingTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take a free port, which later code reads back from _server.Port;
        /// xUnit builds a new instance per test, so every test gets its own server, released in
        /// Dispose.
        /// </summary>
        private readonly TalvenorServer _server = TalvenorServer.Start(0, Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json"));
        private readonly ThingPairing _pairing;

        public PairingTests()
        {
            // Both ports are 0, so both pairing listeners take free ports; Configure always sends
            // to the chosen ZeroConfigurationPort.
            _pairing = _server.StartPairing(0, 0);
            // The variable is process-wide and is set here in the constructor, so it is in place
            // before the SmartConfig task in the test body is created.
            Environment.SetEnvironmentVariable(ThingPairing.SmartConfigPortVariable, _pairing.SmartConfigPort.ToString());
        }

        [Fact]
        public async Task NewThingIsFoundConfiguredAndItsNodesReachTheUser()
        {
            var configuration = new UserConfiguration { ConnectionString = $"mqtt://127.0.0.1:{_server.Port}", Credential = new UsernamePasswordCredential("carol", "carol-pass"), HardwareId = "tests" };
            var carol = (await new TalvenorClient().CreateUser(configuration)).User;
            try
            {
                // The token of the returned thing is what the zero configuration must carry for
                // the server to accept the device.
                var thing = await carol.ThingManagement.AddThing("");

                ISmartConfigTask smartConfig = new SmartConfigTask_Droid();
                smartConfig.SetSmartConfigTask("home", "aa:bb:cc:dd:ee:ff", "home-pass", false, 5000);
                // Task.Run moves the call to the thread pool; the result tells whether a device
                // answered and, if so, its address.
                var found = await Task.Run(smartConfig.executeForResult);
                Assert.True(found.isSuc());

                // The address reported by SmartConfig is where the zero configuration is sent,
                // together with the token of the thing just added.
                var response = await Configure(IPAddress.Parse(found.getInetAddress()), thing.Token);
                Assert.True(response.IsSuccess, response.Error);

                // Nodes arrive asynchronously after configuration, so this polls every 20 ms for
                // up to ten seconds until at least two nodes of the new thing are known.
                var end = DateTime.UtcNow + TimeSpan.FromSeconds(10);
                while (carol.Nodes.All.Count(n => n.Thing.Token == thing.Token) < 2)
                {
                    Assert.True(DateTime.UtcNow < end, "the thing's nodes did not arrive");
                    await Task.Delay(20);
                }
                // The indexer needs a node named power to exist, and its value is expected to be
                // false.
                Assert.False(carol.Nodes["power"].Value.AsBool());
                Assert.Contains(await carol.ThingManagement.GetThings(), t => t.Token == thing.Token && t.IsOnline);
            }
            finally
            {
                // Shutdown sits in finally so the user's connection closes even when an assertion
                // above fails.
                await carol.Shutdown();
            }
        }

        [Fact]
        public async Task TokenTheServiceNeverIssuedIsRefused()
        {
            // No SmartConfig step: loopback reaches the pairing listener directly, and a token the
            // server never issued must be rejected.
            var response = await Configure(IPAddress.Loopback, "no-such-token");
            Assert.False(response.IsSuccess);
            // The refusal is recognised by the ProtocolViolationPacket type name appearing in the
            // error text.
            Assert.Contains(nameof(ProtocolViolationPacket), response.Error);
        }

        [Fact]
        public async Task ZeroConfigurationGivesUpOnAThingThatNeverAnswers()
        {
            // The listener takes a free port and is started, but Accept is never called, so the
            // peer never answers.
            var silentThing = new TcpListener(IPAddress.Loopback, 0);
            silentThing.Start();
            try
            {
                var configure = new ThingZeroConfigurationService().ConfigureThing(IPAddress.Loopback, ((IPEndPoint) silentThing.LocalEndpoint).Port,
                    new ZeroConfiguration { Token = "tok", ApiAddress = "mqtt.example:1883", WifiNetworks = new List<WifiNetwork>() });

                // WhenAny returns whichever task ends first; if the ten-second delay wins,
                // configure never finished and Assert.Same fails.
                Assert.Same(configure, await Task.WhenAny(configure, Task.Delay(TimeSpan.FromSeconds(10))));
                Assert.False(configure.Result.IsSuccess);
            }
            finally
            {
                silentThing.Stop();
            }
        }

        /// <summary>
        /// Every call targets the pairing's zero configuration port and offers one network, the
        /// same name and password that SmartConfig was given.
        /// </summary>
        private Task<ZeroConfigurationResponse> Configure(IPAddress ip, string token) =>
            new ThingZeroConfigurationService().ConfigureThing(ip, _pairing.ZeroConfigurationPort,
                new ZeroConfiguration { Token = token, ApiAddress = "mqtt.example:1883", WifiNetworks = new List<WifiNetwork> { new WifiNetwork("home", "home-pass") } });

        public void Dispose() => _server.Dispose();
    }
}
