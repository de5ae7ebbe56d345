/*
 * Keeps a single subscription to the SelectionChange event of Outlook's active explorer and passes
 * each new selection, as a plain list of items, to the subclass's OnSelectionChanged.
 * StartObserving has to run before any event arrives. Calling it again moves the subscription to
 * whichever explorer is active at that moment, and StopObserving drops it. Exceptions from Outlook
 * or from the subclass are logged and not thrown, so none of them reaches Outlook's event source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>
    /// Follows the selection in Outlook's active explorer; EmailController and ContactController
    /// turn the selected items into what the view shows.
    /// </summary>
    public abstract class ExplorerSelectionObserver
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private readonly Office.Application m_application;
        private Office.Explorer m_explorer;

        protected ExplorerSelectionObserver(Office.Application application)
        {
            m_application = application;
        }

        /// <summary>False when Outlook has no explorer open.</summary>
        public bool StartObserving()
        {
            try
            {
                // The old subscription is dropped first, so calling this again never leaves two
                // handlers firing.
                StopObserving();
                m_explorer = m_application.ActiveExplorer();
                if (m_explorer == null)
                    return false;
                m_explorer.SelectionChange += OnSelectionChange;
                return true;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Cannot observe the explorer's selection", e);
                return false;
            }
        }

        public void StopObserving()
        {
            if (m_explorer == null)
                return;
            m_explorer.SelectionChange -= OnSelectionChange;
            m_explorer = null;
        }

        private void OnSelectionChange()
        {
            try
            {
                OnSelectionChanged(m_explorer.Selection.Cast<object>().ToList());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Selection change", e);
            }
        }

        protected abstract void OnSelectionChanged(List<object> selectedItems);
    }
}
