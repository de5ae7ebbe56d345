using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A direct number of a user, marked whether a given phone is assigned it.
    /// </summary>
    [DataContract]
    public partial class NumberForPhoneAssignment
    {
        /// <summary>
        /// Gets or Sets PhoneNumberId
        /// </summary>
        [DataMember(Name="phoneNumberId", EmitDefaultValue=false)]
        public int? PhoneNumberId { get; set; }

        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        [DataMember(Name="number", EmitDefaultValue=false)]
        public string Number { get; set; }

        /// <summary>
        /// Gets or Sets Assigned
        /// </summary>
        [DataMember(Name="assigned", EmitDefaultValue=false)]
        public bool? Assigned { get; set; }
    }
}
