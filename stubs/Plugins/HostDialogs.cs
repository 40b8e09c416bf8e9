// Seam between the dialog stand-ins (Acr.UserDialogs, Plugin.Permissions) and the host stand-in's screen; no library of its own.
// The host reads Pending (oldest first), LoadingTitle and LastToast (kept after the toast fades), and answers the dialog on top with
// Answer(ok, text): ok = OK/Allow pressed, false = Cancel/Deny; text = what was typed into a prompt (cut to its MaxLength as the input field would).
using System;
using System.Collections.Generic;
using System.Linq;

namespace PluginStandIns
{
    public enum DialogKind
    {
        Alert,
        Confirm,
        Prompt,
        Permission
    }

    public sealed class PendingDialog
    {
        private readonly Action<bool, string> _onAnswer;

        internal PendingDialog(int id, DialogKind kind, string title, string message, string okText, string cancelText, int? maxLength, Action<bool, string> onAnswer)
        {
            Id = id;
            Kind = kind;
            Title = title;
            Message = message;
            OkText = okText;
            CancelText = cancelText;
            MaxLength = maxLength;
            _onAnswer = onAnswer;
        }

        public int Id { get; }
        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string OkText { get; }
        /// <summary>Null for an alert, which has only the OK button.</summary>
        public string CancelText { get; }
        /// <summary>Longest text a prompt's input field takes; null when unlimited.</summary>
        public int? MaxLength { get; }

        internal void Complete(bool ok, string text)
        {
            if (text != null && MaxLength.HasValue && text.Length > MaxLength.Value)
            {
                text = text.Substring(0, MaxLength.Value);
            }
            _onAnswer?.Invoke(ok, text ?? string.Empty);
        }
    }

    public static class HostDialogs
    {
        private static readonly object Sync = new object();
        private static readonly List<PendingDialog> PendingList = new List<PendingDialog>();
        private static readonly List<string> LoadingTitles = new List<string>();
        private static int _lastId;
        private static string _lastToast;

        public static IReadOnlyList<PendingDialog> Pending
        {
            get { lock (Sync) return PendingList.ToArray(); }
        }

        public static PendingDialog Current
        {
            get { lock (Sync) return PendingList.LastOrDefault(); }
        }

        public static string LoadingTitle
        {
            get { lock (Sync) return LoadingTitles.LastOrDefault(); }
        }

        public static string LastToast
        {
            get { lock (Sync) return _lastToast; }
        }

        /// <summary>Answers the newest dialog; false when none is open.</summary>
        public static bool Answer(bool ok, string text = null)
        {
            var current = Current;
            return current != null && Answer(current.Id, ok, text);
        }

        /// <summary>False when no open dialog has this id (already answered or withdrawn).</summary>
        public static bool Answer(int id, bool ok, string text = null)
        {
            PendingDialog dialog;
            lock (Sync)
            {
                dialog = PendingList.FirstOrDefault(d => d.Id == id);
                if (dialog == null)
                {
                    return false;
                }
                PendingList.Remove(dialog);
            }
            dialog.Complete(ok, text);
            return true;
        }

        internal static PendingDialog Open(DialogKind kind, string title, string message, string okText, string cancelText, int? maxLength, Action<bool, string> onAnswer)
        {
            PendingDialog dialog;
            lock (Sync)
            {
                dialog = new PendingDialog(++_lastId, kind, title, message, okText, cancelText, maxLength, onAnswer);
                PendingList.Add(dialog);
            }
            return dialog;
        }

        /// <summary>Takes a dialog off the screen without an answer (its owner closed it).</summary>
        internal static void Withdraw(PendingDialog dialog)
        {
            lock (Sync)
            {
                PendingList.Remove(dialog);
            }
        }

        internal static IDisposable ShowLoading(string title)
        {
            title = title ?? string.Empty;
            lock (Sync)
            {
                LoadingTitles.Add(title);
            }
            return new Closer(() =>
            {
                lock (Sync)
                {
                    LoadingTitles.Remove(title);
                }
            });
        }

        internal static void ShowToast(string text)
        {
            lock (Sync)
            {
                _lastToast = text;
            }
        }

        /// <summary>Runs its action on the first Dispose only.</summary>
        internal sealed class Closer : IDisposable
        {
            private Action _close;

            public Closer(Action close)
            {
                _close = close;
            }

            public void Dispose()
            {
                System.Threading.Interlocked.Exchange(ref _close, null)?.Invoke();
            }
        }
    }
}
