/*
 * WCF service contract with three session-bound operations that register, refresh and unregister a
 * client, each taking its UccClientInformation; SessionMode.Required demands a binding that
 * supports sessions.
 */
using System.ServiceModel;

namespace UccApiRegistryService
{
   #region interfaces

   [ServiceContract(Namespace = "http://cyteren/UccApiRegistryService",
      Name = "IUccClientRegistrar",
      SessionMode = SessionMode.Required)]

   public interface IUccClientRegistrar
   {
      [OperationContract]
      void RegisterClient(UccClientInformation UccClientInformation);

      [OperationContract]
      void RefreshClientRegistration(UccClientInformation UccClientInformation);

      [OperationContract]
      void UnregisterClient(UccClientInformation UccClientInformation);
   }

   #endregion
}
