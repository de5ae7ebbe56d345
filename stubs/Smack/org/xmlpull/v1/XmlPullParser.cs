// Stand-in for org.xmlpull.v1.XmlPullParser (the XmlPull API): a pull parser over one element of a received
// stanza, handed to the packet extension and IQ providers positioned on that element's start tag.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace org.xmlpull.v1
{
    public class XmlPullParser
    {
        public const int END_DOCUMENT = 1;
        public const int START_TAG = 2;
        public const int END_TAG = 3;
        public const int TEXT = 4;

        private sealed class Token
        {
            public int Type;
            public XElement Element;
            public string Text;
        }

        private readonly List<Token> m_tokens = new List<Token>();
        private int m_position;

        internal XmlPullParser(XElement element)
        {
            Add(element);
            m_tokens.Add(new Token { Type = END_DOCUMENT });
        }

        private void Add(XElement element)
        {
            m_tokens.Add(new Token { Type = START_TAG, Element = element });
            foreach (var node in element.Nodes())
            {
                if (node is XElement child)
                {
                    Add(child);
                }
                else if (node is XText text)
                {
                    var last = m_tokens[m_tokens.Count - 1];
                    if (last.Type == TEXT) last.Text += text.Value;
                    else m_tokens.Add(new Token { Type = TEXT, Text = text.Value });
                }
            }
            m_tokens.Add(new Token { Type = END_TAG, Element = element });
        }

        private Token Current => m_tokens[m_position];

        private List<XAttribute> Attributes =>
            Current.Type == START_TAG ? Current.Element.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList() : new List<XAttribute>();

        /// <summary>The start tag the parser stands on (for the stand-in's own providers).</summary>
        internal XElement CurrentElement => Current.Element;

        /// <summary>Moves from a start tag to its end tag.</summary>
        internal void SkipElement()
        {
            var element = Current.Element;
            while (!(Current.Type == END_TAG && Current.Element == element)) m_position++;
        }

        public int getEventType() => Current.Type;

        public int next()
        {
            if (m_position < m_tokens.Count - 1) m_position++;
            return Current.Type;
        }

        public string getName() => Current.Element?.Name.LocalName;

        public string getText() => Current.Type == TEXT ? Current.Text : null;

        /// <summary>On a start tag: reads the element's text and stops on its end tag.</summary>
        public string nextText()
        {
            // Not being on a start tag, or meeting a child element before the end tag, throws
            // java.lang.Exception in this stub, unlike the XmlPull API, which throws
            // XmlPullParserException.
            if (Current.Type != START_TAG) throw new java.lang.Exception("parser must be on START_TAG to read next text");
            var text = string.Empty;
            if (next() == TEXT)
            {
                text = Current.Text;
                next();
            }
            if (Current.Type != END_TAG) throw new java.lang.Exception("END_TAG expected after element text");
            return text;
        }

        public int getAttributeCount() => Current.Type == START_TAG ? Attributes.Count : -1;

        public string getAttributeName(int index) => Attributes[index].Name.LocalName;

        public string getAttributeValue(int index) => Attributes[index].Value;

        public string getAttributeValue(string ns, string name) =>
            Current.Type == START_TAG ? (string)Current.Element.Attribute(XName.Get(name, ns ?? string.Empty)) : null;
    }
}
