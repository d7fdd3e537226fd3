// Stand-in for the Android platform: java.util.concurrent executors (Java.Util.Concurrent).
using System.Collections.Generic;
using System.Threading;
using Java.Lang;

namespace Java.Util.Concurrent
{
    public class RejectedExecutionException : Java.Lang.Exception
    {
        public RejectedExecutionException(string message) : base(message)
        {
        }
    }

    public interface IExecutorService
    {
        void Execute(IRunnable command);
        bool IsShutdown { get; }
        bool IsTerminated { get; }
        IList<IRunnable> ShutdownNow();
    }

    public static class Executors
    {
        public static IExecutorService NewSingleThreadExecutor() => new SingleThreadExecutor();
    }

    internal sealed class SingleThreadExecutor : Java.Lang.Object, IExecutorService
    {
        private readonly Queue<IRunnable> queue = new Queue<IRunnable>();
        private System.Threading.Thread worker;
        private bool shutdown;

        public bool IsShutdown
        {
            get { lock (queue) return shutdown; }
        }

        public bool IsTerminated
        {
            get { lock (queue) return shutdown && (worker == null || !worker.IsAlive); }
        }

        public void Execute(IRunnable command)
        {
            lock (queue)
            {
                if (shutdown)
                    throw new RejectedExecutionException("Task rejected: executor has been shut down");
                // A null command is queued here, whereas Java's execute throws
                // NullPointerException for it.
                queue.Enqueue(command);
                if (worker == null)
                {
                    // Threads here are background threads with one fixed name, unlike Java's
                    // default thread factory, which makes non-daemon threads named pool-N-thread-M
                    // that keep the process alive.
                    worker = new System.Threading.Thread(Loop) { IsBackground = true, Name = "pool-thread" };
                    worker.Start();
                }
                Monitor.PulseAll(queue);
            }
        }

        private void Loop()
        {
            while (true)
            {
                try
                {
                    IRunnable next;
                    lock (queue)
                    {
                        while (queue.Count == 0 && !shutdown)
                            Monitor.Wait(queue);
                        if (queue.Count == 0)
                            return;
                        next = queue.Dequeue();
                    }
                    Android.App.AppHost.Guard(next.Run);
                }
                catch (ThreadInterruptedException)
                {
                }
            }
        }

        public IList<IRunnable> ShutdownNow()
        {
            lock (queue)
            {
                shutdown = true;
                var pending = new List<IRunnable>(queue);
                queue.Clear();
                if (worker != null && worker.IsAlive && worker != System.Threading.Thread.CurrentThread)
                    worker.Interrupt();
                Monitor.PulseAll(queue);
                return pending;
            }
        }
    }
}
