using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// One attribute of an address-book block: its name, the display key that tells what it holds, its localized label and value.
    /// </summary>
    [DataContract]
    public partial class Attribute
    {
        /// <summary>
        /// Tells what an attribute holds.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum DisplayKeyEnum
        {
            /// <summary>
            /// Enum NAME for "NAME"
            /// </summary>
            [EnumMember(Value = "NAME")]
            NAME = 1,

            /// <summary>
            /// Enum SURNAME for "SURNAME"
            /// </summary>
            [EnumMember(Value = "SURNAME")]
            SURNAME = 2,

            /// <summary>
            /// Enum PHONENUMBER for "PHONE_NUMBER"
            /// </summary>
            [EnumMember(Value = "PHONE_NUMBER")]
            PHONENUMBER = 3,

            /// <summary>
            /// Enum OFFICEPHONENUMBER for "OFFICE_PHONE_NUMBER"
            /// </summary>
            [EnumMember(Value = "OFFICE_PHONE_NUMBER")]
            OFFICEPHONENUMBER = 4,

            /// <summary>
            /// Enum MOBILEPHONENUMBER for "MOBILE_PHONE_NUMBER"
            /// </summary>
            [EnumMember(Value = "MOBILE_PHONE_NUMBER")]
            MOBILEPHONENUMBER = 5,

            /// <summary>
            /// Enum PRIVATEPHONENUMBER for "PRIVATE_PHONE_NUMBER"
            /// </summary>
            [EnumMember(Value = "PRIVATE_PHONE_NUMBER")]
            PRIVATEPHONENUMBER = 6,

            /// <summary>
            /// Enum FIRSTNAME for "FIRST_NAME"
            /// </summary>
            [EnumMember(Value = "FIRST_NAME")]
            FIRSTNAME = 7,

            /// <summary>
            /// Enum LASTNAME for "LAST_NAME"
            /// </summary>
            [EnumMember(Value = "LAST_NAME")]
            LASTNAME = 8,

            /// <summary>
            /// Enum BUSINESSEMAIL for "BUSINESS_EMAIL"
            /// </summary>
            [EnumMember(Value = "BUSINESS_EMAIL")]
            BUSINESSEMAIL = 9,

            /// <summary>
            /// Enum COMPANYNAME1 for "COMPANY_NAME1"
            /// </summary>
            [EnumMember(Value = "COMPANY_NAME1")]
            COMPANYNAME1 = 10,

            /// <summary>
            /// Enum USERTYPEID for "USER_TYPE_ID"
            /// </summary>
            [EnumMember(Value = "USER_TYPE_ID")]
            USERTYPEID = 11,

            /// <summary>
            /// Enum COMMENT for "COMMENT"
            /// </summary>
            [EnumMember(Value = "COMMENT")]
            COMMENT = 12,

            /// <summary>
            /// Enum BUSINESSNUMBER for "BUSINESS_NUMBER"
            /// </summary>
            [EnumMember(Value = "BUSINESS_NUMBER")]
            BUSINESSNUMBER = 13,

            /// <summary>
            /// Enum HOMENUMBER for "HOME_NUMBER"
            /// </summary>
            [EnumMember(Value = "HOME_NUMBER")]
            HOMENUMBER = 14,

            /// <summary>
            /// Enum MOBILE for "MOBILE"
            /// </summary>
            [EnumMember(Value = "MOBILE")]
            MOBILE = 15,

            /// <summary>
            /// Enum BUSINESSFAX for "BUSINESS_FAX"
            /// </summary>
            [EnumMember(Value = "BUSINESS_FAX")]
            BUSINESSFAX = 16,

            /// <summary>
            /// Enum PhoneNumber for "phoneNumber"
            /// </summary>
            [EnumMember(Value = "phoneNumber")]
            PhoneNumber = 17,

            /// <summary>
            /// Enum HomeNumber for "homeNumber"
            /// </summary>
            [EnumMember(Value = "homeNumber")]
            HomeNumber = 18,

            /// <summary>
            /// Enum WorkNumber for "workNumber"
            /// </summary>
            [EnumMember(Value = "workNumber")]
            WorkNumber = 19,

            /// <summary>
            /// Enum MobileNumber for "mobileNumber"
            /// </summary>
            [EnumMember(Value = "mobileNumber")]
            MobileNumber = 20,

            /// <summary>
            /// Enum LastName for "lastName"
            /// </summary>
            [EnumMember(Value = "lastName")]
            LastName = 21,

            /// <summary>
            /// Enum FirstName for "firstName"
            /// </summary>
            [EnumMember(Value = "firstName")]
            FirstName = 22,

            /// <summary>
            /// Enum EmailAddress for "emailAddress"
            /// </summary>
            [EnumMember(Value = "emailAddress")]
            EmailAddress = 23
        }

        /// <summary>
        /// Gets or Sets Name
        /// </summary>
        [DataMember(Name="name", EmitDefaultValue=false)]
        public string Name { get; set; }

        /// <summary>
        /// Gets or Sets DisplayKey
        /// </summary>
        [DataMember(Name="displayKey", EmitDefaultValue=true)]
        public DisplayKeyEnum DisplayKey { get; set; }

        /// <summary>
        /// Gets or Sets I18nDisplayName
        /// </summary>
        [DataMember(Name="i18nDisplayName", EmitDefaultValue=false)]
        public string I18nDisplayName { get; set; }

        /// <summary>
        /// Gets or Sets Value
        /// </summary>
        [DataMember(Name="value", EmitDefaultValue=false)]
        public string Value { get; set; }

        /// <summary>
        /// Gets or Sets AdditionalValues
        /// </summary>
        [DataMember(Name="additionalValues", EmitDefaultValue=false)]
        public Dictionary<string, string> AdditionalValues { get; set; }
    }
}
