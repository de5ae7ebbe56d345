using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One page of a contact query: the summary and phone-number columns and the matching contacts.
    /// </summary>
    [DataContract]
    public partial class ContactList
    {
        /// <summary>
        /// Gets or Sets SummaryBlockSchema
        /// </summary>
        [DataMember(Name="summaryBlockSchema", EmitDefaultValue=false)]
        public Block SummaryBlockSchema { get; set; }

        /// <summary>
        /// Gets or Sets PhoneNumbersBlockSchema
        /// </summary>
        [DataMember(Name="phoneNumbersBlockSchema", EmitDefaultValue=false)]
        public Block PhoneNumbersBlockSchema { get; set; }

        /// <summary>
        /// Gets or Sets Contacts
        /// </summary>
        [DataMember(Name="contacts", EmitDefaultValue=false)]
        public List<ContactSummary> Contacts { get; set; }
    }
}
