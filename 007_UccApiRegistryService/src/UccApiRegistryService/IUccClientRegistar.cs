using System.ServiceModel;

namespace UccApiRegistryService {
    /// <summary>
    /// SessionMode.Required means the binding must support sessions; the session keeps a
    /// registration alive between calls, hence the refresh operation.
    /// </summary>
    [ServiceContract(Namespace = "http://cyteren/UccApiRegistryService",
        Name = "IUccClientRegistar",
        SessionMode = SessionMode.Required)]

    public interface IUccClientRegistar {
        [OperationContract]
        void RegisterClient(UccClientInformation UccClientInformation);

        // Just renew the session, so it does not time out in between calls
        [OperationContract]
        void RefreshClientRegistration(UccClientInformation UccClientInformation);

        /// <summary>
        /// Request-reply, so the caller blocks until the registry has handled the unregistration.
        /// </summary>
        [OperationContract]
        void UnregisterClient(UccClientInformation UccClientInformation);
    }
}
