/*
 * Holds the log list shown on screen. It is filled first from the entries the log grabber already
 * holds, then from the grabber's OnLog event. New entries pass through the dispatcher before they
 * touch the collection. When auto-scroll is on, the list scrolls to each added row. Dispose
 * detaches from the event and empties the list.
 */
using BridaVo.Behaviors;
using BridaVo.Services;
using BridaVo.ViewModel.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommonLib.Logging;

namespace BridaVo.ViewModel.Logs
{
    public class LogsViewModel : ViewModelBase, IDisposable
    {
        private readonly IDispatcherService _dispatcherService;
        private readonly LogGrabberService _logGrabberService;

        private bool _scrollToBottomEnabled;


        public delegate LogsViewModel Factory();
        /// <summary>
        /// Needed to display time discontinuities in log list
        /// </summary>
        private LogEntry _previousLogEntry;

        public LogsViewModel(IDispatcherService dispatcherService, LogGrabberService logGrabberService)
        {
            _dispatcherService = dispatcherService;
            _logGrabberService = logGrabberService;
            // The handler is attached before the stored entries are replayed. Entries it receives
            // go through the dispatcher, not straight into LogItems.
            _logGrabberService.OnLog += LogGrabberServiceOnOnLog;
            LogItems = new ObservableCollection<LogItemViewModel>();
            ListController = new ListViewController();
            ScrollToBottomEnabled = true;
            foreach (var logEntry in _logGrabberService.Logs)
            {
                AddLogItem(logEntry);
            }
        }

        public bool ScrollToBottomEnabled
        {
            get => _scrollToBottomEnabled;
            // ScrollToBottomEnabledChanged is passed to Set so that turning auto-scroll back on
            // jumps to the current last row.
            set => Set(ref _scrollToBottomEnabled, value, ScrollToBottomEnabledChanged);
        }

        private void ScrollToBottomEnabledChanged()
        {
            if (ScrollToBottomEnabled)
            {
                ListController.ScrollToItem(LogItems.LastOrDefault());
            }
        }

        private LogItemViewModel AddLogItem(LogEntry entry)
        {
            // A gap of more than five seconds between consecutive entries adds an empty row first.
            // For example, 10:00:00 followed by 10:00:07 puts a blank row before the second entry,
            // while entries exactly 5 s apart get none.
            if (_previousLogEntry != null && (entry.Time - _previousLogEntry.Time) > new TimeSpan(0, 0, 5))
            {
                LogItems.Add(new LogItemViewModel());
            }
            var logItem = new LogItemViewModel(entry);
            LogItems.Add(logItem);
            _previousLogEntry = entry;
            return logItem;
        }

        public ListViewController ListController { get; }
        public ObservableCollection<LogItemViewModel> LogItems { get; }

        private void LogGrabberServiceOnOnLog(object sender, LogEntry logEntry)
        {
            _dispatcherService.BeginInvokeIfRequired(() =>
            {
                var logItem = AddLogItem(logEntry);
                if (_scrollToBottomEnabled)
                {
                    ListController.ScrollToItem(logItem);
                }
            });
        }

        public void Dispose()
        {
            _logGrabberService.OnLog -= LogGrabberServiceOnOnLog;
            LogItems.Clear();
        }
    }
}
