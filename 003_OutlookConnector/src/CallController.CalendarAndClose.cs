using System;
using System.Linq;
using System.ServiceModel;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    public partial class CallController
    {
        /// <summary>
        /// Follows the calendar's free/busy: its items' add, change and remove events re-check the
        /// state (the Items object is kept so its events stay subscribed), and a first check runs
        /// at once.
        /// </summary>
        internal void InitializeCalendar(Office.Folder calendarFolder)
        {
            m_calendarFolder = calendarFolder;
            var items = calendarFolder.Items;
            items.ItemAdd += Items_ItemAddOrChange;
            items.ItemChange += Items_ItemAddOrChange;
            items.ItemRemove += Items_ItemRemove;
            m_subscribedItemCollections.Add(items);
            CheckFreeBusyConditionDelayed();
        }

        /// <summary>
        /// The busy state of the appointments running now in the default calendar (out of office
        /// over busy over tentative over working elsewhere) and the time until the appointment that
        /// sets it ends. False when there is no calendar.
        /// </summary>
        internal bool GetFreeBusyInfoForDefaultCalendar(out Office.OlBusyStatus busyStatus, out TimeSpan remainingDuration)
        {
            busyStatus = Office.OlBusyStatus.olFree;
            remainingDuration = TimeSpan.Zero;
            if (m_calendarFolder == null)
                return false;

            var now = DateTime.Now;
            foreach (var appointment in m_calendarFolder.Items.OfType<Office.AppointmentItem>())
            {
                if (appointment.Start > now || appointment.End <= now)
                    continue;
                if (BusyRank(appointment.BusyStatus) < BusyRank(busyStatus))
                    continue;
                var remaining = appointment.End - now;
                if (BusyRank(appointment.BusyStatus) == BusyRank(busyStatus) && remaining <= remainingDuration)
                    continue;
                busyStatus = appointment.BusyStatus;
                remainingDuration = remaining;
            }
            return true;
        }

        private static int BusyRank(Office.OlBusyStatus status)
        {
            switch (status)
            {
                case Office.OlBusyStatus.olOutOfOffice: return 4;
                case Office.OlBusyStatus.olBusy: return 3;
                case Office.OlBusyStatus.olTentative: return 2;
                case Office.OlBusyStatus.olWorkingElsewhere: return 1;
                default: return 0;
            }
        }

        /// <summary>
        /// Ends the link to the client: calendar events off, callbacks unregistered, proxies closed
        /// (aborted when closing fails within 2 s). From the finalizer (disposing false) nothing is touched.
        /// </summary>
        private void Close(bool disposing)
        {
            if (!disposing)
                return;

            foreach (var items in m_subscribedItemCollections)
            {
                items.ItemAdd -= Items_ItemAddOrChange;
                items.ItemChange -= Items_ItemAddOrChange;
                items.ItemRemove -= Items_ItemRemove;
            }
            m_subscribedItemCollections.Clear();

            lock (m_lock)
            {
                if (m_connectedToUcClient)
                {
                    try
                    {
                        m_uccServerConnection.UnRegisterCallback();
                    }
                    catch (Exception e)
                    {
                        m_logger.ErrorException("UnRegisterCallback", e);
                    }
                }
                m_connectedToUcClient = false;

                foreach (var client in new ICommunicationObject[]
                         {
                             m_uccServerConnection, m_uccCallRequestsClient, m_uccSoftPhoneClient, m_uccCallListRequestsClient,
                             m_uccContactResolverClient, m_uccFunctionKeyRequestsClient, m_uccAddressbookRequestsClient
                         })
                {
                    if (client == null)
                        continue;
                    try
                    {
                        client.Close(TimeSpan.FromSeconds(2));
                    }
                    catch (Exception)
                    {
                        client.Abort();
                    }
                }
            }
        }
    }
}
