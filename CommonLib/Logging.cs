/*
 * Per-class loggers that put a tag on each message, drop entries below one global level, and pass
 * each kept entry to the debug output and to one static event. Get creates a new Logger on each
 * call, tagged with a type name or a given string and recording the assembly of the writing code.
 * Every ILogger method goes through Write, which builds a LogEntry whose ToString gives the
 * single-line form that is written.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CommonLib.Logging
{
    /// <summary>
    /// The order matters: Write compares levels as numbers, so Information &lt; Warning &lt; Error,
    /// and a higher global level drops the lower entries.
    /// </summary>
    public enum LogLevel
    {
        Information,
        Warning,
        Error,
    }

    public interface ILogger
    {
        void Info(string message);
        void Info(string format, params object[] args);
        void Warn(string format, params object[] args);
        void Error(string message);
        void Error(string format, params object[] args);
        void Exception(Exception exception);
    }

    /// <summary>
    /// One written log line, as handed to <see cref="Logger.OnLog"/>.
    /// </summary>
    public class LogEntry
    {
        public LogEntry(DateTime time, Assembly assembly, string entry, LogLevel level)
        {
            Time = time;
            Assembly = assembly;
            Entry = entry;
            Level = level;
        }

        public DateTime Time { get; }
        /// <summary>The assembly of the class that wrote the entry.</summary>
        public Assembly Assembly { get; }
        public string Entry { get; }
        public LogLevel Level { get; }

        /// <summary>
        /// The level shows as its first letter; for example an Error at 14:03:07.250 prints as
        /// "14:03:07.250 E [Tag] text".
        /// </summary>
        public override string ToString() => $"{Time:HH:mm:ss.fff} {Level.ToString()[0]} {Entry}";
    }

    /// <summary>
    /// Writes tagged entries to the debug output and raises <see cref="OnLog"/> for each entry at
    /// or above <see cref="LogLevel"/>.
    /// </summary>
    public class Logger : ILogger
    {
        private readonly string _tag;
        private readonly Assembly _assembly;

        private Logger(string tag, Assembly assembly)
        {
            _tag = tag;
            _assembly = assembly;
        }

        /// <summary>
        /// Static, so one setting filters every logger in the process; with Warning, Info calls are
        /// dropped before any entry is built.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.Information;

        /// <summary>
        /// Static, so a subscriber receives the entries of every logger and every tag.
        /// </summary>
        public static event EventHandler<LogEntry> OnLog;

        public static ILogger Get<T>() => new Logger(typeof(T).Name, typeof(T).Assembly);

        public static ILogger Get<T>(string subTag) => new Logger($"{typeof(T).Name}:{subTag}", typeof(T).Assembly);

        /// <summary>
        /// NoInlining keeps this method as its own frame, so GetCallingAssembly returns the
        /// assembly of the code that called Get, not of a method it was inlined into.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger Get(string tag) => new Logger(tag, Assembly.GetCallingAssembly());

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger Get(string tag, string subTag) => new Logger($"{tag}:{subTag}", Assembly.GetCallingAssembly());

        public void Info(string message) => Write(LogLevel.Information, message);

        public void Info(string format, params object[] args) => Write(LogLevel.Information, Format(format, args));

        public void Warn(string format, params object[] args) => Write(LogLevel.Warning, Format(format, args));

        public void Error(string message) => Write(LogLevel.Error, message);

        public void Error(string format, params object[] args) => Write(LogLevel.Error, Format(format, args));

        public void Exception(Exception exception) => Write(LogLevel.Error, exception?.ToString());

        /// <summary>
        /// Without args the format is used as is, so a message holding braces such as "{x}" never
        /// reaches string.Format and cannot raise a FormatException there.
        /// </summary>
        private static string Format(string format, object[] args) =>
            args == null || args.Length == 0 ? format : string.Format(format, args);

        private void Write(LogLevel level, string message)
        {
            // The filter runs before DateTime.Now and the entry are built, so a suppressed level
            // costs only this comparison.
            if (level < LogLevel)
                return;

            // The bracketed tag is part of Entry itself, so OnLog subscribers get the same text as
            // the debug output.
            var entry = new LogEntry(DateTime.Now, _assembly, $"[{_tag}] {message}", level);
            Debug.WriteLine(entry.ToString());
            try
            {
                OnLog?.Invoke(this, entry);
            }
            catch (Exception)
            {
                // A failing subscriber must not break the code that logs.
            }
        }
    }

    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs the calling method's name, with its arguments when given.
        /// </summary>
        public static void MethodName(this ILogger logger, object args = null, [CallerMemberName] string methodName = null)
        {
            // With args their ToString is appended; for example logger.MethodName(new { x = 1 })
            // called from Start logs "Start { x = 1 }".
            logger.Info(args == null ? methodName : $"{methodName} {args}");
        }

        public static string ToLoggable(this string[] items) =>
            items == null ? "null" : "[" + string.Join(", ", items.Select(i => i ?? "null")) + "]";
    }
}
