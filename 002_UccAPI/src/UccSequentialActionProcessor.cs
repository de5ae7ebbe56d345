using System;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace UccAPI
{
    /// <summary>
    /// Runs queued actions one after another on one worker thread, in the order they were queued;
    /// queued events likewise on a second worker. After Dispose has begun only essential actions
    /// still run; the others are dropped.
    /// </summary>
    public class UccSequentialActionProcessor : IDisposable
    {
        private static readonly Logger m_sequentialLogger = LogManager.GetCurrentClassLogger();

        private readonly Queue<(Action Action, string Info, bool IsEssential)> m_actions = new Queue<(Action Action, string Info, bool IsEssential)>();
        private readonly object m_actionsLock = new object();
        private Thread m_workerThread;
        private volatile bool m_isTerminating;
        private UccSequentialActionProcessor m_eventProcessor;

        public UccSequentialActionProcessor()
        {
        }

        /// <summary>
        /// True once Dispose has begun; long running actions check it to stop early.
        /// </summary>
        public bool IsTerminating
        {
            get { return m_isTerminating; }
        }

        public void EnqueueSequentialAction(Action action, string info, bool isEssential = false)
        {
            if (action == null)
            {
                return;
            }

            lock (m_actionsLock)
            {
                if (m_isTerminating && !isEssential)
                {
                    m_sequentialLogger.Trace("Terminating, drop {0}", info);
                    return;
                }

                m_actions.Enqueue((action, info, isEssential));

                if (m_workerThread == null)
                {
                    m_workerThread = new Thread(ProcessActions) { IsBackground = true, Name = GetType().Name };
                    m_workerThread.Start();
                }
                else
                {
                    Monitor.Pulse(m_actionsLock);
                }
            }
        }

        /// <summary>
        /// Events from the servers have their own queue and worker and are handled in the order
        /// they arrive, also while an action runs: an action that waits for a call state (e.g.
        /// HoldOrDisconnectPrimaryCall) sees the events that arrive meanwhile.
        /// </summary>
        public void EnqueueSequentialEvent(Action action, string info, bool isEssential = false)
        {
            UccSequentialActionProcessor events;
            lock (m_actionsLock)
            {
                events = m_eventProcessor ?? (m_eventProcessor = new UccSequentialActionProcessor { m_isTerminating = m_isTerminating });
            }
            events.EnqueueSequentialAction(action, info, isEssential);
        }

        private void ProcessActions()
        {
            while (true)
            {
                (Action Action, string Info, bool IsEssential) next;
                lock (m_actionsLock)
                {
                    while (m_actions.Count == 0)
                    {
                        if (m_isTerminating)
                        {
                            m_workerThread = null;
                            return;
                        }
                        Monitor.Wait(m_actionsLock);
                    }
                    next = m_actions.Dequeue();
                }

                if (m_isTerminating && !next.IsEssential)
                {
                    continue;
                }

                try
                {
                    next.Action();
                }
                catch (Exception e)
                {
                    m_sequentialLogger.ErrorException(next.Info, e);
                }
            }
        }

        /// <summary>
        /// Stops the worker after the essential actions still queued. Waits for it at most five
        /// seconds, and not at all when called from an action on the worker itself.
        /// </summary>
        public void Dispose()
        {
            Thread worker;
            lock (m_actionsLock)
            {
                m_isTerminating = true;
                worker = m_workerThread;
                Monitor.PulseAll(m_actionsLock);
            }

            if (worker != null && worker != Thread.CurrentThread)
            {
                worker.Join(5000);
            }
            m_eventProcessor?.Dispose();
        }
    }
}
