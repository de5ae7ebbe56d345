using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A contact as one row of a contact list.
    /// </summary>
    [DataContract]
    public partial class ContactSummary
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public string Id { get; set; }

        /// <summary>
        /// Gets or Sets SummaryValues
        /// </summary>
        [DataMember(Name="summaryValues", EmitDefaultValue=false)]
        public List<string> SummaryValues { get; set; }

        /// <summary>
        /// Gets or Sets PhoneNumberValues
        /// </summary>
        [DataMember(Name="phoneNumberValues", EmitDefaultValue=false)]
        public List<string> PhoneNumberValues { get; set; }

        /// <summary>
        /// Gets or Sets AdditionalValues
        /// </summary>
        [DataMember(Name="additionalValues", EmitDefaultValue=false)]
        public Dictionary<string, string> AdditionalValues { get; set; }
    }
}
