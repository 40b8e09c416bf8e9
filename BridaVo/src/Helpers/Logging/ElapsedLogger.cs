/*
 * Times operations keyed by OperationType. Begin starts a stopwatch and returns a context whose
 * Dispose calls End, which logs the elapsed time and drops the stopwatch, so a using block times
 * its body. Only one timing per operation type can run at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommonLib.Logging;

namespace BridaVo.Helpers.Logging
{
    public static class ElapsedLogger
    {
        private static readonly Dictionary<OperationType, Stopwatch> Stopwatches = new Dictionary<OperationType, Stopwatch>();
        private static readonly ILogger Logger = CommonLib.Logging.Logger.Get(nameof(ElapsedLogger));

        public static ElapsedLoggerContext Begin(OperationType operation)
        {
            // Calling Begin again before End discards the earlier stopwatch, so the logged time
            // counts from the latest Begin.
            if (Stopwatches.TryGetValue(operation, out var stopwatch))
            {
                stopwatch.Stop();
                Stopwatches.Remove(operation);
            }

            Stopwatches.Add(operation, Stopwatch.StartNew());

            return new ElapsedLoggerContext(operation);
        }

        public static void End(OperationType operation)
        {
            if (Stopwatches.TryGetValue(operation, out var stopwatch))
            {
                Logger.Info("{0} took: {1}", operation, stopwatch.Elapsed.ToCanonicString(5));
                Stopwatches.Remove(operation);
            }
            else
            {
                // Calling End without a matching Begin, or calling End a second time, only logs a
                // warning.
                Logger.Warn("start of operation '{0}' was not indicated", operation);
            }
        }
    }

    public class ElapsedLoggerContext : IDisposable
    {
        private readonly OperationType _operation;

        public ElapsedLoggerContext(OperationType operation)
        {
            _operation = operation;
        }

        public void Dispose()
        {
            ElapsedLogger.End(_operation);
        }
    }
}
