using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using BridaVo.Services;

namespace BridaVo.Droid.Services
{
    /// <summary>
    /// Startup diagnostics for the About page. ReportEventInternal is static and depends on
    /// nothing else, so the Application constructor can report before any other startup step.
    /// </summary>
    public class DiagnosticsService : IDiagnosticsService
    {
        /// <summary>
        /// The startup events in the order they happen; listed up front so one that has not
        /// happened yet shows without a timing.
        /// </summary>
        private static readonly string[] StartupEvents =
        {
            "Application .ctor",
            "Application OnCreate",
            "MainActivity .ctor",
            "MainActivity OnCreate",
            "App .ctor",
            "App .ctor (finished)",
            "MainActivity OnCreate (finished)",
            "App OnStart",
        };

        private static readonly object Sync = new object();
        private static readonly Dictionary<string, TimeSpan> EventTimings = new Dictionary<string, TimeSpan>();
        private static readonly List<string> OtherEvents = new List<string>();
        private static readonly DateTime StartupTime = GetProcessStartTime();

        /// <summary>
        /// Records the time since process start at which the event first happened; later reports
        /// of the same event are ignored.
        /// </summary>
        public static void ReportEventInternal(string eventName)
        {
            var sinceStartup = DateTime.Now - StartupTime;
            lock (Sync)
            {
                if (EventTimings.ContainsKey(eventName))
                    return;
                EventTimings[eventName] = sinceStartup;
                if (Array.IndexOf(StartupEvents, eventName) < 0)
                    OtherEvents.Add(eventName);
            }
        }

        public void ReportEvent(string eventName)
        {
            ReportEventInternal(eventName);
        }

        public Task<Dictionary<string, TimeSpan?>> GetTimingsSinceStartup()
        {
            var timings = new Dictionary<string, TimeSpan?>();
            lock (Sync)
            {
                foreach (var eventName in StartupEvents)
                    timings[eventName] = EventTimings.TryGetValue(eventName, out var time) ? time : (TimeSpan?)null;
                foreach (var eventName in OtherEvents)
                    timings[eventName] = EventTimings[eventName];
            }
            return Task.FromResult(timings);
        }

        public DateTime? GetStartupTime()
        {
            return StartupTime;
        }

        public int GetPid()
        {
            return Process.GetCurrentProcess().Id;
        }

        private static DateTime GetProcessStartTime()
        {
            try
            {
                return Process.GetCurrentProcess().StartTime;
            }
            catch (Exception)
            {
                // Without access to the process start, startup counts from the first report.
                return DateTime.Now;
            }
        }
    }
}
