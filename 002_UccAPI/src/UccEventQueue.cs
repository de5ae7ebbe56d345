using System;
using System.Collections.Generic;
using NLog;

namespace UccAPI
{
    /// <summary>
    /// Hands the events of the server connection to the registered handlers, one event after the
    /// other on the queue's own thread, so a producer never waits for the client. A handler may
    /// ask for some event groups only. While paused, events are kept and handed on at resume.
    /// </summary>
    public class UccEventQueue : UccSequentialActionProcessor
    {
        private readonly Logger m_logger;
        private readonly List<KeyValuePair<UccEventHandler, UccEventTypeFilter[]>> m_handlers = new List<KeyValuePair<UccEventHandler, UccEventTypeFilter[]>>();
        private readonly List<UccEventBase> m_pausedEvents = new List<UccEventBase>();
        private bool m_isPaused;

        internal UccEventQueue(string loggerName)
        {
            m_logger = string.IsNullOrEmpty(loggerName) ? LogManager.GetCurrentClassLogger() : LogManager.GetLogger(loggerName);
        }

        /// <summary>
        /// Registers a handler for all events, or only for the given groups.
        /// </summary>
        public void AddEventHandler(UccEventHandler handler, params UccEventTypeFilter[] filters)
        {
            if (handler == null)
            {
                return;
            }

            lock (m_handlers)
            {
                m_handlers.Add(new KeyValuePair<UccEventHandler, UccEventTypeFilter[]>(handler, filters ?? new UccEventTypeFilter[0]));
            }
        }

        public void RemoveEventHandler(UccEventHandler handler)
        {
            lock (m_handlers)
            {
                m_handlers.RemoveAll(entry => entry.Key == handler);
            }
        }

        public void Enqueue(UccEventBase uccEvent)
        {
            if (uccEvent == null)
            {
                return;
            }

            lock (m_pausedEvents)
            {
                if (m_isPaused)
                {
                    m_pausedEvents.Add(uccEvent);
                    return;
                }
            }

            EnqueueSequentialAction(() => Dispatch(uccEvent), uccEvent.EventType.ToString());
        }

        public void Pause(bool pause)
        {
            List<UccEventBase> heldEvents;
            lock (m_pausedEvents)
            {
                m_isPaused = pause;
                if (pause)
                {
                    return;
                }
                heldEvents = new List<UccEventBase>(m_pausedEvents);
                m_pausedEvents.Clear();
            }

            foreach (var uccEvent in heldEvents)
            {
                Enqueue(uccEvent);
            }
        }

        private void Dispatch(UccEventBase uccEvent)
        {
            List<KeyValuePair<UccEventHandler, UccEventTypeFilter[]>> handlers;
            lock (m_handlers)
            {
                handlers = new List<KeyValuePair<UccEventHandler, UccEventTypeFilter[]>>(m_handlers);
            }

            foreach (var entry in handlers)
            {
                if (entry.Value.Length != 0 && Array.IndexOf(entry.Value, uccEvent.EventFilter) < 0)
                {
                    continue;
                }

                try
                {
                    entry.Key(uccEvent);
                }
                catch (Exception e)
                {
                    m_logger.ErrorException($"Handler for {uccEvent}", e);
                }
            }
        }
    }
}
