// Stand-in for the phone's main (UI) thread that the Xamarin.Forms platform runs the app on; no renderer.
// One thread with its own SynchronizationContext, so async code started there continues there.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Forms.Headless
{
    internal sealed class MainLoop : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
            new BlockingCollection<(SendOrPostCallback, object)>();
        private readonly HashSet<Timer> _timers = new HashSet<Timer>();
        private readonly Thread _thread;

        public MainLoop()
        {
            _thread = new Thread(Loop) { IsBackground = true, Name = "Forms.Headless main loop" };
            _thread.Start();
        }

        /// <summary>Raised on the loop for an exception that escaped a work item (an app crash on a phone).</summary>
        public event Action<Exception> UnhandledException;

        public bool IsCurrent => Thread.CurrentThread == _thread;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException("The main loop work item failed: " + error.Message, error);
        }

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Xamarin.Forms' Device.StartTimer: after each interval the callback runs on the loop, again while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again;
                try
                {
                    again = callback();
                }
                catch
                {
                    Forget(timer);
                    throw;
                }
                if (again)
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
                else
                    Forget(timer);
            }));
            lock (_timers)
                _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        private void Forget(Timer timer)
        {
            lock (_timers)
                _timers.Remove(timer);
            timer.Dispose();
        }

        private void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    UnhandledException?.Invoke(e);
                }
            }
        }
    }
}
