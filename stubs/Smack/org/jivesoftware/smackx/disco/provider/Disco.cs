// Part of the Smack stand-in (org.jivesoftware.smackx.disco.provider, which 002 imports): service discovery
// requests (XEP-0030) and the room features their answers list.
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.disco.provider
{
    internal static class Disco
    {
        /// <summary>Sends a disco#info or disco#items query and returns the query element of the result.</summary>
        internal static XElement Query(Connection connection, string to, string ns)
        {
            var reply = connection.Request(new UnparsedIQ(new XElement(XName.Get("query", ns)), IQ.Type.GET, to)) as UnparsedIQ;
            return reply?.Child ?? new XElement(XName.Get("query", ns));
        }

        internal static bool HasFeature(XElement info, string feature)
        {
            foreach (var element in info.Elements(XName.Get("feature", Namespaces.DiscoInfo)))
            {
                if ((string)element.Attribute("var") == feature) return true;
            }
            return false;
        }
    }
}
