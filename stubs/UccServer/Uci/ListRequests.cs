// Stand-in for the UC server's list requests of the UCI interface: call list (CDR), voicemail, fax list and fax
// sending, monitor (recording) list. Lists live on the User records of ServerState; changes are pushed as events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using UciMailbox = de.cyteren.integration.uci.java.v30.types.Mailbox;

namespace UccServer
{
    public partial class UciSession
    {
        private static readonly Dictionary<string, Fax> s_runningFaxes = new Dictionary<string, Fax>();
        private static readonly HashSet<Timer> s_faxTimers = new HashSet<Timer>();

        private ListItem Item(List<ListItem> list, string id)
        {
            return list.FirstOrDefault(i => i.Id == id) ?? throw new InvalidOperationException("unknown entry " + id);
        }

        /// <summary>The sort key of an entry of u's voicemail, fax or monitor list: what its entry shows (To*Entry).</summary>
        private static object ItemKey(User u, ListItem i, string property)
        {
            Mailbox box = u.Mailboxes.FirstOrDefault(b => b.Id == i.MailboxId);     // voicemail only
            switch (property)
            {
                case "id": return long.Parse(i.Id);
                case "duration": return i.Duration;
                case "folder": return i.Folder;
                case "callerNumber": case "callercallerid": return i.Outgoing ? u.Number : i.Number;
                case "callbacknumber": return i.Number;
                case "calledNumber": case "calledcallerid": return i.Outgoing ? i.Number : box?.Number ?? u.Number;
                case "callDescription": return i.Name;
                case "groupId": return i.GroupId;
                case "mailboxId": return i.MailboxId;
                case "mailboxName": return box?.Name;
                case "file": return i.File;
                case "monitortimeend": return i.Time.AddSeconds(i.Duration);
                default: return i.Time;
            }
        }

        // ---- UciCallListRequests ----

        // groupId: empty gives every entry, "NON_GROUP" the entries of no group, otherwise that group's entries.
        public CallList getCallList(java.util.Date endDate, java.util.Date startDate, CallListEntryDirection direction, CallListEntryResult result,
            string groupId, CallListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count)
        {
            List<CallListItem> items = User.CallList.Where(i => InRange(i.Start, startDate, endDate)
                && (direction == null || direction == CallListEntryDirection.BOTH || i.Outgoing == (direction == CallListEntryDirection.OUTBOUND))
                && (result == null || result == CallListEntryResult.BOTH || i.Connected == (result == CallListEntryResult.ANSWERED))
                && (string.IsNullOrEmpty(groupId) || i.GroupId == (groupId == "NON_GROUP" ? null : groupId))).ToList();
            Func<CallListItem, object> key;
            switch (orderBy?.toString())
            {
                case "id": key = i => long.Parse(i.Id); break;
                case "duration": key = i => i.Duration; break;
                case "direction": key = i => i.Outgoing; break;
                case "result": key = i => i.Connected; break;
                case "callerNumber": key = i => i.Outgoing ? User.Number : i.Number; break;
                case "calledNumber": key = i => i.Outgoing ? i.Number : User.Number; break;
                case "callDescription": key = i => i.Name; break;
                case "groupId": key = i => i.GroupId; break;
                default: key = i => i.Start; break;
            }
            return new CallList(Page(items, key, orderDirection, startOffset, count, i => ToEntry(User, i)), items.Count);
        }

        public string placeCallbackCallWithPhone(string callListEntryId, string phoneId, string requestedCallId)
        {
            CallListItem item = User.CallList.FirstOrDefault(i => i.Id == callListEntryId) ?? throw new InvalidOperationException("unknown entry " + callListEntryId);
            return Pbx.PlaceCall(User, phoneId, item.Number, requestedCallId);
        }

        public void deleteCallListEntry(string entryId) { deleteCallListEntries(JList(new[] { entryId })); }

        public void deleteCallListEntries(java.util.List entryIds)
        {
            List<string> ids = Strings(entryIds);
            User.CallList.RemoveAll(i => ids.Contains(i.Id));
            m_server.Events<UciCallListEvents>(User).deletedCallListEntries(JList(ids));
        }

        // ---- UciVoicemailListRequests ----

        public VoicemailList getVoicemailList(java.util.Date endDate, java.util.Date startDate, string mailboxId, VoicemailListEntryFolder folder,
            VoicemailListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count)
        {
            List<ListItem> items = User.Voicemails.Where(i => InRange(i.Time, startDate, endDate) && (string.IsNullOrEmpty(mailboxId) || i.MailboxId == mailboxId)
                && (folder == null || i.Folder == folder.toString())).ToList();
            string property = orderBy?.toString();
            return new VoicemailList(Page(items, i => ItemKey(User, i, property), orderDirection, startOffset, count, i => ToVoicemailEntry(User, i)), items.Count);
        }

        public void deleteVoicemailListEntry(string voicemailId) { deleteVoicemailListEntries(JList(new[] { voicemailId })); }

        public void deleteVoicemailListEntries(java.util.List voicemailIds)
        {
            List<ListItem> items = Strings(voicemailIds).Select(id => Item(User.Voicemails, id)).ToList();
            foreach (ListItem i in items)
            {
                User.Voicemails.Remove(i);
                File.Delete(i.File);
            }
            m_server.Events<UciVoicemailListEvents>(User).deletedVoicemailListEntries(JList(items.Select(i => i.Id)));
            PushMessageWaiting(items);
        }

        public void moveVoicemailListEntry(string voicemailId, VoicemailListEntryFolder folder) { moveVoicemailListEntries(JList(new[] { voicemailId }), folder); }

        public void moveVoicemailListEntries(java.util.List voicemailIds, VoicemailListEntryFolder folder)
        {
            List<ListItem> items = Strings(voicemailIds).Select(id => Item(User.Voicemails, id)).ToList();
            java.util.ArrayList moved = new java.util.ArrayList();
            foreach (ListItem i in items)
            {
                string oldId = i.Id;
                i.Id = m_state.NewId();
                i.Folder = folder.toString();
                moved.add(new VoicemailListEntryMovedData(oldId, ToVoicemailEntry(User, i)));
            }
            m_server.Events<UciVoicemailListEvents>(User).movedVoicemailListEntries(moved);
            PushMessageWaiting(items);
        }

        private void PushMessageWaiting(IEnumerable<ListItem> items)
        {
            foreach (Mailbox box in User.Mailboxes.Where(b => items.Any(i => i.MailboxId == b.Id)))
                Pbx.PushMessageWaiting(User, box);
        }

        /// <summary>Listening to a message plays it and files it under Old.</summary>
        private Mailbox PlayVoicemail(string voicemailId)
        {
            ListItem item = Item(User.Voicemails, voicemailId);
            Mailbox box = User.Mailboxes.First(b => b.Id == item.MailboxId);
            if (item.Folder == "INBOX")
                moveVoicemailListEntry(voicemailId, VoicemailListEntryFolder.Old);
            return box;
        }

        public void callVoicemailWithPhone(string voicemailId, string phoneId) { Pbx.PlaceCall(User, phoneId, PlayVoicemail(voicemailId).Number, null); }

        public void callVoicemailWithNumber(string voicemailId, string number)
        {
            Mailbox box = PlayVoicemail(voicemailId);
            Pbx.DialOut(number, box.Number, "Voicemail " + box.Name, null);
        }

        private Mailbox OwnBox(string mailboxId)
        {
            return User.Mailboxes.FirstOrDefault(b => b.Id == mailboxId) ?? throw new InvalidOperationException("unknown mailbox " + mailboxId);
        }

        public void callMailboxWithPhone(string mailboxId, string phoneId) { Pbx.PlaceCall(User, phoneId, OwnBox(mailboxId).Number, null); }

        public void callMailboxWithNumber(string mailboxId, string number)
        {
            Mailbox box = OwnBox(mailboxId);
            Pbx.DialOut(number, box.Number, "Voicemail " + box.Name, null);
        }

        public string getVoicemailFileUrl(string voicemailId) { return new Uri(Item(User.Voicemails, voicemailId).File).AbsoluteUri; }

        public java.io.File getVoicemailFile(string voicemailId) { return new java.io.File(Item(User.Voicemails, voicemailId).File); }

        public java.util.List getMailboxes() { return JList(User.Mailboxes.Select(b => new UciMailbox(b.Id, b.Name))); }

        // ---- UciFaxListRequests ----

        public FaxList getFaxList(java.util.Date endDate, java.util.Date startDate, FaxListEntryFolder folder, string groupId,
            FaxListEntryProperties orderBy, OrderDirection orderDirection, int startOffset, int count)
        {
            List<ListItem> items = User.Faxes.Where(i => InRange(i.Time, startDate, endDate) && (folder == null || i.Folder == folder.toString())
                && (string.IsNullOrEmpty(groupId) || i.GroupId == groupId)).ToList();
            string property = orderBy?.toString();
            return new FaxList(Page(items, i => ItemKey(User, i, property), orderDirection, startOffset, count, i => ToFaxEntry(User, i)), items.Count);
        }

        public void deleteFaxListEntry(string faxId) { deleteFaxListEntries(JList(new[] { faxId })); }

        public void deleteFaxListEntries(java.util.List faxIds)
        {
            List<ListItem> items = Strings(faxIds).Select(id => Item(User.Faxes, id)).ToList();
            foreach (ListItem i in items)
                User.Faxes.Remove(i);
            m_server.Events<UciFaxListEvents>(User).deletedFaxListEntries(JList(items.Select(i => i.Id)));
        }

        public void moveFaxListEntry(string faxId, FaxListEntryFolder folder) { moveFaxListEntries(JList(new[] { faxId }), folder); }

        public void moveFaxListEntries(java.util.List faxIds, FaxListEntryFolder folder)
        {
            java.util.ArrayList moved = new java.util.ArrayList();
            foreach (ListItem i in Strings(faxIds).Select(id => Item(User.Faxes, id)).ToList())
            {
                string oldId = i.Id;
                i.Id = m_state.NewId();
                i.Folder = folder.toString();
                moved.add(new FaxListEntryMovedData(oldId, ToFaxEntry(User, i)));
            }
            m_server.Events<UciFaxListEvents>(User).movedFaxListEntries(moved);
        }

        public string getFaxFileUrl(string faxId) { return new Uri(Item(User.Faxes, faxId).File).AbsoluteUri; }

        public java.io.File getFaxFile(string faxId) { return new java.io.File(Item(User.Faxes, faxId).File); }

        // ---- UciFaxRequests ----

        /// <summary>The fax goes PROCEEDING -> SENDING -> SENT (into the fax list of the user with that number and into
        /// the sender's SENT folder) or FAILED when no user has the number.</summary>
        public string sendFax(string number, string faxId, java.io.File textFile, java.io.File pdfFile)
        {
            if (pdfFile == null)
                throw new InvalidOperationException("no PDF");
            string id = string.IsNullOrEmpty(faxId) || User.Faxes.Any(f => f.Id == faxId) ? m_state.NewId() : faxId;
            string stored = Path.Combine(m_state.FilesDir, id + ".pdf");
            File.Copy(pdfFile.getAbsolutePath(), stored, true);
            int pages = Math.Max(1, Regex.Matches(File.ReadAllText(stored), @"/Type\s*/Page\b(?!s)").Count) + (textFile != null ? 1 : 0);
            User sender = User;
            User recipient = m_state.FindByNumber(number);
            SetFax(sender, new Fax(id, number, FaxState.PROCEEDING, 0, pages));
            Timer timer = null;
            int step = 0;
            // The transmission's timer is kept referenced until it ends, so the collector cannot take it.
            timer = new Timer(_ =>
            {
                lock (m_state.Sync)
                {
                    if (++step == 1)
                    {
                        SetFax(sender, new Fax(id, number, FaxState.SENDING, 0, pages));
                        return;
                    }
                    timer.Dispose();
                    s_faxTimers.Remove(timer);
                    if (recipient == null)
                    {
                        SetFax(sender, new Fax(id, number, FaxState.FAILED, 0, pages));
                        return;
                    }
                    DateTime now = DateTime.UtcNow;
                    ListItem received = new ListItem { Id = m_state.NewId(), Time = now, Number = sender.Number, Name = sender.Name, Duration = pages, Folder = "NEW", File = stored };
                    recipient.Faxes.Add(received);
                    m_server.Events<UciFaxListEvents>(recipient).newFaxListEntry(ToFaxEntry(recipient, received));
                    ListItem sent = new ListItem { Id = id, Time = now, Number = number, Name = recipient.Name, Duration = pages, Folder = "SENT", File = stored, Outgoing = true };
                    sender.Faxes.Add(sent);
                    m_server.Events<UciFaxListEvents>(sender).newFaxListEntry(ToFaxEntry(sender, sent));
                    SetFax(sender, new Fax(id, number, FaxState.SENT, pages, pages));
                }
            }, null, Timeout.Infinite, Timeout.Infinite);
            lock (m_state.Sync)
            {
                s_faxTimers.Add(timer);
            }
            timer.Change(500, 500);
            return id;
        }

        public void sendFaxAsync(string number, string faxId, java.io.File textFile, java.io.File pdfFile) { sendFax(number, faxId, textFile, pdfFile); }

        private void SetFax(User sender, Fax fax)
        {
            string key = sender.Login + "/" + fax.getId();
            if (fax.getState() == FaxState.SENT || fax.getState() == FaxState.FAILED)
                s_runningFaxes.Remove(key);
            else
                s_runningFaxes[key] = fax;
            m_server.Events<UciFaxEvents>(sender).receiveFaxState(fax);
        }

        public java.util.List getFaxIds()
        {
            return JList(s_runningFaxes.Where(f => f.Key.StartsWith(User.Login + "/")).Select(f => f.Value.getId()));
        }

        public Fax getFaxState(string faxId)
        {
            Fax fax;
            return s_runningFaxes.TryGetValue(User.Login + "/" + faxId, out fax) ? fax : throw new InvalidOperationException("unknown fax " + faxId);
        }

        // ---- UciMonitorListRequests ----

        public MonitorList getMonitorList(java.util.Date startDate, java.util.Date endDate, MonitorListEntryProperties orderBy,
            OrderDirection orderDirection, int startOffset, int count)
        {
            List<ListItem> items = User.Monitors.Where(i => InRange(i.Time, startDate, endDate)).ToList();
            string property = orderBy?.toString();
            return new MonitorList(Page(items, i => ItemKey(User, i, property), orderDirection, startOffset, count, i => ToMonitorEntry(User, i)), items.Count);
        }

        public void deleteMonitorListEntry(string entryId) { deleteMonitorListEntries(JList(new[] { entryId })); }

        public void deleteMonitorListEntries(java.util.List entryIds)
        {
            List<ListItem> items = Strings(entryIds).Select(id => Item(User.Monitors, id)).ToList();
            foreach (ListItem i in items)
            {
                User.Monitors.Remove(i);
                File.Delete(i.File);
            }
            m_server.Events<UciMonitorListEvents>(User).deletedMonitorListEntries(JList(items.Select(i => i.Id)));
        }

        public string getMonitorFileUrl(string entryId) { return new Uri(Item(User.Monitors, entryId).File).AbsoluteUri; }

        public java.io.File getMonitorFile(string entryId) { return new java.io.File(Item(User.Monitors, entryId).File); }
    }
}
