/*
 * Gets each new selection from ExplorerSelectionObserver, wraps the first mail item in an Email
 * and hands it to EmailsSelected subscribers, so the pane can read numbers from the mail's body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Office = Microsoft.Office.Interop.Outlook;

namespace OutlookConnector
{
    /// <summary>Raises EmailsSelected with the first selected e-mail, or null when none is selected.</summary>
    public class EmailController : ExplorerSelectionObserver
    {
        public EmailController(Office.Application application) : base(application)
        {
        }

        public event Action<Email> EmailsSelected;

        protected override void OnSelectionChanged(List<object> selectedItems)
        {
            // In a selection of several mails, all but the first are ignored.
            var mail = selectedItems.OfType<Office.MailItem>().FirstOrDefault();
            EmailsSelected?.Invoke(mail == null ? null : new Email(mail));
        }
    }
}
