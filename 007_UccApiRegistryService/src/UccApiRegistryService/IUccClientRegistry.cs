/*
 * Declares a WCF contract for reading and managing a client registry. It requires a session and a
 * duplex binding, because events reach the caller through the IRegistryEventListener callback
 * contract.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace UccApiRegistryService {
    [ServiceContract(Namespace = "http://cyteren/UccApiRegistryService",
        Name = "IUccClientRegistry",
        CallbackContract = typeof(IRegistryEventListener),
        SessionMode = SessionMode.Required)]

    public interface IUccClientRegistry {
        /// <summary>
        /// One-way, so the caller gets no reply or fault back from this call.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterCallback();

        [OperationContract]
        bool IsCallbackRegistered();

        [OperationContract]
        List<UccClientInformation> GetClients();

        [OperationContract]
        string GetNamedPipeUri(string windowsUserName);

        [OperationContract]
        void RemoveClient(UccClientInformation UccClientInformation);
    }
}
