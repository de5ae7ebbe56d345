// Stand-in for Smack's org.jivesoftware.smack.packet.XMPPError: a stanza error (RFC 6120 section 8.3) with the
// legacy numeric code of XEP-0086 (taken from the code attribute, else mapped from the condition).
using System.Collections.Generic;

namespace org.jivesoftware.smack.packet
{
    public class XMPPError
    {
        internal const string StanzasNs = "urn:ietf:params:xml:ns:xmpp-stanzas";

        private static readonly Dictionary<string, int> s_codes = new Dictionary<string, int>
        {
            ["redirect"] = 302, ["gone"] = 302, ["bad-request"] = 400, ["jid-malformed"] = 400, ["unexpected-request"] = 400,
            ["not-authorized"] = 401, ["payment-required"] = 402, ["forbidden"] = 403, ["item-not-found"] = 404,
            ["recipient-unavailable"] = 404, ["remote-server-not-found"] = 404, ["not-allowed"] = 405, ["not-acceptable"] = 406,
            ["registration-required"] = 407, ["subscription-required"] = 407, ["conflict"] = 409, ["internal-server-error"] = 500,
            ["resource-constraint"] = 500, ["undefined-condition"] = 500, ["feature-not-implemented"] = 501,
            ["service-unavailable"] = 503, ["remote-server-timeout"] = 504,
        };

        private readonly string m_type;
        private readonly int m_code;

        internal readonly string Condition;
        internal readonly string Text;

        internal XMPPError(string type, string condition, string text, int code = 0)
        {
            m_type = type;
            Condition = condition;
            Text = text;
            m_code = code != 0 ? code : condition != null && s_codes.TryGetValue(condition, out var mapped) ? mapped : 0;
        }

        public int getCode() => m_code;

        public override string ToString() => Condition + (m_code != 0 ? "(" + m_code + ")" : "") + (Text != null ? " " + Text : "");

        internal string ToXml() =>
            "<error type='" + m_type + "'" + (m_code != 0 ? " code='" + m_code + "'" : "") + "><" + Condition + " xmlns='" + StanzasNs + "'/>" +
            (Text != null ? "<text xmlns='" + StanzasNs + "'>" + Packet.Escape(Text) + "</text>" : "") + "</error>";
    }
}
