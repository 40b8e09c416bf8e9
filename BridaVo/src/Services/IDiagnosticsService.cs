/*
 * Diagnostics contract: records named events, then reports startup time, process id and per-event
 * timings since startup, each of which may be null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BridaVo.Services
{
    public interface IDiagnosticsService
    {
        void ReportEvent(string eventName);
        Task<Dictionary<string, TimeSpan?>> GetTimingsSinceStartup();
        DateTime? GetStartupTime();
        int GetPid();
    }
}
