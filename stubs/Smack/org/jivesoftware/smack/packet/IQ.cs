// Stand-in for Smack's org.jivesoftware.smack.packet.IQ: an info/query stanza (RFC 6120 section 8.2.3) whose
// subclasses write the child element.
namespace org.jivesoftware.smack.packet
{
    public abstract class IQ : Packet
    {
        public enum Type { GET, SET, RESULT, ERROR }

        private Type m_type = Type.GET;

        public Type getType() => m_type;

        public void setType(Type type) => m_type = type;

        public abstract string getChildElementXML();

        public override string toXML() =>
            "<iq" + AttributesXml() + " type='" + m_type.ToString().ToLowerInvariant() + "'>" + getChildElementXML() + ChildrenXml() + "</iq>";
    }
}
