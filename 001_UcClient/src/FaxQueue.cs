using System.Collections.Concurrent;
using System.Collections.Generic;
using NLog;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The faxes the client has handed to the server and not yet seen finished, by fax id.
    /// </summary>
    internal static class FaxQueue
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private static readonly ConcurrentDictionary<string, UccFax> m_faxesInProgress = new ConcurrentDictionary<string, UccFax>();

        internal static bool AreFaxesWaitingInQueue()
        {
            return !m_faxesInProgress.IsEmpty;
        }

        internal static void LoadFaxQueue()
        {
            m_logger.Trace("{0} faxes in progress", m_faxesInProgress.Count);
        }

        internal static void OnFaxStateChangedEvent(UccFaxStateChangedEvent faxStateChangedEvent)
        {
            if (faxStateChangedEvent?.Fax == null)
            {
                return;
            }
            m_faxesInProgress[faxStateChangedEvent.Fax.FaxId] = faxStateChangedEvent.Fax;
        }

        internal static void OnFaxRemovedEvent(UccFaxRemovedEvent faxRemovedEvent)
        {
            if (faxRemovedEvent != null)
            {
                m_faxesInProgress.TryRemove(faxRemovedEvent.FaxId, out UccFax _);
            }
        }

        internal static void ShowSendFaxDialog(string calledAddress, string faxId, string textFile, List<string> pdfFiles, bool deletePdfAfterSent)
        {
            m_logger.Error("Sending faxes is not available in this client: {0} to {1}", string.Join(", ", pdfFiles), calledAddress);
        }

        internal static void SendSerialFax(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes)
        {
            m_logger.Error("Sending serial faxes is not available in this client: {0}", serialFaxInputFile);
        }

        internal static void Dispose()
        {
            m_faxesInProgress.Clear();
        }
    }
}
