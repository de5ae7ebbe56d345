/*
 * Builds publish-subscribe IQ stanzas for one fixed node, covering node creation and deletion,
 * subscription, unsubscription, and publishing an enable or disable item. The caller sets the
 * request type, the target address and the enable flag in the fields. toXML then wraps the child
 * element from getChildElementXML in an iq, whose attributes and namespace depend on that type.
 */
using System;
using NLog;
using org.jivesoftware.smack.packet;

namespace UccAPI
{
    internal class IqCyterenPubSubRequest : IQ
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        internal const string ElementName = "pubsub";
        internal const string ExtensionNameSpace = "http://jabber.org/protocol/pubsub";
        internal const string NodeName = "remotecontrol";

        /// <summary>
        /// Used as the subscriber address for subscribe and unsubscribe, and as the text of the
        /// enable item when publishing.
        /// </summary>
        internal string Jid;
        internal bool EnableRemoteControl;
        internal CyterenPubSubRequestType PubSubRequestType;

        /// <summary>
        /// Any type not handled below, or an exception while formatting, yields an empty string, so
        /// the pubsub element is written with no child.
        /// </summary>
        public override string getChildElementXML()
        {
            //<pubsub xmlns='http://jabber.org/protocol/pubsub'><create node='blog'/></pubsub>
            // <iq type='set' id='mj_4' to='shakespeare.lit'>
            //  <pubsub xmlns='http://jabber.org/protocol/pubsub'>
            //   <create node='blog'/>
            //  </pubsub>
            // </iq>

            //<iq type="set" id="mj_8" to="plays.shakespeare.lit">
            //    <pubsub xmlns="http://jabber.org/protocol/pubsub#owner">
            //    <delete node='princely_musings'/>
            //    </pubsub>
            //    </iq>

            try
            {
                switch (PubSubRequestType)
                {
                    case CyterenPubSubRequestType.CreateNode:
                        return string.Format("<create node=\"{0}\"/>", NodeName);
                    case CyterenPubSubRequestType.DeleteNode:
                        return string.Format("<delete node=\"{0}\"/>", NodeName);
                    case CyterenPubSubRequestType.Subsribe:
                        return string.Format("<subscribe node=\"{0}\" jid=\"{1}\"/>", NodeName, Jid);
                    case CyterenPubSubRequestType.Unsubscribe:
                        return string.Format("<unsubscribe node=\"{0}\" jid=\"{1}\"/>", NodeName, Jid);
                    case CyterenPubSubRequestType.Publish:
                        // Enabling publishes an item that carries the address as text; disabling
                        // publishes an empty disable element with no address.
                        if (EnableRemoteControl)
                        {
                            return string.Format("<publish node=\"{0}\"><item><enable>{1}</enable></item></publish>", NodeName, Jid);
                        }
                        return string.Format("<publish node=\"{0}\"><item><disable></disable></item></publish>", NodeName);
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                // ignored
            }
            
            return string.Empty;
        }

        public override string toXML()
        {
            var returnString = string.Empty;
            try
            {
                // IQ types other than result, error and get, including set, are written as "set".
                var iqType = "set";
                if (getType() == IQ.Type.RESULT) iqType = "result";
                else if (getType() == IQ.Type.ERROR) iqType = "error";
                else if (getType() == IQ.Type.GET) iqType = "get";

                switch (PubSubRequestType)
                {
                    // Node creation and deletion are written with a sender but no recipient; deletion is an
                    // owner request (XEP-0060 section 8.4).
                    case CyterenPubSubRequestType.CreateNode:
                    case CyterenPubSubRequestType.DeleteNode:
                        returnString = string.Format(
                            "<iq type=\"{0}\" id=\"{1}\" from=\"{2}\"><{3} xmlns=\"{4}\">{5}</{6}></iq>",
                            iqType, getPacketID(), getFrom(), ElementName, PubSubRequestType == CyterenPubSubRequestType.DeleteNode ? ExtensionNameSpace + "#owner" : ExtensionNameSpace, getChildElementXML(), ElementName);
                        break;

                    // Subscription requests carry both the sender and the recipient address, in
                    // the base namespace.
                    case CyterenPubSubRequestType.Subsribe:
                    case CyterenPubSubRequestType.Unsubscribe:
                        returnString = string.Format(
                            "<iq type=\"{0}\" id=\"{1}\" from=\"{2}\" to=\"{3}\"><{4} xmlns=\"{5}\">{6}</{7}></iq>",
                            iqType, getPacketID(), getFrom(), getTo(), ElementName, ExtensionNameSpace, getChildElementXML(), ElementName);
                        break;

                    // Publish and any other type are written with neither sender nor recipient,
                    // and always in the base namespace.
                    default:
                        returnString = string.Format(
                            "<iq type=\"{0}\" id=\"{1}\"><{2} xmlns=\"{3}\">{4}</{5}></iq>",
                            iqType, getPacketID(), ElementName, ExtensionNameSpace, getChildElementXML(), ElementName);
                        break;
                }

            }
            catch (Exception ex)
            {
                // On an exception the error is logged and an empty string is returned, so no
                // stanza text is produced.
                m_logger.ErrorException("", ex);
            }
            return returnString;
        }
    }
}
