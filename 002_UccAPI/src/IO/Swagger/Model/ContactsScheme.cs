using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The blocks and attributes a contact is made of.
    /// </summary>
    [DataContract]
    public partial class ContactsScheme
    {
        /// <summary>
        /// Gets or Sets DetailBlocks
        /// </summary>
        [DataMember(Name="detailBlocks", EmitDefaultValue=false)]
        public List<Block> DetailBlocks { get; set; }
    }
}
