// Phone stand-in: what the app has running off the UI thread (its task-pool scheduler's work and its HTTP requests), so that
// the phone can tell when the app has settled after a command.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Threading;

namespace Alrerel.Device
{
    public static class BackgroundWork
    {
        private static readonly TimeSpan _longest = TimeSpan.FromSeconds(2);
        private static int _running;
        private static int _watching;

        public static int Running => Volatile.Read(ref _running);

        // A scheduler that counts the work it has been given until the work has run or was cancelled (timers over 2 s don't count).
        public static IScheduler Counting(IScheduler inner) => new CountingScheduler(inner);

        // Counts the HTTP requests in flight in this process (System.Net.Http's diagnostic events).
        public static void WatchHttp()
        {
            if (Interlocked.Exchange(ref _watching, 1) == 0)
            {
                DiagnosticListener.AllListeners.Subscribe(new ListenerObserver());
            }
        }

        private sealed class CountingScheduler : IScheduler
        {
            private readonly IScheduler _inner;

            public CountingScheduler(IScheduler inner)
            {
                _inner = inner;
            }

            public DateTimeOffset Now => _inner.Now;

            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
            {
                return Run(TimeSpan.Zero, done => _inner.Schedule(state, (s, st) => Finish(done, () => action(this, st))));
            }

            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return Run(dueTime, done => _inner.Schedule(state, dueTime, (s, st) => Finish(done, () => action(this, st))));
            }

            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                return Run(dueTime - Now, done => _inner.Schedule(state, dueTime, (s, st) => Finish(done, () => action(this, st))));
            }

            private static IDisposable Run(TimeSpan dueTime, Func<Action, IDisposable> schedule)
            {
                if (dueTime > _longest)
                {
                    return schedule(() => { });
                }
                Interlocked.Increment(ref _running);
                var done = 0;
                Action finish = () =>
                {
                    if (Interlocked.Exchange(ref done, 1) == 0)
                    {
                        Interlocked.Decrement(ref _running);
                    }
                };
                var scheduled = schedule(finish);
                return Disposable.Create(() =>
                {
                    scheduled.Dispose();
                    finish();
                });
            }

            private static IDisposable Finish(Action done, Func<IDisposable> work)
            {
                try
                {
                    return work();
                }
                finally
                {
                    done();
                }
            }
        }

        private sealed class ListenerObserver : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(new HttpObserver(), name => name.StartsWith("System.Net.Http.HttpRequestOut", StringComparison.Ordinal));
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        private sealed class HttpObserver : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    Interlocked.Increment(ref _running);
                }
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    Interlocked.Decrement(ref _running);
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }
    }
}
