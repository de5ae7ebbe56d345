// Client side of the services the running desktop client offers to the programs beside it (the
// Outlook connector, the TAPI provider, the fax printer and a second start of the client), in the
// shape of a svcutil service reference: the contracts as those programs see them, their callbacks,
// data contracts and proxies. The client hosts the same interfaces and converts its own objects
// into these data contracts; the data members keep the names of the client's classes.
namespace UccWrapper.UccServiceReference
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    /// <summary>
    /// The numeric values 0 to 9 matter beyond the wire. UccEventTypeFlag derives each of its bits
    /// from them, so inserting or reordering members here shifts those bits.
    /// </summary>
    [DataContract(Name = "UccEventType", Namespace = "http://cyteren/UccClient")]
    public enum UccEventType
    {
        [EnumMember]
        ConnectionState,

        [EnumMember]
        NewCall,

        [EnumMember]
        CallStateChanged,

        [EnumMember]
        CallRemoved,

        [EnumMember]
        CallIdChanged,

        [EnumMember]
        CdrListChanged,

        [EnumMember]
        RedialListChanged,

        [EnumMember]
        ClientSettingsChanged,

        [EnumMember]
        LineConfigChanged,

        [EnumMember]
        KeepAlive,
    }

    /// <summary>
    /// The events a RegisterCallback subscribes to, sent as int: the bit of an event type is
    /// 1 shifted left by its UccEventType value.
    /// </summary>
    [Flags]
    public enum UccEventTypeFlag
    {
        /// <summary>
        /// ConnectionState (0) gives 1, NewCall gives 2, CallStateChanged gives 4, CallRemoved
        /// gives 8 and CallIdChanged gives 16.
        /// </summary>
        ConnectionState = 1 << (int)UccEventType.ConnectionState,
        NewCall = 1 << (int)UccEventType.NewCall,
        CallStateChanged = 1 << (int)UccEventType.CallStateChanged,
        CallRemoved = 1 << (int)UccEventType.CallRemoved,
        CallIdChanged = 1 << (int)UccEventType.CallIdChanged,
        /// <summary>
        /// RedialListChanged is 1 &lt;&lt; 6 = 64, not 32. CdrListChanged (5) keeps its value in
        /// UccEventType but has no member in this enum. ClientSettingsChanged is 128 and
        /// LineConfigChanged is 256. For example, subscribing to NewCall | CallRemoved sends 2 | 8
        /// = 10.
        /// </summary>
        RedialListChanged = 1 << (int)UccEventType.RedialListChanged,
        ClientSettingsChanged = 1 << (int)UccEventType.ClientSettingsChanged,
        LineConfigChanged = 1 << (int)UccEventType.LineConfigChanged,
    }

    /// <summary>
    /// Connected (the TAPI provider's name) and Signedin (the Outlook connector's) are one state:
    /// the client is signed in to the UC server.
    /// </summary>
    [DataContract(Name = "UccServerConnectionState", Namespace = "http://cyteren/UccClient")]
    public enum UccServerConnectionState
    {
        /// <summary>
        /// Disconnected is 0, so it is also the value of a field of this type that was never set.
        /// </summary>
        [EnumMember]
        Disconnected,

        [EnumMember]
        Connected,

        /// <summary>
        /// Shares the value 1 with Connected. A value compared against either name therefore
        /// matches the same state.
        /// </summary>
        [EnumMember]
        Signedin = Connected,
    }

    [DataContract(Name = "UccCallState", Namespace = "http://cyteren/UccClient")]
    public enum UccCallState
    {
        [EnumMember]
        CsOffered,

        [EnumMember]
        CsOriginated,

        [EnumMember]
        CsAlerting,

        [EnumMember]
        CsConnecting,

        [EnumMember]
        CsConnected,

        [EnumMember]
        Cls,
    }

    /// <summary>The client's values in their order, then those only the callers here use.</summary>
    [DataContract(Name = "UccPhoneNumberSource", Namespace = "http://cyteren/UccClient")]
    public enum UccPhoneNumberSource
    {
        /// <summary>
        /// IsFromUnknownSource is 0, the default for a field of this type that was left unset.
        /// </summary>
        [EnumMember]
        IsFromUnknownSource,

        [EnumMember]
        IsUserInput,

        [EnumMember]
        IsUciCallerId,

        [EnumMember]
        IsFromTapi,

        /// <summary>
        /// Clipboard through System take the values 4 to 11, after the four values of the client's
        /// own order.
        /// </summary>
        [EnumMember]
        Clipboard,

        [EnumMember]
        DragDrop,

        [EnumMember]
        ClickToDial,

        [EnumMember]
        CallToLink,

        [EnumMember]
        CalltoUri,

        [EnumMember]
        ContactListDirectory,

        [EnumMember]
        ContactReader,

        [EnumMember]
        System,
    }

    /// <summary>The client's forward types, in its order.</summary>
    public enum UccForwardType
    {
        /// <summary>
        /// Unlike the other enums, this one has no DataContract attribute. NONE is 0, so
        /// UccCall.ForwardType reads NONE when the member is absent.
        /// </summary>
        NONE,
        CFU,
        CFB,
        CFNR,
        CFI,
        PICKUP,
        TRANSFER,
        BLINDTRANSFER,
        BL_BACK,
    }

    [DataContract(Name = "UccOfficeCalendarState", Namespace = "http://cyteren/UccClient")]
    public enum UccOfficeCalendarState
    {
        [EnumMember]
        Free,

        [EnumMember]
        Busy,

        [EnumMember]
        Oof,
    }

    [DataContract(Name = "UccFunctionKeyType", Namespace = "http://cyteren/UccClient")]
    public enum UccFunctionKeyType
    {
        /// <summary>
        /// Blf is the only member and has the value 0, so every UccFunctionKey reads as Blf unless
        /// the type is extended.
        /// </summary>
        [EnumMember]
        Blf,
    }

    [DataContract(Name = "UccCall", Namespace = "http://cyteren/UccClient")]
    public partial class UccCall : object, IExtensibleDataObject
    {
        /// <summary>
        /// Holds unknown members from the other side, so a UccCall passed on unchanged keeps them.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The uciCallId parameters of UccCallRequests, UccSoftPhone.AcceptCall and
        /// PlaceConsultationCallEx share this name. UccCallIdChangedEvent reports an old and a new
        /// call id, so an id kept from an earlier event may need replacing.
        /// </summary>
        [DataMember]
        public string UciCallId { get; set; }

        [DataMember]
        public UccCallState CallState { get; set; }

        [DataMember]
        public bool IsCaller { get; set; }

        /// <summary>
        /// This number and PeerNumberTapi are separate members. The sender fills each one, and a
        /// receiver should read the one it needs rather than derive one from the other.
        /// </summary>
        [DataMember]
        public string PeerNumberWithoutPublicAccessPrefix { get; set; }

        [DataMember]
        public string PeerName { get; set; }

        /// <summary>
        /// Like the other DateTime members, this is DateTime.MinValue when the sender leaves it
        /// out.
        /// </summary>
        [DataMember]
        public DateTime ConnectedTimestamp { get; set; }

        [DataMember]
        public string PeerNumberTapi { get; set; }

        [DataMember]
        public string OwnNumberTapi { get; set; }

        [DataMember]
        public string OwnName { get; set; }

        /// <summary>
        /// ForwarderNumberTapi and ForwarderName go together with ForwardType below. With
        /// ForwardType NONE they may be null.
        /// </summary>
        [DataMember]
        public string ForwarderNumberTapi { get; set; }

        [DataMember]
        public string ForwarderName { get; set; }

        [DataMember]
        public UccForwardType ForwardType { get; set; }
    }

    [DataContract(Name = "UccCallListEntry", Namespace = "http://cyteren/UccClient")]
    public partial class UccCallListEntry : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Entries arrive one at a time in UccCdrListChangedEvent.NewEntry and as a whole list in
        /// UccRedialListChangedEvent.CallListEntries.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public bool IsGroupCall { get; set; }
    }

    [DataContract(Name = "UccResolvedContact", Namespace = "http://cyteren/UccClient")]
    public partial class UccResolvedContact : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Filled in by a resolver program and returned through the out parameters of
        /// ResolveNumberToName and FindContactsByName on UccContactResolverCallback.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Company { get; set; }
    }

    [DataContract(Name = "UccFunctionKey", Namespace = "http://cyteren/UccClient")]
    public partial class UccFunctionKey : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Every key found by SearchFunctionKeys comes back as one of these, inside
        /// UccFunctionKeySearchResult.FunctionKeys.
        /// </summary>
        [DataMember]
        public UccFunctionKeyType KeyType { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string InternalPhone { get; set; }

        [DataMember]
        public string Phone { get; set; }

        [DataMember]
        public string Phone2 { get; set; }

        [DataMember]
        public string MobilePhone { get; set; }

        [DataMember]
        public string HomePhone { get; set; }
    }

    [DataContract(Name = "UccFunctionKeySearchResult", Namespace = "http://cyteren/UccClient")]
    public partial class UccFunctionKeySearchResult : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Carries the searchId passed to SearchFunctionKeys, so a reply can be matched to its
        /// request. TerminateSearchRequest takes the same id.
        /// </summary>
        [DataMember]
        public string SearchId { get; set; }

        /// <summary>
        /// Not marked IsRequired, so this is null rather than an empty array when the sender leaves
        /// it out.
        /// </summary>
        [DataMember]
        public UccFunctionKey[] FunctionKeys { get; set; }
    }

    [DataContract(Name = "UccAddressbookAttribute", Namespace = "http://cyteren/UccClient")]
    public partial class UccAddressbookAttribute : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// One entry per phone number kind. Its position lines up with the same position in each
        /// summary's PhoneNumbers.
        /// </summary>
        [DataMember]
        public string DisplayKeyValue { get; set; }
    }

    [DataContract(Name = "UccAddressbookEntrySummary", Namespace = "http://cyteren/UccClient")]
    public partial class UccAddressbookEntrySummary : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Both arrays are null when absent from the message, so callers must check before
        /// indexing.
        /// </summary>
        [DataMember]
        public string[] SummaryValues { get; set; }

        [DataMember]
        public string[] PhoneNumbers { get; set; }

        [DataMember]
        public string InternalNumber { get; set; }
    }

    [DataContract(Name = "UccLineConfigNumberRange", Namespace = "http://cyteren/UccClient")]
    public partial class UccLineConfigNumberRange : object, IExtensibleDataObject
    {
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// Prefix and the range bounds are strings, so leading zeros are preserved, which an int
        /// would drop.
        /// </summary>
        [DataMember]
        public string Prefix { get; set; }

        [DataMember]
        public string StartRange { get; set; }

        [DataMember]
        public string EndRange { get; set; }

        /// <summary>
        /// IsFederation is false when the sender omits it.
        /// </summary>
        [DataMember]
        public bool IsFederation { get; set; }
    }

    /// <summary>
    /// An event with only its type (ClientSettingsChanged, KeepAlive), or the base of one that
    /// carries more.
    /// </summary>
    [DataContract(Name = "UccEventBase", Namespace = "http://cyteren/UccClient")]
    [KnownType(typeof(UccServerConnectionStateEvent))]
    [KnownType(typeof(UccNewCallEvent))]
    [KnownType(typeof(UccCallStateChangedEvent))]
    [KnownType(typeof(UccCallRemovedEvent))]
    [KnownType(typeof(UccCallIdChangedEvent))]
    [KnownType(typeof(UccCdrListChangedEvent))]
    [KnownType(typeof(UccRedialListChangedEvent))]
    [KnownType(typeof(UccLineConfigChangedEvent))]
    public partial class UccEventBase : object, IExtensibleDataObject
    {
        /// <summary>
        /// The KnownType list above lets the serializer accept each derived event wherever
        /// UccEventBase is declared, as in OnUccEvent. A new event class needs its own entry there,
        /// or messages that carry it fail to deserialize.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The type tag travels separately from the runtime class, so a receiver can switch on it
        /// before casting to the derived event.
        /// </summary>
        [DataMember]
        public UccEventType EventType { get; set; }
    }

    [DataContract(Name = "UccServerConnectionStateEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccServerConnectionStateEvent : UccEventBase
    {
        [DataMember]
        public UccServerConnectionState ConnectionState { get; set; }
    }

    [DataContract(Name = "UccNewCallEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccNewCallEvent : UccEventBase
    {
        /// <summary>
        /// Both NewCall and CallStateChanged carry the complete UccCall, not only the changed
        /// fields.
        /// </summary>
        [DataMember]
        public UccCall CallEventParams { get; set; }
    }

    [DataContract(Name = "UccCallStateChangedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccCallStateChangedEvent : UccEventBase
    {
        [DataMember]
        public UccCall CallEventParams { get; set; }
    }

    [DataContract(Name = "UccCallRemovedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccCallRemovedEvent : UccEventBase
    {
        /// <summary>
        /// Only the id is sent, because the call no longer exists on the client.
        /// </summary>
        [DataMember]
        public string CallId { get; set; }
    }

    [DataContract(Name = "UccCallIdChangedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccCallIdChangedEvent : UccEventBase
    {
        /// <summary>
        /// After this event the new id replaces the old one. Requests that still use OldCallId name
        /// a call id the client has replaced.
        /// </summary>
        [DataMember]
        public string OldCallId { get; set; }

        [DataMember]
        public string NewCallId { get; set; }
    }

    [DataContract(Name = "UccCdrListChangedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccCdrListChangedEvent : UccEventBase
    {
        /// <summary>
        /// Carries only the single entry just added, not the whole list.
        /// </summary>
        [DataMember]
        public UccCallListEntry NewEntry { get; set; }
    }

    [DataContract(Name = "UccRedialListChangedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccRedialListChangedEvent : UccEventBase
    {
        /// <summary>
        /// Carries the whole list. It is also how RequestCallProtocolAsync delivers its result.
        /// </summary>
        [DataMember]
        public UccCallListEntry[] CallListEntries { get; set; }
    }

    [DataContract(Name = "UccLineConfigChangedEvent", Namespace = "http://cyteren/UccClient")]
    public partial class UccLineConfigChangedEvent : UccEventBase
    {
        /// <summary>
        /// UccSoftPhone has getters of the same names (GetCountryCode, GetAreaCode,
        /// GetInternalNumberLength) for reading these values on demand.
        /// </summary>
        [DataMember]
        public string CountryCode { get; set; }

        [DataMember]
        public string AreaCode { get; set; }

        [DataMember]
        public int InternalNumberLength { get; set; }

        /// <summary>
        /// A plain bool, so it reads false when the member is absent.
        /// </summary>
        [DataMember]
        public bool IsGlobalLineConfig { get; set; }

        /// <summary>
        /// Null when the sender omits the ranges.
        /// </summary>
        [DataMember]
        public UccLineConfigNumberRange[] NumberRanges { get; set; }
    }

    /// <summary>
    /// This contract is duplex but sets no SessionMode, so it leaves sessions to the binding. Its
    /// proxy needs an InstanceContext that wraps a UccServerConnectionCallback. No events arrive
    /// until RegisterCallback has been called.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccServerConnection", CallbackContract = typeof(UccServerConnectionCallback))]
    public interface UccServerConnection
    {
        /// <summary>eventTypeFlags: the UccEventTypeFlag values of the events to receive.</summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccServerConnection/RegisterCallback", ReplyAction = "http://cyteren/UccClient/UccServerConnection/RegisterCallbackResponse")]
        void RegisterCallback(int eventTypeFlags);

        /// <summary>
        /// Ends the subscription made by RegisterCallback on this connection.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccServerConnection/UnRegisterCallback", ReplyAction = "http://cyteren/UccClient/UccServerConnection/UnRegisterCallbackResponse")]
        void UnRegisterCallback();

        /// <summary>
        /// Reports whether a subscription exists for the calling connection.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccServerConnection/IsCallbackRegistered", ReplyAction = "http://cyteren/UccClient/UccServerConnection/IsCallbackRegisteredResponse")]
        bool IsCallbackRegistered();

        /// <summary>
        /// Returns the current state once, while ConnectionState events report later changes to
        /// subscribers whose flags include 1.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccServerConnection/ConnectionState", ReplyAction = "http://cyteren/UccClient/UccServerConnection/ConnectionStateResponse")]
        UccServerConnectionState ConnectionState();
    }

    public interface UccServerConnectionCallback
    {
        /// <summary>
        /// This call is one-way, so the client sends each event without waiting for the handler.
        /// The declared type is UccEventBase, and the handler reads EventType to pick the derived
        /// class to cast to.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://cyteren/UccClient/UccServerConnection/OnUccEvent")]
        void OnUccEvent(UccEventBase uccEvent);
    }

    public partial class UccServerConnectionClient : DuplexClientBase<UccServerConnection>, UccServerConnection
    {
        /// <summary>
        /// callbackInstance must wrap the UccServerConnectionCallback that will receive OnUccEvent
        /// for the life of this proxy.
        /// </summary>
        public UccServerConnectionClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Pass the OR of the wanted UccEventTypeFlag values as an int. For example,
        /// ConnectionState | CallStateChanged is 1 | 4 = 5.
        /// </summary>
        public void RegisterCallback(int eventTypeFlags)
        {
            base.Channel.RegisterCallback(eventTypeFlags);
        }

        public void UnRegisterCallback()
        {
            base.Channel.UnRegisterCallback();
        }

        public bool IsCallbackRegistered()
        {
            return base.Channel.IsCallbackRegistered();
        }

        public UccServerConnectionState ConnectionState()
        {
            return base.Channel.ConnectionState();
        }
    }

    /// <summary>
    /// A plain request-reply contract with no callback, so its proxy is a ClientBase with no
    /// InstanceContext.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccSoftPhone")]
    public interface UccSoftPhone
    {
        /// <summary>
        /// The phoneNumberSource value travels by name, and the client records it with the call it
        /// places.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/PlaceCallEx", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/PlaceCallExResponse")]
        string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource, bool async);

        /// <summary>
        /// uciCallId names the existing call the consultation call is placed from.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/PlaceConsultationCallEx", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/PlaceConsultationCallExResponse")]
        string PlaceConsultationCallEx(string destination, string uciCallId, UccPhoneNumberSource phoneNumberSource);

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/AcceptCall", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/AcceptCallResponse")]
        void AcceptCall(string uciCallId);

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/CanAcceptCalls", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/CanAcceptCallsResponse")]
        bool CanAcceptCalls();

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetCountryCode", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetCountryCodeResponse")]
        string GetCountryCode();

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetAreaCode", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetAreaCodeResponse")]
        string GetAreaCode();

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetInternalNumberLength", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetInternalNumberLengthResponse")]
        int GetInternalNumberLength();

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetUiCulture", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetUiCultureResponse")]
        string GetUiCulture();

        /// <summary>The log level on the scale of NLogConfigurator.SetLogLevel.</summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetLogLevel", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetLogLevelResponse")]
        int GetLogLevel();

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/GetMaxCountArchiveFiles", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/GetMaxCountArchiveFilesResponse")]
        int GetMaxCountArchiveFiles();

        /// <summary>
        /// The file arguments are paths, and the client opens them itself. deletePdfAfterSent asks
        /// the client to remove pdfFile once the fax has been sent.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/SendFaxShowDialog", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/SendFaxShowDialogResponse")]
        void SendFaxShowDialog(string calledAddress, string faxId, string textFile, string pdfFile, bool deletePdfAfterSent);

        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/SendFaxesShowDialog", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/SendFaxesShowDialogResponse")]
        void SendFaxesShowDialog(string calledAddress, string[] pdfFiles, bool deletePdfAfterSent);

        /// <summary>
        /// The two CSV arguments are file paths, and concurrentFaxCount limits how many faxes run
        /// at once.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccSoftPhone/SendSerialFaxes", ReplyAction = "http://cyteren/UccClient/UccSoftPhone/SendSerialFaxesResponse")]
        void SendSerialFaxes(string csvInputFile, string csvOutputFile, bool deletePdfAfterSent, int concurrentFaxCount);
    }

    public partial class UccSoftPhoneClient : ClientBase<UccSoftPhone>, UccSoftPhone
    {
        /// <summary>
        /// Takes the binding and address directly, not from a named endpoint in configuration.
        /// ConfigurationName on the contract is not used to find them.
        /// </summary>
        public UccSoftPhoneClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Like every method in these proxies, this one only forwards to base.Channel. Faults and
        /// communication errors surface as exceptions, and a faulted proxy must be replaced.
        /// </summary>
        public string PlaceCallEx(string phoneNumber, UccPhoneNumberSource phoneNumberSource, bool async)
        {
            return base.Channel.PlaceCallEx(phoneNumber, phoneNumberSource, async);
        }

        public string PlaceConsultationCallEx(string destination, string uciCallId, UccPhoneNumberSource phoneNumberSource)
        {
            return base.Channel.PlaceConsultationCallEx(destination, uciCallId, phoneNumberSource);
        }

        public void AcceptCall(string uciCallId)
        {
            base.Channel.AcceptCall(uciCallId);
        }

        public bool CanAcceptCalls()
        {
            return base.Channel.CanAcceptCalls();
        }

        public string GetCountryCode()
        {
            return base.Channel.GetCountryCode();
        }

        public string GetAreaCode()
        {
            return base.Channel.GetAreaCode();
        }

        public int GetInternalNumberLength()
        {
            return base.Channel.GetInternalNumberLength();
        }

        public string GetUiCulture()
        {
            return base.Channel.GetUiCulture();
        }

        public int GetLogLevel()
        {
            return base.Channel.GetLogLevel();
        }

        public int GetMaxCountArchiveFiles()
        {
            return base.Channel.GetMaxCountArchiveFiles();
        }

        public void SendFaxShowDialog(string calledAddress, string faxId, string textFile, string pdfFile, bool deletePdfAfterSent)
        {
            base.Channel.SendFaxShowDialog(calledAddress, faxId, textFile, pdfFile, deletePdfAfterSent);
        }

        public void SendFaxesShowDialog(string calledAddress, string[] pdfFiles, bool deletePdfAfterSent)
        {
            base.Channel.SendFaxesShowDialog(calledAddress, pdfFiles, deletePdfAfterSent);
        }

        public void SendSerialFaxes(string csvInputFile, string csvOutputFile, bool deletePdfAfterSent, int concurrentFaxCount)
        {
            base.Channel.SendSerialFaxes(csvInputFile, csvOutputFile, deletePdfAfterSent, concurrentFaxCount);
        }
    }

    /// <summary>
    /// All of these operations are request-reply, so each waits for the client to finish handling
    /// the request. Each one identifies its call by uciCallId.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccCallRequests")]
    public interface UccCallRequests
    {
        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/HangupCall", ReplyAction = "http://cyteren/UccClient/UccCallRequests/HangupCallResponse")]
        void HangupCall(string uciCallId);

        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/Hold", ReplyAction = "http://cyteren/UccClient/UccCallRequests/HoldResponse")]
        void Hold(string uciCallId);

        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/Resume", ReplyAction = "http://cyteren/UccClient/UccCallRequests/ResumeResponse")]
        void Resume(string uciCallId, string phoneId);

        /// <summary>
        /// The active call goes first and the held call second. Swapping them passes the two ids in
        /// the wrong roles.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/Transfer", ReplyAction = "http://cyteren/UccClient/UccCallRequests/TransferResponse")]
        void Transfer(string uciCallIdActive, string uciCallIdOnHold);

        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/Forward", ReplyAction = "http://cyteren/UccClient/UccCallRequests/ForwardResponse")]
        void Forward(string uciCallId, string destination);

        /// <summary>
        /// dtmfDigits is a string, so several digits can be sent in one request.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccCallRequests/PlayDtmf", ReplyAction = "http://cyteren/UccClient/UccCallRequests/PlayDtmfResponse")]
        void PlayDtmf(string uciCallId, string dtmfDigits);
    }

    public partial class UccCallRequestsClient : ClientBase<UccCallRequests>, UccCallRequests
    {
        public UccCallRequestsClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public void HangupCall(string uciCallId)
        {
            base.Channel.HangupCall(uciCallId);
        }

        public void Hold(string uciCallId)
        {
            base.Channel.Hold(uciCallId);
        }

        public void Resume(string uciCallId, string phoneId)
        {
            base.Channel.Resume(uciCallId, phoneId);
        }

        public void Transfer(string uciCallIdActive, string uciCallIdOnHold)
        {
            base.Channel.Transfer(uciCallIdActive, uciCallIdOnHold);
        }

        public void Forward(string uciCallId, string destination)
        {
            base.Channel.Forward(uciCallId, destination);
        }

        public void PlayDtmf(string uciCallId, string dtmfDigits)
        {
            base.Channel.PlayDtmf(uciCallId, dtmfDigits);
        }
    }

    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccCallListRequests")]
    public interface UccCallListRequests
    {
        /// <summary>Returns at once; the list comes as a RedialListChanged event with requestId.</summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccCallListRequests/RequestCallProtocolAsync", ReplyAction = "http://cyteren/UccClient/UccCallListRequests/RequestCallProtocolAsyncResponse")]
        void RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId);
    }

    public partial class UccCallListRequestsClient : ClientBase<UccCallListRequests>, UccCallListRequests
    {
        public UccCallListRequestsClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public void RequestCallProtocolAsync(int maxCount, bool showGroupCalls, bool suppressDuplicates, string requestId)
        {
            base.Channel.RequestCallProtocolAsync(maxCount, showGroupCalls, suppressDuplicates, requestId);
        }
    }

    /// <summary>
    /// The roles are reversed here. The program that builds this proxy answers the
    /// UccContactResolverCallback operations, while the client makes the calls and waits for the
    /// answers.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccContactResolver", CallbackContract = typeof(UccContactResolverCallback))]
    public interface UccContactResolver
    {
        /// <summary>
        /// resolverName is the same name the caller later passes to OfficeCalendarStateChanged.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/RegisterResolverCallback", ReplyAction = "http://cyteren/UccClient/UccContactResolver/RegisterResolverCallbackResponse")]
        void RegisterResolverCallback(string resolverName);

        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/IsResolverCallbackRegistered", ReplyAction = "http://cyteren/UccClient/UccContactResolver/IsResolverCallbackRegisteredResponse")]
        bool IsResolverCallbackRegistered();

        /// <summary>
        /// Pushes readiness to the client, while the client can also ask through IsResolverReady on
        /// the callback.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/ResolverReady", ReplyAction = "http://cyteren/UccClient/UccContactResolver/ResolverReadyResponse")]
        void ResolverReady(bool ready);

        /// <summary>
        /// Sends both the old and the new state, so the client does not need to remember the
        /// previous one.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/OfficeCalendarStateChanged", ReplyAction = "http://cyteren/UccClient/UccContactResolver/OfficeCalendarStateChangedResponse")]
        void OfficeCalendarStateChanged(UccOfficeCalendarState oldState, UccOfficeCalendarState newState, string resolverName);
    }

    public interface UccContactResolverCallback
    {
        /// <summary>
        /// Unlike OnUccEvent, these callbacks are request-reply, so the client waits for the
        /// resolver's answer. The out parameters travel in the reply, and the bool result comes
        /// back with them.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/ResolveNumberToName", ReplyAction = "http://cyteren/UccClient/UccContactResolver/ResolveNumberToNameResponse")]
        bool ResolveNumberToName(out string resolvedName, out UccResolvedContact resolvedContact, string number);

        /// <summary>
        /// resolvedContacts reaches the client only in the reply, together with the bool result.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/FindContactsByName", ReplyAction = "http://cyteren/UccClient/UccContactResolver/FindContactsByNameResponse")]
        bool FindContactsByName(out UccResolvedContact[] resolvedContacts, string searchString);

        /// <summary>
        /// Polled by the client, unlike ResolverReady, which the resolver pushes.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/IsResolverReady", ReplyAction = "http://cyteren/UccClient/UccContactResolver/IsResolverReadyResponse")]
        bool IsResolverReady();

        [OperationContract(Action = "http://cyteren/UccClient/UccContactResolver/GetOfficeCalendarState", ReplyAction = "http://cyteren/UccClient/UccContactResolver/GetOfficeCalendarStateResponse")]
        UccOfficeCalendarState GetOfficeCalendarState();
    }

    public partial class UccContactResolverClient : DuplexClientBase<UccContactResolver>, UccContactResolver
    {
        /// <summary>
        /// callbackInstance must wrap the object that answers ResolveNumberToName,
        /// FindContactsByName, IsResolverReady and GetOfficeCalendarState.
        /// </summary>
        public UccContactResolverClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        public void RegisterResolverCallback(string resolverName)
        {
            base.Channel.RegisterResolverCallback(resolverName);
        }

        public bool IsResolverCallbackRegistered()
        {
            return base.Channel.IsResolverCallbackRegistered();
        }

        public void ResolverReady(bool ready)
        {
            base.Channel.ResolverReady(ready);
        }

        public void OfficeCalendarStateChanged(UccOfficeCalendarState oldState, UccOfficeCalendarState newState, string resolverName)
        {
            base.Channel.OfficeCalendarStateChanged(oldState, newState, resolverName);
        }
    }

    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccFunctionKeyRequests")]
    public interface UccFunctionKeyRequests
    {
        /// <summary>
        /// searchId comes back in the result's SearchId. includeUnknown is passed through as given.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccFunctionKeyRequests/SearchFunctionKeys", ReplyAction = "http://cyteren/UccClient/UccFunctionKeyRequests/SearchFunctionKeysResponse")]
        UccFunctionKeySearchResult SearchFunctionKeys(string searchString, string searchId, bool includeUnknown);

        /// <summary>
        /// Takes the searchId given to SearchFunctionKeys.
        /// </summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccFunctionKeyRequests/TerminateSearchRequest", ReplyAction = "http://cyteren/UccClient/UccFunctionKeyRequests/TerminateSearchRequestResponse")]
        void TerminateSearchRequest(string searchId);
    }

    public partial class UccFunctionKeyRequestsClient : ClientBase<UccFunctionKeyRequests>, UccFunctionKeyRequests
    {
        public UccFunctionKeyRequestsClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        public UccFunctionKeySearchResult SearchFunctionKeys(string searchString, string searchId, bool includeUnknown)
        {
            return base.Channel.SearchFunctionKeys(searchString, searchId, includeUnknown);
        }

        public void TerminateSearchRequest(string searchId)
        {
            base.Channel.TerminateSearchRequest(searchId);
        }
    }

    [ServiceContract(Namespace = "http://cyteren/UccClient", ConfigurationName = "UccServiceReference.UccAddressbookRequests")]
    public interface UccAddressbookRequests
    {
        /// <summary>phoneNumberAttributes[i] names the kind of each summary's PhoneNumbers[i].</summary>
        [OperationContract(Action = "http://cyteren/UccClient/UccAddressbookRequests/GetSummaryTable", ReplyAction = "http://cyteren/UccClient/UccAddressbookRequests/GetSummaryTableResponse")]
        void GetSummaryTable(out UccAddressbookAttribute[] phoneNumberAttributes, out UccAddressbookEntrySummary[] contactSummaries, string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending);
    }

    public partial class UccAddressbookRequestsClient : ClientBase<UccAddressbookRequests>, UccAddressbookRequests
    {
        public UccAddressbookRequestsClient(Binding binding, EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// The two out arrays are assigned from the reply. They are null if the reply leaves them
        /// out.
        /// </summary>
        public void GetSummaryTable(out UccAddressbookAttribute[] phoneNumberAttributes, out UccAddressbookEntrySummary[] contactSummaries, string tagId, string searchTerm, int page, int pageSize, string sortBy, bool ascending)
        {
            base.Channel.GetSummaryTable(out phoneNumberAttributes, out contactSummaries, tagId, searchTerm, page, pageSize, sortBy, ascending);
        }
    }
}
