// Stands in for the Talvenor cloud service's account and device store: users, their things and the things' nodes, loaded from a JSON data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using Talvenor.Common;
using Talvenor.Node;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;

namespace Talvenor.Server
{
    public class ServerUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Tokens of third-party sign-in providers, keyed by provider name (any case: the app names them "Google", "Facebook").
        /// </summary>
        public Dictionary<string, string> ThirdPartyTokens { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public List<ServerThing> Things { get; } = new List<ServerThing>();
    }

    /// <summary>
    /// One simulated device. Its nodes are Talvenor's node classes, so range and enum checks and the
    /// packet conversion are the protocol library's own.
    /// </summary>
    public class ServerThing : IThing
    {
        public const string UptimeNodeName = "uptime";

        public string Token { get; set; }
        public string Name { get; set; }
        public string Tag { get; set; }
        public bool IsOnline { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime? LastOnlineTime { get; set; }

        /// <summary>
        /// The uptime node reports the time since this moment; a restart moves it to now.
        /// </summary>
        public DateTime BootTime { get; set; }

        public List<ITalvenorNode> Nodes { get; } = new List<ITalvenorNode>();

        public ITalvenorNode Find(string nodeName) => Nodes.FirstOrDefault(n => n.Name == nodeName);

        /// <summary>
        /// Brings the uptime node up to date and returns it (null for a thing without nodes).
        /// </summary>
        public ITalvenorNode RefreshUptime()
        {
            var uptime = Find(UptimeNodeName);
            if (uptime != null && IsOnline)
                uptime.Value = TalvenorTimeSpan.Create(DateTime.UtcNow - BootTime);
            return uptime;
        }
    }

    public class ServerData
    {
        private readonly RandomStringGenerator _random = new RandomStringGenerator();

        public List<ServerUser> Users { get; } = new List<ServerUser>();

        public List<ServerThing> Things { get; } = new List<ServerThing>();

        /// <summary>
        /// Session tokens issued by this run of the service, mapped to their user.
        /// </summary>
        public Dictionary<string, ServerUser> SessionTokens { get; } = new Dictionary<string, ServerUser>();

        public ServerUser FindUser(string username) => Users.FirstOrDefault(u => string.Equals(u.Username, username, StringComparison.OrdinalIgnoreCase));

        public string IssueSessionToken(ServerUser user)
        {
            var token = _random.GetRandomString(32) + "." + user.Username;
            token += "." + Sign(token);
            SessionTokens[token] = user;
            return token;
        }

        /// <summary>
        /// The user of a session token; a token signed by an earlier run of the service stays good,
        /// as the real service's sessions outlive its restarts.
        /// </summary>
        public ServerUser FindSessionUser(string token)
        {
            if (token == null)
                return null;
            if (SessionTokens.TryGetValue(token, out var user))
                return user;
            var first = token.IndexOf('.');
            var last = token.LastIndexOf('.');
            return first > 0 && last > first && token.Substring(last + 1) == Sign(token.Substring(0, last)) ? FindUser(token.Substring(first + 1, last - first - 1)) : null;
        }

        private static string Sign(string text) =>
            Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes("talvenor-service-session-key"), Encoding.UTF8.GetBytes(text)));

        /// <summary>
        /// A new thing as the service registers it before it was ever online: a fresh token and no
        /// nodes until the device itself reports them (pairing).
        /// </summary>
        public ServerThing CreateThing(ServerUser owner, string tag)
        {
            var thing = new ServerThing { Token = _random.GetRandomString(24), Tag = tag, CreationTime = DateTime.UtcNow, BootTime = DateTime.UtcNow };
            Things.Add(thing);
            owner.Things.Add(thing);
            return thing;
        }

        public static ServerData Load(string path)
        {
            // The file opens with a comment line; Newtonsoft skips comments.
            var root = JObject.Parse(File.ReadAllText(path));
            var data = new ServerData();
            foreach (var t in (JArray) root["things"])
            {
                var thing = new ServerThing
                {
                    Token = (string) t["token"],
                    Name = (string) t["name"],
                    Tag = (string) t["tag"] ?? string.Empty,
                    IsOnline = (bool?) t["isOnline"] ?? true,
                    CreationTime = (DateTime?) t["created"] ?? DateTime.UtcNow,
                    LastOnlineTime = (DateTime?) t["lastOnline"],
                    BootTime = DateTime.UtcNow - TimeSpan.FromSeconds((double?) t["uptimeSeconds"] ?? 0),
                };
                foreach (var n in (JArray) t["nodes"] ?? new JArray())
                    thing.Nodes.Add(CreateNode((JObject) n, thing));
                thing.Nodes.Add(new TalvenorNode(ServerThing.UptimeNodeName, TalvenorTimeSpan.Create(DateTime.UtcNow - thing.BootTime), TalvenorUnit.None, true, NodeKind.Statistics, thing));
                data.Things.Add(thing);
            }

            foreach (var u in (JArray) root["users"])
            {
                var user = new ServerUser { Username = (string) u["username"], Password = (string) u["password"], DisplayName = (string) u["displayName"] };
                foreach (var p in (JObject) u["thirdParty"] ?? new JObject())
                    user.ThirdPartyTokens[p.Key] = (string) p.Value;
                foreach (var token in u["things"] ?? new JArray())
                    user.Things.Add(data.Things.First(t => t.Token == (string) token));
                data.Users.Add(user);
            }

            return data;
        }

        /// <summary>
        /// A node spec has name and type (bool, int, float, string, color); "min"/"max"/"step" make it
        /// a range, "allowed" an enum, and "function" (sum, product, concat) a function node.
        /// </summary>
        private static ITalvenorNode CreateNode(JObject n, ServerThing thing)
        {
            var name = (string) n["name"];
            var type = (string) n["type"];
            var unit = Enum.Parse<TalvenorUnit>((string) n["unit"] ?? "None");
            var kind = Enum.Parse<NodeKind>((string) n["kind"] ?? "Normal");
            var readOnly = (bool?) n["readOnly"] ?? false;

            if (n["function"] != null)
                return new NodeFunction(name, CreateFunction((string) n["function"]), kind, thing);

            var value = ParseValue(type, n["value"]);
            if (n["allowed"] is JArray allowed)
                return new EnumNode(name, value, allowed.Select(a => ParseValue(type, a)).ToList(), unit, readOnly, kind, thing);

            if (n["min"] != null)
                return new RangeNode(name, value, ParseValue(type, n["min"]), ParseValue(type, n["max"]), n["step"] == null ? null : ParseValue(type, n["step"]), unit, kind, readOnly, thing);

            return new TalvenorNode(name, value, unit, readOnly, kind, thing);
        }

        private static ITalvenorValue ParseValue(string type, JToken token)
        {
            switch (type)
            {
                case "bool": return TalvenorBool.Create((bool) token);
                case "int": return TalvenorInt.Create((int) token);
                case "float": return TalvenorFloat.Create((float) token);
                case "string": return TalvenorString.Create((string) token);
                case "color":
                    var c = token.Select(b => (byte) b).ToArray();
                    return new TalvenorColor(c[0], c[1], c[2], c.Length > 3 ? c[3] : (byte) 255);
                default: throw new InvalidDataException($"Unknown node type '{type}'");
            }
        }

        /// <summary>
        /// What the thing computes when a function node is run; bad arguments throw, which the
        /// service reports as a failed execution.
        /// </summary>
        private static Func<ITalvenorValue[], ITalvenorValue> CreateFunction(string function)
        {
            switch (function)
            {
                case "sum": return args => Arithmetic(args, 0m, (a, b) => a + b);
                case "product": return args => Arithmetic(args, 1m, (a, b) => a * b);
                case "concat": return args => TalvenorString.Create(string.Concat(args.Select(a => a.ToString())));
                default: throw new InvalidDataException($"Unknown function '{function}'");
            }
        }

        private static ITalvenorValue Arithmetic(ITalvenorValue[] args, decimal seed, Func<decimal, decimal, decimal> op)
        {
            if (args.Any(a => a.Type != TalvenorType.Int && a.Type != TalvenorType.Float))
                throw new ArgumentException("Arguments must be numbers");
            var result = args.Aggregate(seed, (acc, a) => op(acc, a.AsDecimal()));
            if (args.All(a => a.Type == TalvenorType.Int))
                return TalvenorInt.Create((int) result);
            return TalvenorFloat.Create((float) result);
        }
    }
}
