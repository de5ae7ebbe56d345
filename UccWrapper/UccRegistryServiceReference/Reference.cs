// Client side of the registry service (007_UccApiRegistryService), in the shape of a svcutil
// service reference: the contract as the TSP sees it, its callback and the duplex proxy.
namespace UccWrapper.UccRegistryServiceReference
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.ServiceModel.Channels;

    [DataContract(Name = "UccClientInformation", Namespace = "http://cyteren/UccApiRegistryService")]
    public partial class UccClientInformation : object, IExtensibleDataObject
    {
        /// <summary>
        /// Holds any data members the service sends that this class does not declare. An object
        /// that is received and then sent back unchanged still carries them.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }

        /// <summary>
        /// The property names below are the wire names and must match the service's members. None
        /// is marked IsRequired, so a member missing from a message leaves its property at the
        /// default: 0, null or DateTime.MinValue.
        /// </summary>
        [DataMember]
        public int Index { get; set; }

        [DataMember]
        public string NamedPipe { get; set; }

        [DataMember]
        public string WindowsUserName { get; set; }

        [DataMember]
        public string TapiLineName { get; set; }

        [DataMember]
        public int PermanentLineId { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }
    }

    /// <summary>
    /// SessionMode.Required means the binding must support sessions. Because of the
    /// CallbackContract, the proxy must be built with an InstanceContext that wraps an
    /// IUccClientRegistryCallback implementation.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccApiRegistryService", ConfigurationName = "UccRegistryServiceReference.IUccClientRegistry", CallbackContract = typeof(IUccClientRegistryCallback), SessionMode = SessionMode.Required)]
    public interface IUccClientRegistry
    {
        /// <summary>
        /// This call is one-way, so it returns without a reply and no service fault reaches the
        /// caller. IsCallbackRegistered is the way to learn whether the registration took effect.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/RegisterCallback")]
        void RegisterCallback();

        [OperationContract(Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/IsCallbackRegistered", ReplyAction = "http://cyteren/UccApiRegistryService/IUccClientRegistry/IsCallbackRegisteredResponse")]
        bool IsCallbackRegistered();

        [OperationContract(Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/GetClients", ReplyAction = "http://cyteren/UccApiRegistryService/IUccClientRegistry/GetClientsResponse")]
        UccClientInformation[] GetClients();
    }

    /// <summary>The registry service's side for the clients: a running client registers, refreshes and unregisters.</summary>
    [ServiceContract(Namespace = "http://cyteren/UccApiRegistryService", Name = "IUccClientRegistar", SessionMode = SessionMode.Required)]
    public interface IUccClientRegistar
    {
        /// <summary>
        /// These operations set no explicit Action, so each action is built from the namespace, the
        /// contract name IUccClientRegistar and the method name. Renaming the contract or a method
        /// changes what the service must match.
        /// </summary>
        [OperationContract]
        void RegisterClient(UccClientInformation UccClientInformation);

        [OperationContract]
        void RefreshClientRegistration(UccClientInformation UccClientInformation);

        [OperationContract]
        void UnregisterClient(UccClientInformation UccClientInformation);
    }

    /// <summary>
    /// These are one-way, so the service sends each notification without waiting for the handler.
    /// The handler receives the changed client's full UccClientInformation.
    /// </summary>
    public interface IUccClientRegistryCallback
    {
        [OperationContract(IsOneWay = true, Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/ClientRegistered")]
        void ClientRegistered(UccClientInformation UccClientInformation);

        [OperationContract(IsOneWay = true, Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/ClientChanged")]
        void ClientChanged(UccClientInformation UccClientInformation);

        [OperationContract(IsOneWay = true, Action = "http://cyteren/UccApiRegistryService/IUccClientRegistry/ClientUnregistered")]
        void ClientUnregistered(UccClientInformation UccClientInformation);
    }

    public partial class UccClientRegistryClient : DuplexClientBase<IUccClientRegistry>, IUccClientRegistry
    {
        /// <summary>
        /// callbackInstance must wrap the object that receives ClientRegistered, ClientChanged and
        /// ClientUnregistered for as long as this proxy stays open.
        /// </summary>
        public UccClientRegistryClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress) :
                base(callbackInstance, binding, remoteAddress)
        {
        }

        /// <summary>
        /// Each method here only forwards to base.Channel, so communication errors and service
        /// faults reach the caller as exceptions. Once the channel has faulted, this proxy cannot
        /// be reused and a new one has to be built.
        /// </summary>
        public void RegisterCallback()
        {
            base.Channel.RegisterCallback();
        }

        public bool IsCallbackRegistered()
        {
            return base.Channel.IsCallbackRegistered();
        }

        public UccClientInformation[] GetClients()
        {
            return base.Channel.GetClients();
        }
    }
}
