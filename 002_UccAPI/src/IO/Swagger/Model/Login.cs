using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IO.Swagger.Model
{
    /// <summary>
    /// The login object: the server hands out the nonce and login type, the client sends it back with its secret.
    /// </summary>
    [DataContract]
    public partial class Login
    {
        /// <summary>
        /// How the server checks the password.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum LoginTypeEnum
        {
            /// <summary>
            /// Enum Internal for "Internal"
            /// </summary>
            [EnumMember(Value = "Internal")]
            Internal = 1,

            /// <summary>
            /// Enum ActiveDirectory for "ActiveDirectory"
            /// </summary>
            [EnumMember(Value = "ActiveDirectory")]
            ActiveDirectory = 2
        }

        /// <summary>
        /// Gets or Sets LoginType
        /// </summary>
        [DataMember(Name="loginType", EmitDefaultValue=false)]
        public LoginTypeEnum? LoginType { get; set; }

        /// <summary>
        /// Gets or Sets Nonce
        /// </summary>
        [DataMember(Name="nonce", EmitDefaultValue=false)]
        public string Nonce { get; set; }

        /// <summary>
        /// Gets or Sets Secret
        /// </summary>
        [DataMember(Name="secret", EmitDefaultValue=false)]
        public string Secret { get; set; }
    }
}
