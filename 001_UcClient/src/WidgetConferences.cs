/*
 * Shows and edits the user's managed conference rooms through asynchronous REST calls on the
 * server connection's wrapper. Each request's callback goes through OnGuiThread, which switches to
 * the GUI thread, shows a failure's message in the error label and otherwise runs the given
 * action, such as refilling the room list or the editor. The room list is reloaded when the panel
 * becomes visible and after a successful create, save, delete or start. The editor keeps its own
 * state in m_participants and m_editedConferenceId, which ShowConference sets together and Save
 * turns into the request body; delete and start act on the room selected in the list instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using IO.Swagger.Model;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The managed conferences panel: the user's conference rooms, read from the server each time
    /// the panel is shown. A picked room is loaded into the editor below (name and participants);
    /// the buttons create or save the edited room, delete the picked one and start it, which dials
    /// the user and the participants to be called on start into the room. A failed request shows
    /// the server's message under the list.
    /// </summary>
    public class WidgetConferences : XtraUserControl, InterfaceWidget
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        private readonly UccServerConnection m_serverConnection;
        /// <summary>
        /// Single selection, so SelectedConferenceId sees at most one item; each item's Tag holds
        /// only the room's id, so picking a room fetches it anew.
        /// </summary>
        private readonly ListView m_listView = new ListView { Name = "listViewConferences", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false };
        private readonly ListView listViewParticipants = new ListView { Name = "listViewParticipants", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, Height = 100 };
        private readonly TextEdit textEditName = new TextEdit { Name = "textEditName", Width = 200 };
        private readonly TextEdit textEditParticipantName = new TextEdit { Name = "textEditParticipantName", Width = 140 };
        private readonly TextEdit textEditParticipantNumber = new TextEdit { Name = "textEditParticipantNumber", Width = 100 };
        private readonly CheckEdit checkEditModerator = new CheckEdit { Name = "checkEditModerator", AutoSize = true };
        /// <summary>
        /// Checked by default, so an added participant is dialled on start unless the box is
        /// cleared first.
        /// </summary>
        private readonly CheckEdit checkEditCallOnStart = new CheckEdit { Name = "checkEditCallOnStart", AutoSize = true, Checked = true };
        private readonly SimpleButton simpleButtonAddParticipant = new SimpleButton { Name = "simpleButtonAddParticipant", AutoSize = true };
        private readonly SimpleButton simpleButtonRemoveParticipant = new SimpleButton { Name = "simpleButtonRemoveParticipant", AutoSize = true };
        private readonly SimpleButton simpleButtonNew = new SimpleButton { Name = "simpleButtonNew", AutoSize = true };
        private readonly SimpleButton simpleButtonSave = new SimpleButton { Name = "simpleButtonSave", AutoSize = true };
        private readonly SimpleButton simpleButtonDelete = new SimpleButton { Name = "simpleButtonDelete", AutoSize = true };
        private readonly SimpleButton simpleButtonStart = new SimpleButton { Name = "simpleButtonStart", AutoSize = true };
        private readonly LabelControl labelControlError = new LabelControl { Name = "labelControlError", Dock = DockStyle.Bottom, AutoSize = false, Height = 16 };
        /// <summary>
        /// The editor's participants; listViewParticipants only mirrors this list, rebuilt by
        /// ShowParticipants after each change, and Save reads from here rather than from the view.
        /// </summary>
        private readonly List<UccManagedConferenceParticipantEntry> m_participants = new List<UccManagedConferenceParticipantEntry>();
        /// <summary>The id of the room in the editor; null for a new one.</summary>
        private int? m_editedConferenceId;

        public WidgetConferences(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
            m_listView.Columns.Add(UccUtils.GetString("ColumnConferenceName"), 240);
            m_listView.Columns.Add(UccUtils.GetString("ColumnConferenceStartTime"), 140);
            m_listView.SelectedIndexChanged += listView_SelectedIndexChanged;
            listViewParticipants.Columns.Add(UccUtils.GetString("ColumnConferenceParticipantName"), 160);
            listViewParticipants.Columns.Add(UccUtils.GetString("ColumnConferenceParticipantNumber"), 100);
            listViewParticipants.Columns.Add(UccUtils.GetString("ColumnConferenceParticipantModerator"), 80);
            listViewParticipants.Columns.Add(UccUtils.GetString("ColumnConferenceParticipantCallOnStart"), 80);

            textEditName.Properties.NullValuePrompt = UccUtils.GetString("ColumnConferenceName");
            textEditParticipantName.Properties.NullValuePrompt = UccUtils.GetString("ColumnConferenceParticipantName");
            textEditParticipantNumber.Properties.NullValuePrompt = UccUtils.GetString("ColumnConferenceParticipantNumber");
            checkEditModerator.Properties.Caption = UccUtils.GetString("ColumnConferenceParticipantModerator");
            checkEditCallOnStart.Properties.Caption = UccUtils.GetString("ColumnConferenceParticipantCallOnStart");
            simpleButtonAddParticipant.Text = UccUtils.GetString("ButtonConferenceAddParticipant");
            simpleButtonRemoveParticipant.Text = UccUtils.GetString("ButtonConferenceRemoveParticipant");
            simpleButtonNew.Text = UccUtils.GetString("ButtonConferenceNew");
            simpleButtonSave.Text = UccUtils.GetString("ButtonConferenceSave");
            simpleButtonDelete.Text = UccUtils.GetString("ButtonConferenceDelete");
            simpleButtonStart.Text = UccUtils.GetString("ButtonConferenceStart");
            simpleButtonAddParticipant.Click += simpleButtonAddParticipant_Click;
            simpleButtonRemoveParticipant.Click += simpleButtonRemoveParticipant_Click;
            simpleButtonNew.Click += (sender, e) => ShowConference(null);
            simpleButtonSave.Click += simpleButtonSave_Click;
            simpleButtonDelete.Click += simpleButtonDelete_Click;
            simpleButtonStart.Click += simpleButtonStart_Click;

            var roomButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            roomButtons.Controls.AddRange(new Control[] { simpleButtonNew, simpleButtonDelete, simpleButtonStart });
            var nameRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            nameRow.Controls.AddRange(new Control[] { textEditName, simpleButtonSave });
            var participantRow = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            participantRow.Controls.AddRange(new Control[] { textEditParticipantName, textEditParticipantNumber, checkEditModerator, checkEditCallOnStart,
                simpleButtonAddParticipant, simpleButtonRemoveParticipant });
            var editor = new Panel { Dock = DockStyle.Bottom, Height = 200 };
            // Inside the editor the name row docks to the top, the participant row to the bottom,
            // and the participant list, added first with Fill, takes the space between.
            editor.Controls.AddRange(new Control[] { listViewParticipants, participantRow, nameRow });
            // Docking lays out controls from the last added to the first, so the editor takes the
            // bottom edge, the error label sits above it, the room buttons above that, and the
            // list, added first with Fill, takes what is left.
            Controls.AddRange(new Control[] { m_listView, roomButtons, labelControlError, editor });
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetConferences;

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Only becoming visible triggers a reload; hiding the panel leaves the list as it is,
            // and each showing sends a new request.
            base.OnVisibleChanged(e);
            if (Visible)
            {
                LoadConferences();
            }
        }

        /// <summary>Asks the server for the user's rooms; the answer fills the list.</summary>
        internal void LoadConferences()
        {
            // The callback may come on another thread, so the list is touched only inside
            // OnGuiThread; the cast to the summaries result is reached only on success, since a
            // failure never runs the action.
            m_serverConnection.RestApiWrapper.GetManagedConferencesAsync(result => OnGuiThread(result, () =>
            {
                // Cleared inside the callback rather than before the request, so the old rows stay
                // until the answer arrives and a failure leaves them in place.
                m_listView.Items.Clear();
                foreach (ManagedConferenceSummary conference in ((RestApiResultManagedConferenceSummaries)result).Result)
                {
                    // StartTime is read as milliseconds since the Unix epoch in UTC and shown in
                    // local time with the current culture's default format; a room without one
                    // gets an empty cell.
                    string startTime = conference.StartTime.HasValue
                        ? DateTimeOffset.FromUnixTimeMilliseconds(conference.StartTime.Value).LocalDateTime.ToString()
                        : string.Empty;
                    m_listView.Items.Add(new ListViewItem(new[] { conference.Name, startTime }) { Tag = conference.ConferenceId });
                }
            }));
        }

        /// <summary>
        /// Runs the action on the GUI thread when the request succeeded; a failure shows its
        /// message instead. Nothing runs once the panel is gone.
        /// </summary>
        private void OnGuiThread(RestApiResult result, Action action)
        {
            // Checked before BeginInvoke, which needs a window handle; a callback that arrives
            // before the handle exists or after disposal is dropped, its error included.
            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }
            BeginInvoke(new MethodInvoker(() =>
            {
                // The label is set on failure and cleared on success, so it shows the outcome of
                // the last answer handled.
                if (!result.Succeeded)
                {
                    m_logger.Warn("Conference request failed: {0}", result.ErrorMessage);
                    labelControlError.Text = result.ErrorMessage;
                    return;
                }
                labelControlError.Text = string.Empty;
                action();
            }));
        }

        /// <summary>
        /// Null unless exactly one row is selected; the Tag holds a boxed int, which unboxes to
        /// int?.
        /// </summary>
        private int? SelectedConferenceId => m_listView.SelectedItems.Count == 1 ? (int?)m_listView.SelectedItems[0].Tag : null;

        private void listView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A deselection returns early, so the editor keeps the room last loaded and Save still
            // targets it.
            int? conferenceId = SelectedConferenceId;
            if (conferenceId == null)
            {
                return;
            }
            // The list holds only summaries, so the full room with its participants is fetched by
            // id before it is shown.
            m_serverConnection.RestApiWrapper.GetManagedConferenceAsync(conferenceId.Value, result => OnGuiThread(result, () =>
                ShowConference(((RestApiResultManagedConference)result).Result)));
        }

        /// <summary>Puts the room into the editor; null empties it for a new room.</summary>
        private void ShowConference(ManagedConference conference)
        {
            // The id and the participants are reset together, so a null room both clears the
            // editor and makes the next Save a create; a room with null Participants counts as
            // having none.
            m_editedConferenceId = conference?.ConferenceId;
            textEditName.Text = conference?.Name ?? string.Empty;
            m_participants.Clear();
            foreach (ManagedConferenceParticipant participant in conference?.Participants ?? new List<ManagedConferenceParticipant>())
            {
                m_participants.Add(new UccManagedConferenceParticipantEntry(participant));
            }
            ShowParticipants();
        }

        private void ShowParticipants()
        {
            listViewParticipants.Items.Clear();
            foreach (UccManagedConferenceParticipantEntry participant in m_participants)
            {
                // Each row's Tag is the entry object itself, which the remove button uses to find
                // it in m_participants; the flag columns show a check mark or stay empty.
                listViewParticipants.Items.Add(new ListViewItem(new[] { participant.Name, participant.PhoneNumber,
                    participant.IsModerator ? "✓" : string.Empty, participant.CallOnStart ? "✓" : string.Empty }) { Tag = participant });
            }
        }

        private void simpleButtonAddParticipant_Click(object sender, EventArgs e)
        {
            // The flags come from the check boxes, which keep their state after the add; only name
            // and number are cleared for the next entry.
            var participant = new UccManagedConferenceParticipantEntry(textEditParticipantName.Text, textEditParticipantNumber.Text, string.Empty)
            {
                IsModerator = checkEditModerator.Checked,
                CallOnStart = checkEditCallOnStart.Checked
            };
            // An entry that reports itself empty is dropped without a message, and the fields are
            // left as typed.
            if (participant.IsEmpty())
            {
                return;
            }
            m_participants.Add(participant);
            ShowParticipants();
            textEditParticipantName.Text = string.Empty;
            textEditParticipantNumber.Text = string.Empty;
        }

        private void simpleButtonRemoveParticipant_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewParticipants.SelectedItems)
            {
                // Removal goes by the entry taken from each selected row's Tag; the view is
                // rebuilt once after all selected rows are handled.
                m_participants.Remove((UccManagedConferenceParticipantEntry)item.Tag);
            }
            ShowParticipants();
        }

        /// <summary>Creates the room in the editor, or saves it when it came from the list.</summary>
        private void simpleButtonSave_Click(object sender, EventArgs e)
        {
            // The body is built from the editor's state, not the list selection: the id decides
            // between create and save, and each participant entry is copied into the API's
            // participant type.
            var conference = new ManagedConference
            {
                ConferenceId = m_editedConferenceId,
                Name = textEditName.Text,
                Participants = m_participants.Select(participant => new ManagedConferenceParticipant
                {
                    ParticipantId = participant.ParticipantId == 0 ? null : participant.ParticipantId,
                    UserId = participant.UserId,
                    DisplayName = participant.Name,
                    EMailAddress = participant.EMailAddress,
                    PhoneNumber = participant.PhoneNumber,
                    IsModerator = participant.IsModerator,
                    CallOnStart = participant.CallOnStart
                }).ToList()
            };
            // One callback serves both requests: on success the editor is emptied and the list
            // reloaded; on failure the editor keeps what was typed, so it can be saved again.
            UccRestApiWrapper.CallbackAsyncRestApiResult reload = result => OnGuiThread(result, () =>
            {
                ShowConference(null);
                LoadConferences();
            });
            if (m_editedConferenceId == null)
            {
                m_serverConnection.RestApiWrapper.CreateManagedConferenceAsync(conference, reload);
            }
            else
            {
                m_serverConnection.RestApiWrapper.SaveManagedConferenceAsync(conference, reload);
            }
        }

        private void simpleButtonDelete_Click(object sender, EventArgs e)
        {
            // Delete and start act on the row selected in the list, which after a deselection can
            // differ from the room in the editor.
            int? conferenceId = SelectedConferenceId;
            if (conferenceId == null)
            {
                return;
            }
            // On success the editor is emptied too, since it may hold the deleted room.
            m_serverConnection.RestApiWrapper.DeleteManagedConferenceAsync(conferenceId.Value, result => OnGuiThread(result, () =>
            {
                ShowConference(null);
                LoadConferences();
            }));
        }

        private void simpleButtonStart_Click(object sender, EventArgs e)
        {
            int? conferenceId = SelectedConferenceId;
            if (conferenceId == null)
            {
                return;
            }
            // LoadConferences is passed as the action, so the list is refreshed after a start; the
            // editor stays as it is.
            m_serverConnection.RestApiWrapper.StartManagedConferenceAsync(conferenceId.Value, result => OnGuiThread(result, LoadConferences));
        }

        /// <summary>
        /// Only what is shown is cleared; no request is sent, and the next showing of the panel
        /// reloads the list.
        /// </summary>
        public void ClearDisplayedConferences()
        {
            m_listView.Items.Clear();
            ShowConference(null);
        }
    }
}
