using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// An account (user line) that a function key can monitor.
    /// </summary>
    [DataContract]
    public partial class Account
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or Sets DisplayInformation
        /// </summary>
        [DataMember(Name="displayInformation", EmitDefaultValue=false)]
        public string DisplayInformation { get; set; }

        /// <summary>
        /// Gets or Sets PrimaryInternalPhoneNumber
        /// </summary>
        [DataMember(Name="primaryInternalPhoneNumber", EmitDefaultValue=false)]
        public string PrimaryInternalPhoneNumber { get; set; }
    }
}
