using System.Collections.Generic;
using System.Security;

namespace UccAPI
{
    /// <summary>
    /// Where and as whom to log in: the UC server's host, the user's credentials, the soft
    /// phone's wishes; the SIP part is filled in by the server's soft phone provisioning.
    /// </summary>
    public class UccConnectionSettings
    {
        public UccConnectionSettings()
        {
            NetworkHost = string.Empty;
            LoginId = string.Empty;
            SecurePassword = new SecureString();
            UciPort = UccAutoProvisioning.defaultUciPort;
            UciServerPort = 7222;
            RestPort = 7280;
            RestInterfacePath = string.Empty;
            Codecs = string.Empty;
            NatMode = UccNatMode.UccNatDefault;
            UseChatClient = true;
            AvailableServerAddresses = new List<string>();
            SipRealm = string.Empty;
            PhoneName = string.Empty;
            PhonePassword = string.Empty;
        }

        /// <summary>Host name or address of the UC server (UCI, chat, REST and SIP).</summary>
        public string NetworkHost { get; set; }

        public string LoginId { get; set; }

        public SecureString SecurePassword { get; set; }

        /// <summary>The server's client port, where the chat (XMPP) service listens.</summary>
        public int UciPort { get; set; }

        /// <summary>Port of the server's UCI service (telephony requests and events).</summary>
        public int UciServerPort { get; set; }

        /// <summary>Port of the server's REST service, used when RestInterfacePath is empty.</summary>
        public int RestPort { get; set; }

        /// <summary>Full base address of the REST service; empty builds http://NetworkHost:RestPort/api.</summary>
        public string RestInterfacePath { get; set; }

        public bool UseChatClient { get; set; }

        public bool UseSoftPhone { get; set; }

        /// <summary>Codec priority list of the soft phone, e.g. "G722,PCMA,PCMU".</summary>
        public string Codecs { get; set; }

        public UccNatMode NatMode { get; set; }

        public bool SelectSoftPhoneOnLogin { get; set; }

        public bool SelectSoftPhoneOnAcceptingCall { get; set; }

        /// <summary>Addresses under which the server's SIP service may be reached.</summary>
        public List<string> AvailableServerAddresses { get; set; }

        public string SipRealm { get; set; }

        /// <summary>SIP user id of the soft phone.</summary>
        public string PhoneName { get; set; }

        public string PhonePassword { get; set; }

        public int SipPort { get; set; }

        internal string GetRestInterfacePath()
        {
            return string.IsNullOrEmpty(RestInterfacePath) ? $"http://{NetworkHost}:{RestPort}/api" : RestInterfacePath;
        }
    }
}
