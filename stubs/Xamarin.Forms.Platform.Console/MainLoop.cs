// Stands in for the phone and the Xamarin.Forms renderer: the phone's main (UI) thread, its looper
// (posted work, BeginInvokeOnMainThread, Device.StartTimer, await continuations) and its idle detection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;

namespace Xamarin.Forms.Platform.Console
{
    public sealed class MainLoop : SynchronizationContext
    {
        sealed class LoopTimer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
        }

        public static MainLoop Instance { get; private set; }

        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback Callback, object State)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<LoopTimer> timers = new List<LoopTimer>();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Thread thread;
        long lastActivity;

        /// <summary>Called with each exception that app code throws on the loop.</summary>
        public Action<Exception> Crashed = e => System.Console.WriteLine("[crash] " + e);
        /// <summary>Called after each piece of work (the device checks the page on screen there).</summary>
        public Action AfterWork = () => { };

        MainLoop() => thread = Thread.CurrentThread;

        public static MainLoop Install()
        {
            Instance = new MainLoop();
            SetSynchronizationContext(Instance);
            return Instance;
        }

        public bool IsMainThread => Thread.CurrentThread == thread;
        long Now => clock.ElapsedMilliseconds;

        /// <summary>Marks that something happened (work queued, a request started or ended).</summary>
        public void Touch() => Interlocked.Exchange(ref lastActivity, Now);

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                lastActivity = Now;
                Monitor.PulseAll(gate);
            }
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = Math.Max(1, (long)interval.TotalMilliseconds);
            lock (gate)
            {
                timers.Add(new LoopTimer { Due = Now + ms, Interval = ms, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>Runs an action on the loop now (the caller is on the main thread), as one piece of work.</summary>
        public void RunNow(Action action) => Execute(action, true);

        void Execute(Action work, bool isNewWork)
        {
            var previous = SynchronizationContext.Current;
            SetSynchronizationContext(this);
            try
            {
                work();
            }
            catch (Exception e)
            {
                Crashed(e);
            }
            try
            {
                AfterWork();
            }
            catch (Exception e)
            {
                Crashed(e);
            }
            SetSynchronizationContext(previous ?? this);
            if (isNewWork)
                Touch(); // quiet time counts from the end of posted work; timer ticks alone don't keep the app busy
        }

        /// <summary>Runs one piece of work, waiting for one until the deadline; false if none came.</summary>
        public bool RunOnce(long deadline)
        {
            Action work = null;
            bool isNewWork = true;
            lock (gate)
            {
                while (work == null)
                {
                    if (queue.Count > 0)
                    {
                        var (callback, state) = queue.Dequeue();
                        work = () => callback(state);
                        break;
                    }
                    LoopTimer next = null;
                    foreach (var t in timers)
                        if (next == null || t.Due < next.Due)
                            next = t;
                    long now = Now;
                    if (next != null && next.Due <= now)
                    {
                        timers.Remove(next);
                        isNewWork = false;
                        work = () =>
                        {
                            if (next.Callback())
                                lock (gate)
                                {
                                    next.Due = Now + next.Interval;
                                    timers.Add(next);
                                }
                        };
                        break;
                    }
                    long until = next == null ? deadline : Math.Min(deadline, next.Due);
                    if (until <= now)
                        return false;
                    Monitor.Wait(gate, (int)Math.Min(until - now, int.MaxValue));
                }
            }
            Execute(work, isNewWork);
            return true;
        }

        /// <summary>Runs the loop for the given time (timers fire on real time).</summary>
        public void RunFor(TimeSpan time)
        {
            long deadline = Now + (long)time.TotalMilliseconds;
            while (Now < deadline)
                RunOnce(deadline);
        }

        /// <summary>
        /// Runs until the app is idle: nothing queued, no web request under way (long-lived streams
        /// excluded) and no new work for <paramref name="quietMs"/>; gives up after <paramref name="maxMs"/>.
        /// </summary>
        public void RunUntilIdle(int quietMs, int maxMs)
        {
            long deadline = Now + maxMs;
            while (Now < deadline)
            {
                bool queued;
                lock (gate)
                    queued = queue.Count > 0;
                long quietFor = Now - Interlocked.Read(ref lastActivity);
                if (!queued && quietFor >= quietMs && HttpWatch.InFlight == 0)
                    return;
                RunOnce(Math.Min(deadline, Now + 25));
            }
        }

        /// <summary>Runs the loop until the condition holds (polled between pieces of work).</summary>
        public void RunUntil(Func<bool> condition)
        {
            while (!condition())
                RunOnce(Now + 20);
        }
    }

    /// <summary>Counts the app's web requests under way, through the HttpClient diagnostics events.</summary>
    sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        static readonly ConcurrentDictionary<HttpRequestMessage, byte> inFlight = new ConcurrentDictionary<HttpRequestMessage, byte>();
        static MainLoop loop;
        static IDisposable subscription;

        public static int InFlight => inFlight.Count;

        public static void Start(MainLoop mainLoop)
        {
            loop = mainLoop;
            subscription = DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
                listener.Subscribe(this);
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            var request = e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) as HttpRequestMessage;
            if (request == null)
                return;
            switch (e.Key)
            {
                case "System.Net.Http.HttpRequestOut.Start":
                case "System.Net.Http.Request":
                    if (!IsStream(request))
                        inFlight.TryAdd(request, 0);
                    break;
                case "System.Net.Http.HttpRequestOut.Stop":
                    inFlight.TryRemove(request, out _);
                    break;
                default:
                    return;
            }
            loop?.Touch();
        }

        // SignalR's receiving connections (server-sent events, long polling) stay open: not "work under way".
        static bool IsStream(HttpRequestMessage request)
        {
            var uri = request.RequestUri;
            if (uri == null || !uri.Query.Contains("transport="))
                return false;
            var path = uri.AbsolutePath.TrimEnd('/');
            return path.EndsWith("/connect") || path.EndsWith("/reconnect") || path.EndsWith("/poll");
        }

        public void OnCompleted() { }
        public void OnError(Exception error) { }
    }
}
