using System;
using System.Collections.Generic;
using System.Threading;

namespace WPFExplorer
{
    /// <summary>
    /// One lowest-priority thread works through the queued items in order, then waits until more
    /// are added. The thread starts with the queue.
    /// </summary>
    class BackgroundQueue<T>
    {
        List<T> list = new List<T>();
        ManualResetEvent wait = new ManualResetEvent(false);
        Action<T> work;

        public BackgroundQueue(Action<T> work)
        {
            this.work = work;
            Thread t = new Thread(run);
            t.IsBackground = true;
            t.Priority = ThreadPriority.Lowest;
            t.Start();
        }

        /// <summary>
        /// An item that is still queued is not added twice.
        /// </summary>
        public void Add(T item)
        {
            lock (list)
            {
                if (!list.Contains(item)) list.Add(item);
                wait.Set();
            }
        }

        void run()
        {
            while (true)
            {
                T item = default(T);
                bool found = false;
                lock (list)
                {
                    if (list.Count > 0)
                    {
                        item = list[0];
                        list.RemoveAt(0);
                        found = true;
                    }
                    else wait.Reset();
                }
                if (!found)
                {
                    wait.WaitOne();
                    continue;
                }
                try
                {
                    work(item);
                }
                catch (Exception) { }
            }
        }
    }
}
