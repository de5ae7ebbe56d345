/*
 * Lists the user's faxes from every fax folder in one list and forwards show, move and delete
 * requests for the selected ones to the phone client. The list is filled once after the control
 * loads and kept current from fax list events: a new entry is inserted at the top, deleted ids are
 * removed, and any other change reloads everything. Each row's Name is the fax id, which ties
 * events and menu actions to rows.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The fax panel: the user's received faxes ("←", new ones in bold) and sent ones ("→") of the
    /// last 30 days, newest first. Double click shows a fax in the PDF viewer; the context menu
    /// shows, files or deletes the selected faxes.
    /// </summary>
    public class WidgetFaxList : XtraUserControl, InterfaceWidget
    {
        /// <summary>
        /// The cap applies to each folder's request, so the merged list can hold more rows than
        /// this.
        /// </summary>
        private const int MaxEntries = 200;
        private readonly UccServerConnection m_serverConnection;
        private readonly ListView m_listView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };

        public WidgetFaxList(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListDateTime"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthFaxListDateTime));
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListName"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthFaxListName));
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListNumber"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthFaxListNumber));
            m_listView.Columns.Add(UccUtils.GetString("ColumnFaxListCalledGroup"), WidgetCallList.ColumnWidth(Settings.Default.ColumnWidthFaxListCalledGroup));
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add(UccUtils.GetString("ListMenuShowFax"), null, (s, e) => ShowSelected());
            ToolStripMenuItem move = new ToolStripMenuItem(UccUtils.GetString("ListMenuMoveTo"));
            // The loop variable is captured fresh on each pass, so each submenu item moves to its
            // own folder; the item text is looked up as "Folder" plus the enum name.
            foreach (UccFaxFolder folder in new[] { UccFaxFolder.FaxNew, UccFaxFolder.FaxOld, UccFaxFolder.FaxPrivate })
            {
                move.DropDownItems.Add(UccUtils.GetString("Folder" + folder), null, (s, e) => MoveSelected(folder));
            }
            menu.Items.Add(move);
            menu.Items.Add(UccUtils.GetString("ListMenuDelete"), null, (s, e) => DeleteSelected());
            m_listView.ContextMenuStrip = menu;
            m_listView.DoubleClick += (s, e) => ShowSelected();
            // The Delete key asks the server right away for all selected faxes, without a
            // confirmation.
            m_listView.KeyDown += (s, e) => { if (e.KeyCode == Keys.Delete) DeleteSelected(); };
            // Mono leaves the column headers of a list filled while hidden undrawn until an EndUpdate redraws it.
            m_listView.VisibleChanged += (s, e) => { m_listView.BeginUpdate(); m_listView.EndUpdate(); };
            Controls.Add(m_listView);
            // BeginInvoke queues the first fill to run after the Load handlers return rather than
            // inside them.
            Load += (s, e) => BeginInvoke(new MethodInvoker(InitializeFaxList));
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetFaxList;

        internal ListView ListView => m_listView;

        /// <summary>A new fax is added, deleted ones go; a move (whose entries have new ids) reloads the list.</summary>
        public void OnUccEvent(UccEventBase uccEvent)
        {
            UccFaxListChangedEvent changed = uccEvent as UccFaxListChangedEvent;
            if (changed == null)
            {
                return;
            }
            if (changed.NewEntry != null)
            {
                // The key check keeps an event for a fax already listed from adding it a second
                // time.
                if (!m_listView.Items.ContainsKey(changed.NewEntry.FaxId))
                {
                    m_listView.Items.Insert(0, CreateItem(changed.NewEntry));
                }
            }
            else if (changed.DeletedFaxIds != null)
            {
                foreach (string id in changed.DeletedFaxIds)
                {
                    // RemoveByKey does nothing for an id that is not listed.
                    m_listView.Items.RemoveByKey(id);
                }
            }
            else
            {
                InitializeFaxList();
            }
        }

        /// <summary>Keeps the columns' widths in the settings.</summary>
        public void GetColumnWidths()
        {
            // Indexes follow the order in which the constructor adds the columns.
            Settings.Default.ColumnWidthFaxListDateTime = m_listView.Columns[0].Width;
            Settings.Default.ColumnWidthFaxListName = m_listView.Columns[1].Width;
            Settings.Default.ColumnWidthFaxListNumber = m_listView.Columns[2].Width;
            Settings.Default.ColumnWidthFaxListCalledGroup = m_listView.Columns[3].Width;
        }

        public void ClearDisplayedFaxes()
        {
            m_listView.Items.Clear();
        }

        public void InitializeFaxList()
        {
            // The window ends an hour ahead of now and starts 30 days back; GetFaxList takes the
            // later bound first.
            DateTime till = DateTime.Now.AddHours(1), from = DateTime.Now.AddDays(-30);
            m_listView.BeginUpdate();
            m_listView.Items.Clear();
            // One request per value of the folder enum, each sorted by reception time and capped
            // at MaxEntries, then merged and sorted again by timestamp so folders interleave
            // newest first; BeginUpdate and EndUpdate keep the list from redrawing row by row.
            m_listView.Items.AddRange(Enum.GetValues(typeof(UccFaxFolder)).Cast<UccFaxFolder>()
                .SelectMany(folder => m_serverConnection.PhoneClient.GetFaxList(till, from, folder, string.Empty,
                    UccFaxListEntryProperties.receptionTime, UccOrderDirection.OrderDescending, 0, MaxEntries))
                .OrderByDescending(entry => entry.Timestamp).Select(CreateItem).ToArray());
            m_listView.EndUpdate();
        }

        private ListViewItem CreateItem(UccFaxListEntry entry)
        {
            ListViewItem item = new ListViewItem(new[]
            {
                (entry.IsIncomingFax ? "\u2190 " : "\u2192 ") + entry.Timestamp.ToString("g"),
                entry.HasName ? entry.Name : string.Empty,
                entry.PhoneNumber,
                entry.GroupName,
            })
            {
                // The key used by ContainsKey, RemoveByKey and the fax requests below.
                Name = entry.FaxId,
                Tag = entry,
            };
            if (entry.Folder == UccFaxFolder.FaxNew)
            {
                // Only faxes still in the new folder are bold; each such item gets its own Font
                // built from the list's font.
                item.Font = new System.Drawing.Font(m_listView.Font, System.Drawing.FontStyle.Bold);
            }
            return item;
        }

        internal void ShowSelected()
        {
            // Only the first selected fax is shown, even when several are selected.
            foreach (ListViewItem item in m_listView.SelectedItems.Cast<ListViewItem>().Take(1))
            {
                m_serverConnection.PhoneClient.ShowFaxAsync(item.Name);
            }
        }

        internal void DeleteSelected()
        {
            // One request per selected fax; the rows stay until the resulting event reaches
            // OnUccEvent.
            foreach (ListViewItem item in m_listView.SelectedItems)
            {
                m_serverConnection.PhoneClient.DeleteFaxListEntry(item.Name);
            }
        }

        private void MoveSelected(UccFaxFolder folder)
        {
            foreach (ListViewItem item in m_listView.SelectedItems)
            {
                // The rows are not touched here; the event that follows a move reloads the list.
                m_serverConnection.PhoneClient.MoveFaxListEntry(item.Name, folder);
            }
        }
    }
}
