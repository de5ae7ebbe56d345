/*
 * Keeps a local cache of the user's FMC phone entries, read from the UCI server and rebuilt as a
 * whole on each update, and sends save and delete requests back to the server. ConnectToUci stores
 * the proxy, subscribes this object to FMC phone events and obtains the requests object;
 * GetInitialDataAsync should follow, so the first load runs on the base class's sequential action
 * queue. Both the initial load and the pushed fmcPhonesChangedEvent go through OnFmcPhonesChanged,
 * which converts each server FmcPhone into a UccFmcPhone and queues a UccFmcPhonesChangedEvent on
 * the server connection. The list object itself is the lock that guards the cache.
 */
namespace UccAPI
{
	using System;
	using System.Collections.Generic;
	using java.util;
	using de.cyteren.integration.uci.java.v30.messages.events;
	using de.cyteren.integration.uci.java.v30.messages.requests;
	using de.cyteren.integration.uci.java.v30.types;
	using de.cyteren.integration.uci.v30.client;
	using NLog;
	using ArrayList = java.util.ArrayList;

	/// <summary>
	/// FMC phone requests
	/// </summary>
	/// 
	public class UccFmcPhoneRequests : UccSequentialActionProcessor, UciFmcPhoneEvents
	{
		#region private
		/// <summary>
		/// Chosen once in the constructor: headless clients log under the server connection's
		/// logger name, all others under a logger named after this class.
		/// </summary>
		private readonly Logger m_logger;
		private readonly UccServerConnection m_serverConnection;

		private UciProxy m_proxy;
		/// <summary>
		/// Stays null when the proxy does not provide FMC phone requests; the initial load checks
		/// for that and leaves the cache empty.
		/// </summary>
		private UciFmcPhoneRequests m_fmcPhoneRequests;

		// is set to true when proxy was set and all requests could be initialized:
		private bool m_allRequestsInitialized;
		#endregion private

		//---------------------------------------------------------------------
		#region internal

		//---------------------------------------------------------------------
		internal UccServerConnection ServerConnection {
			get;
		}

		//---------------------------------------------------------------------
		internal bool IsHeadlessClient {
			get;
		}

		#endregion internal

		//---------------------------------------------------------------------
		#region private - variables

		private readonly List<UccFmcPhone> m_fmcPhones = new List<UccFmcPhone>();

		#endregion private - variables

		#region internal - construction etc

		//---------------------------------------------------------------------
		internal UccFmcPhoneRequests(UccServerConnection serverConnection)
		{
			ServerConnection = serverConnection;
			IsHeadlessClient = ServerConnection.IsHeadlessClient;
			if (IsHeadlessClient)
				m_logger = LogManager.GetLogger(ServerConnection.LoggerName);
			else
				m_logger = LogManager.GetCurrentClassLogger();

			m_serverConnection = serverConnection;
		}

		public new void Dispose()
		{
			base.Dispose();
		}

		//---------------------------------------------------------------------
		internal bool ConnectToUci(UciProxy proxy)
		{
			if (proxy == null)
				return false;

			// A repeated call with the same proxy is skipped only after a complete earlier
			// connect; after a failure or a disconnect the flag is false, so events are subscribed
			// again.
			if (proxy.Equals(m_proxy) && m_allRequestsInitialized)
			{
				m_logger.Trace("Already connected to proxy -> ignore");
				return true;
			}

			// Disconnect - if some proxy are already subscribed / called:
			this.DisconnectFromUci();
			// DisconnectFromUci runs first, so the old proxy's events are unsubscribed and the
			// cache is emptied before the new proxy is stored.
			m_proxy = proxy;

			try
			{
				// A proxy without FMC phone requests still counts as connected, with the requests
				// object left null.
				if (m_proxy.providesRequests(typeof(UciFmcPhoneRequests)))
				{
					m_proxy.subscribeEventsAsync(this, typeof(UciFmcPhoneEvents));
					m_fmcPhoneRequests = (UciFmcPhoneRequests)m_proxy.getRequests(typeof(UciFmcPhoneRequests));
				}

				m_allRequestsInitialized = true;
				return true;
			}
			catch (Exception ex)
			{
				// The flag stays false but m_proxy keeps the new proxy, so a later call with the
				// same proxy retries the full connect.
				m_logger.ErrorException("ConnectToUci failed", ex);
			}

			return false;
		}

		//---------------------------------------------------------------------
		internal void DisconnectFromUci()
		{
			// Without a proxy there is nothing to unsubscribe; the cache is still cleared and both
			// references are reset.
			if (m_proxy != null)
			{
				m_logger.Trace("");

				// invalidate all:
				m_allRequestsInitialized = false;

				// Unsubscribe events, method may throw an exception:
				try
				{
					m_logger.Trace("Unsubscribe events");

					// Requests may be null:
					if (m_proxy != null && m_fmcPhoneRequests != null)
						m_proxy.unsubscibeEvents(this, typeof(UciFmcPhoneEvents));
				}
				catch (Exception ex)
				{
					m_logger.ErrorException("DisconnectFromUci", ex);
				}
			}

			ClearData();

			m_fmcPhoneRequests = null;
			m_proxy = null;
		}

		//---------------------------------------------------------------------
		internal void ClearData()
		{
			lock (m_fmcPhones)
			{
				m_fmcPhones.Clear();
			}
		}

		//---------------------------------------------------------------------
		internal void GetInitialDataAsync()
		{
			// Running the load on the sequential queue keeps it in order with other queued actions
			// of this processor.
			EnqueueSequentialAction(GetAllFmcSettingsFromServer, "GetAllIFmcSettingsFromServer", false);
		}

		//---------------------------------------------------------------------
		private void GetAllFmcSettingsFromServer()
		{
			m_logger.Trace("");

			lock (m_fmcPhones)
			{
				// Clear list - in order to ensure that all entries get removed
				// when connection was lost
				m_fmcPhones.Clear();

				if (m_fmcPhoneRequests == null)
					return;

				// The server call happens while the lock is held, so GetCachedFmcPhones waits for
				// the reply; OnFmcPhonesChanged takes the same lock again, which works because a
				// Monitor lock can be re-entered by its own thread.
				List l_fmcPhonesList = m_fmcPhoneRequests.getFmcPhones();
				OnFmcPhonesChanged(l_fmcPhonesList);
			}
		}

		//---------------------------------------------------------------------
		private void OnFmcPhonesChanged(List fmcPhonesList)
		{
			m_logger.Trace("");

			try
			{
				lock (m_fmcPhones)
				{
					m_fmcPhones.Clear();

					// Elements that are not FmcPhone are skipped: a server list of three with one
					// null element leaves two cached entries. If an exception occurs mid-loop, the
					// entries added so far stay cached.
					for (int l_iIndex = 0; l_iIndex < fmcPhonesList.size(); l_iIndex++)
					{
						FmcPhone l_fmcPhone = fmcPhonesList.get(l_iIndex) as FmcPhone;
						if (l_fmcPhone != null)
						{
							UccFmcPhone l_uccFmcPhone = new UccFmcPhone(l_fmcPhone);
							TraceFmcPhone(l_uccFmcPhone);
							m_fmcPhones.Add(l_uccFmcPhone);
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}

			// The event is queued even after a caught exception, and it carries a copy of the
			// list, so later rebuilds do not change what listeners receive.
			ServerConnection.EventQueue.Enqueue(new UccFmcPhonesChangedEvent(new List<UccFmcPhone>(m_fmcPhones), false));
		}

		//---------------------------------------------------------------------
		//
		// public methods:
		//
		//---------------------------------------------------------------------

		public List<UccFmcPhone> GetCachedFmcPhones()
		{
			lock (m_fmcPhones)
			{
				// Returns a new list so callers can iterate while events rebuild the cache; the
				// UccFmcPhone objects inside are the cached ones.
				return new List<UccFmcPhone>(m_fmcPhones);
			}
		}

		//---------------------------------------------------------------------
		public void SaveFmcPhone(UccFmcPhone uccFmcPhone)
		{
			m_logger.Trace("");
			TraceFmcPhone(uccFmcPhone);

			try
			{
				// Every field and every schedule entry is copied into a new server object; the
				// local cache is not changed here and is rebuilt only by the initial load or
				// fmcPhonesChangedEvent.
				FmcPhone l_fmcPhone = new FmcPhone();
				l_fmcPhone.setFmcId(uccFmcPhone.FmcId);
				l_fmcPhone.setTelephoneId(uccFmcPhone.TelephoneId);
				l_fmcPhone.setActive(uccFmcPhone.Active);
				l_fmcPhone.setNumber(uccFmcPhone.Number);
				l_fmcPhone.setDelay(uccFmcPhone.Delay);
				l_fmcPhone.setConfirm(uccFmcPhone.ConfirmByDtmf);

				ArrayList l_schedules = new ArrayList();
				foreach (UccFmcPhoneScheduleEntry l_entry in uccFmcPhone.Schedules)
				{
					FmcScheduleEntry l_schedule = new FmcScheduleEntry();
					l_schedule.setMonday(l_entry.Monday);
					l_schedule.setTuesday(l_entry.Tuesday);
					l_schedule.setWednesday(l_entry.Wednesday);
					l_schedule.setThursday(l_entry.Thursday);
					l_schedule.setFriday(l_entry.Friday);
					l_schedule.setSaturday(l_entry.Saturday);
					l_schedule.setSunday(l_entry.Sunday);
					l_schedule.setTimeBegin(l_entry.TimeBegin);
					l_schedule.setTimeEnd(l_entry.TimeEnd);
					l_schedules.add(l_schedule);
				}
				l_fmcPhone.setSchedules(l_schedules);

				// If no requests object was obtained, this call throws inside the try, and the
				// exception is only logged.
				m_fmcPhoneRequests.saveFmcPhone(l_fmcPhone);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		//---------------------------------------------------------------------
		public void DeleteFmcPhone(UccFmcPhone uccFmcPhone)
		{
			m_logger.Trace("");
			TraceFmcPhone(uccFmcPhone);

			try
			{
				// Deletion sends a complete FmcPhone built the same way as in SaveFmcPhone, not
				// just its ids.
				FmcPhone l_fmcPhone = new FmcPhone();
				l_fmcPhone.setFmcId(uccFmcPhone.FmcId);
				l_fmcPhone.setTelephoneId(uccFmcPhone.TelephoneId);
				l_fmcPhone.setActive(uccFmcPhone.Active);
				l_fmcPhone.setNumber(uccFmcPhone.Number);
				l_fmcPhone.setDelay(uccFmcPhone.Delay);
				l_fmcPhone.setConfirm(uccFmcPhone.ConfirmByDtmf);

				ArrayList l_schedules = new ArrayList();
				foreach (UccFmcPhoneScheduleEntry l_entry in uccFmcPhone.Schedules)
				{
					FmcScheduleEntry l_schedule = new FmcScheduleEntry();
					l_schedule.setMonday(l_entry.Monday);
					l_schedule.setTuesday(l_entry.Tuesday);
					l_schedule.setWednesday(l_entry.Wednesday);
					l_schedule.setThursday(l_entry.Thursday);
					l_schedule.setFriday(l_entry.Friday);
					l_schedule.setSaturday(l_entry.Saturday);
					l_schedule.setSunday(l_entry.Sunday);
					l_schedule.setTimeBegin(l_entry.TimeBegin);
					l_schedule.setTimeEnd(l_entry.TimeEnd);
					l_schedules.add(l_schedule);
				}
				l_fmcPhone.setSchedules(l_schedules);

				m_fmcPhoneRequests.deleteFmcPhone(l_fmcPhone);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		//---------------------------------------------------------------------
		private void TraceFmcPhone(UccFmcPhone uccFmcPhone)
		{
			// Logs the phone's fields and then one line per schedule entry, at trace level only.
			m_logger.Trace("FMC ID: {0}, phone id: {1}, active: {2}, number: {3}, delay: {4}, confirm: {5}",
							uccFmcPhone.FmcId, uccFmcPhone.TelephoneId, uccFmcPhone.Active,
							uccFmcPhone.Number, uccFmcPhone.Delay, uccFmcPhone.ConfirmByDtmf);

			foreach (UccFmcPhoneScheduleEntry l_entry in uccFmcPhone.Schedules)
			{
				m_logger.Trace("Mo: {0} Tu: {1} We: {2} Th: {3} Fr: {4} Sa: {5} Su: {6} {7} - {8}",
								l_entry.Monday, l_entry.Tuesday, l_entry.Wednesday, l_entry.Thursday,
								l_entry.Friday, l_entry.Saturday, l_entry.Sunday, l_entry.TimeBegin, l_entry.TimeEnd);
			}
		}

		//---------------------------------------------------------------------
		//
		// UciFmcPhoneEvents begin
		//
		//---------------------------------------------------------------------
		public void fmcPhonesChangedEvent(List fmcPhonesList)
		{
			m_logger.Trace("");

			// Called through the event subscription made in ConnectToUci; the pushed list replaces
			// the whole cache rather than being merged.
			OnFmcPhonesChanged(fmcPhonesList);
		}
		#endregion internal - construction etc
	}

}
