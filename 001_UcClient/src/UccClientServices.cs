using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Microsoft.Win32;
using NLog;
using UccAPI;
using UccWrapper;
using UccWrapper.UccRegistryServiceReference;
using Svc = UccWrapper.UccServiceReference;

namespace UcClient
{
    /// <summary>
    /// The services the running client offers to the programs beside it (its own command line, the
    /// fax printer plug-in, the Outlook connector, the TAPI provider): the seven contracts of
    /// UccWrapper.UccServiceReference, each done through the client's UccServerConnection and
    /// FormMain. Served on net.tcp at the current user's address (published in HKCU for
    /// UccClientWatcher) and on the user's named pipe where the runtime can host one; the client
    /// registers with the registry service (for the TAPI provider) while it runs.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class UccClientServices : Svc.UccServerConnection, Svc.UccSoftPhone, Svc.UccCallRequests, Svc.UccCallListRequests,
        Svc.UccContactResolver, Svc.UccFunctionKeyRequests, Svc.UccAddressbookRequests
    {
        private const int StartPort = 50300;
        private const int EndPort = 50399;
        private const string RegistryServiceKeyName = @"SOFTWARE\CYTEREN\UC_CLIENT";
        private const string RegistryServiceValueName = "RegistryServiceTcpBinding";
        private const int RegistrationRefreshInterval = 60000;

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        // Event callbacks by session, with the UccEventTypeFlag bits each asked for.
        private readonly Dictionary<string, KeyValuePair<Svc.UccServerConnectionCallback, int>> m_eventCallbacks =
            new Dictionary<string, KeyValuePair<Svc.UccServerConnectionCallback, int>>();
        // Contact resolvers by session: the name each registered under.
        private readonly Dictionary<string, string> m_resolverNames = new Dictionary<string, string>();
        private readonly object m_registrationLock = new object();
        private ServiceHost m_tcpHost;
        private ServiceHost m_pipeHost;
        private string m_tcpAddress;
        private IUccClientRegistar m_registrar;
        private Timer m_registrationTimer;

        internal UccClientServices(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
        }

        internal string TcpAddress => m_tcpAddress;

        #region Host

        internal void Open()
        {
            try
            {
                HashSet<int> excludedPorts = new HashSet<int>();
                UccApiUtils.UccApiUtils.GetExcludedPorts("tcp", excludedPorts);
                m_tcpAddress = UccApiUtils.UccApiUtils.GetTcpBindingName4CurrentUser(StartPort, EndPort, excludedPorts, out int port);
                if (string.IsNullOrEmpty(m_tcpAddress))
                {
                    m_logger.Error("No free TCP port between {0} and {1}", StartPort, EndPort);
                    return;
                }

                NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                m_tcpHost = OpenHost(binding, m_tcpAddress);

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UccClientWatcher.RegistryKeyName))
                {
                    key.SetValue(UccClientWatcher.RegistryValueName, m_tcpAddress, RegistryValueKind.String);
                }
                m_logger.Info("Services listening at {0}", m_tcpAddress);
            }
            catch (Exception ex)
            {
                m_logger.ErrorException("Cannot open the services on net.tcp", ex);
                m_tcpAddress = null;
            }

            string pipeAddress = UccApiUtils.UccApiUtils.GetNetPipeName4CurrentUser();
            try
            {
                m_pipeHost = OpenHost(new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport), pipeAddress);
                m_logger.Info("Services listening at {0}", pipeAddress);
            }
            catch (Exception ex)
            {
                // Mono hosts no named pipes; net.tcp serves every caller.
                m_logger.Warn("Cannot open the services on {0}: {1}", pipeAddress, ex.Message);
                m_pipeHost = null;
            }

            m_serverConnection.EventQueue.AddEventHandler(OnUccEvent);

            if (m_tcpAddress != null)
            {
                m_registrationTimer = new Timer(state => RegisterOrRefresh(), null, 0, RegistrationRefreshInterval);
            }
        }

        private ServiceHost OpenHost(System.ServiceModel.Channels.Binding binding, string address)
        {
            ServiceHost host = new ServiceHost(this);
            foreach (Type contract in new[] { typeof(Svc.UccServerConnection), typeof(Svc.UccSoftPhone), typeof(Svc.UccCallRequests),
                typeof(Svc.UccCallListRequests), typeof(Svc.UccContactResolver), typeof(Svc.UccFunctionKeyRequests), typeof(Svc.UccAddressbookRequests) })
            {
                host.AddServiceEndpoint(contract, binding, address);
            }
            try
            {
                host.Open();
            }
            catch
            {
                host.Abort();
                throw;
            }
            return host;
        }

        internal void Close()
        {
            m_serverConnection.EventQueue.RemoveEventHandler(OnUccEvent);
            m_registrationTimer?.Dispose();
            m_registrationTimer = null;
            Unregister();

            if (m_tcpAddress != null)
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(UccClientWatcher.RegistryKeyName, true))
                    {
                        key?.DeleteValue(UccClientWatcher.RegistryValueName, false);
                    }
                }
                catch (Exception ex)
                {
                    m_logger.ErrorException("", ex);
                }
            }

            foreach (ServiceHost host in new[] { m_tcpHost, m_pipeHost })
            {
                try
                {
                    host?.Close(TimeSpan.FromSeconds(2));
                }
                catch (Exception ex)
                {
                    m_logger.WarnException("", ex);
                    host.Abort();
                }
            }
            m_tcpHost = null;
            m_pipeHost = null;
        }

        #endregion

        #region Registry service

        private UccClientInformation ClientInformation()
        {
            // The TAPI provider connects to the address given here (net.tcp, which every runtime
            // serves).
            return new UccClientInformation { WindowsUserName = Environment.UserName, NamedPipe = m_tcpAddress };
        }

        /// <summary>
        /// Registers with the registry service whose address HKLM holds, or refreshes the
        /// registration; a failed call drops the channel, so the next round registers anew.
        /// </summary>
        private void RegisterOrRefresh()
        {
            lock (m_registrationLock)
            {
                if (m_registrationTimer == null)
                {
                    return;
                }
                try
                {
                    if (m_registrar != null)
                    {
                        m_registrar.RefreshClientRegistration(ClientInformation());
                        return;
                    }

                    string address;
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryServiceKeyName))
                    {
                        address = key?.GetValue(RegistryServiceValueName) as string;
                    }
                    if (string.IsNullOrEmpty(address))
                    {
                        m_logger.Trace("No registry service");
                        return;
                    }

                    NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
                    binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    binding.ReceiveTimeout = TimeSpan.MaxValue;
                    m_registrar = new ChannelFactory<IUccClientRegistar>(binding, new EndpointAddress(address)).CreateChannel();
                    m_registrar.RegisterClient(ClientInformation());
                    m_logger.Info("Registered at the registry service {0}", address);
                }
                catch (Exception ex)
                {
                    m_logger.Warn("Registry service: {0}", ex.Message);
                    ((ICommunicationObject)m_registrar)?.Abort();
                    m_registrar = null;
                }
            }
        }

        private void Unregister()
        {
            lock (m_registrationLock)
            {
                if (m_registrar == null)
                {
                    return;
                }
                try
                {
                    m_registrar.UnregisterClient(ClientInformation());
                    ((ICommunicationObject)m_registrar).Close();
                    m_logger.Info("Unregistered at the registry service");
                }
                catch (Exception ex)
                {
                    m_logger.Warn("Registry service: {0}", ex.Message);
                    ((ICommunicationObject)m_registrar).Abort();
                }
                m_registrar = null;
            }
        }

        #endregion

        #region Events

        private static string SessionId => OperationContext.Current.SessionId ?? string.Empty;

        private void OnUccEvent(UccEventBase uccEvent)
        {
            List<Svc.UccEventBase> events = ToContractEvents(uccEvent);
            if (events.Count == 0)
            {
                return;
            }

            List<KeyValuePair<string, KeyValuePair<Svc.UccServerConnectionCallback, int>>> callbacks;
            lock (m_eventCallbacks)
            {
                callbacks = m_eventCallbacks.ToList();
            }
            foreach (var callback in callbacks)
            {
                foreach (Svc.UccEventBase contractEvent in events.Where(e => (callback.Value.Value & (1 << (int)e.EventType)) != 0))
                {
                    try
                    {
                        callback.Value.Key.OnUccEvent(contractEvent);
                    }
                    catch (Exception ex)
                    {
                        m_logger.Warn("Callback of session {0} dropped: {1}", callback.Key, ex.Message);
                        lock (m_eventCallbacks)
                        {
                            m_eventCallbacks.Remove(callback.Key);
                        }
                        break;
                    }
                }
            }
        }

        private List<Svc.UccEventBase> ToContractEvents(UccEventBase uccEvent)
        {
            var events = new List<Svc.UccEventBase>();
            switch (uccEvent)
            {
                case UccServerConnectionStateEvent e:
                    events.Add(new Svc.UccServerConnectionStateEvent { EventType = Svc.UccEventType.ConnectionState, ConnectionState = ToContract(e.ConnectionState) });
                    if (e.ConnectionState == UccServerConnectionState.Online)
                    {
                        events.Add(LineConfig());
                    }
                    break;
                case UccNewCallEvent e:
                    events.Add(new Svc.UccNewCallEvent { EventType = Svc.UccEventType.NewCall, CallEventParams = ToContract(e.Call) });
                    break;
                case UccCallStateChangedEvent e:
                    events.Add(new Svc.UccCallStateChangedEvent { EventType = Svc.UccEventType.CallStateChanged, CallEventParams = ToContract(e.Call) });
                    break;
                case UccCallRemovedEvent e:
                    events.Add(new Svc.UccCallRemovedEvent { EventType = Svc.UccEventType.CallRemoved, CallId = e.CallId });
                    break;
                case UccCallIdChangedEvent e:
                    events.Add(new Svc.UccCallIdChangedEvent { EventType = Svc.UccEventType.CallIdChanged, OldCallId = e.OldCallId, NewCallId = e.NewCallId });
                    break;
                case UccCdrListChangedEvent e when e.NewEntry != null:
                    events.Add(new Svc.UccCdrListChangedEvent { EventType = Svc.UccEventType.CdrListChanged, NewEntry = ToContract(e.NewEntry) });
                    break;
                case UccRedialListChangedEvent e:
                    events.Add(new Svc.UccRedialListChangedEvent { EventType = Svc.UccEventType.RedialListChanged, CallListEntries = e.Entries.Select(ToContract).ToArray() });
                    break;
            }
            return events;
        }

        private Svc.UccLineConfigChangedEvent LineConfig()
        {
            UccPhoneNumberConverter converter = m_serverConnection.PhoneClient.PhoneNumberConverter;
            return new Svc.UccLineConfigChangedEvent
            {
                EventType = Svc.UccEventType.LineConfigChanged,
                CountryCode = converter.CountryCode,
                AreaCode = converter.AreaCode,
                InternalNumberLength = converter.InternalNumberLength,
                IsGlobalLineConfig = Properties.Settings.Default.UseGlobalLineConfiguration,
                NumberRanges = new Svc.UccLineConfigNumberRange[0]
            };
        }

        private static Svc.UccServerConnectionState ToContract(UccServerConnectionState state)
        {
            return state == UccServerConnectionState.Online ? Svc.UccServerConnectionState.Connected : Svc.UccServerConnectionState.Disconnected;
        }

        private static Svc.UccCallState ToContract(UccCallState state)
        {
            switch (state)
            {
                case UccCallState.CallStateIncoming:
                case UccCallState.CallStateRinging:
                    return Svc.UccCallState.CsOffered;
                case UccCallState.CallStateOutgoing:
                    return Svc.UccCallState.CsOriginated;
                case UccCallState.CallStateRingback:
                    return Svc.UccCallState.CsAlerting;
                case UccCallState.CallStateNone:
                case UccCallState.CallStateHangup:
                    return Svc.UccCallState.Cls;
                default:
                    return Svc.UccCallState.CsConnected;
            }
        }

        private static Svc.UccCall ToContract(UccCall call)
        {
            return new Svc.UccCall
            {
                UciCallId = call.UciCallId,
                CallState = ToContract(call.CallState),
                IsCaller = call.IsCaller,
                PeerNumberWithoutPublicAccessPrefix = call.PeerNumberWithoutPublicAccessPrefix,
                PeerName = call.PeerName,
                ConnectedTimestamp = call.ConnectedTimestamp
            };
        }

        private static Svc.UccCallListEntry ToContract(UccCallListEntry entry)
        {
            return new Svc.UccCallListEntry { Name = entry.Name, PhoneNumber = entry.PhoneNumber, IsGroupCall = entry.IsGroupCall };
        }

        #endregion

        #region UccServerConnection

        public void RegisterCallback(int eventTypeFlags)
        {
            var callback = OperationContext.Current.GetCallbackChannel<Svc.UccServerConnectionCallback>();
            lock (m_eventCallbacks)
            {
                m_eventCallbacks[SessionId] = new KeyValuePair<Svc.UccServerConnectionCallback, int>(callback, eventTypeFlags);
            }
            m_logger.Info("Callback of session {0} registered for events {1}", SessionId, (Svc.UccEventTypeFlag)eventTypeFlags);
        }

        public void UnRegisterCallback()
        {
            lock (m_eventCallbacks)
            {
                m_eventCallbacks.Remove(SessionId);
            }
        }

        public bool IsCallbackRegistered()
        {
            lock (m_eventCallbacks)
            {
                return m_eventCallbacks.ContainsKey(SessionId);
            }
        }

        public Svc.UccServerConnectionState ConnectionState()
        {
            return ToContract(m_serverConnection.ConnectionState());
        }

        #endregion

        #region UccSoftPhone

        public string PlaceCallEx(string phoneNumber, Svc.UccPhoneNumberSource phoneNumberSource, bool async)
        {
            return m_serverConnection.PlaceCallEx(phoneNumber, ToApi(phoneNumberSource), async);
        }

        public string PlaceConsultationCallEx(string destination, string uciCallId, Svc.UccPhoneNumberSource phoneNumberSource)
        {
            return m_serverConnection.PlaceConsultationCallEx(destination, uciCallId, ToApi(phoneNumberSource));
        }

        private static UccPhoneNumberSource ToApi(Svc.UccPhoneNumberSource source)
        {
            return Enum.TryParse(source.ToString(), out UccPhoneNumberSource apiSource) ? apiSource : UccPhoneNumberSource.IsFromUnknownSource;
        }

        public void AcceptCall(string uciCallId)
        {
            m_serverConnection.AcceptCall(uciCallId);
        }

        public bool CanAcceptCalls()
        {
            return m_serverConnection.SipConnectionState() == UccSipConnectionState.LoggedIn;
        }

        public string GetCountryCode()
        {
            return m_serverConnection.PhoneClient.PhoneNumberConverter.CountryCode;
        }

        public string GetAreaCode()
        {
            return m_serverConnection.PhoneClient.PhoneNumberConverter.AreaCode;
        }

        public int GetInternalNumberLength()
        {
            return m_serverConnection.PhoneClient.PhoneNumberConverter.InternalNumberLength;
        }

        public string GetUiCulture()
        {
            return Properties.Settings.Default.LanguageCodeUI;
        }

        public int GetLogLevel()
        {
            return Properties.Settings.Default.LogLevel;
        }

        public int GetMaxCountArchiveFiles()
        {
            return Properties.Settings.Default.MaxCountArchiveFiles;
        }

        public void SendFaxShowDialog(string calledAddress, string faxId, string textFile, string pdfFile, bool deletePdfAfterSent)
        {
            m_mainForm.OnPrintToFaxDialogAsync(calledAddress, faxId, textFile, new List<string> { pdfFile }, deletePdfAfterSent);
        }

        public void SendFaxesShowDialog(string calledAddress, string[] pdfFiles, bool deletePdfAfterSent)
        {
            m_mainForm.OnPrintToFaxDialogAsync(calledAddress, string.Empty, string.Empty, new List<string>(pdfFiles ?? new string[0]), deletePdfAfterSent);
        }

        public void SendSerialFaxes(string csvInputFile, string csvOutputFile, bool deletePdfAfterSent, int concurrentFaxCount)
        {
            m_mainForm.OnSendSerialFaxAsync(csvInputFile, csvOutputFile, deletePdfAfterSent, concurrentFaxCount);
        }

        #endregion

        #region UccCallRequests

        public void HangupCall(string uciCallId)
        {
            m_serverConnection.HangupCall(uciCallId);
        }

        public void Hold(string uciCallId)
        {
            m_serverConnection.Hold(uciCallId);
        }

        public void Resume(string uciCallId, string phoneId)
        {
            m_serverConnection.Resume(uciCallId, phoneId);
        }

        public void Transfer(string uciCallIdActive, string uciCallIdOnHold)
        {
            m_serverConnection.Transfer(uciCallIdActive, uciCallIdOnHold);
        }

        public void Forward(string uciCallId, string destination)
        {
            m_serverConnection.Forward(uciCallId, destination);
        }

        public void PlayDtmf(string uciCallId, string dtmfDigits)
        {
            m_serverConnection.PlayDtmf(uciCallId, dtmfDigits);
        }

        #endregion

        #region UccCallListRequests

        public void RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId)
        {
            m_serverConnection.PhoneClient.RequestCallProtocolAsync(maxCount, showGroupCalls, suppressDuplicates, requestId);
        }

        #endregion

        #region UccContactResolver

        public void RegisterResolverCallback(string resolverName)
        {
            var callback = OperationContext.Current.GetCallbackChannel<Svc.UccContactResolverCallback>();
            lock (m_resolverNames)
            {
                m_resolverNames[SessionId] = resolverName;
            }
            m_serverConnection.ContactResolver.RegisterResolver(resolverName, number =>
            {
                if (!callback.ResolveNumberToName(out string name, out Svc.UccResolvedContact contact, number))
                {
                    return null;
                }
                return new UccResolvedContact { Name = contact?.Name ?? name, Company = contact?.Company ?? string.Empty, PhoneNumber = number };
            });
            // The resolver is gone with its session.
            string sessionId = SessionId;
            OperationContext.Current.Channel.Closed += (s, e) => RemoveResolver(sessionId);
            OperationContext.Current.Channel.Faulted += (s, e) => RemoveResolver(sessionId);
        }

        private void RemoveResolver(string sessionId)
        {
            string name;
            lock (m_resolverNames)
            {
                if (!m_resolverNames.TryGetValue(sessionId, out name))
                {
                    return;
                }
                m_resolverNames.Remove(sessionId);
            }
            m_serverConnection.ContactResolver.UnregisterResolver(name);
        }

        public bool IsResolverCallbackRegistered()
        {
            lock (m_resolverNames)
            {
                return m_resolverNames.ContainsKey(SessionId);
            }
        }

        public void ResolverReady(bool ready)
        {
            string name;
            lock (m_resolverNames)
            {
                if (!m_resolverNames.TryGetValue(SessionId, out name))
                {
                    return;
                }
            }
            m_serverConnection.ContactResolver.SetResolverReady(name, ready);
        }

        public void OfficeCalendarStateChanged(Svc.UccOfficeCalendarState oldState, Svc.UccOfficeCalendarState newState, string resolverName)
        {
            m_logger.Info("Office calendar of {0}: {1} -> {2}", resolverName, oldState, newState);
        }

        #endregion

        #region UccFunctionKeyRequests

        public Svc.UccFunctionKeySearchResult SearchFunctionKeys(string searchString, string searchId, bool includeUnknown)
        {
            return new Svc.UccFunctionKeySearchResult
            {
                SearchId = searchId,
                FunctionKeys = m_serverConnection.FindFunctionKeysByName(searchString).Select(key => new Svc.UccFunctionKey
                {
                    KeyType = Svc.UccFunctionKeyType.Blf,
                    Name = key.Name,
                    InternalPhone = string.IsNullOrEmpty(key.InternalPhone) ? key.Id : key.InternalPhone,
                    Phone = key.Phone,
                    Phone2 = key.Phone2,
                    MobilePhone = key.MobilePhone,
                    HomePhone = key.HomePhone
                }).ToArray()
            };
        }

        public void TerminateSearchRequest(string searchId)
        {
            m_serverConnection.TerminateSearchRequest(searchId);
        }

        #endregion

        #region UccAddressbookRequests

        public void GetSummaryTable(out Svc.UccAddressbookAttribute[] phoneNumberAttributes, out Svc.UccAddressbookEntrySummary[] contactSummaries,
            string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending)
        {
            m_serverConnection.RestApiWrapper.GetSummaryTable(tagId, searchTerm, page, pageSize, sortBy, ascending,
                out List<UccAddressbookAttribute> summaryAttributes, out List<UccAddressbookAttribute> phoneAttributes, out List<UccAddressbookEntrySummary> summaries, false, null);
            phoneNumberAttributes = phoneAttributes.Select(a => new Svc.UccAddressbookAttribute { DisplayKeyValue = a.DisplayKeyValue }).ToArray();
            contactSummaries = summaries.Select(s => new Svc.UccAddressbookEntrySummary
            {
                SummaryValues = s.SummaryValues?.ToArray(),
                PhoneNumbers = s.PhoneNumbers?.ToArray(),
                InternalNumber = s.InternalNumber
            }).ToArray();
        }

        #endregion
    }
}
