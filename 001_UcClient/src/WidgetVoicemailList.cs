/*
 * Shows voicemails and monitor recordings on two tabs. Both lists are filled synchronously from
 * the phone client once the control has loaded, then kept current by events passed to OnUccEvent.
 * Each item keeps its id in Name and its entry in Tag, and every action reads them to call the
 * phone client. A deleted or moved voicemail changes in the view only when a list-changed event
 * arrives, while a deleted recording is removed at once. One context menu serves both lists, and
 * SelectedListView picks the visible tab's list.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The voicemail panel: the messages of the user's mailboxes (new ones in bold) and, on a
    /// second tab, the recorded calls of the monitor list. Double click plays an entry through the
    /// phone client's sound player; the context menu plays, stops, files (voicemails only),
    /// deletes, or calls the mailbox. The line below the lists shows the playback's state.
    /// </summary>
    public class WidgetVoicemailList : XtraUserControl, InterfaceWidget
    {
        /// <summary>
        /// The cap applies to each voicemail folder and to the monitor list, so the voicemail list
        /// can hold 200 entries per folder.
        /// </summary>
        private const int MaxEntries = 200;
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly ListView m_listViewRecordings = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
        private readonly XtraTabControl m_tabControl = new XtraTabControl { Dock = DockStyle.Fill };
        private readonly LabelControl m_labelPlayback = new LabelControl { Dock = DockStyle.Bottom, AutoSize = false, Height = 20 };

        public WidgetVoicemailList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListDateTime"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthVoicemailListDateTime));
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListName"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthVoicemailListName));
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListNumber"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthVoicemailListNumber));
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListDuration"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthVoicemailListDuration));
            m_listView.Columns.Add(UccUtils.GetString("ColumnVoicemailListCalledGroup"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthVoicemailListCalledGroup));
            // The recordings list copies only the first four columns, with their text and widths,
            // and has no called-group column.
            for (int i = 0; i < 4; i++)
            {
                m_listViewRecordings.Columns.Add(m_listView.Columns[i].Text, m_listView.Columns[i].Width);
            }

            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(UccUtils.GetString("ListMenuPlay"), null, (s, e) => PlaySelected());
            menu.Items.Add(UccUtils.GetString("ListMenuStop"), null, (s, e) => m_serverConnection.PhoneClient.StopVoicemailPlayback(false));
            ToolStripMenuItem move = new ToolStripMenuItem(UccUtils.GetString("ListMenuMoveTo"));
            // Gives one menu entry per folder. Each lambda captures its own foreach variable, so
            // every entry moves to its own folder.
            foreach (UccVoicemailFolder folder in Enum.GetValues(typeof(UccVoicemailFolder)))
            {
                move.DropDownItems.Add(UccUtils.GetString("Folder" + folder), null, (s, e) => MoveSelected(folder));
            }
            menu.Items.Add(move);
            menu.Items.Add(UccUtils.GetString("ListMenuDelete"), null, (s, e) => DeleteSelected());
            menu.Items.Add(UccUtils.GetString("ListMenuCallMailbox"), null, (s, e) => CallMailbox());
            // Moving is enabled only on the voicemail tab, since recordings have no folders.
            menu.Opening += (s, e) => move.Enabled = m_tabControl.SelectedTabPageIndex == 0;
            foreach (ListView listView in new[] { m_listView, m_listViewRecordings })
            {
                listView.ContextMenuStrip = menu;
                listView.DoubleClick += (s, e) => PlaySelected();
                listView.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete) DeleteSelected(); };
                // Mono leaves the column headers of a list filled while hidden undrawn until an EndUpdate redraws it.
                listView.VisibleChanged += (s, e) => { ((ListView)s).BeginUpdate(); ((ListView)s).EndUpdate(); };
            }

            XtraTabPage pageVoicemails = new XtraTabPage { Text = UccUtils.GetString("TabVoicemails") };
            pageVoicemails.Controls.Add(m_listView);
            XtraTabPage pageRecordings = new XtraTabPage { Text = UccUtils.GetString("TabRecordings") };
            pageRecordings.Controls.Add(m_listViewRecordings);
            m_tabControl.TabPages.Add(pageVoicemails);
            m_tabControl.TabPages.Add(pageRecordings);
            Controls.Add(m_tabControl);
            Controls.Add(m_labelPlayback);
            // BeginInvoke defers the synchronous fetch until after the Load handler returns,
            // instead of running it inside Load.
            Load += (s, e) => BeginInvoke(new MethodInvoker(InitializeVoicemailList));
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetVoicemailList;

        internal ListView ListView => m_listView;

        internal ListView RecordingsListView => m_listViewRecordings;

        internal string PlaybackText => m_labelPlayback.Text;

        public void OnUccEvent(UccEventBase uccEvent)
        {
            UccWavePlaybackStateEvent playback = uccEvent as UccWavePlaybackStateEvent;
            if (playback != null)
            {
                // The state's text is looked up by "VoicemailPlayback" plus the state's name and
                // shown with the current and total time. The return keeps the list handling below
                // from running.
                m_labelPlayback.Text = string.Format(UccUtils.GetString("VoicemailPlaybackState"), UccUtils.GetString("VoicemailPlayback" + playback.PlaybackState),
                    UccUtils.TimespanToString(playback.CurrentTime), UccUtils.TimespanToString(playback.TotalTime));
                return;
            }
            UccVoicemailListChangedEvent changed = uccEvent as UccVoicemailListChangedEvent;
            if (changed == null)
            {
                return;
            }
            if (changed.NewEntry != null)
            {
                // A new entry goes to the top, matching the descending order, unless an item with
                // its id is already listed.
                if (!m_listView.Items.ContainsKey(changed.NewEntry.VoicemailId))
                {
                    m_listView.Items.Insert(0, CreateItem(changed.NewEntry));
                }
            }
            else if (changed.DeletedVoicemailIds != null)
            {
                foreach (string id in changed.DeletedVoicemailIds)
                {
                    // Ids that are not listed are skipped.
                    m_listView.Items.RemoveByKey(id);
                }
            }
            else if (changed.MovedEntries != null)
            {
                // MovedEntries and OldVoicemailIds are paired by index. The item keeps its place
                // but takes the new entry's id as its key, so later events find it. Entries that
                // are not shown stay absent.
                for (int i = 0; i < changed.MovedEntries.Count; i++)
                {
                    int index = m_listView.Items.IndexOfKey(changed.OldVoicemailIds[i]);
                    if (index >= 0)
                    {
                        m_listView.Items[index] = CreateItem(changed.MovedEntries[i]);
                    }
                }
            }
            else
            {
                // An event with none of the three parts set reloads both lists.
                InitializeVoicemailList();
            }
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            // Only the voicemail list's widths are saved; the recordings list takes them from
            // these columns at construction.
            Settings.Default.ColumnWidthVoicemailListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthVoicemailListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthVoicemailListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthVoicemailListDuration = m_listView.Columns[3].Width;
            Settings.Default.ColumnWidthVoicemailListCalledGroup = m_listView.Columns[4].Width;
        }

        public void ClearDisplayedVoicemailsAndRecordings()
        {
            m_listView.Items.Clear();
            m_listViewRecordings.Items.Clear();
        }

        /// <summary>Every folder's voicemails and the recordings of the last 30 days, newest first.</summary>
        public void InitializeVoicemailList()
        {
            // The window runs from 30 days back to one hour ahead; the call takes the later bound
            // first.
            DateTime till = DateTime.Now.AddHours(1), from = DateTime.Now.AddDays(-30);
            ClearDisplayedVoicemailsAndRecordings();
            // Each folder is fetched newest first and appended. The list is therefore grouped in
            // the enum's folder order, newest first within each folder, not sorted as a whole.
            foreach (UccVoicemailFolder folder in Enum.GetValues(typeof(UccVoicemailFolder)))
            {
                m_listView.Items.AddRange(m_serverConnection.PhoneClient.GetVoicemailList(till, from, string.Empty, folder,
                    UccVoicemailListEntryProperties.StartTime, UccOrderDirection.OrderDescending, 0, MaxEntries).Select(CreateItem).ToArray());
            }
            foreach (UccMonitorListEntry entry in m_serverConnection.PhoneClient.GetMonitorList(till, from,
                UccMonitorListEntryProperties.Monitortimestart, UccOrderDirection.OrderDescending, 0, MaxEntries))
            {
                // The "g" format gives the current culture's short date and time; the MonitorId
                // key lets DeleteSelected find the entry.
                m_listViewRecordings.Items.Add(new ListViewItem(new[] { entry.Timestamp.ToString("g"), entry.Name, entry.PhoneNumber, entry.FormattedDuration })
                {
                    Name = entry.MonitorId,
                    Tag = entry,
                });
            }
        }

        private ListViewItem CreateItem(UccVoicemailListEntry entry)
        {
            ListViewItem item = new ListViewItem(new[]
            {
                entry.Timestamp.ToString("g"),
                entry.HasName ? entry.Name : string.Empty,
                entry.PhoneNumber,
                entry.FormattedDuration,
                entry.GroupName,
            })
            {
                // The voicemail id is the key that ContainsKey, RemoveByKey and IndexOfKey use in
                // OnUccEvent.
                Name = entry.VoicemailId,
                Tag = entry,
            };
            if (entry.IsNew)
            {
                item.Font = new System.Drawing.Font(m_listView.Font, System.Drawing.FontStyle.Bold);
            }
            return item;
        }

        /// <summary>
        /// Tab 0 is voicemails; any other index means recordings.
        /// </summary>
        private ListView SelectedListView => m_tabControl.SelectedTabPageIndex == 0 ? m_listView : m_listViewRecordings;

        internal void PlaySelected()
        {
            // Only the first selected entry plays; the file type follows the type of its Tag.
            foreach (ListViewItem item in SelectedListView.SelectedItems.Cast<ListViewItem>().Take(1))
            {
                m_serverConnection.PhoneClient.PlayRecording(item.Name, item.Tag is UccVoicemailListEntry
                    ? UccRecordingFileType.UccRecordingFileVoicemail : UccRecordingFileType.UccRecordingFileMonitor);
            }
        }

        internal void DeleteSelected()
        {
            ListView listView = SelectedListView;
            // The selection is copied first, because removing recordings inside the loop changes
            // SelectedItems.
            foreach (ListViewItem item in listView.SelectedItems.Cast<ListViewItem>().ToList())
            {
                if (item.Tag is UccVoicemailListEntry)
                {
                    m_serverConnection.PhoneClient.DeleteVoicemailListEntry(item.Name);
                }
                else
                {
                    // The monitor list's changes do not reach this panel: the entry goes at once.
                    m_serverConnection.PhoneClient.DeleteMonitorListEntry(item.Name);
                    listView.Items.Remove(item);
                }
            }
        }

        private void MoveSelected(UccVoicemailFolder folder)
        {
            // Always reads the voicemail list, whichever tab is showing.
            foreach (ListViewItem item in m_listView.SelectedItems)
            {
                m_serverConnection.PhoneClient.MoveVoicemailListEntry(item.Name, folder);
            }
        }

        /// <summary>The selected message's mailbox, else the first one, is called on the primary phone.</summary>
        private void CallMailbox()
        {
            // Uses the selected voicemail's mailbox, otherwise the first mailbox; with neither,
            // nothing is called. A selection on the recordings tab is not consulted.
            string mailboxId = (m_listView.SelectedItems.Cast<ListViewItem>().FirstOrDefault()?.Tag as UccVoicemailListEntry)?.MailboxId
                ?? m_serverConnection.PhoneClient.GetMailboxes().FirstOrDefault()?.MailboxId;
            if (mailboxId != null)
            {
                m_serverConnection.PhoneClient.CallMailboxWithPhone(mailboxId, m_serverConnection.PhoneClient.PrimaryPhoneId);
            }
        }
    }
}
