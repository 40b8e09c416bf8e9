// Stands in for Acr.UserDialogs: UserDialogs.Instance with Prompt, Confirm, Alert, Toast and Loading, shown on the host stand-in's screen through PluginStandIns.HostDialogs.
// Prompt, Confirm and Alert wait there for a person's answer; the callbacks run on the Forms main thread, as the library's do.
using System;
using PluginStandIns;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null);
        IDisposable Confirm(ConfirmConfig config);
        IDisposable Prompt(PromptConfig config);
        IDisposable Loading(string title = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        private static readonly Lazy<IUserDialogs> LazyInstance = new Lazy<IUserDialogs>(() => new UserDialogsImpl());

        public static IUserDialogs Instance => LazyInstance.Value;

        /// <summary>The dialogs show on the host's screen, so the activity is not kept.</summary>
        public static void Init(object activity)
        {
        }
    }

    public class ConfirmConfig
    {
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }
    }

    public class PromptConfig
    {
        public string Message { get; set; }
        public int? MaxLength { get; set; }
        public Action<PromptResult> OnAction { get; set; }

        public PromptConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public PromptConfig SetMaxLength(int maxLength)
        {
            MaxLength = maxLength;
            return this;
        }

        public PromptConfig SetAction(Action<PromptResult> action)
        {
            OnAction = action;
            return this;
        }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        public bool Ok { get; }
        public string Text { get; }
    }

    /// <summary>
    /// Each dialog stays on the host's screen until answered there; disposing the returned object
    /// closes it unanswered, so its callback never runs.
    /// </summary>
    internal class UserDialogsImpl : IUserDialogs
    {
        public IDisposable Alert(string message, string title = null)
        {
            var dialog = HostDialogs.Open(DialogKind.Alert, title, message, "Ok", null, null, null);
            return new HostDialogs.Closer(() => HostDialogs.Withdraw(dialog));
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = HostDialogs.Open(DialogKind.Confirm, null, config.Message, config.OkText, config.CancelText, null,
                (ok, text) => UiThread.Post(() => config.OnAction?.Invoke(ok)));
            return new HostDialogs.Closer(() => HostDialogs.Withdraw(dialog));
        }

        public IDisposable Prompt(PromptConfig config)
        {
            var dialog = HostDialogs.Open(DialogKind.Prompt, null, config.Message, "Ok", "Cancel", config.MaxLength,
                (ok, text) => UiThread.Post(() => config.OnAction?.Invoke(new PromptResult(ok, text))));
            return new HostDialogs.Closer(() => HostDialogs.Withdraw(dialog));
        }

        /// <summary>Shown until the returned object is disposed.</summary>
        public IDisposable Loading(string title = null)
        {
            return HostDialogs.ShowLoading(title);
        }

        /// <summary>
        /// A toast needs no answer: its text is recorded for the host to print, and it fades by
        /// itself, so disposing it changes nothing.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            HostDialogs.ShowToast(title);
            return new HostDialogs.Closer(() => { });
        }
    }
}
