// Stand-in for Smack's org.jivesoftware.smack.ConnectionConfiguration: where to connect and how to authenticate.
// The stand-in does not negotiate TLS (the server on loopback is configured without it), so the certificate checks
// have nothing to check and SecurityMode.required cannot be met.
namespace org.jivesoftware.smack
{
    public class ConnectionConfiguration
    {
        public enum SecurityMode { required, enabled, disabled }

        internal readonly string Host;
        internal readonly int Port;
        internal SecurityMode Security = SecurityMode.enabled;
        internal bool SaslEnabled = true;

        public ConnectionConfiguration(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public void setSecurityMode(SecurityMode securityMode) => Security = securityMode;

        /// <summary>Off: authenticate with XEP-0078 (jabber:iq:auth) instead of SASL.</summary>
        public void setSASLAuthenticationEnabled(bool enabled) => SaslEnabled = enabled;

        public void setSelfSignedCertificateEnabled(bool enabled) { }

        public void setVerifyChainEnabled(bool enabled) { }

        public void setVerifyRootCAEnabled(bool enabled) { }

        public void setNotMatchingDomainCheckEnabled(bool enabled) { }

        public void setExpiredCertificatesCheckEnabled(bool enabled) { }
    }
}
