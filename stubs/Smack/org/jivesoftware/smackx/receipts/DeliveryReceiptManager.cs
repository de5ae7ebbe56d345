// Stand-in for Smack's org.jivesoftware.smackx.receipts.DeliveryReceiptManager and ReceiptReceivedListener: message
// delivery receipts (XEP-0184): requests them, answers requests when auto receipts are on, reports receipts received.
using System.Collections.Generic;
using System.Xml.Linq;
using org.jivesoftware.smack;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smackx.packet;

namespace org.jivesoftware.smackx.receipts
{
    public interface ReceiptReceivedListener
    {
        void onReceiptReceived(string fromJid, string toJid, string receiptId);
    }

    public class DeliveryReceiptManager
    {
        private readonly Connection m_connection;
        private readonly List<ReceiptReceivedListener> m_listeners = new List<ReceiptReceivedListener>();
        private volatile bool m_autoReceipts;

        /// <summary>
        /// Unlike Smack, whose manager adds the receipts namespace to the connection's service
        /// discovery features, this stub advertises no feature and only registers its message
        /// handler.
        /// </summary>
        private DeliveryReceiptManager(Connection connection)
        {
            m_connection = connection;
            connection.AddHandler(this, p => p is Message && p.getExtension(Namespaces.Receipts) != null, p => OnMessage((Message)p));
        }

        public static DeliveryReceiptManager getInstanceFor(Connection connection)
        {
            lock (connection) return connection.DeliveryReceiptManager ?? (connection.DeliveryReceiptManager = new DeliveryReceiptManager(connection));
        }

        public void setAutoReceiptsEnabled(bool enabled) => m_autoReceipts = enabled;

        public void addReceiptReceivedListener(ReceiptReceivedListener listener) => ListenerList.Add(m_listeners, listener);

        public void removeReceiptReceivedListener(ReceiptReceivedListener listener) => ListenerList.Remove(m_listeners, listener);

        public static void addDeliveryReceiptRequest(Message message) =>
            message.addExtension(new XmlExtension(new XElement(XName.Get("request", Namespaces.Receipts))));

        private void OnMessage(Message message)
        {
            if (message.getExtension("received", Namespaces.Receipts) is XmlExtension received)
            {
                foreach (var listener in ListenerList.Snapshot(m_listeners)) listener.onReceiptReceived(message.getFrom(), message.getTo(), (string)received.Element.Attribute("id"));
            }
            if (m_autoReceipts && message.getExtension("request", Namespaces.Receipts) != null && message.getPacketID() != null
                && message.MessageType != Message.Type.error && message.MessageType != Message.Type.groupchat)
            {
                var receipt = new Message(message.getFrom());
                receipt.addExtension(new XmlExtension(new XElement(XName.Get("received", Namespaces.Receipts), new XAttribute("id", message.getPacketID()))));
                if (m_connection.isConnected()) m_connection.sendPacket(receipt);
            }
        }
    }
}
