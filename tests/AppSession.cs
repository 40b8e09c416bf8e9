using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Talvenor.Server;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app as a user runs it: the host example (stubs/AndroidHost) started as its own process
    /// against the service stand-in, driven by the commands a person types, reading the screen it
    /// prints.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private static readonly TimeSpan CommandTimeout = TimeSpan.FromSeconds(45);
        private const string ScreenEnd = "└";
        private readonly StringBuilder _output = new StringBuilder();
        private Process _host;

        public AppSession(TalvenorServer server = null, IDictionary<string, string> environment = null)
        {
            Server = server ?? TalvenorServer.Start(0, Path.Combine(AppContext.BaseDirectory, "TalvenorServerData.json"));
            OwnsServer = server == null;
            DataDir = Directory.CreateTempSubdirectory("bridavo-test").FullName;
            Environment = new Dictionary<string, string>(environment ?? new Dictionary<string, string>());
            Start();
        }

        public TalvenorServer Server { get; }
        public bool OwnsServer { get; }
        public string DataDir { get; }
        public Dictionary<string, string> Environment { get; }

        /// <summary>The screen printed last.</summary>
        public string Screen { get; private set; } = "";

        /// <summary>All the host printed so far.</summary>
        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        /// <summary>Starts the app (again, with the same data folder after Quit).</summary>
        public void Start()
        {
            var host = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "AndroidHost.dll"));
            var info = new ProcessStartInfo("dotnet", $"\"{host}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                StandardOutputEncoding = Encoding.UTF8,
            };
            info.Environment["TALVENOR_BROKER"] = $"mqtt://127.0.0.1:{Server.Port}";
            info.Environment["BRIDAVO_DATA_DIR"] = DataDir;
            foreach (var pair in Environment)
                info.Environment[pair.Key] = pair.Value;
            lock (_output) _output.Clear();
            _host = Process.Start(info);
            _host.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (_output) _output.AppendLine(e.Data); };
            _host.ErrorDataReceived += (sender, e) => { };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();
            Screen = AwaitScreen(0, "the first screen");
        }

        /// <summary>Types one command and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            int from;
            lock (_output) from = _output.Length;
            _host.StandardInput.WriteLine(command);
            _host.StandardInput.Flush();
            Screen = AwaitScreen(from, command);
            return Screen;
        }

        /// <summary>Waits until the text shows on the screen; fails the test when it doesn't.</summary>
        public string WaitFor(string text)
        {
            var screen = Do("wait " + text);
            Assert.True(screen.Contains(text, StringComparison.OrdinalIgnoreCase), $"'{text}' did not show:\n{screen}");
            return screen;
        }

        /// <summary>The number of the first line on the screen that holds the text.</summary>
        public int Line(string text)
        {
            var line = Screen.Split('\n').FirstOrDefault(l => l.Contains(text) && Regex.IsMatch(l, @"^\s*\d+\s"));
            Assert.True(line != null, $"no line with '{text}' on the screen:\n{Screen}");
            return int.Parse(Regex.Match(line, @"^\s*(\d+)").Groups[1].Value);
        }

        /// <summary>Quits the app as the host does (pause, stop, destroy) and waits for it to exit.</summary>
        public void Quit()
        {
            if (_host == null)
                return;
            try
            {
                _host.StandardInput.WriteLine("quit");
                _host.StandardInput.Close();
            }
            catch (IOException)
            {
            }
            if (!_host.WaitForExit(20000))
                _host.Kill(true);
            _host.Dispose();
            _host = null;
        }

        private string AwaitScreen(int from, string what)
        {
            var until = DateTime.UtcNow + CommandTimeout;
            while (DateTime.UtcNow < until)
            {
                string text;
                lock (_output) text = _output.ToString(from, _output.Length - from);
                var echo = from == 0 ? 0 : text.IndexOf("> " + what, StringComparison.Ordinal);
                var start = echo < 0 ? -1 : text.IndexOf("┌", echo, StringComparison.Ordinal);
                var end = start < 0 ? -1 : text.IndexOf(ScreenEnd, start, StringComparison.Ordinal);
                if (end >= 0)
                    return text.Substring(start, end - start);
                if (_host.HasExited)
                    return text;
                Thread.Sleep(50);
            }
            throw new TimeoutException($"no screen after {what}:\n{Output}");
        }

        public void Dispose()
        {
            Quit();
            if (OwnsServer)
                Server.Dispose();
            try
            {
                Directory.Delete(DataDir, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>App sessions run one at a time: each starts a process of its own and some share fixed ports.</summary>
    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection
    {
    }
}
