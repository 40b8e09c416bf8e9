// Stands in for EspTouchMultiPlatformLIbrary: ISmartConfigTask / ISmartConfigResult and the Android task SmartConfigTask_Droid, the phone's side of SmartConfig, spoken on loopback to the thing's side in the server stand-in.
// executeForResult sends, every 500 ms until the timeout, one UDP datagram to 127.0.0.1:7001 (port: env BRIDAVO_SMARTCONFIG_PORT), UTF-8 JSON:
//   {"ssid":"...","bssid":"...","password":"...","hidden":false,"replyPort":N}
// and waits on 127.0.0.1:N (an ephemeral port) for the thing's UTF-8 JSON reply {"bssid":"<the thing's own MAC>","ip":"<its IPv4 address>"}.
// The first reply with a parsable "ip" is the result; none before the timeout is a failed result (isSuc() false).
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace EspTouchMultiPlatformLIbrary
{
    /// <summary>
    /// Runs the phone's side of SmartConfig over loopback UDP. SetSmartConfigTask only stores the
    /// settings, so it must come before executeForResult, which serializes them once, together with
    /// the port of its own ephemeral socket. executeForResult then blocks and resends each round
    /// while keeping one receive pending across rounds. Each wait lasts 500 ms or the time left,
    /// whichever is less: a 1200 ms timeout waits about 500, 500 and 200 ms. A timeout of zero or
    /// less returns a failed SmartConfigResult before anything is sent.
    /// </summary>
    public interface ISmartConfigResult
    {
        bool isSuc();
        string getInetAddress();
    }

    public interface ISmartConfigTask
    {
        void SetSmartConfigTask(string ssid, string bssid, string password, bool isSsidHidden, int timeoutMillisecond);
        ISmartConfigResult executeForResult();
    }

    public class SmartConfigTask_Droid : ISmartConfigTask
    {
        private const int DefaultPort = 7001;
        private static readonly TimeSpan ResendInterval = TimeSpan.FromMilliseconds(500);

        private string _ssid;
        private string _bssid;
        private string _password;
        private bool _isSsidHidden;
        private int _timeoutMillisecond;

        public void SetSmartConfigTask(string ssid, string bssid, string password, bool isSsidHidden, int timeoutMillisecond)
        {
            _ssid = ssid;
            _bssid = bssid;
            _password = password;
            _isSsidHidden = isSsidHidden;
            _timeoutMillisecond = timeoutMillisecond;
        }

        /// <summary>Blocks until the thing answers or the timeout passes.</summary>
        public ISmartConfigResult executeForResult()
        {
            var port = int.TryParse(Environment.GetEnvironmentVariable("BRIDAVO_SMARTCONFIG_PORT"), out var p) ? p : DefaultPort;
            var target = new IPEndPoint(IPAddress.Loopback, port);
            var deadline = DateTime.UtcNow.AddMilliseconds(_timeoutMillisecond);

            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var stop = new CancellationTokenSource())
            {
                var request = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new Request
                {
                    Ssid = _ssid,
                    Bssid = _bssid,
                    Password = _password,
                    Hidden = _isSsidHidden,
                    ReplyPort = ((IPEndPoint)udp.Client.LocalEndPoint).Port
                }));

                Task<UdpReceiveResult> receive = null;
                try
                {
                    while (true)
                    {
                        var left = deadline - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero)
                        {
                            return new SmartConfigResult(false, null);
                        }

                        try
                        {
                            udp.Send(request, request.Length, target);
                        }
                        catch (SocketException)
                        {
                            // Nothing listens yet; the next round sends again.
                        }

                        receive = receive ?? udp.ReceiveAsync(stop.Token).AsTask();
                        if (Task.WaitAny(new Task[] { receive }, left < ResendInterval ? left : ResendInterval) < 0)
                        {
                            continue;
                        }

                        var done = receive;
                        receive = null;
                        if (done.Status == TaskStatus.RanToCompletion && TryParseReply(done.Result.Buffer, out var ip))
                        {
                            return new SmartConfigResult(true, ip);
                        }
                    }
                }
                finally
                {
                    stop.Cancel();
                }
            }
        }

        private static bool TryParseReply(byte[] datagram, out string ip)
        {
            ip = null;
            try
            {
                var reply = JsonSerializer.Deserialize<Reply>(datagram);
                if (reply?.Ip != null && IPAddress.TryParse(reply.Ip, out _))
                {
                    ip = reply.Ip;
                    return true;
                }
            }
            catch (JsonException)
            {
                // Not a thing's reply; keep waiting.
            }
            return false;
        }

        private class Request
        {
            [JsonPropertyName("ssid")] public string Ssid { get; set; }
            [JsonPropertyName("bssid")] public string Bssid { get; set; }
            [JsonPropertyName("password")] public string Password { get; set; }
            [JsonPropertyName("hidden")] public bool Hidden { get; set; }
            [JsonPropertyName("replyPort")] public int ReplyPort { get; set; }
        }

        private class Reply
        {
            [JsonPropertyName("ip")] public string Ip { get; set; }
        }
    }

    internal class SmartConfigResult : ISmartConfigResult
    {
        private readonly bool _success;
        private readonly string _inetAddress;

        public SmartConfigResult(bool success, string inetAddress)
        {
            _success = success;
            _inetAddress = inetAddress;
        }

        public bool isSuc()
        {
            return _success;
        }

        public string getInetAddress()
        {
            return _inetAddress;
        }
    }
}
