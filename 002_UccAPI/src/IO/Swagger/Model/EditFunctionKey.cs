using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// A function key prepared for editing, with the key types the server offers.
    /// </summary>
    [DataContract]
    public partial class EditFunctionKey
    {
        /// <summary>
        /// Gets or Sets FunctionKey
        /// </summary>
        [DataMember(Name="functionKey", EmitDefaultValue=false)]
        public FunctionKey FunctionKey { get; set; }

        /// <summary>
        /// Gets or Sets Types
        /// </summary>
        [DataMember(Name="types", EmitDefaultValue=false)]
        public List<string> Types { get; set; }
    }
}
