/*
 * Runs DataLoader jobs one at a time, in the order they were queued, each on a fresh
 * BackgroundWorker. AddLoadingQueue enqueues a loader with an optional completion action and calls
 * ExecuteQueue, which starts the head of the queue only when no job is current. When a worker
 * finishes, its completion handler raises WorkerCompleted, runs the job's action, clears the
 * current job and calls ExecuteQueue again, so the queue drains as a chain. Worker progress
 * reaches listeners through ProgressChanged.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace NetworkModule
{
    public class DataLoadingManager
    {
        public static DataLoadingManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DataLoadingManager();
                return _instance;
            }
        }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<RunWorkerCompletedEventArgs> WorkerCompleted;

        /// <summary>
        /// True while a worker is still running or any job waits in the queue.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                if (m_bgworker != null && m_bgworker.IsBusy)
                    return true;
                if (m_LoadingQueue.Count > 0)
                    return true;
                return false;
            }
        }

        public void AddLoadingQueue(DataLoader loader, Action action)
        {
            lock (m_QueueLocker)
            {
                m_LoadingQueue.Enqueue(new LoaderPack { Loader = loader, Completed = action });
            }
            ExecuteQueue();
        }

        public void ExecuteQueue()
        {
            // Quick exit without the lock; the check is repeated inside it so two callers cannot
            // both take a job.
            if (m_CurrentLoader != null)
                return;

            LoaderPack started = null;
            lock (m_QueueLocker)
            {
                if (m_CurrentLoader != null)
                    return;
                if (m_LoadingQueue.Count > 0)
                {
                    m_CurrentLoader = m_LoadingQueue.Peek();
                    m_LoadingQueue.Dequeue();
                    started = m_CurrentLoader;
                }
            }

            if (started != null)
            {
                // Each job gets its own worker, and m_bgworker is replaced, so IsBusy and
                // CancelQueue see only the latest one.
                m_bgworker = new BackgroundWorker();
                { 
                    m_bgworker.WorkerSupportsCancellation = true;
                    m_bgworker.WorkerReportsProgress = true;
                    m_bgworker.DoWork += new DoWorkEventHandler(started.Loader.WorkLoading);
                    m_bgworker.ProgressChanged += new ProgressChangedEventHandler(bgworker_ProgressChanged);
                    m_bgworker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgworker_RunWorkerCompleted);
                    m_bgworker.RunWorkerAsync();
                }
            }
        }

        /// <summary>
        /// Acts only while a worker is busy: pending jobs are dropped, then cancellation is
        /// requested, which the running handler must notice through CancellationPending; its
        /// completion handling still runs.
        /// </summary>
        public void CancelQueue()
        {
            if (m_bgworker != null && m_bgworker.IsBusy)
            {
                lock (m_QueueLocker)
                {
                    m_LoadingQueue.Clear();
                }
                m_bgworker.CancelAsync();
            }
        }

        void bgworker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (ProgressChanged != null)
                ProgressChanged(sender, e);
        }
        /// <summary>
        /// WorkerCompleted fires before the job's own action, and the current job is cleared before
        /// ExecuteQueue so the next one can start.
        /// </summary>
        void bgworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (WorkerCompleted != null)
                WorkerCompleted(sender, e);
            if (m_CurrentLoader != null)
            {
                if (m_CurrentLoader.Completed != null)
                    m_CurrentLoader.Completed();
                m_CurrentLoader = null;
            }
            ExecuteQueue();
        }

        private static DataLoadingManager _instance;

        public DataLoadingManager() { }

        private BackgroundWorker m_bgworker;

        class LoaderPack
        {
            public DataLoader Loader;
            public Action Completed;
        }

        private Queue<LoaderPack> m_LoadingQueue = new Queue<LoaderPack>();
        private object m_QueueLocker = new object();
        private LoaderPack m_CurrentLoader;
    }
}
