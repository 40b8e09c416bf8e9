/*
 * Turns one log entry into the text and colour of a row in the log list. An instance made without
 * an entry is an empty, transparent row with no text.
 */
using CommonLib.Logging;
using Xamarin.Forms;

namespace BridaVo.ViewModel.Logs
{
    public class LogItemViewModel
    {
        private readonly LogEntry _log;

        public LogItemViewModel(LogEntry log)
        {
            _log = log;
        }

        public LogItemViewModel() { }

        public string Text => _log?.ToString() ?? string.Empty;
        public Color Color
        {
            get
            {
                if (_log == null)
                    return Color.Transparent;

                // The entry text is checked before the level, so an Error entry that mentions
                // UserService is drawn yellow, not orange-red.
                if(_log.Entry.Contains("UserService"))
                {
                    return Color.Yellow;
                }
                if (_log.Entry.Contains("App.xaml"))
                {
                    return Color.LawnGreen;
                }

                switch (_log.Level)
                {
                    case LogLevel.Error:
                        return Color.OrangeRed;
                    case LogLevel.Warning:
                        return Color.Yellow;
                    default:
                        return Color.GhostWhite;
                }
            }
        }
    }
}
