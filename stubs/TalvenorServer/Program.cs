// Stands in for the Talvenor cloud service's host process: starts the service stand-in on 127.0.0.1 until Enter (on a console) or Ctrl+C.
using System;
using System.Threading;

namespace Talvenor.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: dotnet run --project stubs/TalvenorServer -- <port> <data file>");
                return 2;
            }

            using var server = TalvenorServer.StartAsync(port, args[1], Console.WriteLine).GetAwaiter().GetResult();
            Console.WriteLine($"Talvenor service stand-in on mqtt://127.0.0.1:{server.Port} ({server.Data.Users.Count} users, {server.Data.Things.Count} things)");
            try
            {
                var pairing = server.StartPairing();
                Console.WriteLine($"Thing pairing: SmartConfig on udp://127.0.0.1:{pairing.SmartConfigPort}, zero configuration on tcp://127.0.0.1:{pairing.ZeroConfigurationPort}");
            }
            catch (System.Net.Sockets.SocketException e)
            {
                // Another service stand-in on this machine already answers pairing.
                Console.WriteLine("Thing pairing not started: " + e.Message);
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { if (Console.ReadLine() != null) stop.Set(); }) { IsBackground = true }.Start();
            stop.Wait();
            return 0;
        }
    }
}
