using System;
using System.Collections.Concurrent;
using System.Threading;
using SYLELIN.Utility.Logging;

namespace SYLELIN.SDOCT.BackgroundProcessing
{
    /// <summary>
    /// Runs queued jobs on one background thread. Jobs wait in the queue until SignalWorkItem wakes
    /// the thread (the application signals after each saved scan); a failing job is logged and the
    /// next one runs.
    /// </summary>
    public sealed class BackgroundProcessor
    {
        private static readonly Lazy<BackgroundProcessor> _instance = new Lazy<BackgroundProcessor>(() => new BackgroundProcessor());
        private readonly ConcurrentQueue<Action> _jobs = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent _signal = new AutoResetEvent(false);

        private BackgroundProcessor()
        {
            new Thread(Run) { IsBackground = true, Name = "BackgroundProcessor" }.Start();
        }

        public static BackgroundProcessor Instance
        {
            get { return _instance.Value; }
        }

        public void Enqueue(Action job)
        {
            _jobs.Enqueue(job);
        }

        public void SignalWorkItem()
        {
            _signal.Set();
        }

        private void Run()
        {
            while (true)
            {
                _signal.WaitOne();
                Action job;
                while (_jobs.TryDequeue(out job))
                {
                    try
                    {
                        job();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error("Background job failed", ex);
                    }
                }
            }
        }
    }
}
