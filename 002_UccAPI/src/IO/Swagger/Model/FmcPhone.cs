using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A fixed-mobile-convergence phone of a user.
    /// </summary>
    [DataContract]
    public partial class FmcPhone
    {
        /// <summary>
        /// Gets or Sets FmcId
        /// </summary>
        [DataMember(Name="fmcId", EmitDefaultValue=false)]
        public string FmcId { get; set; }

        /// <summary>
        /// Gets or Sets TelephoneId
        /// </summary>
        [DataMember(Name="telephoneId", EmitDefaultValue=false)]
        public string TelephoneId { get; set; }

        /// <summary>
        /// Gets or Sets Active
        /// </summary>
        [DataMember(Name="active", EmitDefaultValue=false)]
        public bool? Active { get; set; }

        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        [DataMember(Name="number", EmitDefaultValue=false)]
        public string Number { get; set; }

        /// <summary>
        /// Gets or Sets Delay
        /// </summary>
        [DataMember(Name="delay", EmitDefaultValue=false)]
        public int? Delay { get; set; }

        /// <summary>
        /// Gets or Sets Confirm
        /// </summary>
        [DataMember(Name="confirm", EmitDefaultValue=false)]
        public bool? Confirm { get; set; }
    }
}
