using System.ServiceModel;

namespace UccApiRegistryService {
    /// <summary>
    /// Callback contract for IUccClientRegistry, so it carries no ServiceContract attribute of its
    /// own. Every operation is one-way: the registry does not wait for the listener, a listener
    /// cannot return anything, and a fault inside a handler does not reach the sender.
    /// </summary>
    public interface IRegistryEventListener {
        /// <summary>
        /// Called when a new client registered with the registry 
        /// </summary>
        /// <param name="UccClientInformation">information of the new registered client</param>
        [OperationContract(IsOneWay = true)]
        void ClientRegistered(UccClientInformation UccClientInformation);

        /// <summary>
        /// Called when information of a registered client has changed
        /// </summary>
        /// <param name="UccClientInformation">information of the registered client</param>
        [OperationContract(IsOneWay = true)]
        void ClientChanged(UccClientInformation UccClientInformation);

        /// <summary>
        /// Called when a client is unregistered
        /// </summary>
        /// <param name="UccClientInformation">information of the unregistered client</param>
        [OperationContract(IsOneWay = true)]
        void ClientUnregistered(UccClientInformation UccClientInformation);
    }
}
