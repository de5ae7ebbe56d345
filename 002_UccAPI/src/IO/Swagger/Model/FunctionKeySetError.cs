using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// Why one function key of a set was refused.
    /// </summary>
    [DataContract]
    public partial class FunctionKeySetError
    {
        /// <summary>
        /// Gets or Sets FunctionKeyId
        /// </summary>
        [DataMember(Name="functionKeyId", EmitDefaultValue=false)]
        public string FunctionKeyId { get; set; }

        /// <summary>
        /// Gets or Sets Position
        /// </summary>
        [DataMember(Name="position", EmitDefaultValue=false)]
        public int? Position { get; set; }

        /// <summary>
        /// Gets or Sets Message
        /// </summary>
        [DataMember(Name="message", EmitDefaultValue=false)]
        public string Message { get; set; }
    }
}
