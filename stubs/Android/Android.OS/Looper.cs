// Stand-in for the Android platform: the main looper thread and handlers (Android.OS).
using System;
using System.Collections.Generic;
using System.Threading;
using Java.Lang;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        private readonly object gate = new object();
        private readonly List<(long Due, Action Work)> queue = new List<(long, Action)>();
        private System.Threading.Thread thread;
        private bool running, busy;

        private Looper()
        {
        }

        public static Looper MainLooper { get; } = new Looper();

        internal bool IsCurrentThread => System.Threading.Thread.CurrentThread == thread;
        private static long Now => System.Environment.TickCount64;

        internal bool IsRunning
        {
            get { lock (gate) return running; }
        }

        internal bool Enqueue(Action work, long delayMs)
        {
            lock (gate)
            {
                if (!running)
                    return false;
                long due = Now + System.Math.Max(0, delayMs);
                int i = queue.Count;
                while (i > 0 && queue[i - 1].Due > due)
                    i--;
                queue.Insert(i, (due, work));
                Monitor.PulseAll(gate);
                return true;
            }
        }

        internal void Start()
        {
            lock (gate)
            {
                if (running && thread != null && thread.IsAlive)
                    return;
                running = true;
                thread = new System.Threading.Thread(Loop) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        internal void Quit()
        {
            lock (gate)
            {
                running = false;
                queue.Clear();
                Monitor.PulseAll(gate);
            }
        }

        private void Loop()
        {
            var me = System.Threading.Thread.CurrentThread;
            while (true)
            {
                Action work;
                lock (gate)
                {
                    busy = false;
                    Monitor.PulseAll(gate);
                    while (true)
                    {
                        if (!running || thread != me)
                            return;
                        long wait = queue.Count == 0 ? -1 : queue[0].Due - Now;
                        if (wait <= 0 && queue.Count > 0)
                            break;
                        Monitor.Wait(gate, wait < 0 ? Timeout.Infinite : (int)System.Math.Min(wait, int.MaxValue));
                    }
                    work = queue[0].Work;
                    queue.RemoveAt(0);
                    busy = true;
                }
                App.AppHost.Guard(work);
            }
        }

        internal bool WaitIdle(int timeoutMs)
        {
            if (IsCurrentThread)
                return false;
            long end = Now + timeoutMs;
            lock (gate)
            {
                while (running && (busy || (queue.Count > 0 && queue[0].Due <= Now)))
                {
                    long left = end - Now;
                    if (left <= 0)
                        return false;
                    Monitor.Wait(gate, (int)System.Math.Min(left, 50));
                }
                return true;
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper looper;

        public Handler(Looper looper)
        {
            this.looper = looper;
        }

        /// <summary>
        /// Always binds to the main looper here; Android's parameterless Handler uses the calling
        /// thread's looper and throws when that thread has none.
        /// </summary>
        public Handler() : this(Looper.MainLooper)
        {
        }

        public Looper Looper => looper;
        public bool Post(Action action) => PostDelayed(action, 0);
        public bool Post(IRunnable r) => PostDelayed(r.Run, 0);
        public bool PostDelayed(IRunnable r, long delayMillis) => PostDelayed(r.Run, delayMillis);

        public bool PostDelayed(Action action, long delayMillis)
        {
            return looper.Enqueue(action, delayMillis);
        }
    }
}
