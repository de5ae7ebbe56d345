/*
 * Runs a loop until "quit" or the end of input, and both ways out call OnBeginShutdown. Each line
 * is split at its first space into a command word and the rest, and any exception's message is
 * printed without stopping the loop. The last search's hits stay in a static list, so "dial N"
 * picks the Nth hit only when N is between 1 and their count; any other argument, such as 102
 * after a two-hit search, goes to PlaceCall as a number. "meeting" adds a busy appointment that
 * began a minute ago and lasts the given minutes plus one (30 when unparsable), so it covers the
 * present. "select" reads the chosen contact back from the view model right after the explorer's
 * selection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using OutlookConnector;
using OutlookConnector.ViewModels;
using Office = Microsoft.Office.Interop.Outlook;

// Example host: does Outlook's part for the Outlook connector. It fills the Outlook stand-in with a
// few contacts, appointments and a mail, loads and starts the add-in (AddinModule), then reads
// commands from standard input and drives the add-in's view model (MainControlViewModel) with
// them, printing what the add-in's pane would show.
namespace OutlookHost
{
    public static class Program
    {
        private const string Help =
            "commands: search TEXT | dial N (Nth hit of the last search) | dial NUMBER | calls | hangup [N] | history | " +
            "select NAME (select a contact in the explorer) | mail (select the mail) | meeting MINUTES | settings [dialog] | status | quit";

        private static List<AutoCompleteContactItemViewModel> s_hits = new List<AutoCompleteContactItemViewModel>();

        [STAThread]
        public static int Main(string[] args)
        {
            var outlook = new Office.Application();
            Fill(outlook);

            var addin = new AddinModule(outlook);
            addin.OnStartupComplete();
            var vm = addin.MainControlViewModel;
            Watch(vm);
            Console.WriteLine("Outlook connector started; client connected: {0}", vm.IsCyterenClientConnected);
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                var arg = parts.Length > 1 ? parts[1].Trim() : string.Empty;
                try
                {
                    switch (parts[0].ToLowerInvariant())
                    {
                        case "": break;
                        case "search": Search(vm, arg); break;
                        case "dial": Dial(vm, arg); break;
                        case "calls": PrintCalls(vm); break;
                        case "hangup": HangUp(vm, arg); break;
                        case "history": PrintHistory(vm); break;
                        case "select": Select(outlook, vm, arg); break;
                        case "mail": SelectMail(outlook, vm); break;
                        case "meeting": Meeting(outlook, arg); break;
                        case "settings": Settings(vm, arg); break;
                        case "status": Console.WriteLine("client connected: {0}; contacts: {1}", vm.IsCyterenClientConnected, vm.ContactSyncStatus); break;
                        case "quit": addin.OnBeginShutdown(); return 0;
                        default: Console.WriteLine(Help); break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            addin.OnBeginShutdown();
            return 0;
        }

        /// <summary>Outlook's data: contacts (Bob and Carol under their Outlook names), appointments, a mail.</summary>
        private static void Fill(Office.Application outlook)
        {
            var contacts = outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderContacts).Items;
            AddContact(contacts, "Robert", "Brown", "Brown Consulting", "102", "+49 170 5550102");
            AddContact(contacts, "Carol", "Clark", "Clark Ltd", "103", null);
            AddContact(contacts, "Dora", "Diaz", "Diaz Trading", "+49 89 4711 555", null);

            var calendar = outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderCalendar).Items;
            AddAppointment(calendar, "Yesterday's review", DateTime.Now.AddDays(-1), 60, Office.OlBusyStatus.olBusy);
            AddAppointment(calendar, "Planning tomorrow", DateTime.Now.AddDays(1), 30, Office.OlBusyStatus.olTentative);

            var mail = (Office.MailItem)outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderInbox).Items.Add(Office.OlItemType.olMailItem);
            mail.Subject = "Call me";
            mail.Body = "Hello, please call me back at 0170 5550102 or at my office +49 89 4711 555.";
            mail.Save();
        }

        private static void AddContact(Office.Items items, string first, string last, string company, string business, string mobile)
        {
            var contact = (Office.ContactItem)items.Add(Office.OlItemType.olContactItem);
            contact.FirstName = first;
            contact.LastName = last;
            contact.CompanyName = company;
            contact.BusinessTelephoneNumber = business;
            contact.MobileTelephoneNumber = mobile;
            contact.Save();
        }

        private static void AddAppointment(Office.Items items, string subject, DateTime start, int minutes, Office.OlBusyStatus status)
        {
            var appointment = (Office.AppointmentItem)items.Add(Office.OlItemType.olAppointmentItem);
            appointment.Subject = subject;
            appointment.Start = start;
            appointment.End = start.AddMinutes(minutes);
            appointment.BusyStatus = status;
            appointment.Save();
        }

        /// <summary>Prints what changes in the pane: connection, calls, history, selected contact.</summary>
        private static void Watch(MainControlViewModel vm)
        {
            vm.PropertyChanged += (s, e) =>
            {
                switch (e.PropertyName)
                {
                    case nameof(vm.IsCyterenClientConnected): Console.WriteLine("[add-in] client connected: {0}", vm.IsCyterenClientConnected); break;
                    case nameof(vm.CallHistory): Console.WriteLine("[add-in] call history: {0} entries", vm.CallHistory?.Count ?? 0); break;
                    case nameof(vm.ContactSyncStatus): Console.WriteLine("[add-in] contacts: {0}", vm.ContactSyncStatus); break;
                    case nameof(vm.EmailPhoneNumbers) when vm.HasEmailPhoneNumbers:
                        Console.WriteLine("[add-in] numbers in the mail: {0}", string.Join(", ", vm.EmailPhoneNumbers.Select(n => n.Number)));
                        break;
                }
            };
            vm.Calls.CollectionChanged += (s, e) =>
            {
                if (e.Action != NotifyCollectionChangedAction.Add)
                    return;
                foreach (CallViewModel call in e.NewItems)
                {
                    Console.WriteLine("[add-in] new call: {0}", Describe(call));
                    call.PropertyChanged += (c, p) =>
                    {
                        if (p.PropertyName == nameof(call.State) || p.PropertyName == nameof(call.FullName))
                            Console.WriteLine("[add-in] call: {0}", Describe(call));
                    };
                }
            };
        }

        private static string Describe(CallViewModel call)
        {
            return string.Format("{0} {1} {2} {3} ({4})", call.CallId, call.IsIncoming ? "from" : "to", call.Number, call.FullName, call.State);
        }

        private static void Search(MainControlViewModel vm, string term)
        {
            s_hits = vm.Search(term).ToList().Timeout(TimeSpan.FromSeconds(30)).Wait().ToList();
            for (var i = 0; i < s_hits.Count; i++)
                Console.WriteLine("{0}: {1} {2} ({3})", i + 1, s_hits[i].FullName, s_hits[i].Number, s_hits[i].NumberName);
            if (s_hits.Count == 0)
                Console.WriteLine("no hits");
        }

        private static void Dial(MainControlViewModel vm, string arg)
        {
            int index;
            if (int.TryParse(arg, out index) && index >= 1 && index <= s_hits.Count)
            {
                Console.WriteLine("dialling {0} {1}", s_hits[index - 1].FullName, s_hits[index - 1].Number);
                vm.SelectedItem = s_hits[index - 1];
            }
            else
            {
                Console.WriteLine("dialling {0}", arg);
                vm.PlaceCall(arg);
            }
        }

        private static void PrintCalls(MainControlViewModel vm)
        {
            var calls = vm.Calls.ToList();
            for (var i = 0; i < calls.Count; i++)
                Console.WriteLine("{0}: {1}", i + 1, Describe(calls[i]));
            if (calls.Count == 0)
                Console.WriteLine("no calls");
        }

        private static void HangUp(MainControlViewModel vm, string arg)
        {
            int index;
            var calls = vm.Calls.ToList();
            var call = int.TryParse(arg, out index) && index >= 1 && index <= calls.Count ? calls[index - 1] : calls.FirstOrDefault();
            if (call == null)
            {
                Console.WriteLine("no calls");
                return;
            }
            Console.WriteLine("hanging up {0}", call.CallId);
            call.HangUpCommand.Execute(null);
        }

        private static void PrintHistory(MainControlViewModel vm)
        {
            var history = vm.CallHistory?.ToList() ?? new List<OutlookCallHistoryViewModel>();
            for (var i = 0; i < history.Count; i++)
                Console.WriteLine("{0}: {1} {2}", i + 1, history[i].Name, history[i].CalledNumber);
            if (history.Count == 0)
                Console.WriteLine("no call history");
        }

        private static void Select(Office.Application outlook, MainControlViewModel vm, string name)
        {
            var contact = outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderContacts).Items.OfType<Office.ContactItem>()
                .FirstOrDefault(c => c.FullName.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            var explorer = outlook.ActiveExplorer();
            explorer.ClearSelection();
            if (contact == null)
            {
                Console.WriteLine("no such contact");
                return;
            }
            explorer.AddToSelection(contact);
            Console.WriteLine("[add-in] contact {0}: {1}", vm.SelectedContact.FullName,
                string.Join(", ", vm.SelectedContact.Numbers.Select(n => n.NumberName + " " + n.Number)));
        }

        private static void SelectMail(Office.Application outlook, MainControlViewModel vm)
        {
            var explorer = outlook.ActiveExplorer();
            explorer.ClearSelection();
            explorer.AddToSelection(outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderInbox).Items.OfType<Office.MailItem>().First());
        }

        /// <summary>A busy appointment from now on; the add-in tells the client the calendar's new state.</summary>
        private static void Meeting(Office.Application outlook, string arg)
        {
            int minutes;
            if (!int.TryParse(arg, out minutes))
                minutes = 30;
            AddAppointment(outlook.Session.GetDefaultFolder(Office.OlDefaultFolders.olFolderCalendar).Items, "Meeting", DateTime.Now.AddMinutes(-1), minutes + 1, Office.OlBusyStatus.olBusy);
            Console.WriteLine("busy for {0} minutes", minutes);
        }

        private static void Settings(MainControlViewModel vm, string arg)
        {
            if (arg == "dialog")
            {
                vm.ShowSettingsCommand.Execute(null);
            }
            var s = AddinModule.CurrentInstance.Settings;
            Console.WriteLine("popups internal/external: {0}/{1}; group calls in history: {2}; history entries: {3}",
                s.IsCallPopupEnabledForInternalIncomingCalls, s.IsCallPopupEnabledForExternalIncomingCalls, s.ShowGroupCallsInProtocol, s.MaxCallLogEntries);
            Console.WriteLine("from the client: country {0}, area {1}, internal number length {2}, log level {3}, UI culture {4}",
                s.CountryCode, s.AreaCode, s.InternalNumberLength, s.LogLevel, s.UiCulture);
        }
    }
}
