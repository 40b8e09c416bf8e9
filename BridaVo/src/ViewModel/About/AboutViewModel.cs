using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using BridaVo.Helpers;
using BridaVo.ViewModel.Common;

namespace BridaVo.ViewModel.About
{
    class AboutViewModel : ViewModelBase
    {
        private readonly IDiagnosticsService _diagnosticsService;
        private readonly IPlatformMethods _platformMethods;
        private int _pid;
        private string _startupTime;
        private List<StartupTimingViewModel> _startupTimings;

        public delegate AboutViewModel Factory();

        /// <summary>
        /// Built on every read, so the year shown is the device's current year and not a fixed one.
        /// </summary>
        public string CopyrightText => $"Talvenor IOT © {DateTime.Now.Year}";

        public AboutViewModel(AlertProviderViewModel alertProviderViewModel, IDiagnosticsService diagnosticsService, IPlatformMethods platformMethods)
        {
            AlertProvider = alertProviderViewModel;
            _diagnosticsService = diagnosticsService;
            Pid = _diagnosticsService.GetPid();
            _platformMethods = platformMethods;
        }

        /// <summary>
        /// Async void, so a failure in GetTimingsSinceStartup cannot be caught by the caller. Each
        /// key/value timing becomes one row, in the same order, and a null value becomes "-". The
        /// startup time keeps milliseconds as the last three digits, so 2.5 s past noon ends in
        /// 12:00:02.500.
        /// </summary>
        public async void OnAppeared()
        {
            var timings = await _diagnosticsService.GetTimingsSinceStartup();
            StartupTimings = timings.Select(t =>
            {
                var timeValue = t.Value?.ToCanonicString();
                timeValue = timeValue == null ? "-" : timeValue;
                return new StartupTimingViewModel(t.Key, timeValue);
            }).ToList();

            var startupTimeString = _diagnosticsService.GetStartupTime()?.ToString("yyyy-MM-dd HH:mm:ss.fff");
            startupTimeString = startupTimeString == null ? "-" : startupTimeString;
            StartupTime = startupTimeString;
        }

        public int Pid
        {
            get => _pid;
            set => Set(ref _pid, value);
        }

        public string StartupTime
        {
            get => _startupTime;
            set => Set(ref _startupTime, value);
        }

        public string Version => _platformMethods.GetVersion();

        public string FingerPrint => _platformMethods.GetAppFingerprint();
        public AlertProviderViewModel AlertProvider { get; }

        public List<StartupTimingViewModel> StartupTimings
        {
            get => _startupTimings;
            set => Set(ref _startupTimings, value);
        }
    }
}
