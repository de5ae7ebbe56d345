using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A phone number of the switch.
    /// </summary>
    [DataContract]
    public partial class PhoneNumber
    {
        /// <summary>
        /// Whether the number is an extension or a number reachable from outside.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum TypeEnum
        {
            /// <summary>
            /// Enum INTERNAL for "INTERNAL"
            /// </summary>
            [EnumMember(Value = "INTERNAL")]
            INTERNAL = 1,

            /// <summary>
            /// Enum EXTERNAL for "EXTERNAL"
            /// </summary>
            [EnumMember(Value = "EXTERNAL")]
            EXTERNAL = 2
        }

        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        [DataMember(Name="id", EmitDefaultValue=false)]
        public int? Id { get; set; }

        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        [DataMember(Name="number", EmitDefaultValue=false)]
        public string Number { get; set; }

        /// <summary>
        /// Gets or Sets Type
        /// </summary>
        [DataMember(Name="type", EmitDefaultValue=false)]
        public TypeEnum? Type { get; set; }

        /// <summary>
        /// Gets or Sets NationalPrefix
        /// </summary>
        [DataMember(Name="nationalPrefix", EmitDefaultValue=false)]
        public string NationalPrefix { get; set; }

        /// <summary>
        /// Gets or Sets LocalPrefix
        /// </summary>
        [DataMember(Name="localPrefix", EmitDefaultValue=false)]
        public string LocalPrefix { get; set; }
    }
}
