// Stands in for android.os.Looper: the app's main (UI) thread, one dedicated thread that runs posted work in order, with a SynchronizationContext so awaits resume on it.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private static readonly Lazy<Looper> Main = new Lazy<Looper>(() => new Looper("main"));

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly ConcurrentDictionary<Timer, bool> _pendingDelays = new ConcurrentDictionary<Timer, bool>();
        private readonly Thread _thread;

        private Looper(string name)
        {
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// The main thread's looper; the thread starts on first use.
        /// </summary>
        public static Looper MainLooper => Main.Value;

        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        /// <summary>
        /// Host entry: runs the action on this looper's thread and waits for it, rethrowing its
        /// exception. Called on the looper thread itself, it runs at once.
        /// </summary>
        public void Run(Action action)
        {
            Run<object>(() =>
            {
                action();
                return null;
            });
        }

        public T Run<T>(Func<T> func)
        {
            if (IsCurrentThread)
                return func();

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _queue.Add(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        internal void Post(Action action)
        {
            _queue.Add(action);
        }

        internal void PostDelayed(Action action, TimeSpan delay)
        {
            if (delay <= TimeSpan.Zero)
            {
                Post(action);
                return;
            }

            Timer timer = null;
            timer = new Timer(_ =>
            {
                _pendingDelays.TryRemove(timer, out bool _);
                timer.Dispose();
                Post(action);
            });
            _pendingDelays[timer] = true;
            timer.Change(delay, Timeout.InfiniteTimeSpan);
        }

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception thrown by posted work is written to standard error and the loop goes on.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
                }
            }
        }

        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _looper.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                _looper.Run(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }
    }

    /// <summary>
    /// Stands in for android.os.Handler: posts work to a looper.
    /// </summary>
    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper)
        {
            _looper = looper;
        }

        public bool Post(Action action)
        {
            _looper.Post(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            _looper.PostDelayed(action, TimeSpan.FromMilliseconds(delayMillis));
            return true;
        }
    }
}
