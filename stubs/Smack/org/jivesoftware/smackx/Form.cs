// Stand-in for Smack's org.jivesoftware.smackx.Form and FormField: a data form (XEP-0004) built field by field.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace org.jivesoftware.smackx
{
    public class Form
    {
        internal const string Ns = "jabber:x:data";

        private readonly string m_type;
        private readonly List<FormField> m_fields = new List<FormField>();

        public Form(string type)
        {
            m_type = type;
        }

        public void addField(FormField field) => m_fields.Add(field);

        internal bool HasField(string variable) => m_fields.Any(f => f.Variable == variable);

        internal XElement ToElement() => new XElement(XName.Get("x", Ns), new XAttribute("type", m_type), m_fields.Select(f => f.ToElement()));
    }

    public class FormField
    {
        private readonly List<string> m_values = new List<string>();
        private string m_type;

        internal readonly string Variable;

        public FormField(string variable)
        {
            Variable = variable;
        }

        public void setType(string type) => m_type = type;

        public void addValue(string value) => m_values.Add(value);

        internal XElement ToElement() =>
            new XElement(XName.Get("field", Form.Ns), new XAttribute("var", Variable), m_type == null ? null : new XAttribute("type", m_type),
                         m_values.Select(v => new XElement(XName.Get("value", Form.Ns), v)));
    }
}
