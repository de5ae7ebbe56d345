using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;
using System.Text;
using org.jivesoftware.smack.packet;
using org.jivesoftware.smack.provider;
using org.xmlpull.v1;

namespace UccAPI
{
    /// <summary>
    /// The server side chat archive (XEP-0136 message archiving): the list of collections (one per
    /// conversation, named by peer and start time) and the messages of one collection, both paged by
    /// result set management (XEP-0059). Times are XEP-0082 date-times in UTC.
    /// </summary>
    internal static class IqArchive
    {
        internal const string ExtensionNameSpace = "urn:xmpp:archive";
        internal const string ResultSetNameSpace = "http://jabber.org/protocol/rsm";

        internal static string FormatTimestamp(DateTime utc)
        {
            return DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A XEP-0082 date-time as UTC; DateTime.MinValue when it cannot be read.
        /// </summary>
        internal static DateTime ParseTimestamp(string timestamp)
        {
            if (DateTime.TryParse(timestamp, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var utc))
            {
                return DateTime.SpecifyKind(utc, DateTimeKind.Utc);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// The set element of a request: at most max items, beginning at item index (when above 0).
        /// </summary>
        internal static string ResultSetXml(int max, int index)
        {
            var indexXml = index > 0 ? $"<index>{index}</index>" : string.Empty;
            return $"<set xmlns='{ResultSetNameSpace}'><max>{max}</max>{indexXml}</set>";
        }

        internal static string Attribute(string name, string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : $" {name}='{SecurityElement.Escape(value)}'";
        }

        /// <summary>
        /// Reads the set element of a result, the parser on its start tag; returns on its end tag.
        /// </summary>
        internal static IqResultSet ParseResultSet(XmlPullParser parser)
        {
            var resultSet = new IqResultSet();
            while (Next(parser, "set", out var eventType))
            {
                if (eventType != XmlPullParser.START_TAG)
                {
                    continue;
                }
                switch (parser.getName())
                {
                    case "first":
                        int.TryParse(parser.getAttributeValue("", "index"), out var indexAt);
                        resultSet.IndexAt = indexAt;
                        parser.nextText();
                        break;
                    case "count":
                        int.TryParse(parser.nextText(), out var count);
                        resultSet.Count = count;
                        break;
                }
            }
            return resultSet;
        }

        /// <summary>
        /// Moves on; false once the end tag of the element named endElementName (or the end of the
        /// input) is reached.
        /// </summary>
        internal static bool Next(XmlPullParser parser, string endElementName, out int eventType)
        {
            eventType = parser.next();
            return eventType != XmlPullParser.END_DOCUMENT && !(eventType == XmlPullParser.END_TAG && parser.getName() == endElementName);
        }
    }

    /// <summary>
    /// Position of a result page: the index of its first item and the count of all items.
    /// </summary>
    internal class IqResultSet
    {
        internal int IndexAt;
        internal int Count;
    }

    /// <summary>
    /// One collection of a list result: the peer and the start time as the server wrote it.
    /// </summary>
    internal class IqCollectionListChat
    {
        internal string With;
        internal string Start;
    }

    /// <summary>
    /// One message of a collection: seconds after the collection's start, direction (to the peer
    /// is outbound), the sender in a group chat and the text.
    /// </summary>
    internal class IqChatMessage
    {
        internal int Seconds;
        internal bool Outbound;
        internal string Jid;
        internal string Body;
    }

    /// <summary>
    /// Asks for the collections with a peer (all peers when empty) that started in a period.
    /// </summary>
    internal class IqCollectionListRequest : IQ
    {
        internal IqCollectionListRequest(string withJabberId, DateTime startUtc, DateTime endUtc, int after)
        {
            setType(Type.GET);
            With = withJabberId;
            StartUtc = startUtc;
            EndUtc = endUtc;
            After = after;
        }

        internal string With { get; }
        internal DateTime StartUtc { get; }
        internal DateTime EndUtc { get; }
        /// <summary>Index of the first collection asked for.</summary>
        internal int After { get; }
        /// <summary>Local time the request was made, for the timeout.</summary>
        internal DateTime Timestamp { get; } = DateTime.Now;

        public override string getChildElementXML()
        {
            var start = StartUtc == DateTime.MinValue ? string.Empty : IqArchive.FormatTimestamp(StartUtc);
            var end = EndUtc == DateTime.MaxValue ? string.Empty : IqArchive.FormatTimestamp(EndUtc);
            return $"<list xmlns='{IqArchive.ExtensionNameSpace}'{IqArchive.Attribute("with", With)}{IqArchive.Attribute("start", start)}{IqArchive.Attribute("end", end)}>"
                   + IqArchive.ResultSetXml(50, After) + "</list>";
        }
    }

    /// <summary>
    /// Asks for the messages of one collection.
    /// </summary>
    internal class IqCollectionRetrieveRequest : IQ
    {
        internal IqCollectionRetrieveRequest(string withJabberId, string start, int after)
        {
            setType(Type.GET);
            With = withJabberId;
            Start = start;
            After = after;
        }

        internal string With { get; }
        /// <summary>Start of the collection as the list result wrote it.</summary>
        internal string Start { get; }
        internal int After { get; }
        internal DateTime Timestamp { get; } = DateTime.Now;

        public override string getChildElementXML()
        {
            return $"<retrieve xmlns='{IqArchive.ExtensionNameSpace}'{IqArchive.Attribute("with", With)}{IqArchive.Attribute("start", Start)}>"
                   + IqArchive.ResultSetXml(100, After) + "</retrieve>";
        }
    }

    /// <summary>
    /// The answer to an IqCollectionListRequest.
    /// </summary>
    internal class IqCollectionListPacket : IQ
    {
        internal List<IqCollectionListChat> Chats { get; } = new List<IqCollectionListChat>();
        internal IqResultSet Set { get; set; } = new IqResultSet();

        public override string getChildElementXML()
        {
            var builder = new StringBuilder($"<list xmlns='{IqArchive.ExtensionNameSpace}'>");
            foreach (var chat in Chats)
            {
                builder.Append($"<chat{IqArchive.Attribute("with", chat.With)}{IqArchive.Attribute("start", chat.Start)}/>");
            }
            builder.Append($"<set xmlns='{IqArchive.ResultSetNameSpace}'><first index='{Set.IndexAt}'/><count>{Set.Count}</count></set>");
            return builder.Append("</list>").ToString();
        }
    }

    /// <summary>
    /// The answer to an IqCollectionRetrieveRequest: the messages of one collection.
    /// </summary>
    internal class IqChatPacket : IQ
    {
        internal string With { get; set; }
        internal string Start { get; set; }
        internal List<IqChatMessage> Messages { get; } = new List<IqChatMessage>();
        internal IqResultSet Set { get; set; } = new IqResultSet();

        public override string getChildElementXML()
        {
            var builder = new StringBuilder($"<chat xmlns='{IqArchive.ExtensionNameSpace}'{IqArchive.Attribute("with", With)}{IqArchive.Attribute("start", Start)}>");
            foreach (var message in Messages)
            {
                var name = message.Outbound ? "to" : "from";
                builder.Append($"<{name} secs='{message.Seconds}'{IqArchive.Attribute("jid", message.Jid)}><body>{SecurityElement.Escape(message.Body)}</body></{name}>");
            }
            builder.Append($"<set xmlns='{IqArchive.ResultSetNameSpace}'><first index='{Set.IndexAt}'/><count>{Set.Count}</count></set>");
            return builder.Append("</chat>").ToString();
        }
    }

    /// <summary>
    /// Reads a list element into an IqCollectionListPacket.
    /// </summary>
    internal class ListIQProvider : IQProvider
    {
        public IQ parseIQ(XmlPullParser parser)
        {
            var packet = new IqCollectionListPacket();
            while (IqArchive.Next(parser, "list", out var eventType))
            {
                if (eventType != XmlPullParser.START_TAG)
                {
                    continue;
                }
                switch (parser.getName())
                {
                    case "chat":
                        packet.Chats.Add(new IqCollectionListChat { With = parser.getAttributeValue("", "with"), Start = parser.getAttributeValue("", "start") });
                        break;
                    case "set":
                        packet.Set = IqArchive.ParseResultSet(parser);
                        break;
                }
            }
            return packet;
        }
    }

    /// <summary>
    /// Reads a chat element (one collection) into an IqChatPacket.
    /// </summary>
    internal class ChatIQProvider : IQProvider
    {
        public IQ parseIQ(XmlPullParser parser)
        {
            var packet = new IqChatPacket { With = parser.getAttributeValue("", "with"), Start = parser.getAttributeValue("", "start") };
            IqChatMessage message = null;
            while (IqArchive.Next(parser, "chat", out var eventType))
            {
                if (eventType != XmlPullParser.START_TAG)
                {
                    continue;
                }
                switch (parser.getName())
                {
                    case "from":
                    case "to":
                        int.TryParse(parser.getAttributeValue("", "secs"), out var seconds);
                        message = new IqChatMessage { Seconds = seconds, Outbound = parser.getName() == "to", Jid = parser.getAttributeValue("", "jid"), Body = string.Empty };
                        packet.Messages.Add(message);
                        break;
                    case "body":
                        var body = parser.nextText();
                        if (message != null)
                        {
                            message.Body = body;
                        }
                        break;
                    case "set":
                        packet.Set = IqArchive.ParseResultSet(parser);
                        break;
                }
            }
            return packet;
        }
    }
}
