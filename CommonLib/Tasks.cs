/*
 * Task helpers built on TaskCompletionSource. TimeoutTcs completes its task with preset results on
 * timeout or token cancellation unless a real result comes first, and ThrowOnCancel stops waiting
 * for a task once a token fires. Both register callbacks on tokens and rely on TrySet calls, so
 * whichever side finishes first decides the outcome and later completions are ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLib.Tasks
{
    /// <summary>
    /// A TaskCompletionSource that completes by itself with a given result when its timeout passes
    /// or its token is cancelled, unless a result was set first.
    /// </summary>
    public class TimeoutTcs<T>
    {
        /// <summary>
        /// RunContinuationsAsynchronously keeps awaiting code from running inline inside
        /// TrySetResult, which is called from token callbacks and event handlers.
        /// </summary>
        private readonly TaskCompletionSource<T> _tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource _timeoutCts;
        private readonly CancellationTokenRegistration _cancelRegistration;
        private readonly string _tcsName;

        public TimeoutTcs(TimeSpan timeout, T timeoutResult, CancellationToken ct = default, T cancelledResult = default,
            Action onTimeoutOrCancel = null, Action onTimedOutOnly = null, string tcsName = null)
        {
            _tcsName = tcsName;
            _timeoutCts = new CancellationTokenSource();
            _timeoutCts.Token.Register(() =>
            {
                // The property is read when the timer fires, not at construction, so setting
                // ThrowExceptionOnTimeout after the constructor still counts as long as the
                // timeout has not passed yet.
                bool completed = ThrowExceptionOnTimeout
                    ? _tcs.TrySetException(new TimeoutException($"{_tcsName ?? nameof(TimeoutTcs<T>)} timed out after {timeout}"))
                    : _tcs.TrySetResult(timeoutResult);
                // The callbacks run only for the call that actually completed the task; if a
                // result or the token got there first, the timeout does nothing.
                if (!completed)
                    return;
                onTimeoutOrCancel?.Invoke();
                onTimedOutOnly?.Invoke();
            });
            // A default token cannot be cancelled, so no registration is made and
            // _cancelRegistration stays default, whose Dispose does nothing.
            if (ct.CanBeCanceled)
                _cancelRegistration = ct.Register(() =>
                {
                    if (_tcs.TrySetResult(cancelledResult))
                        onTimeoutOrCancel?.Invoke();
                });
            // Timeout.InfiniteTimeSpan never fires, leaving only the token or an explicit result
            // to complete the task.
            _timeoutCts.CancelAfter(timeout);
            // Once the task completes by any path, the token registration and the timer are
            // released; ExecuteSynchronously runs this on the thread that completed it.
            _tcs.Task.ContinueWith(_ =>
            {
                _cancelRegistration.Dispose();
                _timeoutCts.Dispose();
            }, TaskContinuationOptions.ExecuteSynchronously);
        }

        /// <summary>When set, the timeout faults the Task with a TimeoutException instead of completing it.</summary>
        public bool ThrowExceptionOnTimeout { get; set; }

        public Task<T> Task => _tcs.Task;

        public bool TrySetResult(T result) => _tcs.TrySetResult(result);

        public bool TrySetException(Exception exception) => _tcs.TrySetException(exception);
    }

    public static class TaskExtensions
    {
        /// <summary>
        /// Waits for the task, throwing OperationCanceledException as soon as the token is cancelled.
        /// </summary>
        public static async Task<T> ThrowOnCancel<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            // Without a cancellable token there is nothing to race, so this is a plain await.
            if (!cancellationToken.CanBeCanceled)
                return await task.ConfigureAwait(false);

            var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellationToken.Register(() => cancelled.TrySetResult(true)))
            {
                // WhenAny returns whichever finishes first; when cancellation wins, the original
                // task keeps running and its outcome is left unobserved here.
                if (await System.Threading.Tasks.Task.WhenAny(task, cancelled.Task).ConfigureAwait(false) != task)
                    throw new OperationCanceledException(cancellationToken);
            }
            // The task has already finished here; awaiting it again yields its result or rethrows
            // its exception.
            return await task.ConfigureAwait(false);
        }
    }
}
