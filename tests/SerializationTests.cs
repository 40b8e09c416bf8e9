/*
 * Checks that every packet type survives serialization. A table holds one filled-in instance per
 * packet kind, and each is written and read back both with and without compression. A reflective
 * comparer then walks the public properties of both copies. Node groups built from range, enum,
 * function and plain nodes check that node metadata and shared thing references come back intact.
 * Further tests cover the dictionary formatter for change sets, input that is not a packet, and
 * setting a node from a boxed value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using Talvenor.Api;
using Talvenor.Api.Enums;
using Talvenor.Api.Firmware;
using Talvenor.Api.Helpers;
using Talvenor.Api.Login;
using Talvenor.Api.Login.Credentials;
using Talvenor.Api.Node;
using Talvenor.Api.NodeUpdates;
using Talvenor.Api.ThingManagement;
using Talvenor.Api.ZeroConfiguration;
using Talvenor.Node;
using Talvenor.Serialization;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using Xunit;

namespace Tests
{
    public class SerializationTests
    {
        private static readonly NewPacketSerializer Serializer = new NewPacketSerializer();

        // Every value type, set and empty.
        private static readonly ITalvenorValue[] Values =
        {
            TalvenorBool.True, TalvenorInt.Create(-42), TalvenorString.Create("grüezi"), TalvenorFloat.Create(21.5f),
            TalvenorLocation.Create(47.3769, 8.5417), TalvenorDateTime.Create(new DateTime(2024, 5, 6, 7, 8, 9)),
            TalvenorTimeSpan.Create(TimeSpan.FromHours(30.5)), new TalvenorColor(255, 128, 0, 200),
            TalvenorBool.Null, TalvenorInt.Null, TalvenorString.Null, TalvenorFloat.Null, TalvenorLocation.Null,
            TalvenorDateTime.Null, TalvenorTimeSpan.Null, TalvenorColor.Null,
        };

        /// <summary>
        /// The lamp nodes share this one Thing, so after a round trip they must still report token
        /// tok-lamp and name Lamp.
        /// </summary>
        private static readonly IThing Lamp = new Thing("tok-lamp", "Lamp");

        // Built through ConversionHelpers, so range and enum nodes carry their attributes.
        private static IReadOnlyList<NodeGroup> NodeGroups()
        {
            // These four lamp nodes cover an int range with step and unit, a float range without
            // step, an enum with two allowed values, and a function.
            var nodes = new List<ITalvenorNode>
            {
                new RangeNode("level", TalvenorInt.Create(5), TalvenorInt.Create(0), TalvenorInt.Create(10), TalvenorInt.Create(1), TalvenorUnit.Percent, thing: Lamp),
                new RangeNode("temp", TalvenorFloat.Create(20f), TalvenorFloat.Create(5f), TalvenorFloat.Create(30f), thing: Lamp),
                new EnumNode("mode", TalvenorString.Create("eco"), new[] { TalvenorString.Create("eco"), TalvenorString.Create("boost") }, thing: Lamp),
                new NodeFunction("blink", null, NodeKind.Settings, Lamp),
            };
            // Adds one plain node per entry of Values, named v0 to v15. Even indexes are
            // read-only, so both flag states are sent. Each node gets a new Thing object with the
            // same token, which ReceivedNodeGroupsRebuildRangeAndEnumNodes relies on.
            nodes.AddRange(Values.Select((v, i) => new TalvenorNode("v" + i, v, isReadOnly: i % 2 == 0, kind: NodeKind.Statistics, thing: new Thing("tok-sensor", "Sensor"))));
            // Grouping gives the NodeGroup form that the packets carry; ToNodeList turns the
            // groups back into nodes.
            return nodes.ToNodeGroups();
        }

        /// <summary>
        /// Holds one sample per packet type, keyed by a readable name that also names the theory
        /// case; EveryPacketKindIsCovered fails when a Union subtype of IPacket has no entry.
        /// Fields are mostly non-default so a dropped field shows up. The firmware size 5 000 000
        /// 000 lies above both the int maximum (2 147 483 647) and the uint maximum (4 294 967
        /// 295), so a truncated size would fail. Four UserSessionCreate entries cover each
        /// credential class.
        /// </summary>
        private static readonly Dictionary<string, IPacket> Packets = new Dictionary<string, IPacket>
        {
            ["Heartbeat"] = new HeartbeatPacket(7),
            ["UpdateNodesFromThing"] = new UpdateNodesFromThingPacket(3, NodeGroups(), new[] { new NodeId("tok-lamp", "old") },
                Values.Select((v, i) => new ValueUpdateItem(new NodeId("tok-sensor", "v" + i), v)).ToList(),
                new[] { new NodeUpdateResultItem(new NodeId("tok-lamp", "level"), new DeviceNodeUpdateResult(DeviceNodeUpdateResultType.Success)),
                        new NodeUpdateResultItem(new NodeId("tok-lamp", "mode"), new DeviceNodeUpdateResult(DeviceNodeUpdateResultType.Failure, "not allowed")) },
                new[] { new FunctionExecutionResponseItem(new NodeId("tok-lamp", "blink"), 9, true, TalvenorInt.Create(3), null) }),
            ["UpdateNodesFromUserAck"] = new UpdateNodesFromUserAck { PacketId = 11 },
            ["UpdateNodesFromUser"] = new UpdateNodesFromUserPacket(12,
                Values.Select((v, i) => new ValueUpdateItem(new NodeId("tok-sensor", "v" + i), v)).ToList(),
                new[] { new FunctionExecutionRequestItem(new NodeId("tok-lamp", "blink"), 9, Values) }),
            ["AckToThing"] = new AckToThingPacket { PacketId = 13 },
            ["UserSessionCreateAck"] = new UserSessionCreateAckPacket(LoginResponseType.Success, "in/1", "out/1", NodeGroups(),
                new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc), "session-1", "anna", "Anna"),
            ["UpdateClientNodeSubscription"] = new UpdateClientNodeSubscriptionPacket(true),
            ["ThingSessionCreate"] = new ThingSessionCreatePacket { ThingToken = "tok-lamp", LoginToken = "login", FirmwareVersion = "1.2", Nodes = NodeGroups() },
            ["UserSessionCreate(UsernamePassword)"] = UserLogin(new UsernamePasswordCredential("anna", "secret")),
            ["UserSessionCreate(SessionToken)"] = UserLogin(new SessionTokenCredential("session-1")),
            ["UserSessionCreate(ThirdParty)"] = UserLogin(new ThirdPartyTokenCredential("google", "gtoken")),
            ["UserSessionCreate(DeviceToken)"] = UserLogin(new DeviceTokenCredential("dtoken")),
            ["ThingSessionCreateAck"] = new ThingSessionCreateAckPacket { Type = LoginResponseType.InvalidCredentials, ClientInServerOutTopic = "a", ClientOutServerInTopic = "b", CurrentTime = new DateTime(2023, 3, 3) },
            ["ClientReceivedSessionCreateAck"] = new ClientReceivedSessionCreateAckPacket(),
            ["AddThing"] = new AddThingPacket("kitchen"),
            ["AddThingResponse"] = new AddThingResponsePacket(new PacketThing("tok-new", null, "New", false, new DateTime(2022, 2, 2), "kitchen")),
            ["GetThingList"] = new GetThingListPacket { ThingTag = "kitchen" },
            ["GetThingListResponse"] = new GetThingListResponsePacket(new[]
            {
                new PacketThing("tok-lamp", new DateTime(2024, 4, 4, 4, 4, 4), "Lamp", true, new DateTime(2021, 1, 1), null),
                new PacketThing("tok-sensor", null, "Sensor", false, new DateTime(2021, 1, 2), "garden"),
            }),
            ["RemoveThing"] = new RemoveThingPacket("tok-lamp"),
            ["RemoveThingResponse"] = new RemoveThingResponsePacket("tok-lamp"),
            ["Logout"] = new LogoutPacket(),
            ["ProtocolViolation"] = new ProtocolViolationPacket(),
            ["UpdateFirmwareFromUser"] = new UpdateFirmwareFromUserPacket { CorrelationId = 1, ThingToken = "tok-lamp", PacketIndex = 2, DataIndex = 512, FirmwareData = new byte[] { 1, 2, 3, 250 } },
            ["UpdateFirmwareToThing"] = new UpdateFirmwareToThingPacket { CorrelationId = 1, PacketIndex = 2, DataIndex = 512, DataLength = 4, FirmwareData = new byte[] { 1, 2, 3, 250 } },
            ["UpdateFirmwareDataAck"] = new UpdateFirmwareDataAck { CorrelationId = 1, IsSuccess = false, ErrorString = "crc", MaxChunkSize = 1024 },
            ["UpdateFirmwareDataAckToUser"] = new UpdateFirmwareDataAckToUserPacket { CorrelationId = 1, IsSuccess = true, MaxChunkSize = 1024 },
            ["UpdateFirmwareCommitFromUser"] = new UpdateFirmwareCommitFromUserPacket { CorrelationId = 3, ThingToken = "tok-lamp" },
            ["UpdateFirmwareCommitToThing"] = new UpdateFirmwareCommitToThingPacket { CorrelationId = 3 },
            ["UpdateFirmwareBeginFromUser"] = new UpdateFirmwareBeginFromUserPacket { CorrelationId = 4, ThingToken = "tok-lamp", FirmwareSize = 5_000_000_000, FirmwareMd5 = "d41d8cd98f00b204e9800998ecf8427e" },
            ["UpdateFirmwareBeginToThing"] = new UpdateFirmwareBeginToThingPacket { CorrelationId = 4, FirmwareSize = 4096, FirmwareMd5 = "d41d8cd98f00b204e9800998ecf8427e" },
            ["ZeroConfiguration"] = new ZeroConfigurationPacket { Token = "tok-new", ApiAddress = "mqtt://127.0.0.1:1883", WifiNetworks = new List<PacketWifiNetwork> { new PacketWifiNetwork { Name = "home", Password = "pw" } } },
            ["ZeroConfigurationResponse"] = new ZeroConfigurationResponsePacket(),
        };

        /// <summary>
        /// Wraps each credential kind in the same login packet; the login token embeds
        /// credential.Type, so the four entries also differ outside their credential.
        /// </summary>
        private static UserSessionCreatePacket UserLogin(ITalvenorCredential credential)
        {
            return new UserSessionCreatePacket { ThingToken = "tok-lamp", LoginToken = "login-" + credential.Type, Credential = credential, NodeValueChangeSubscriptionEnabled = true, HardwareId = "hw" };
        }

        /// <summary>
        /// Lists every packet name twice, once uncompressed and once compressed, giving twice as
        /// many cases as Packets has entries.
        /// </summary>
        public static IEnumerable<object[]> Cases => Packets.Keys.SelectMany(name => new[] { new object[] { name, false }, new object[] { name, true } });

        [Fact]
        public void EveryPacketKindIsCovered()
        {
            // MessagePack's Union attributes on IPacket list each subtype that can be serialized
            // through the interface.
            var kinds = typeof(IPacket).GetCustomAttributes(typeof(UnionAttribute), false).Cast<UnionAttribute>().Select(u => u.SubType);
            // Except leaves only the union subtypes without a sample; samples whose type is not in
            // the union would not fail this check.
            Assert.Empty(kinds.Except(Packets.Values.Select(p => p.GetType())));
        }

        [Theory]
        [MemberData(nameof(Cases))]
        public void PacketRoundTrips(string name, bool compress)
        {
            var packet = Packets[name];

            // The same flag goes to both calls, so reading matches how the bytes were written.
            var received = Serializer.DeserializePacket(Serializer.SerializePacket(packet, compress), compress);

            Assert.NotNull(received);
            // The packet name is the root of the path printed in any mismatch message, for example
            // UpdateNodesFromThing.PacketId.
            AssertSame(packet, received, name);
        }

        [Fact]
        public void ReceivedNodeGroupsRebuildRangeAndEnumNodes()
        {
            // Uses the overloads without the compress argument on both sides.
            var ack = (UserSessionCreateAckPacket) Serializer.DeserializePacket(Serializer.SerializePacket(Packets["UserSessionCreateAck"]));

            // ToNodeList must rebuild the typed node classes from the groups, which the generic
            // property comparison cannot check.
            var nodes = ack.Nodes.ToNodeList();

            var level = Assert.IsType<RangeNode>(nodes.Single(n => n.Name == "level"));
            Assert.Equal(("tok-lamp", "Lamp"), (level.Thing.Token, level.Thing.Name));
            // The minimum, maximum and step of level, in that order, must read back as 0, 10 and
            // 1.
            Assert.Equal(new[] { 0, 10, 1 }, new[] { level.MinimumValue, level.MaximumValue, level.Step }.Select(v => v.AsInt()));
            // temp was built without a step, so its Step must stay empty rather than turn into a
            // value.
            Assert.False(Assert.IsType<RangeNode>(nodes.Single(n => n.Name == "temp")).Step.HasValue);
            Assert.Equal(new[] { "eco", "boost" }, Assert.IsType<EnumNode>(nodes.Single(n => n.Name == "mode")).AllowedValues.Select(v => v.AsString()));
            Assert.IsType<NodeFunction>(nodes.Single(n => n.Name == "blink"));
            // v0 and v1 were built with separate Thing objects of one token; Assert.Same demands a
            // single shared instance after reading back.
            Assert.Same(nodes.Single(n => n.Name == "v0").Thing, nodes.Single(n => n.Name == "v1").Thing);
        }

        [Fact]
        public void ChangeSetValuesRoundTripThroughTheDictionaryFormatter()
        {
            var changeSet = ChangeSet.New;
            var nodes = NodeGroups().ToNodeList();
            // Takes the first three nodes in the order ToNodeList returns, each keeping its
            // current value, then sets a location on the node at index 4.
            foreach (var node in nodes.Take(3))
                changeSet.SetValue(node, node.Value);
            changeSet.SetValue(nodes[4], TalvenorLocation.Create(1.5, -2.25));

            var formatter = new TalvenorDictionaryFormatter();
            // Starts from an empty buffer passed by ref; Serialize grows it as needed and returns
            // the number of bytes written from offset 0.
            var bytes = new byte[0];
            var written = formatter.Serialize(ref bytes, 0, changeSet.ValueUpdates, MessagePackSerializer.DefaultResolver);
            var received = formatter.Deserialize(bytes, 0, MessagePackSerializer.DefaultResolver, out var readSize);

            // When readSize equals written, the reader consumed exactly the bytes the writer
            // produced.
            Assert.Equal(written, readSize);
            // Both sides are sorted by the key's string form, because AssertSame compares
            // collections by position.
            AssertSame(changeSet.ValueUpdates.OrderBy(p => p.Key.ToString()).ToList(), received.OrderBy(p => p.Key.ToString()).ToList(), "changes");
        }

        [Fact]
        public void BytesThatAreNoMessagePackGiveNull()
        {
            // Input that cannot be read as a packet must give null rather than throw.
            Assert.Null(Serializer.DeserializePacket(new byte[] { 0x92, 0xd9, 0x05, 0x61 }));
        }

        [Fact]
        public void NodeTakesAFrameworkValueByItsRuntimeType()
        {
            var node = new TalvenorNode("count", TalvenorInt.Create(1), thing: Lamp);
            // The static type is object, so Set only sees the box and must convert by its runtime
            // type, int.
            object boxed = 7;

            node.Set(boxed);

            Assert.Equal(7, node.Value.AsInt());
        }

        /// <summary>
        /// Compares public properties member by member; values by IsEqualTo (an empty value may come
        /// back as another class of the same type), collections item by item.
        /// </summary>
        private static void AssertSame(object expected, object actual, string path)
        {
            // A null matches only another null.
            if (expected == null || actual == null)
            {
                Assert.True(expected == null && actual == null, $"{path}: {expected} vs {actual}");
                return;
            }

            if (expected is ITalvenorValue value)
            {
                var actualValue = Assert.IsAssignableFrom<ITalvenorValue>(actual);
                // The Type must match as well, so an empty int does not pass as an empty string.
                Assert.True(value.Type == actualValue.Type && value.IsEqualTo(actualValue), $"{path}: {value} vs {actualValue}");
                return;
            }

            var type = expected.GetType();
            // Leaf types are compared with Equals. string must stop here because it is also
            // IEnumerable of char. DateTime must stop here because its Date property is again a
            // DateTime, so walking its properties would never end.
            if (type.IsPrimitive || type.IsEnum || expected is string || expected is DateTime)
            {
                Assert.True(Equals(expected, actual), $"{path}: {expected} vs {actual}");
                return;
            }

            // Items are compared by position, so order matters; dictionaries enumerate as
            // KeyValuePair items and then compare through their Key and Value properties.
            if (expected is IEnumerable items)
            {
                var expectedItems = items.Cast<object>().ToList();
                var actualItems = Assert.IsAssignableFrom<IEnumerable>(actual).Cast<object>().ToList();
                Assert.True(expectedItems.Count == actualItems.Count, $"{path}: count {expectedItems.Count} vs {actualItems.Count}");
                for (var i = 0; i < expectedItems.Count; i++)
                    AssertSame(expectedItems[i], actualItems[i], $"{path}[{i}]");
                return;
            }

            // Any other object must have exactly the same class, and then each public property is
            // compared recursively under the path Name.Property.
            Assert.True(type == actual.GetType(), $"{path}: {type} vs {actual.GetType()}");
            // Indexers are skipped because GetValue without index arguments would throw for them.
            foreach (var property in type.GetProperties().Where(p => p.GetIndexParameters().Length == 0))
                AssertSame(property.GetValue(expected), property.GetValue(actual), $"{path}.{property.Name}");
        }
    }
}
