using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A phone number assigned to a user for a service.
    /// </summary>
    [DataContract]
    public partial class PhoneNumberAssignment
    {
        /// <summary>
        /// Gets or Sets PhoneNumberId
        /// </summary>
        [DataMember(Name="phoneNumberId", EmitDefaultValue=false)]
        public int? PhoneNumberId { get; set; }

        /// <summary>
        /// Gets or Sets ServiceId
        /// </summary>
        [DataMember(Name="serviceId", EmitDefaultValue=false)]
        public int? ServiceId { get; set; }
    }
}
