/*
 * Caches the server's redirect settings for calls with no group and for each known group, covering
 * the ALWAYS, BUSY and TIMEOUT types, and writes changed settings back. ConnectToUci subscribes to
 * redirect events and obtains the requests object; GetInitialDataAsync then loads everything on a
 * thread-pool task and queues one full-list UccRedirectionsChangedEvent with flag false. Pushed
 * redirectSettingsChanged events are merged into the cache by type, group id and called number,
 * and queue an event with flag true that lists only the pushed entries. Set calls run on the base
 * class's sequential queue; they change cached objects in place and then write either one setting
 * or the whole list to the server.
 */
namespace UccAPI
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using java.util;
	using de.cyteren.integration.uci.java.v30.messages.events;
	using de.cyteren.integration.uci.java.v30.messages.requests;
	using de.cyteren.integration.uci.java.v30.values;
	using de.cyteren.integration.uci.v30.client;
	using NLog;
	using LinkedList = java.util.LinkedList;
	using de.cyteren.integration.uci.java.v30.types;

	/// <summary>
	/// Redirect requests
	/// </summary>
	/// 
	public class UccRedirections : UccSequentialActionProcessor, UciRedirectEvents
	{
		#region private
		private readonly Logger m_logger;
		private readonly UccServerConnection m_serverConnection;

		private UciProxy m_proxy;
		/// <summary>
		/// Null when the proxy does not provide redirect requests; every server call below checks
		/// it first.
		/// </summary>
		private UciRedirectRequests m_redirectRequests;
		
		// is set to true when proxy was set and all requests could be initialized:
		private bool m_allRequestsInitialized;
		#endregion private

		//---------------------------------------------------------------------
		#region internal

		//---------------------------------------------------------------------
		internal bool IsHeadlessClient {
			get;
		}

		//---------------------------------------------------------------------
		internal UccServerConnection ServerConnection {
			get;
		}

        #endregion internal

        //---------------------------------------------------------------------
        #region private - variables

        private readonly List<RedirectSetting> m_redirections = new List<RedirectSetting>();

        #endregion private - variables

        #region internal - construction etc

        //---------------------------------------------------------------------
        internal UccRedirections(UccServerConnection serverConnection)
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
		
		//---------------------------------------------------------------------
		internal bool ConnectToUci(UciProxy proxy)
		{
			if (proxy == null)
				return false;

			// Skips the work only after a complete earlier connect with the same proxy; after a
			// failure the flag stays false and a retry connects fully.
			if (proxy.Equals(m_proxy) && m_allRequestsInitialized)
			{
				m_logger.Trace("Already connected to proxy -> ignore");
				return true;
			}

			// Disconnect - if some proxy are already subscribed / called:
			this.DisconnectFromUci();
			m_proxy = proxy;

			try
			{
				m_logger.Trace("UciRedirectRequests");
				// A proxy without redirect requests still counts as connected, with the requests
				// object left null.
				if (m_proxy.providesRequests(typeof(UciRedirectRequests)))
				{
					m_proxy.subscribeEventsAsync(this, typeof(UciRedirectEvents));
					m_redirectRequests = (UciRedirectRequests)m_proxy.getRequests(typeof(UciRedirectRequests));
				}
				
				m_allRequestsInitialized = true;
				return true;
			}
			catch (Exception ex)
			{
				// m_proxy keeps the new proxy while the flag stays false, so the next call with
				// the same proxy retries.
				m_logger.ErrorException("ConnectToUci failed", ex);
			}

			return false;
		}

		//---------------------------------------------------------------------
		internal void DisconnectFromUci()
		{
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
					if (m_proxy != null)
					{
						// Unsubscribes only when ConnectToUci reached the branch that both
						// subscribes and sets the requests object.
						if (m_redirectRequests != null)
							m_proxy.unsubscibeEvents(this, typeof(UciRedirectEvents));
					}
				}
				catch (Exception ex)
				{
					m_logger.ErrorException("DisconnectFromUci", ex);
				}
			}

			ClearData();

			m_redirectRequests = null;
			m_proxy = null;
		}

		//---------------------------------------------------------------------
		internal void ClearData()
		{
			lock (m_redirections)
			{
				m_redirections.Clear();
			}
		}

		//---------------------------------------------------------------------
		internal void GetInitialDataAsync()
		{
			// The load runs on a thread-pool task, not on the sequential queue; the list lock
			// keeps it from interleaving with queued set actions. Exceptions are logged here
			// because nothing awaits the task.
			Task.Factory.StartNew(() => 
			{
				try
				{
					GetAllRedirectSettingsFromServer();
				}
				catch (Exception ex)
				{
					m_logger.ErrorException("GetInitialDataAsync", ex);
				}
			});
		}

		//---------------------------------------------------------------------
		private void GetAllRedirectSettingsFromServer()
		{
			lock (m_redirections)
			{
				// Clear list - in order to ensure that all entries get removed
				// when connection was lost
				m_redirections.Clear();

				if (m_redirectRequests == null)
					return;

				// Groups come from the server connection's cache, so only "NON_GROUP" settings are
				// loaded if that cache is still empty.
				List<UccGroupSetting> l_groups = m_serverConnection.GetCachedGroupSettings();

				// first: NON_GROUP
				GetAllRedirectSettingsFromServer("NON_GROUP", false);

				// then every single group
				foreach (UccGroupSetting l_group in l_groups)
				{
					// Each query passes sendEvent false, so one combined event is queued after all
					// groups are merged.
					GetAllRedirectSettingsFromServer(l_group.GroupId, false);
				}

				// trigger event, now:
				List<UccRedirectSetting> l_lstRedir = new List<UccRedirectSetting>();
				// The event lists every cached entry, wrapped in new UccRedirectSetting objects.
				foreach (RedirectSetting l_setting in m_redirections)
				{
					l_lstRedir.Add(new UccRedirectSetting(l_setting));
				}

				ServerConnection.EventQueue.Enqueue(new UccRedirectionsChangedEvent(l_lstRedir, false));
			}
		}

		//---------------------------------------------------------------------
		private void GetAllRedirectSettingsFromServer(string groupFilter, bool sendEvent)
		{
			m_logger.Trace("Filter by group {0}", groupFilter);

			// The field is read once, so all three queries use the same requests object even if a
			// disconnect sets the field to null meanwhile.
			UciRedirectRequests l_redirectRequests = m_redirectRequests;
			if (l_redirectRequests == null)
				return;

			try
			{
				List l_redList;

				m_logger.Trace("GetAllRedirectSettingsFromServer - always");
				// Three queries per group filter, one per redirect type, each sorted by called
				// number ascending; an exception skips the remaining types for this filter only.
				l_redList = l_redirectRequests.getRedirectSettings(RedirectSettingType.ALWAYS, groupFilter, RedirectSettingProperties.calledNumber, OrderDirection.ASCENDING);
				OnRedirectSettingsChanged(l_redList, sendEvent);

				m_logger.Trace("GetAllRedirectSettingsFromServer - busy");
				l_redList = l_redirectRequests.getRedirectSettings(RedirectSettingType.BUSY, groupFilter, RedirectSettingProperties.calledNumber, OrderDirection.ASCENDING);
				OnRedirectSettingsChanged(l_redList, sendEvent);

				m_logger.Trace("GetAllRedirectSettingsFromServer - timeout");
				l_redList = l_redirectRequests.getRedirectSettings(RedirectSettingType.TIMEOUT, groupFilter, RedirectSettingProperties.calledNumber, OrderDirection.ASCENDING);
				OnRedirectSettingsChanged(l_redList, sendEvent);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("GetAllRedirectSettings", ex);
			}
		}

		//---------------------------------------------------------------------
		private void OnRedirectSettingsChanged(List redirList, bool sendEvent)
		{
			List<UccRedirectSetting> l_lstUccRedirSettings = null;
			// A null list changes nothing and queues no event.
			if (redirList == null)
				return;

			if (sendEvent)
			{
				l_lstUccRedirSettings = new List<UccRedirectSetting>();
			}

			try
			{
				lock (m_redirections)
				{
					for (int l_iIndex = 0; l_iIndex < redirList.size(); l_iIndex++)
					{
						RedirectSetting l_redirSetting = redirList.get(l_iIndex) as RedirectSetting;
						if (l_redirSetting != null)
						{
							if (sendEvent)
							{
								l_lstUccRedirSettings.Add(new UccRedirectSetting(l_redirSetting));
							}

							bool l_bFound = false;
							// Merge rule: an incoming setting replaces the cached one with the
							// same type, group id and called number, otherwise it is appended.
							// Example: with ALWAYS/group A/number 100 cached, another ALWAYS/A/100
							// replaces it, while BUSY/A/100 becomes a new entry.
							for (int loop = 0; loop < m_redirections.Count; loop++)
							{
								// first, replace duplicates:
								if (m_redirections[loop].getType() == l_redirSetting.getType()
										&& m_redirections[loop].getGroupId() == l_redirSetting.getGroupId()
										&& m_redirections[loop].getCalledNumber() == l_redirSetting.getCalledNumber())
								{
									m_redirections[loop] = l_redirSetting;
									l_bFound = true;
									break;
								}
							}

							if (!l_bFound)
							{
								m_redirections.Add(l_redirSetting);
							}
						}
					}
				}

				// The event lists only the entries from this call and is queued after the lock is
				// released.
				if (sendEvent)
				{
					ServerConnection.EventQueue.Enqueue(new UccRedirectionsChangedEvent(l_lstUccRedirSettings, true));
				}
			}
			catch (Exception)
			{
			}
		}

		//---------------------------------------------------------------------
		//
		// public methods:
		//
		//---------------------------------------------------------------------

		public List<UccRedirectSetting> GetCachedRedirectSettings()
		{
			// Each call returns new wrapper objects built from the current cache.
			lock (m_redirections)
			{
				List<UccRedirectSetting> l_lstUccRedirSettings = new List<UccRedirectSetting>();
				foreach (RedirectSetting l_setting in m_redirections)
				{
					l_lstUccRedirSettings.Add(new UccRedirectSetting(l_setting));
				}
				return l_lstUccRedirSettings;
			}
		}


		//---------------------------------------------------------------------
		public List<UccRedirectSetting> GetRedirectSettings(UccRedirectSettingType redirType, String groupId, UccRedirectSettingsProperties sortBy, bool sortAscending)
		{
			m_logger.Info("GetRedirectSettings {0}, group filder: \"{1}\", sort by {2}, ascending: {3}",
							  redirType, groupId, sortBy, sortAscending);

			// Queries the server directly and leaves the cache alone; returns an empty list when
			// not connected or when the call fails.
			List<UccRedirectSetting> l_lstUccRedirectionSettings = new List<UccRedirectSetting>();

			if (m_redirectRequests == null)
				return l_lstUccRedirectionSettings;

			try
			{
				List l_redList = m_redirectRequests.getRedirectSettings(
					UccUtils.ConvertRedirectSettingType(redirType),
					groupId, UccUtils.ConvertRedirectSettingProperties(sortBy),
					sortAscending ? OrderDirection.ASCENDING : OrderDirection.DESCENDING);

				if (l_redList != null)
				{
					for (int l_iIndex = 0; l_iIndex < l_redList.size(); l_iIndex++)
					{
						RedirectSetting l_redirSetting = l_redList.get(l_iIndex) as RedirectSetting;
						if (l_redirSetting != null)
						{
							l_lstUccRedirectionSettings.Add(new UccRedirectSetting(l_redirSetting));
						}
					}
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("GetRedirectSettings", ex);
			}

			return l_lstUccRedirectionSettings;
		}

		//---------------------------------------------------------------------
		public void SetRedirectSetting(UccRedirectSetting newRedirSetting)
		{
			// Queued, so set operations are applied one after another in call order.
			EnqueueSequentialAction(() => DoSetRedirectSetting(newRedirSetting), "SetRedirectSetting", false);
		}

		private void DoSetRedirectSetting(UccRedirectSetting newRedirSetting)
		{
			lock (m_redirections)
			{
				// UpdateRedirectSetting takes the same lock again, which is allowed for the thread
				// that already holds it.
				UpdateRedirectSetting(newRedirSetting, true);
			}
		}

		//---------------------------------------------------------------------
		public void SetRedirectSettings(List<UccRedirectSetting> newRedirSettings)
		{
			EnqueueSequentialAction(() => DoSetRedirectSettings(newRedirSettings), "SetRedirectSettings", false);
		}

		private void DoSetRedirectSettings(List<UccRedirectSetting> newRedirSettings)
		{
			lock (m_redirections)
			{
				// 1. Write to internal list - at this time without calling server:
				foreach (UccRedirectSetting newSetting in newRedirSettings)
				{
					// Only settings already in the cache are updated; a setting with no matching
					// cached entry is ignored.
					UpdateRedirectSetting(newSetting, false);
				}

				// 2. Write full list to server:
				if (m_redirectRequests == null)
					return;

				try
				{
					// The whole cache is sent, not only the entries passed in.
					LinkedList l_linkedList = new LinkedList();
					foreach (RedirectSetting l_redir in m_redirections)
					{
						l_linkedList.add(l_redir);
					}
					m_redirectRequests.setRedirectSettings(l_linkedList);
				}
				catch (Exception ex)
				{
					m_logger.ErrorException("Could not write redirection list to server.", ex);
				}
			}
		}

		//---------------------------------------------------------------------
		private void UpdateRedirectSetting(UccRedirectSetting newRedirSetting, bool writeToServer)
		{
			lock (m_redirections)
			{
				foreach (RedirectSetting l_redir in m_redirections)
				{
					// Compares the local enum's integer value with the Java enum's ordinal, so
					// both enums must declare their types in the same order.
					if ((int)newRedirSetting.RedirectType == l_redir.getType().ordinal()	// enums are equal
							&& newRedirSetting.GroupId == l_redir.getGroupId() 				// both NULL or both equal
							&& newRedirSetting.CalledNumber == l_redir.getCalledNumber())	// both NULL or both equal
					{
						// Every destination type other than VoiceMail becomes PHONENUMBER.
						RedirectSettingDestinationType l_type = RedirectSettingDestinationType.PHONENUMBER;
						if (newRedirSetting.DestinationType == UccRedirectDestinationType.VoiceMail)
						{
							l_type = RedirectSettingDestinationType.VOICEMAIL;
						}
						// The cached object is changed in place, so GetCachedRedirectSettings
						// shows the new values before the server call and even when it fails.
						l_redir.setDestinationType(l_type);
						l_redir.setDestination(newRedirSetting.Destination);
						l_redir.setTimeout(newRedirSetting.Timeout);
						l_redir.setEnabled(newRedirSetting.IsEnabled);

						// Send information to server (if requested):
						if (writeToServer && m_redirectRequests != null)
						{
							try
							{
								m_redirectRequests.setRedirectSetting(l_redir);
							}
							catch (Exception ex)
							{
								m_logger.ErrorException("Could not write redirection to server.", ex);
							}
						}

						// Stops at the first match; when nothing matches, neither the cache nor
						// the server is changed.
						break;
					}
				}
			}
		}

		//---------------------------------------------------------------------
		//
		// UciRedirectEvents begin
		//
		//---------------------------------------------------------------------
		public void redirectSettingsChanged(List redirectSettings)
		{
			m_logger.Trace("");

			// Pushed changes are merged rather than replacing the cache, and listeners get an
			// event with only the pushed entries.
			OnRedirectSettingsChanged(redirectSettings, true);
		}
		#endregion internal - construction etc
	}

}
