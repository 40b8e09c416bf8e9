/*
 * Small shared helpers: a delay that reports cancellation as a value instead of an exception, a
 * membership test over a parameter list, and a cancel that tolerates an already disposed source.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CommonLib.Extensions
{
    public enum DelayResult
    {
        Ok,
        Cancelled,
    }

    public static class TaskEx
    {
        /// <summary>
        /// Task.Delay that answers Cancelled instead of throwing when the token is cancelled.
        /// </summary>
        public static async Task<DelayResult> Delay(TimeSpan delay, CancellationToken cancellationToken)
        {
            try
            {
                // ConfigureAwait(false) lets the result come back on a pool thread instead of the
                // caller's context.
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
                return DelayResult.Ok;
            }
            catch (OperationCanceledException)
            {
                return DelayResult.Cancelled;
            }
        }
    }

    public static class ObjectExtensions
    {
        /// <summary>
        /// Uses Enumerable.Contains with the default equality of T; for example 3.IsOneOf(1, 2, 3)
        /// is true, and with no values the answer is false.
        /// </summary>
        public static bool IsOneOf<T>(this T value, params T[] values) => values.Contains(value);

        /// <summary>Cancels the source, ignoring one that is already disposed.</summary>
        public static void SafeCancel(this CancellationTokenSource cancellationTokenSource)
        {
            try
            {
                // The null-conditional call turns a null source into a no-op, so a field that was
                // never assigned can be passed.
                cancellationTokenSource?.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
