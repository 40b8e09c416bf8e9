/*
 * Buffers recent log entries from the shared Logger in memory, skipping those from the AsyncMqtt
 * assembly, and re-raises each kept entry through its own OnLog event. The lazily created
 * singleton subscribes in its private constructor. When a new entry arrives, entries older than
 * five minutes are pruned, at most once every thirty seconds.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AsyncMqtt.Mqtt;
using CommonLib.Logging;
using Talvenor.Helpers;

namespace BridaVo.Services
{
    public class LogGrabberService
    {
        private static LogGrabberService _instance;
        private static readonly object InstanceLock = new object();

        private static TimeSpan LogKeepInterval = TimeSpan.FromMinutes(5);
        private static Assembly AsyncMqttAssembly = typeof(IMqttClient).Assembly;
        private static TimeSpan LogCleanInterval = TimeSpan.FromSeconds(30);
        private readonly List<LogEntry> _logs = new List<LogEntry>();

        private LogGrabberService()
        {
            Logger.OnLog += LoggerOnOnLog;
        }

        public static LogGrabberService Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    return _instance ?? (_instance = new LogGrabberService());
                }
            }
        }

        public event EventHandler<LogEntry> OnLog;

        /// <summary>
        /// Only writes a log line; the Logger subscription already happens when Instance is first
        /// read.
        /// </summary>
        public void Start()
        {
            Logger.Get<LogGrabberService>().Info("Log grabber started");
        }

        public IReadOnlyList<LogEntry> Logs
        {
            get
            {
                lock (_logs)
                {
                    // A copy is returned so callers can enumerate it while new entries are being
                    // added.
                    return _logs.ToArray();
                }
            }
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the first logged entry always triggers a pruning pass.
        /// </summary>
        private DateTime _lastLogCleanTime;

        private void RemoveOldEntries()
        {
            DateTime currentTime = DateTime.Now;
            if (currentTime - _lastLogCleanTime < LogCleanInterval)
            {
                return;
            }

            _lastLogCleanTime = DateTime.Now;

            for (int i = 0; i < _logs.Count; i++)
            {
                DateTime logTime = _logs[i].Time;
                if (currentTime - logTime > LogKeepInterval)
                {
                    _logs.RemoveAt(i);
                    // Steps back after RemoveAt so the entry that slid into slot i is checked too;
                    // with [old, old, new], both old entries are removed.
                    i--;
                }
            }
        }

        private void LoggerOnOnLog(object sender, LogEntry logEntry)
        {
            // Entries from the MQTT library are neither stored nor re-raised.
            if (logEntry.Assembly == AsyncMqttAssembly)
            {
                return;
            }

            lock (_logs)
            {
                RemoveOldEntries();
                _logs.Add(logEntry);
            }

            // Raised after the lock is released, so subscribers do not run while the buffer is
            // locked.
            OnLog.SafeRaiseEvent(this, logEntry);
        }
    }
}
