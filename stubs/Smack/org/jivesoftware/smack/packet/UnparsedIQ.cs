// Part of the Smack stand-in: an IQ whose child element no IQ provider claims, kept as XML; also used for the
// IQs the stand-in sends itself (bind, session, disco, MUC owner, stream initiation, in-band bytestreams).
using System.Xml.Linq;

namespace org.jivesoftware.smack.packet
{
    internal sealed class UnparsedIQ : IQ
    {
        internal readonly XElement Child;

        internal UnparsedIQ(XElement child, Type type = Type.GET, string to = null)
        {
            Child = child;
            setType(type);
            setTo(to);
        }

        /// <summary>A result or error answering the request (same id, sent back to its sender).</summary>
        internal static UnparsedIQ Reply(IQ request, XElement child = null, XMPPError error = null)
        {
            var reply = new UnparsedIQ(child, error == null ? Type.RESULT : Type.ERROR, request.getFrom());
            reply.setPacketID(request.getPacketID());
            reply.setError(error);
            return reply;
        }

        public override string getChildElementXML() => Child?.ToString(SaveOptions.DisableFormatting) ?? string.Empty;
    }
}
