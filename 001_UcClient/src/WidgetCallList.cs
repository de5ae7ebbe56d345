/*
 * Shows the user's call history as rows, newest first, and lets the user call a peer back or
 * delete entries. The first full load runs from Load through BeginInvoke, and InitializeCallList
 * reads the entries from the phone client synchronously. OnUccEvent then updates the list in
 * place: a new entry is inserted at the top, deleted ids are removed by key, and any other change
 * triggers a full reload. Each row's Name is the entry Id, which is the key these updates rely on.
 * DeleteSelected only asks the phone client to delete and does not remove rows itself.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The call list panel: the user's calls of the last 30 days with direction, peer and time,
    /// newest first; missed calls in red. Double click calls the peer back; the context menu calls
    /// back or deletes the selected entries.
    /// </summary>
    public class WidgetCallList : XtraUserControl, InterfaceWidget
    {
        /// <summary>
        /// Upper bound passed to GetCallList, so a full load shows at most this many calls.
        /// </summary>
        private const int MaxEntries = 200;
        private readonly UccServerConnection m_serverConnection;
        /// <summary>
        /// MultiSelect is left at its default, so Delete can act on several rows while a call-back
        /// uses only the first.
        /// </summary>
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetCallList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListDateTime"), ColumnWidth(Settings.Default.ColumnWidthCallerListDateTime));
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListName"), ColumnWidth(Settings.Default.ColumnWidthCallerListName));
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListNumber"), ColumnWidth(Settings.Default.ColumnWidthCallerListNumber));
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListDuration"), ColumnWidth(Settings.Default.ColumnWidthCallerListDuration));
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListOwnNumber"), ColumnWidth(Settings.Default.ColumnWidthCallerListOwnNumber));
            m_listView.Columns.Add(UccUtils.GetString("ColumnCallerListCalledGroup"), ColumnWidth(Settings.Default.ColumnWidthCallerListCalledGroup));
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(UccUtils.GetString("ListMenuCallBack"), null, (s, e) => CallBackSelected());
            menu.Items.Add(UccUtils.GetString("ListMenuDelete"), null, (s, e) => DeleteSelected());
            m_listView.ContextMenuStrip = menu;
            m_listView.DoubleClick += (s, e) => CallBackSelected();
            // The Delete key does the same as the menu's delete item.
            m_listView.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete) DeleteSelected(); };
            // Mono leaves the column headers of a list filled while hidden undrawn until an EndUpdate redraws it.
            m_listView.VisibleChanged += (s, e) => { m_listView.BeginUpdate(); m_listView.EndUpdate(); };
            Controls.Add(m_listView);
            // Deferring with BeginInvoke lets Load finish before the phone client is queried.
            Load += (s, e) => BeginInvoke(new MethodInvoker(InitializeCallList));
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetCallList;

        /// <summary>A width of 0 (the settings' default) is one not saved yet: the column gets 120 pixels.</summary>
        internal static int ColumnWidth(int savedWidth)
        {
            // A saved 0 gives 120 and a saved 95 stays 95; unlike the address book, the default
            // here is not scaled up.
            return savedWidth > 0 ? savedWidth : 120;
        }

        internal ListView ListView => m_listView;

        public void OnUccEvent(UccEventBase uccEvent)
        {
            UccCdrListChangedEvent changed = uccEvent as UccCdrListChangedEvent;
            if (changed == null)
            {
                return;
            }
            // NewEntry is checked before DeletedCdrIds, so an event carrying both only adds. An
            // event carrying neither reloads everything.
            if (changed.NewEntry != null)
            {
                // The key check keeps an entry that the full load already brought in from
                // appearing twice.
                if (!m_listView.Items.ContainsKey(changed.NewEntry.Id))
                {
                    m_listView.Items.Insert(0, CreateItem(changed.NewEntry));
                }
            }
            else if (changed.DeletedCdrIds != null)
            {
                foreach (string id in changed.DeletedCdrIds)
                {
                    // An id with no matching row is skipped by RemoveByKey.
                    m_listView.Items.RemoveByKey(id);
                }
            }
            else
            {
                InitializeCallList();
            }
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            Settings.Default.ColumnWidthCallerListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthCallerListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthCallerListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthCallerListDuration = m_listView.Columns[3].Width;
            Settings.Default.ColumnWidthCallerListOwnNumber = m_listView.Columns[4].Width;
            Settings.Default.ColumnWidthCallerListCalledGroup = m_listView.Columns[5].Width;
        }

        public void ClearDisplayedCallList()
        {
            m_listView.Items.Clear();
        }

        public void InitializeCallList()
        {
            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            // The time bounds cover about the last 30 days, plus an hour's margin after now.
            // Sorting by start time, descending, puts the newest first, which matches Insert(0)
            // for new entries.
            var entries = m_serverConnection.PhoneClient.GetCallList(DateTime.Now.AddHours(1), DateTime.Now.AddDays(-30),
                UccCdrCallDirection.CdrDirectionBoth, UccCdrCallResult.CdrResultBoth, string.Empty,
                UccCallListEntryProperties.CdrStartTime, UccOrderDirection.OrderDescending, 0, MaxEntries);
            m_listView.Items.AddRange(entries.Select(CreateItem).ToArray());
            m_listView.EndUpdate();
        }

        /// <summary>Inbound calls show "←", outbound ones "→" before the time.</summary>
        private static ListViewItem CreateItem(UccCallListEntry entry)
        {
            // The time uses the current culture's short date and time pattern ("g"); entries
            // without a name get an empty name cell.
            ListViewItem item = new ListViewItem(new[]
            {
                (entry.Inbound ? "\u2190 " : "\u2192 ") + entry.Timestamp.ToString("g"),
                entry.HasName ? entry.Name : string.Empty,
                entry.PhoneNumber,
                entry.FormattedDuration,
                entry.OwnNumber,
                entry.GroupName,
            })
            {
                // The Id as Name is the key that ContainsKey and RemoveByKey in OnUccEvent look
                // up.
                Name = entry.Id,
                Tag = entry,
            };
            // Only entries whose result is CdrMissed are coloured; every other result keeps the
            // default colour.
            if (entry.CallResult == UccCdrCallResult.CdrMissed)
            {
                item.ForeColor = Color.Red;
            }
            return item;
        }

        internal void CallBackSelected()
        {
            // Take(1) calls back only the first selected row; with no selection nothing happens.
            foreach (ListViewItem item in m_listView.SelectedItems.Cast<ListViewItem>().Take(1))
            {
                m_serverConnection.PlaceCallEx(((UccCallListEntry)item.Tag).PhoneNumber, UccPhoneNumberSource.IsUciCallerId, true);
            }
        }

        internal void DeleteSelected()
        {
            foreach (ListViewItem item in m_listView.SelectedItems)
            {
                // Each selected entry is deleted separately, and the rows stay in the list until a
                // later update removes them.
                m_serverConnection.PhoneClient.DeleteCallListEntry(((UccCallListEntry)item.Tag).Id);
            }
        }
    }
}
