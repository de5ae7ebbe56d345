// Stand-in for Smack's org.jivesoftware.smackx.MessageEventManager: asks the recipient for message events (XEP-0022).
using System.Xml.Linq;
using org.jivesoftware.smack.packet;

namespace org.jivesoftware.smackx
{
    public class MessageEventManager
    {
        private const string Ns = "jabber:x:event";

        public static void addNotificationsRequests(Message message, bool offline, bool delivered, bool displayed, bool composing)
        {
            var x = new XElement(XName.Get("x", Ns));
            if (offline) x.Add(new XElement(XName.Get("offline", Ns)));
            if (delivered) x.Add(new XElement(XName.Get("delivered", Ns)));
            if (displayed) x.Add(new XElement(XName.Get("displayed", Ns)));
            if (composing) x.Add(new XElement(XName.Get("composing", Ns)));
            message.addExtension(new XmlExtension(x));
        }
    }
}
