using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraEditors;
using NLog;
using UccAPI;
using UccSipPhone;

namespace UcClient
{
    /// <summary>
    /// The call manager panel: one row a call of the user, with its state, peer and duration, and
    /// the buttons that act on the selected call (the number field feeds forward, consultation,
    /// DTMF and park). A call ringing at the user brings up a notice to accept or reject it; a
    /// call that rang and ended unanswered leaves a balloon at the tray icon.
    /// </summary>
    public class WidgetCallmanager : XtraUserControl, InterfaceWidget
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private const string AlertButtonAccept = "Accept";
        private const string AlertButtonReject = "Reject";
        private readonly UccServerConnection m_serverConnection;
        private readonly FormMain m_mainForm;
        private readonly ListView m_listViewCalls = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private readonly FlowLayoutPanel m_panelButtons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private readonly TextEdit m_textEditNumber = new TextEdit { Width = 120 };
        private readonly Timer m_timerDuration = new Timer { Interval = 1000 };
        private readonly IContainer m_components = new Container();
        private readonly CustomAlertControl m_alertControl;
        // The last state of each call, the ringing calls already announced, and those rejected from their notice.
        private readonly Dictionary<string, UccCall> m_calls = new Dictionary<string, UccCall>();
        private readonly HashSet<string> m_announcedCalls = new HashSet<string>();
        private readonly HashSet<string> m_rejectedCalls = new HashSet<string>();
        // The call whose peer video the video panel shows, and the call this side shares a screen
        // or camera in (with the device, for the screen-sharing bar while the call sends it).
        private string m_videoCallId;
        private string m_sharingCallId;
        private UccSipVideoDevice m_sharedDevice;
        private bool m_sidebarShown;

        public WidgetCallmanager(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnState"), 120);
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnPeer"), 200);
            m_listViewCalls.Columns.Add(UccUtils.GetString("CallManagerColumnDuration"), 80);

            m_panelButtons.Controls.Add(m_textEditNumber);
            AddButton("CallManagerButtonAccept", id => m_serverConnection.AcceptCall(id));
            AddButton("CallManagerButtonHangup", id => m_serverConnection.HangupCall(id));
            AddButton("CallManagerButtonHold", id => m_serverConnection.Hold(id));
            AddButton("CallManagerButtonResume", id => m_serverConnection.Resume(id, string.Empty));
            AddButton("CallManagerButtonForward", id => m_serverConnection.ForwardEx(id, NumberField, UccPhoneNumberSource.IsUserInput));
            AddButton("CallManagerButtonConsult", id => m_serverConnection.PlaceConsultationCallEx(NumberField, id, UccPhoneNumberSource.IsUserInput));
            AddButton("CallManagerButtonTransfer", Transfer);
            AddButton("CallManagerButtonConference", id => m_serverConnection.PhoneClient.Conference(m_serverConnection.GetActiveCalls().Select(call => call.UciCallId).ToList(), string.Empty));
            AddButton("CallManagerButtonDtmf", id => m_serverConnection.PlayDtmf(id, NumberField));
            AddButton("CallManagerButtonPark", id => m_serverConnection.PhoneClient.ParkAndOrbit(id, NumberField, string.Empty));
            AddButton("CallManagerButtonRecord", id => m_serverConnection.PhoneClient.Monitor(id));
            AddButton("CallManagerButtonSwitchPhone", id => m_serverConnection.PhoneClient.SwitchPhone(id));
            AddButton("CallManagerButtonVideo", ShareVideo);
            AddButton("CallManagerButtonStopVideo", id => m_serverConnection.PhoneClient.RemoveVideoIfRequired(id));
            Controls.Add(m_listViewCalls);
            Controls.Add(m_panelButtons);

            m_alertControl = new CustomAlertControl(m_components) { AutoFormDelay = 30000 };
            m_alertControl.Buttons.Add(new AlertButton(null) { Name = AlertButtonAccept, Hint = UccUtils.GetString("CallManagerButtonAccept") });
            m_alertControl.Buttons.Add(new AlertButton(null) { Name = AlertButtonReject, Hint = UccUtils.GetString("CallManagerButtonReject") });
            m_alertControl.ButtonClick += AlertControl_ButtonClick;

            m_timerDuration.Tick += (sender, e) => ShowCalls();
            m_timerDuration.Start();
            ShowCalls();
        }

        public WidgetTypes WidgetType => WidgetTypes.WidgetCallManager;

        /// <summary>The TLS state of the server link, as the main window reports it.</summary>
        public bool LocalChannelIsEncrypted { get; set; }

        private string NumberField => m_textEditNumber.Text.Trim();

        /// <summary>The call of the selected row, or the only call.</summary>
        private string SelectedCallId => m_listViewCalls.SelectedItems.Count != 0
            ? (string)m_listViewCalls.SelectedItems[0].Tag
            : m_listViewCalls.Items.Count == 1 ? (string)m_listViewCalls.Items[0].Tag : null;

        private void AddButton(string textKey, Action<string> action)
        {
            Button button = new Button { Text = UccUtils.GetString(textKey), AutoSize = true };
            button.Click += (sender, e) =>
            {
                string uciCallId = SelectedCallId;
                if (uciCallId == null)
                {
                    return;
                }
                m_logger.Info("{0}: {1}", textKey, uciCallId);
                action(uciCallId);
            };
            m_panelButtons.Controls.Add(button);
        }

        /// <summary>
        /// A consultation call is joined with the call it consults; any other call with the other
        /// call of the user.
        /// </summary>
        private void Transfer(string uciCallId)
        {
            List<UccCall> calls = m_serverConnection.GetActiveCalls();
            if (calls.Any(call => call.UciCallId == uciCallId && call.IsConsultationCall))
            {
                m_serverConnection.PhoneClient.TransferConsultationCall(uciCallId);
                return;
            }
            string otherCallId = calls.Select(call => call.UciCallId).FirstOrDefault(id => id != uciCallId);
            if (otherCallId != null)
            {
                m_serverConnection.Transfer(uciCallId, otherCallId);
            }
        }

        /// <summary>
        /// Shares a screen or the camera in the call (soft phone licence): the user picks the
        /// device among the SIP engine's screens and cameras.
        /// </summary>
        private void ShareVideo(string uciCallId)
        {
            if (!m_serverConnection.IsSoftPhoneLicensed)
            {
                return;
            }
            m_serverConnection.PhoneClient.GetCachedScreensharingDevices(out List<UccSipVideoDevice> devices);
            m_serverConnection.PhoneClient.GetCachedVideoDevices(out List<UccSipVideoDevice> cameras);
            devices.AddRange(cameras);
            using (FormSelectMonitor formSelectMonitor = new FormSelectMonitor(devices))
            {
                if (formSelectMonitor.ShowDialog(m_mainForm) != DialogResult.OK)
                {
                    return;
                }
                m_sharedDevice = formSelectMonitor.SelectedSipVideoDevice;
            }
            m_sharingCallId = uciCallId;
            m_serverConnection.PhoneClient.AddVideo(uciCallId, m_sharedDevice);
        }

        /// <summary>
        /// The peer video panel follows the video the call receives, the screen-sharing bar the
        /// video it sends; both close with the call.
        /// </summary>
        private void FollowVideo(UccCall call, bool removed)
        {
            if (call.UciCallId == m_videoCallId && (removed || !call.IsReceivingVideo))
            {
                m_videoCallId = null;
                m_mainForm.CloseVideoCallPanel();
            }
            else if (m_videoCallId == null && !removed && call.IsReceivingVideo)
            {
                m_videoCallId = call.UciCallId;
                m_mainForm.ShowVideoCallPanel(call.HWndPeerVideo, call.PeerVideoWidth, call.PeerVideoHeight, call.PeerJabberId);
            }
            if (call.UciCallId != m_sharingCallId)
            {
                return;
            }
            bool sending = !removed && call.IsTransmittingVideo;
            if (sending && !m_sidebarShown)
            {
                m_mainForm.ShowScreensharingSideBar(m_sharedDevice, call);
            }
            else if (!sending && m_sidebarShown)
            {
                m_mainForm.HideScreensharingSideBar();
            }
            m_sidebarShown = sending;
            if (removed)
            {
                m_sharingCallId = null;
            }
        }

        public void OnUccEvent(UccEventBase uccEvent)
        {
            UccCall call = (uccEvent as UccNewCallEvent)?.Call ?? (uccEvent as UccCallStateChangedEvent)?.Call;
            if (call != null)
            {
                m_calls[call.UciCallId] = call;
                if (call.CallState == UccCallState.CallStateRinging && !call.IsCaller && m_announcedCalls.Add(call.UciCallId))
                {
                    ShowIncomingCallNotice(call);
                }
                FollowVideo(call, false);
            }
            if (uccEvent is UccCallIdChangedEvent idChangedEvent && m_calls.TryGetValue(idChangedEvent.OldCallId, out UccCall renamed))
            {
                m_calls.Remove(idChangedEvent.OldCallId);
                m_calls[idChangedEvent.NewCallId] = renamed;
                m_videoCallId = m_videoCallId == idChangedEvent.OldCallId ? idChangedEvent.NewCallId : m_videoCallId;
                m_sharingCallId = m_sharingCallId == idChangedEvent.OldCallId ? idChangedEvent.NewCallId : m_sharingCallId;
            }
            if (uccEvent is UccCallRemovedEvent removedEvent && m_calls.TryGetValue(removedEvent.CallId, out UccCall removed))
            {
                FollowVideo(removed, true);
                m_calls.Remove(removedEvent.CallId);
                // The call's last state is its hangup: one announced as ringing, never connected and not rejected is missed.
                bool rejected = m_rejectedCalls.Remove(removedEvent.CallId);
                if (m_announcedCalls.Remove(removedEvent.CallId) && !removed.WasConnected && !rejected)
                {
                    m_mainForm.ShowStatusMessageOnTrayIcon(string.Format(UccUtils.GetString("MessageMissedCall"), PeerText(removed)), ToolTipIcon.Info, true, true);
                }
            }
            ShowCalls();
        }

        private void ShowIncomingCallNotice(UccCall call)
        {
            MyAlertInfo info = new MyAlertInfo(UccUtils.GetString("CallManagerIncomingCall"), PeerText(call), string.Empty, null, call.UciCallId, BackColor);
            m_alertControl.Show(null, info);
        }

        private void AlertControl_ButtonClick(object sender, AlertButtonClickEventArgs e)
        {
            string uciCallId = (string)e.Info.Tag;
            m_logger.Info("{0}: {1}", e.ButtonName, uciCallId);
            if (e.ButtonName == AlertButtonAccept)
            {
                m_serverConnection.AcceptCall(uciCallId);
            }
            else
            {
                // A rejected call is no missed call (its state events may still say ringing).
                m_rejectedCalls.Add(uciCallId);
                m_serverConnection.HangupCall(uciCallId);
            }
            e.AlertForm.Close();
        }

        private static string PeerText(UccCall call)
        {
            return call.HasPeerName ? $"{call.PeerName} ({call.PeerNumber})" : call.PeerNumber;
        }

        /// <summary>The user closed the peer video panel: the own video of that call stops too.</summary>
        public void OnVideoPanelClosed()
        {
            m_logger.Trace("");
            if (m_videoCallId != null)
            {
                m_serverConnection.PhoneClient.RemoveVideoIfRequired(m_videoCallId);
            }
            ShowCalls();
        }

        private void ShowCalls()
        {
            string selectedCallId = m_listViewCalls.SelectedItems.Count != 0 ? (string)m_listViewCalls.SelectedItems[0].Tag : null;
            m_listViewCalls.BeginUpdate();
            m_listViewCalls.Items.Clear();
            foreach (UccCall call in m_serverConnection.GetActiveCalls())
            {
                string duration = call.WasConnected ? (DateTime.Now - call.ConnectedTimestamp).ToString(@"hh\:mm\:ss") : string.Empty;
                ListViewItem item = new ListViewItem(new[] { call.FriendlyCallState, PeerText(call), duration }) { Tag = call.UciCallId };
                m_listViewCalls.Items.Add(item);
                item.Selected = call.UciCallId == selectedCallId;
            }
            m_listViewCalls.EndUpdate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_timerDuration.Dispose();
                m_components.Dispose();
            }
            base.Dispose(disposing);
        }

        public void RemoveAllCalls()
        {
            m_listViewCalls.Items.Clear();
            m_calls.Clear();
            m_announcedCalls.Clear();
            m_rejectedCalls.Clear();
        }
    }
}
