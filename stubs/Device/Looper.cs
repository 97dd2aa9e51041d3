// Phone stand-in: the UI thread. One thread runs what is posted to it, in order; it is the app's main thread
// (Device.MainThreadContext, RxApp.MainThreadScheduler) and runs every command the user types.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Alrerel.Device
{
    public sealed class Looper : SynchronizationContext, IDisposable
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly Thread _thread;
        private readonly Action<Exception> _crashed;
        private int _pending;
        private long _lastActivity = Environment.TickCount64;

        public Looper(Action<Exception> crashed)
        {
            _crashed = crashed;
            _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            _thread.Start();
        }

        // Posted or running work items.
        public int Pending => Volatile.Read(ref _pending);

        public long LastActivity => Interlocked.Read(ref _lastActivity);

        public bool IsCurrent => Thread.CurrentThread == _thread;

        // Run each time the thread has done what was posted (the phone draws a frame then).
        public Action Idle { get; set; }

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _pending);
            try
            {
                _queue.Add((d, state));
            }
            catch (InvalidOperationException)
            {
                // The phone is off: what is posted now is dropped.
                Interlocked.Decrement(ref _pending);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs the action on the UI thread and waits for it; its exception comes back to the caller.
        public T Invoke<T>(Func<T> action)
        {
            if (IsCurrent)
            {
                return action();
            }
            T result = default(T);
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try
                    {
                        result = action();
                    }
                    catch (Exception ex)
                    {
                        error = ExceptionDispatchInfo.Capture(ex);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }
            error?.Throw();
            return result;
        }

        public void Invoke(Action action) => Invoke<object>(() =>
        {
            action();
            return null;
        });

        public void Dispose()
        {
            _queue.CompleteAdding();
            if (!IsCurrent)
            {
                _thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                Run(callback, state);
                if (_queue.Count == 0 && Idle != null)
                {
                    Interlocked.Increment(ref _pending);
                    Run(_ => Idle?.Invoke(), null);
                }
            }
        }

        private void Run(SendOrPostCallback callback, object state)
        {
            try
            {
                callback(state);
            }
            catch (Exception ex)
            {
                _crashed(ex);
            }
            finally
            {
                Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);
                Interlocked.Decrement(ref _pending);
            }
        }
    }
}
