// Part of the device stand-in: the phone's main (UI) thread. Work posted to it runs in order on
// one thread, awaits inside it come back to it, and MAUI's dispatcher and MainThread use it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace DeviceStandIn
{
    public sealed class UiLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int pending;

        public UiLoop()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception ex) { Console.WriteLine("[device] uncaught: " + ex); }
                finally { Interlocked.Decrement(ref pending); }
            }
        }

        public bool IsMainThread => Thread.CurrentThread == thread;

        public void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>Runs func on the main thread and waits for its result.</summary>
        public T Run<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { done.SetResult(func()); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public void Run(Action action) => Run(() => { action(); return true; });

        /// <summary>Waits until the main thread has had nothing to do for a while.</summary>
        public void Settle(int quietMs = 300, int maxMs = 10000)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            int quiet = 0;
            while (quiet < quietMs && clock.ElapsedMilliseconds < maxMs)
            {
                Thread.Sleep(50);
                quiet = Volatile.Read(ref pending) == 0 ? quiet + 50 : 0;
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

        public bool IsDispatchRequired => !IsMainThread;
        public bool Dispatch(Action action) { Post(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Post(action));
            return true;
        }
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("no timers on this device");
        public IDispatcher GetForCurrentThread() => this;
    }
}
