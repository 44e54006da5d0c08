// Stand-in for the Android OS pieces the head uses (Android.OS, Android.Util, Android.Media, Android.Net,
// Android.Provider), with the main Looper: the app's one UI thread and the phone's clock, which moves only
// when the phone lets time pass.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle
    {
    }

    public class PersistableBundle
    {
    }

    public sealed class Looper : SynchronizationContext
    {
        readonly object _lock = new object();
        readonly List<(long Due, long Seq, Action Action)> _queue = new List<(long, long, Action)>();
        long _seq;
        long _uptime;
        int _operations;
        bool _running;
        bool _quit;

        public static Looper MainLooper { get; private set; }

        public static event Action<Exception> UncaughtException;

        public Thread Thread { get; private set; }

        public long UptimeMillis { get { lock (_lock) return _uptime; } }

        public static void PrepareMainLooper()
        {
            // Calling this again just replaces the main looper here; Android throws when the main
            // looper has already been prepared.
            MainLooper = new Looper { Thread = Thread.CurrentThread };
        }

        /// <summary>Runs the messages of the main looper on this thread until Quit or a crash.</summary>
        public static void Loop()
        {
            Looper looper = MainLooper;
            SetSynchronizationContext(looper);
            while (true)
            {
                Action action;
                lock (looper._lock)
                {
                    while (!looper._quit && looper.DueIndex() < 0)
                        Monitor.Wait(looper._lock);
                    if (looper._quit)
                        return;
                    int i = looper.DueIndex();
                    action = looper._queue[i].Action;
                    looper._queue.RemoveAt(i);
                    looper._running = true;
                }
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Here an exception from a message stops the loop and goes to
                    // UncaughtException; on Android it propagates out of Loop and, left unhandled,
                    // ends the app.
                    looper.Quit();
                    UncaughtException?.Invoke(e);
                    return;
                }
                finally
                {
                    lock (looper._lock)
                    {
                        looper._running = false;
                        Monitor.PulseAll(looper._lock);
                    }
                }
            }
        }

        int DueIndex()
        {
            int best = -1;
            for (int i = 0; i < _queue.Count; i++)
                if (_queue[i].Due <= _uptime && (best < 0 || _queue[i].Due < _queue[best].Due || (_queue[i].Due == _queue[best].Due && _queue[i].Seq < _queue[best].Seq)))
                    best = i;
            return best;
        }

        public void Quit()
        {
            lock (_lock)
            {
                _quit = true;
                Monitor.PulseAll(_lock);
            }
        }

        public bool IsQuit { get { lock (_lock) return _quit; } }

        public void Post(Action action, long delayMillis = 0)
        {
            lock (_lock)
            {
                _queue.Add((_uptime + delayMillis, _seq++, action));
                Monitor.PulseAll(_lock);
            }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // async void methods started on the UI thread count as work in progress until they end
        public override void OperationStarted() => Interlocked.Increment(ref _operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

        public int Operations => Volatile.Read(ref _operations);

        /// <summary>True when no message is due now and none is running.</summary>
        public bool IsIdle { get { lock (_lock) return !_running && DueIndex() < 0; } }

        /// <summary>The uptime at which the next message is due, or null.</summary>
        public long? NextDue
        {
            get
            {
                lock (_lock)
                {
                    long? next = null;
                    foreach (var m in _queue)
                        if (next == null || m.Due < next)
                            next = m.Due;
                    return next;
                }
            }
        }

        /// <summary>Moves the clock forward; messages falling due run.</summary>
        public void SetUptime(long uptime)
        {
            lock (_lock)
            {
                if (uptime > _uptime)
                    _uptime = uptime;
                Monitor.PulseAll(_lock);
            }
        }
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine(tag + ": " + msg);
            // Always 0 here; Android's Log.d returns the number of bytes written.
            return 0;
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        public Uri(string uri)
        {
            Text = uri;
        }

        public string Text { get; }

        public override string ToString() => Text;
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Ringtone = 1,
        Notification = 2,
        Alarm = 4
    }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
        {
            return new Android.Net.Uri("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }
}
