using System;
using System.Runtime.Serialization;

namespace UccApiRegistryService {
    /// <summary>
    /// What the registry keeps of one running client; sent to every registered listener.
    /// </summary>
    [DataContract(Namespace = "http://cyteren/UccApiRegistryService")]
    public class UccClientInformation : IExtensibleDataObject {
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

        public ExtensionDataObject ExtensionData { get; set; }
    }
}
