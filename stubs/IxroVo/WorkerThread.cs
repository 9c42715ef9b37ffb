// Part of the engine stand-in (IxroVo): a thread of the engine's own, such as the one that answers
// commands or the data channel's, that runs the work posted to it in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace IxroVo
{
    internal class WorkerThread
    {
        private BlockingCollection<Action> m_Queue = new BlockingCollection<Action>();
        private Thread m_Thread = null;
        private string m_Name;

        internal WorkerThread(string Name)
        {
            m_Name = Name;
        }

        /// <summary>
        /// Runs the work on this thread, in the order posted; the thread starts with the first.
        /// </summary>
        internal void Post(Action Work)
        {
            lock (m_Queue)
            {
                if (m_Thread == null)
                {
                    m_Thread = new Thread(Run);
                    m_Thread.IsBackground = true;
                    m_Thread.Name = m_Name;
                    m_Thread.Start();
                }
            }
            m_Queue.Add(Work);
        }

        private void Run()
        {
            foreach (Action work in m_Queue.GetConsumingEnumerable())
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("{0}: {1}", m_Name, ex);
                }
            }
        }
    }
}
