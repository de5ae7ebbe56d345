using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
#if OFFLINE
using System.Linq;
#endif

using System.Net;
using System.Reflection;

using System.Threading;

using Newtonsoft.Json;
using RestSharp;
using NLog;
using NLog.Config;

using UccAPI.Properties;

using de.cyteren.integration.uci.java.v30;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.messages.requests;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

using de.cyteren.integration.uci.v30.client;

using java.util;

using System.Threading.Tasks;

namespace UccAPI
{

    public partial class UccPhoneClient : UccSequentialActionProcessor,
                                         UciCallEvents,
                                         UciVoicemailListEvents,
                                         UciConferenceCallEvents,
                                         UciCallListEvents,
                                         UciCdrDataEvents,
                                         UciGroupEvents,
                                         UciFaxListEvents,
                                         UciFaxEvents,
                                         UciPhoneEvents,
                                         UciCcbsCallEvents,
                                         UciMonitorListEvents
    {
        internal bool ConnectToUci(UciProxy proxy)
        {
            m_logger.Trace("");

            if (proxy == null)
            {
                return false;
            }

            if (proxy.Equals(m_proxy) && m_allRequestsInitialized)
            {
                m_logger.Trace("Already connected to proxy -> ignore");
                return true;
            }

            DisconnectFromUci(false);

            m_proxy = proxy;

            try
            {
                if (m_proxy.providesRequests(typeof(UciCallRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciCallEvents));

                    m_callRequests = (UciCallRequests)m_proxy.getRequests(typeof(UciCallRequests));
                }

                if (m_proxy.providesRequests(typeof(UciCcbsCallRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciCcbsCallEvents));

                    m_ccbsCallRequests = (UciCcbsCallRequests)m_proxy.getRequests(typeof(UciCcbsCallRequests));
                }

                if (m_proxy.providesRequests(typeof(UciPhoneRequests)))
                {
                    try
                    {
                        if (m_proxy.providesEvents(typeof(UciPhoneEvents)))
                        {
                            m_proxy.subscribeEventsAsync(this, typeof(UciPhoneEvents));
                            m_registeredPhoneEvents = true;
                        }
                    }
                    catch (Exception e)
                    {
                        m_logger.ErrorException("subscribeEventsAsync UciPhoneEvents", e);
                    }
                    m_phoneRequests = (UciPhoneRequests)m_proxy.getRequests(typeof(UciPhoneRequests));
                }

                if (m_proxy.providesRequests(typeof(UciVoicemailListRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciVoicemailListEvents));

                    m_voicemailListRequests = (UciVoicemailListRequests)m_proxy.getRequests(typeof(UciVoicemailListRequests));
                }

                if (m_proxy.providesRequests(typeof(UciMonitorListRequests)))
                {
                    m_monitorListRequests = (UciMonitorListRequests)m_proxy.getRequests(typeof(UciMonitorListRequests));
                }
                if (m_proxy.providesEvents(typeof(UciMonitorListEvents)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciMonitorListEvents));
                    m_registeredMonitorListEvents = true;
                }

                if (m_proxy.providesRequests(typeof(UciFaxListRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciFaxListEvents));

                    m_faxListRequests = (UciFaxListRequests)m_proxy.getRequests(typeof(UciFaxListRequests));
                }

                if (m_proxy.providesRequests(typeof(UciFaxRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciFaxEvents));

                    m_faxRequests = (UciFaxRequests)m_proxy.getRequests(typeof(UciFaxRequests));
                }

                if (m_proxy.providesRequests(typeof(UciCallListRequests)))
                {
                    m_callListRequests = (UciCallListRequests)m_proxy.getRequests(typeof(UciCallListRequests));
                }

                if (m_proxy.providesEvents(typeof(UciCallListEvents)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciCallListEvents));
                    m_registeredCallListEvents = true;
                }
                else
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciCdrDataEvents));
                }

                if (m_proxy.providesRequests(typeof(UciGroupRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciGroupEvents));
                    m_groupRequests = (UciGroupRequests)m_proxy.getRequests(typeof(UciGroupRequests));
                }

                if (m_proxy.providesRequests(typeof(UciConferenceCallRequests)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciConferenceCallEvents));
                    m_conferenceCallRequests = (UciConferenceCallRequests)m_proxy.getRequests(typeof(UciConferenceCallRequests));
                }

                if (m_proxy.providesEvents(typeof(UciLineStateEvents)))
                {
                    m_proxy.subscribeEventsAsync(this, typeof(UciLineStateEvents));
                }

                m_allRequestsInitialized = true;

                return true;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("ConnectToUci failed", e);
            }

            return false;
        }

        internal bool GetInitialData()
        {
            try
            {
                m_logger.Trace("Get mailboxes");
                CacheMailboxesFromServer();

                try
                {
                    if (m_groupRequests != null)
                    {
                        List groupSettings = m_groupRequests.getGroupSettings();
                        UpdateGroupSettings(groupSettings);
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("getGroupSettings", e);
                }

                GetInitialDataAsync();

                return true;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetInitialData failed", e);
            }

            return false;
        }

        private void GetInitialDataAsync() // executed in GetInitialData
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    GetRunningConferences();
                    GetRunningCalls();

                    RemoveTrashConferences();

                    GetRunningFaxCalls();

                    GetPhoneIdsFromServer();
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("GetInitialDataAsync", e);
                }
            });
        }

        internal void ClearData()
        {
            m_mailboxInfos.Clear();
            m_groupSettings.Clear();
            m_groupIds.Clear();
            m_groupNameDictionary.Clear();
            m_redialList.Clear();
            m_redialNumbersMap.Clear();

            DeleteTempFiles();
        }

        internal void DisconnectFromUci(bool dropCalls)
        {
            if (m_proxy != null)
            {
                m_allRequestsInitialized = false;

                try
                {
                    m_logger.Trace("Unsubscribe events");
                    if (m_proxy != null && m_callRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciCallEvents));
                    }
                    if (m_proxy != null && m_ccbsCallRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciCcbsCallEvents));
                    }
                    if (m_proxy != null && m_voicemailListRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciVoicemailListEvents));
                    }
                    if (m_proxy != null && m_phoneRequests != null && m_registeredPhoneEvents)
                    {
                        m_registeredPhoneEvents = false;
                        m_proxy.unsubscibeEvents(this, typeof(UciPhoneEvents));
                    }
                    if (m_proxy != null && m_faxListRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciFaxListEvents));
                    }
                    if (m_proxy != null && m_faxRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciFaxEvents));
                    }

                    if (m_proxy != null && m_callListRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciCdrDataEvents));
                    }
                    if (m_proxy != null && m_groupRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciGroupEvents));
                    }
                    if (m_proxy != null && m_conferenceCallRequests != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciConferenceCallEvents));
                    }
                    if (m_proxy != null && m_registeredMonitorListEvents)
                    {
                        m_registeredMonitorListEvents = false;
                        m_proxy.unsubscibeEvents(this, typeof(UciMonitorListEvents));
                    }
                    if (m_proxy != null && m_registeredCallListEvents)
                    {
                        m_registeredCallListEvents = false;
                        m_proxy.unsubscibeEvents(this, typeof(UciCallListEvents));
                    }
                    if (m_proxy != null)
                    {
                        m_proxy.unsubscibeEvents(this, typeof(UciLineStateEvents));
                    }
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("DisconnectFromUci", e);
                }
            }
            try
            {
                m_AudioLinkDelayTimer?.Change(Timeout.Infinite, Timeout.Infinite);
                StopVoicemailPlayback(true);
                StopNotificationSound();
                StopRinging();

                m_voicemailRecordingsPlayer.Stop();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SoundPlayer", e);
            }
            
            try
            {
                if (dropCalls)
                {
                    DropAllCalls();
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Drop calls", e);
            }

            ClearData();

            if (dropCalls)
            {
                m_activeUciCalls.Clear();
                m_uciCallIdDictionary.Clear();

                m_activeSipCalls.Clear();
                m_sipCallId2SipCallInfoDictionary.Clear();
                m_uciCallId2SipCallInfoDictionary.Clear();

                m_conferenceRooms.Clear();
                m_conferenceRoomDictionary.Clear();
            }
            
            m_sentFaxes.Clear();

            m_phoneRequests = null;
            m_callRequests = null;
            m_voicemailListRequests = null;
            m_monitorListRequests = null;
            m_faxListRequests = null;
            m_faxRequests = null;
            m_groupRequests = null;
        }

        internal void DropAllCalls()
        {
            lock (m_activeCallsLock)
            {
                foreach (UccCallInternal call in m_activeUciCalls)
                {
                    m_logger.Info("Hangup call {0}", call.UciCallId);

                    try
                    {
                        m_logger.Info("hangupCall({0})", call.UciCallId);
                        m_callRequests.hangupCall(call.UciCallId);
                    }
                    catch (Exception e)
                    {
                        m_logger.ErrorException("hangupCall", e);
                    }
                }
            }
        }

        private void DeleteTempFiles()
        {
            try
            {
                DeleteTempFileCollection(m_downloadedRecordings.Values);
                DeleteTempFileCollection(m_downloadedFaxes.Values);
                DeleteTempFileCollection(m_downloadedRingingSounds);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Deleting files", e);
            }
            finally
            {
                m_downloadedRecordings.Clear();
                m_downloadedFaxes.Clear();
                m_downloadedRingingSounds.Clear();
            }
        }

        private void DeleteTempFileCollection(IEnumerable<string> tempFileCollection)
        {
            foreach (string fileName in tempFileCollection)
            {
                try
                {
                    if (System.IO.File.Exists(fileName))
                    {
                        System.IO.File.Delete(fileName);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Registers SIP phone. If good: updates connectionSettings
        /// </summary>
        private bool RegisterSipPhone(ref UccConnectionSettings connectionSettings)
        {
            if (m_phoneRequests == null)
            {
                return false;
            }

            var apiPassword = UcClient.PasswordEncryption.Decrypt(EncryptedPassword);
            SoftPhoneNatType softphoneNatType;
            switch (connectionSettings.NatMode)
            {
                case UccNatMode.UccNatOff:
                    softphoneNatType = SoftPhoneNatType.NO;
                    break;
                case UccNatMode.UccNatOn:
                    softphoneNatType = SoftPhoneNatType.YES;
                    break;
                case UccNatMode.UccNatDefault:
                default:
                    softphoneNatType = SoftPhoneNatType.DEFAULT;
                    break;
            }

            connectionSettings.AvailableServerAddresses = new List<string>();
            try
            {
                List addresses = m_phoneRequests.getAvailableServerAddresses();
                string allAddresses = "\n";
                if (addresses != null)
                {
                    for (int i = 0; i < addresses.size(); i++)
                    {
                        string address = (string)addresses.get(i);

                        // do not add null or ""
                        if (!string.IsNullOrEmpty(address))
                        {
                            connectionSettings.AvailableServerAddresses.Add(address);
                            allAddresses += address + "\n";
                        }
                    }
                }
                UccUtils.WriteSupportLog(string.Format("Received server addresses for SIP: {0}", allAddresses));
            }
            catch (Exception)
            {
                if (connectionSettings.AvailableServerAddresses.Count == 0)
                {
                    connectionSettings.AvailableServerAddresses.Add(connectionSettings.NetworkHost);
                }
            }

            try
            {
                UccUtils.WriteSupportLog(string.Format("Create or update SIP phone on server. Codecs: {0}. NAT: {1}", connectionSettings.Codecs, connectionSettings.NatMode));

                var setting = new SoftPhoneSetting(apiPassword, connectionSettings.Codecs, softphoneNatType);
                SoftPhoneConfig config = m_phoneRequests.registerSipPhone(setting);
                if (config == null)
                {
                    m_logger.Warn("No result");
                    return false;
                }

                connectionSettings.SipRealm = config.getRealm();
                connectionSettings.PhoneName = config.getSipUserId();
                connectionSettings.PhonePassword = config.getSipPassword();
                connectionSettings.SipPort = config.getSipPort();

                UccUtils.WriteSupportLog(string.Format("Received SIP phone parameters. Realm: {0} phone: {1} port: {2}",
                    connectionSettings.SipRealm,
                    connectionSettings.PhoneName,
                    connectionSettings.SipPort));

                return true;

            }
            catch (de.cyteren.integration.uci.java.v30.exceptions.UciIllegalAccessException e)
            {
                m_logger.ErrorException("registerSipPhone threw an exception", e);

                // ErrorNr.C401_UNAUTHORIZED = 401

                String message = UccUtils.GetString("UciErrorNoSoftPhoneAutoProvisioningPrivilege");

                m_serverConnection.OnSipConnectionStateChanged(UccSipConnectionState.SipConnectionStateFailed, message, 401);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("registerSipPhone threw an exception", e);
            }

            return false;
        }

        internal bool SipLogin(UccConnectionSettings connectionSettings)
        {
            m_logger.Trace("");

            m_connectionSettings = connectionSettings;

            // fix format errors in configuration and write a warning to the log
            m_configuredCodecs.CodecString = connectionSettings.Codecs;
            string loggableCodecs = m_configuredCodecs.CodecString;
            if (loggableCodecs != connectionSettings.Codecs)
            {
                UccUtils.WriteSupportLog(string.Format("Error in configured codec string {0}. Fixed codec string: {1}", connectionSettings.Codecs, loggableCodecs));
                m_connectionSettings.Codecs = loggableCodecs;
            }

            if (!RegisterSipPhone(ref m_connectionSettings))
            {
                m_logger.Warn("Could not get auto provisioning data for soft phone");
                return false;
            }

            m_sipClient.SipUserAgent.InitAudioCodecs(m_configuredCodecs.GetPjSipPrioG722, m_configuredCodecs.GetPjSipPrioALaw, m_configuredCodecs.GetPjSipPrioULaw, m_configuredCodecs.GetPjSipPrioOpus);
            m_sipClient.SipUserAgent.InitVideoCodecs(m_configuredCodecs.GetPjSipPrioH264);
            try
            {
                m_sipClient.Login(m_connectionSettings, Settings.Default.LastSuccessfulSipHostAddress);
                return true;
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SipLogin", e);
            }

            return false;
        }

        private void OnTlsStateChanged(String certInfo, String hostInfo, UInt32 tlsState)
        {
            ServerConnection.EventQueue.Enqueue(new UccTlsStateChangedEvent(certInfo, hostInfo, tlsState));
        }


        internal void ClearCalls(bool keepLocalSipCalls)
        {
            m_logger.Info($"keep local SIP calls: {keepLocalSipCalls}");

            try
            {
                lock (m_activeCallsLock)
                {
                    List<UccCallInternal> callslist = new List<UccCallInternal>(m_activeUciCalls);

                    foreach (UccCallInternal call in callslist)
                    {
                        if (call.HasLocalSipPhoneCall)
                        {
                            m_logger.Trace("Keep call {0} with local SIP call", call.UciCallId);
                        }
                        else
                        {
                            FakeReceivedHangup(call.UciCallId);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("clear calls", e);
            }

        }

        internal void SipLogout(bool keepLocalSipCalls)
        {
            m_logger.Info($"keep local SIP calls: {keepLocalSipCalls}");

            try
            {
                m_sipClient.Logout(keepLocalSipCalls);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SipLogout", e);
            }
        }

        /// <summary>
        /// Async wrapper for DoSetPrimaryPhoneId
        /// </summary>
        public void SetPrimaryPhoneId(string phoneId)
        {
            EnqueueSequentialAction(() => DoSetPrimaryPhoneId(phoneId), MethodBase.GetCurrentMethod().Name, false);
        }




        /// <summary>
        /// Sets the primary phone on the server if it was changed.
        /// </summary>
        private void DoSetPrimaryPhoneId(string phoneId)
        {
            if (string.IsNullOrEmpty(phoneId))
            {
                return;
            }

            try
            {
                if (phoneId == m_primaryPhone)
                {
                    m_logger.Trace("{0} == priamry phone: {1} -> do not change", phoneId, m_primaryPhone);
                    return;
                }

                m_logger.Info("{0} != priamry phone: {1} -> change primary phone", phoneId, m_primaryPhone);

                m_phoneRequests.setPrimaryPhoneId(phoneId);

                m_primaryPhone = phoneId;

                UccUtils.SortPhoneIds(m_phoneIds, m_primaryPhone);
            }
            catch (Exception e)
            {
                // The server kept its primary phone, and so does the client: the event below shows it again.
                m_logger.ErrorException("SetPrimaryPhoneId", e);
            }

            ServerConnection.EventQueue.Enqueue(new UccPhoneSelectionChangedEvent(m_primaryPhone, new List<string>(m_phoneIds)));
        }

        internal void GetPhoneIdsFromServerAsync()
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    GetPhoneIdsFromServer();
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("GetPhoneIdsFromServerAsync", e);
                }
            });
        }

        internal void GetPhoneIdsFromServer()
        {
            List<String> phoneIds = new List<String>();

            UciPhoneRequests phoneRequests = m_phoneRequests;
            if (phoneRequests == null)
            {
                return;
            }

            try
            {
                m_primaryPhone = phoneRequests.getPrimaryPhoneId();

                List ids = phoneRequests.getPhoneIds();

                if (ids != null)
                {
                    for (int i = 0; i < ids.size(); i++)
                    {
                        string id = (string)ids.get(i);
                        if (id != null)
                        {
                            phoneIds.Add(id);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetPhoneIdsFromServer caught exception.", e);
            }

            m_phoneIds = phoneIds;

            UccUtils.SortPhoneIds(m_phoneIds, m_primaryPhone);

            ServerConnection.EventQueue.Enqueue(new UccPhoneSelectionChangedEvent(m_primaryPhone, new List<string>(m_phoneIds)));

            
        }

        public string PrimaryPhoneId
        {
            get
            {
                return m_primaryPhone;
            }
        }

        public string SipDeviceNameWithPrefix
        {
            get
            {
                return m_sipClient.SipDeviceNameWithPrefix;
            }
        }

        public bool IsSoftPhonePrimaryPhone
        {
            get
            {
                return (m_primaryPhone == m_sipClient.SipDeviceNameWithPrefix);
            }
        }


        public bool IsSoftPhoneRegistered
        {
            get
            {
                return m_sipClient.IsRegistered;
            }
        }


        public bool CanAcceptCalls
        {
            get
            {
                return m_sipClient.IsRegistered;
            }
        }

        public bool IsVideoCodecEnabled
        {
            get
            {
                return m_configuredCodecs.IsVideoEnabled;
            }
        }

        public List<string> GetPhoneIds()
        {
            return new List<string>(m_phoneIds);
        }


        internal bool IsOwnGroupBlf(string functionKeyId, out string groupId, out string groupName)
        {
            groupId = string.Empty;
            groupName = string.Empty;
            if (string.IsNullOrEmpty(functionKeyId))
            {
                return false;
            }

            if (!functionKeyId.StartsWith("a"))
            {
                return false;
            }

            int groupIdInt = 0;
            if (!int.TryParse(functionKeyId.Substring(1), out groupIdInt))
            {
                return false;
            }

            if (!m_groupIds.Contains(groupIdInt))
            {
                return false;
            }

            groupId = functionKeyId.Substring(1);

            return m_groupNameDictionary.TryGetValue(groupId, out groupName);
        }


        /// <summary>
        /// Called on GetInitialData and from server on groupSettingsChanged;
        /// sets m_groupNameDictionary and m_groupIds;
        /// Puts list into m_groupSettings
        /// </summary>
        /// <param name="lGroupSettings"></param>
        private void UpdateGroupSettings(List lGroupSettings)
        {
            m_logger.Trace("");

            m_groupSettings.Clear();
            m_groupIds.Clear();
            m_groupNameDictionary.Clear();

            if (lGroupSettings == null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < lGroupSettings.size(); i++)
                {                    
                    UccGroupSetting groupSetting = new UccGroupSetting((GroupSetting)lGroupSettings.get(i));
                    m_groupSettings.Add(groupSetting);

                    m_logger.Info("Group id: {0}, name: {1}", groupSetting.GroupId, groupSetting.Name);

                    m_groupNameDictionary[groupSetting.GroupId] = groupSetting.Name;
                    int groupIdInt = 0;
                    if (int.TryParse(groupSetting.GroupId, out groupIdInt))
                    {
                        m_groupIds.Add(groupIdInt);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetGroupSettingsFromServer", e);
            }
        }

        internal List<UccGroupSetting> GroupSettings
        {
            get
            {
                return m_groupSettings;
            }
        }

        public void PlayNotificationSound(string soundFile)
        {
            if (string.IsNullOrEmpty(soundFile))
            {
                return;
            }

            if (m_isRinging)
            {
                return;
            }

            m_notificationSoundPlayer.Start(soundFile, m_ringingDeviceId, false);
        }

        public void PlayNotificationSound(string soundFile, int deviceId)
        {
            if (string.IsNullOrEmpty(soundFile))
            {
                return;
            }

            if (m_isRinging)
            {
                return;
            }

            m_notificationSoundPlayer.Start(soundFile, deviceId, false);
        }

        public void StopNotificationSound()
        {
            m_notificationSoundPlayer.Stop();
        }

        public bool IsNotificationSoundPlaying()
        {
            return m_notificationSoundPlayer.IsPlaying();
        }

        public void PlayTestSound(string soundFile)
        {
            PlayTestSound(soundFile, 0, false);
        }

        public void PlayTestSound(string soundFile, int deviceId, bool loop)
        {
            if (string.IsNullOrEmpty(soundFile))
            {
                return;
            }

            m_testWavePlayer.Start(soundFile, deviceId, loop);
        }

        public void StopTestSound()
        {
            m_testWavePlayer.Stop();
        }

        public bool IsTestSoundPlaying()
        {
            return m_testWavePlayer.IsPlaying();
        }

        public void SendEMail(string eMailAddress, string subject, string body)
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "mailto:" + eMailAddress;

                string separator = "?";
                if (!string.IsNullOrEmpty(subject))
                {
                    process.StartInfo.FileName += separator + "subject=" + EncodeForMailtoLink(subject);
                    separator = "&";
                }

                if (!string.IsNullOrEmpty(body))
                {
                    process.StartInfo.FileName += separator + "body=" + EncodeForMailtoLink(body);
                }

                process.Start();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SendEMail", e);
            }
        }

        private string EncodeForMailtoLink(string input)
        {
            return WebUtility.UrlEncode(input).Replace('+', ' ');
        }

        public void groupSettingsChanged(List lGroupSettings)
        {
            m_logger.Trace("");

            UpdateGroupSettings(lGroupSettings);
        }
    }
}
