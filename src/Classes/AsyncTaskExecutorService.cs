/*
 * Runs one background computation on a single-thread Java executor and hands progress and the
 * result back to the main looper's thread, in the shape of Android's AsyncTask callbacks. Execute
 * calls OnPreExecute on the caller's thread, then queues a runnable that calls DoInBackground and
 * posts OnPostExecute to the handler. PublishProgress can be called from DoInBackground to post
 * OnProgressUpdate the same way. The base OnPostExecute shuts the executor down, after which the
 * executor rejects further work, so one instance serves one run.
 */
using System;
using Android.OS;
using Java.Lang;
using Java.Util.Concurrent;

namespace WELTEVIA.APP.Classes
{
    public abstract class AsyncTaskExecutorService<Params, Progress, Result> 
    {
        private IExecutorService executor;
        private Handler handler;

        protected abstract Result DoInBackground(params Java.Lang.Object[] @params);

        public bool IsCancelled
        {
            get { return executor.IsTerminated; }
        }

        public bool IsCompleted
        {
            get { return executor.IsShutdown || executor.IsTerminated; }
        }
        protected AsyncTaskExecutorService() : base()
        {
            executor = Executors.NewSingleThreadExecutor();
            if (handler == null)
                handler = new Handler(Looper.MainLooper);
        }
        public IExecutorService GetExecutor()
        {
            return executor;
        }
        protected virtual void OnPreExecute()
        {
        }
        protected virtual void OnProgressUpdate(Progress progress)
        {
        }
        public void PublishProgress(Progress progress)
        {
            // Post update on client thread
            handler.Post(() => OnProgressUpdate(progress));
        }
        public void Execute()
        {
            // Passes a null array, so DoInBackground receives null rather than an empty array.
            Execute(null);
        }
        public void ExecuteOnExecutor(params Java.Lang.Object[] @params)
        {
            Execute(@params);
        }
        public void Execute(params Java.Lang.Object[] @params)
        {
            OnPreExecute();
            executor.Execute(new Java.Lang.Runnable(() =>
            {
                var result = DoInBackground(@params);
                handler.Post(() => OnPostExecute(result));
            }));
        }
        protected virtual void OnPostExecute(Result v)
        {
            // Cleanup on client thread
            Cancel();
        }

        /// <summary>
        /// The flag is not consulted; ShutdownNow always interrupts a running task.
        /// </summary>
        public void Cancel(bool mayInterruptIfRunning)
        {
            Cancel();
        }
        public void Cancel()
        {

            try
            {
                if (executor != null)
                    executor.ShutdownNow();
            }
            catch (System.Exception)
            {

            }
        }

        public bool isCancelled
        {
            // Unlike IsCancelled, this is also true once shutdown has been requested or the
            // executor is null.
            get { return executor == null || executor.IsTerminated || executor.IsShutdown; }
        }
    }
}
