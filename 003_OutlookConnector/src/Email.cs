using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>The e-mail selected in Outlook.</summary>
    public class Email
    {
        // A number as people write it: optional +, then digits with spaces, dashes, slashes, dots
        // or brackets between them; at least six digits in all.
        private static readonly Regex s_phoneNumber = new Regex(@"\+?\(?\d[\d \-/().]{4,}\d");

        private readonly Office.MailItem m_mailItem;

        public Email(Office.MailItem mailItem)
        {
            m_mailItem = mailItem;
        }

        /// <summary>The numbers written in the body, each once, in the order they appear.</summary>
        public List<string> GetPhoneNumbersFromBody()
        {
            var body = m_mailItem.Body ?? string.Empty;
            return s_phoneNumber.Matches(body).Cast<Match>()
                .Select(m => m.Value.Trim())
                .Where(n => n.Count(char.IsDigit) >= 6)
                .Distinct()
                .ToList();
        }
    }
}
