using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The conference settings of a user.
    /// </summary>
    [DataContract]
    public partial class ConferenceConfiguration
    {
        /// <summary>
        /// Gets or Sets DialInNumber
        /// </summary>
        [DataMember(Name="dialInNumber", EmitDefaultValue=false)]
        public string DialInNumber { get; set; }

        /// <summary>
        /// Gets or Sets MaxParticipants
        /// </summary>
        [DataMember(Name="maxParticipants", EmitDefaultValue=false)]
        public int? MaxParticipants { get; set; }
    }
}
