using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using NLog;

namespace OutlookConnector
{
    /// <summary>
    /// The add-in's UI thread: MainControlViewModel updates its bound collections through it
    /// (Invoke, BeginInvoke) and Rx observes on it (as a SynchronizationContext). It takes the name
    /// the view model uses for WPF's dispatcher, whose Invoke(Action) Mono lacks and whose
    /// cross-thread Invoke never returns under Mono. Invoke from the UI thread itself runs at once.
    /// </summary>
    public class Dispatcher : SynchronizationContext
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly Thread m_thread;

        public Dispatcher(string name)
        {
            m_thread = new Thread(Run) { Name = name, IsBackground = true };
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == m_thread;
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception comes back to the caller.</summary>
        public void Invoke(Action action)
        {
            if (CheckAccess())
            {
                action();
                return;
            }

            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                m_queue.Add(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public void BeginInvoke(Action action)
        {
            m_queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            m_queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => d(state));
        }

        /// <summary>Ends the UI thread after the actions queued so far.</summary>
        public void InvokeShutdown()
        {
            m_queue.CompleteAdding();
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in m_queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("UI thread action failed", e);
                }
            }
        }
    }
}
