/*
 * Builds a split view with the message bubbles above and the input box below, which keeps a fixed
 * height. OnUccEvent sends session events to the title, the peer and the typing indicator, and
 * sends messages to AddMessage. AddMessage either merges a message into the last bubble or starts
 * a new one, then counts it as unseen and trims the oldest bubbles. Busy lamp fields are kept per
 * bare chat address; an unknown address starts an async function-key search keyed by a GUID. Its
 * result arrives on the event queue's thread and is moved to the UI thread through the main
 * window, where it creates or updates the field. Disposal unregisters the handler, ends pending
 * searches and disposes the fields and cached pictures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraTab;
using UccAPI;

namespace UcClient
{
	/// <summary>
	/// One chat session in a tab of the chat manager: the messages as bubbles above, the box to
	/// write below (Enter sends, Shift+Enter starts a new line). Consecutive messages of one
	/// author share a bubble. The tab shows the peer's name and the count of messages not seen
	/// yet. The pictures beside the bubbles are the busy lamp fields of the authors, looked up
	/// by their chat address. Files dropped on a 1:1 session are sent to the peer; the peer sees
	/// while the box holds text that is not sent yet.
	/// </summary>
	public class WidgetChatSession : UccDragDropControl
	{
		/// <summary>
		/// Pixel sizes pass through UccSkinManager.UpScale, so they follow the skin manager's
		/// scaling.
		/// </summary>
		public static readonly int LeftPadding = UccSkinManager.UpScale(4);
		public static readonly int TopPadding = UccSkinManager.UpScale(4);
		public static readonly int RightPadding = UccSkinManager.UpScale(4);
		public static readonly int MessageIndent = UccSkinManager.UpScale(50);

		/// <summary>Longer messages are shown in a scrolling text box.</summary>
		const int BigMessageLength = 4000;

		/// <summary>
		/// Shared by every session; ApplySkinStatic reloads it, then each session's ApplySkin reads
		/// the new colours.
		/// </summary>
		static UccSkinFormat m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");

		UccServerConnection m_serverConnection;
		readonly BarManager m_barManager;
		readonly FormMain m_mainForm;
		readonly WidgetChatManager m_chatManager;

		readonly SplitContainer m_splitContainer;
		readonly ChatMessageFlowLayoutPanel m_messagePanel;
		readonly TextBox m_textBoxInput;

		/// <summary>
		/// Keyed by the bare chat address, with the resource removed.
		/// </summary>
		readonly Dictionary<string, WidgetBusyLampField> m_blfs = new Dictionary<string, WidgetBusyLampField>();
		/// <summary>
		/// Keyed by the bare address plus "|1" for the mouse-over picture or "|0" otherwise; this
		/// cache owns the bitmaps and disposes them when it drops them.
		/// </summary>
		readonly Dictionary<string, Bitmap> m_blfBitmaps = new Dictionary<string, Bitmap>();
		/// <summary>
		/// Pending searches, from GUID to bare address; an address found among the values has a
		/// search running, so StartSearch does not start a second one.
		/// </summary>
		readonly Dictionary<string, string> m_searchIdToJabberId = new Dictionary<string, string>();

		/// <summary>
		/// The "peer is typing" bubble, or null while none is shown.
		/// </summary>
		VisualChatMessage m_composingMessage;
		string m_title = string.Empty;
		string m_peerJabberId = string.Empty;
		/// <summary>
		/// The typing state last sent, so a notification goes out only when the box switches
		/// between empty and non-empty.
		/// </summary>
		bool m_typing;
		int m_countUnseenMessages;
		bool m_isSelectedChatSession;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		public WidgetChatSession(UccServerConnection serverConnection, BarManager barManager, FormMain mainForm, XtraTabPage tabPage, string sessionId, bool isMultiUserChat, WidgetChatManager chatManager)
		{
			m_serverConnection = serverConnection;
			m_barManager = barManager;
			m_mainForm = mainForm;
			TabPage = tabPage;
			SessionId = sessionId;
			IsMultiUserChat = isMultiUserChat;
			m_chatManager = chatManager;

			m_messagePanel = new ChatMessageFlowLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(0) };
			m_messagePanel.ClientSizeChanged += (sender, e) => CalculateLayout();
			m_textBoxInput = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, BorderStyle = BorderStyle.None };
			m_textBoxInput.KeyDown += TextBoxInput_KeyDown;
			m_textBoxInput.TextChanged += TextBoxInput_TextChanged;
			m_splitContainer = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2 };
			m_splitContainer.Panel1.Controls.Add(m_messagePanel);
			m_splitContainer.Panel2.Controls.Add(m_textBoxInput);
			Controls.Add(m_splitContainer);
			// Leaves about 60 scaled pixels for the input box; Math.Max keeps the distance from
			// going negative while the container is still smaller than that.
			m_splitContainer.SplitterDistance = Math.Max(0, m_splitContainer.Height - UccSkinManager.UpScale(60));

			// The handler drops every event that is not a function-key search result.
			m_serverConnection.EventQueue.AddEventHandler(OnUccEventQueueEvent, UccEventTypeFilter.FunctionKeys);
			Disposed += WidgetChatSession_Disposed;
			InitializeDragDrop(true);
		}

		void WidgetChatSession_Disposed(object sender, EventArgs e)
		{
			// Detaches itself first, so the cleanup below runs once.
			Disposed -= WidgetChatSession_Disposed;
			UnInitializeDragDrop(true);
			m_serverConnection.EventQueue.RemoveEventHandler(OnUccEventQueueEvent);
			// Ends every search still pending, since its result would no longer be used.
			foreach (string searchId in m_searchIdToJabberId.Keys)
			{
				m_serverConnection.TerminateSearchRequest(searchId);
			}
			foreach (WidgetBusyLampField blf in m_blfs.Values)
			{
				blf.Dispose();
			}
			ClearBlfBitmaps();
		}

		internal static void ApplySkinStatic()
		{
			m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
		}

		public XtraTabPage TabPage { get; }

		public string SessionId { get; }

		public bool IsMultiUserChat { get; }

		internal int CountUnseenMessages => m_countUnseenMessages;

		internal DateTime LastUnseenMessageTimeStamp { get; private set; }

		internal int MessagesCount => m_messagePanel.Messages.Count();

		/// <summary>Set when the session's tab is the selected one; selecting it marks all messages as seen.</summary>
		internal bool IsSelectedChatSession
		{
			get => m_isSelectedChatSession;
			set
			{
				m_isSelectedChatSession = value;
				if (value)
				{
					// Selecting the tab clears the count, and the tab text drops its number.
					ResetCounterUnseenMessages();
				}
			}
		}

		internal void ResetCounterUnseenMessages()
		{
			m_countUnseenMessages = 0;
			UpdateTabText();
		}

		void UpdateTabText()
		{
			// For example, the title "Support" with 3 unseen messages shows "Support (3)"; with 0
			// it shows just "Support".
			TabPage.Text = m_countUnseenMessages > 0 ? string.Format("{0} ({1})", m_title, m_countUnseenMessages) : m_title;
		}

		public void CalculateLayout()
		{
			// Runs on every client size change, so each bubble always spans the panel's full
			// client width.
			int width = m_messagePanel.ClientSize.Width;
			foreach (VisualChatMessage message in m_messagePanel.Messages)
			{
				message.Width = width;
			}
		}

		public void ApplySkin()
		{
			BackColor = m_formatChatSession.BackColor;
			m_messagePanel.BackColor = m_formatChatSession.BackColor;
			m_textBoxInput.BackColor = m_formatChatSession.BackColor;
			m_textBoxInput.ForeColor = m_formatChatSession.ForeColor;
			foreach (VisualChatMessage message in m_messagePanel.Messages)
			{
				message.ApplySkin();
			}
			// Cached pictures drawn in the old skin are dropped and redrawn on the next request.
			ClearBlfBitmaps();
			m_messagePanel.Invalidate(true);
		}

		internal int GetSplitterPosition()
		{
			return m_splitContainer.SplitterDistance;
		}

		internal void SetSplitterPosition(int position)
		{
			// Positions outside the open range from 0 to the current height are ignored, such as
			// one saved from a taller window.
			if (position > 0 && position < m_splitContainer.Height)
			{
				m_splitContainer.SplitterDistance = position;
			}
		}

		internal void LeaveChatSession()
		{
			m_serverConnection.LeaveChatSession(SessionId);
		}

		void TextBoxInput_KeyDown(object sender, KeyEventArgs e)
		{
			// Shift+Enter falls through to the box's own handling and starts a new line.
			if (e.KeyCode != Keys.Enter || e.Shift)
			{
				return;
			}
			// Suppressed even when nothing is sent, so Enter never inserts a line break.
			e.SuppressKeyPress = true;

			string text = m_textBoxInput.Text.Trim();
			if (text.Length == 0)
			{
				// Text that is only whitespace is not sent, and the box is left as it is.
				return;
			}
			m_serverConnection.SendChatMessageToSession(SessionId, text);
			// Clearing the box raises TextChanged, which sends the typing state false.
			m_textBoxInput.Clear();
		}

		void TextBoxInput_TextChanged(object sender, EventArgs e)
		{
			// For example, the first character typed sends true once, further characters send
			// nothing, and emptying the box sends false.
			bool typing = m_textBoxInput.TextLength > 0;
			if (typing == m_typing)
			{
				return;
			}
			m_typing = typing;
			m_serverConnection.ChatClient.SendTypingNotificationToSession(SessionId, typing);
		}

		protected override bool CanDropFiles()
		{
			// Files can be dropped only in a 1:1 session whose peer address is already known; that
			// address is set on SessionCreated or SessionReOpened.
			return !IsMultiUserChat && m_peerJabberId.Length > 0;
		}

		protected override void DropFiles(string[] filePaths)
		{
			foreach (string filePath in filePaths)
			{
				// Each file is sent on its own to the bare peer address.
				m_serverConnection.SendFile(m_peerJabberId, filePath, string.Empty, false);
			}
		}

		/// <summary>A contact dropped on a chat room is invited to it.</summary>
		protected override bool CanDropHere(UccDragDropData uccDragDropData, Point mousePosClientCoordinates, ref UccDragDropEffect uccDragDropEffect)
		{
			// A contact is refused when the session is not a room, when it has no chat address, or
			// when it is the user's own field or a group field.
			if (!IsMultiUserChat || string.IsNullOrEmpty(uccDragDropData.JabberId) || uccDragDropData.IsSelfBlf || uccDragDropData.IsGroupBlf)
			{
				return false;
			}
			uccDragDropEffect = UccDragDropEffect.DragDropChat;
			return true;
		}

		protected override void DropHere(UccDragDropData dragDropData, Point mousePosClientCoordinates, UccDragDropEffect uccDragDropEffect)
		{
			m_serverConnection.ChatClient.InviteToMultiUserChatSessionAsync(SessionId, dragDropData.JabberId, true);
		}

		#region Scrolling

		internal void ScrollToLatestMessage()
		{
			VisualChatMessage last = m_messagePanel.Messages.LastOrDefault();
			if (last != null)
			{
				m_messagePanel.ScrollControlIntoView(last);
			}
		}

		/// <summary>Mouse wheel turned over the main window; scrolls the messages when the mouse is on them.</summary>
		internal void OnFormMouseWheel(Point screenPos, int delta)
		{
			if (!m_messagePanel.RectangleToScreen(m_messagePanel.ClientRectangle).Contains(screenPos))
			{
				return;
			}
			ScrollMessages(delta);
		}

		/// <summary>Mouse wheel turned over the text box of a long message; scrolls the messages.</summary>
		internal void OnTextBoxScrolled(MouseEventArgs e)
		{
			ScrollMessages(e.Delta);
		}

		void ScrollMessages(int delta)
		{
			// AutoScrollPosition.Y is the negated offset, so it is negated back. Delta is 120 per
			// wheel notch: with 3 lines per notch and a font height of 13, one notch forward gives
			// y = offset - 39, which scrolls toward the top. Math.Max stops the offset at the top.
			int y = -m_messagePanel.AutoScrollPosition.Y - delta * SystemInformation.MouseWheelScrollLines * m_messagePanel.Font.Height / 120;
			m_messagePanel.AutoScrollPosition = new Point(0, Math.Max(0, y));
		}

		#endregion

		#region Events

		public void OnUccEvent(UccEventBase uccEvent)
		{
			switch (uccEvent.EventType)
			{
				case UccEventType.UccChatSessionEvent:
					// The as-cast can give null, and OnChatSessionEvent returns on null.
					OnChatSessionEvent(uccEvent as UccChatSessionEvent);
					break;

				case UccEventType.UccChatMessageEvent:
					UccChatMessageEvent chatMessageEvent = uccEvent as UccChatMessageEvent;
					if (chatMessageEvent?.ChatMessage != null)
					{
						AddMessage(chatMessageEvent.ChatMessage, chatMessageEvent.IsError);
					}
					break;

				case UccEventType.UccContactDisplayNameChangedEvent:
				case UccEventType.UccContactPictureChangedEvent:
				case UccEventType.UccContactPresenceStateChangedEvent:
					// Any contact change looks up every field again rather than only the one that
					// changed.
					RefreshAllBlfStates();
					break;
			}
		}

		void OnChatSessionEvent(UccChatSessionEvent sessionEvent)
		{
			if (sessionEvent == null)
			{
				return;
			}

			switch (sessionEvent.SessionInfo)
			{
				case UccChatSessionInfo.SessionCreated:
				case UccChatSessionInfo.SessionReOpened:
					// A room is named by its subject when it has one, otherwise by the display
					// name; an empty result keeps the old title.
					string title = IsMultiUserChat && !string.IsNullOrEmpty(sessionEvent.Subject) ? sessionEvent.Subject : sessionEvent.DisplayName;
					if (!string.IsNullOrEmpty(title))
					{
						m_title = title;
						UpdateTabText();
					}
					if (!IsMultiUserChat)
					{
						// The peer is kept without a resource; GetBlf starts the lookup of its
						// field.
						m_peerJabberId = UccUtils.RemoveResourceFromJabberId(sessionEvent.JabberId ?? string.Empty);
						GetBlf(sessionEvent.JabberId);
					}
					break;

				case UccChatSessionInfo.SubjectChanged:
					if (!string.IsNullOrEmpty(sessionEvent.Subject))
					{
						m_title = sessionEvent.Subject;
						UpdateTabText();
					}
					break;

				case UccChatSessionInfo.ReceiveComposingNotification:
					// Only one typing bubble exists at a time; without a display name in the
					// event, the tab title names the typist.
					if (m_composingMessage == null)
					{
						m_composingMessage = CreateMessage(sessionEvent.JabberId, false);
						m_composingMessage.SetDummyMessage(string.IsNullOrEmpty(sessionEvent.DisplayName) ? m_title : sessionEvent.DisplayName,
							string.Format(UccUtils.GetString("ChatMessagePeerIsTyping"), string.IsNullOrEmpty(sessionEvent.DisplayName) ? m_title : sessionEvent.DisplayName));
						AddMessageControl(m_composingMessage);
					}
					break;

				case UccChatSessionInfo.ReceiveIdleNotification:
					// The indicator also goes away when any message arrives, in AddMessage.
					RemoveComposingMessage();
					break;
			}
		}

		void RemoveComposingMessage()
		{
			if (m_composingMessage == null)
			{
				return;
			}
			m_messagePanel.Controls.Remove(m_composingMessage);
			m_composingMessage.Dispose();
			m_composingMessage = null;
		}

		/// <summary>
		/// Adds the message to the bubble of the previous one when it has the same author, else in
		/// a new bubble. An error belongs to the own message before it.
		/// </summary>
		void AddMessage(UccChatMessage chatMessage, bool isError)
		{
			// Removed first, so the indicator is neither the last bubble checked for merging nor
			// left above the new message.
			RemoveComposingMessage();
			// A session still without a title takes the name from the first incoming message that
			// carries one.
			if (m_title.Length == 0 && !chatMessage.Outbound && !string.IsNullOrEmpty(chatMessage.DisplayName))
			{
				m_title = chatMessage.DisplayName;
				UpdateTabText();
			}

			VisualChatMessage last = m_messagePanel.Messages.LastOrDefault();
			if (isError)
			{
				// An error joins the last own bubble; without one, it falls through and gets a
				// bubble of its own, marked as an error below.
				if (last != null && last.IsOutbound)
				{
					last.AddChatMessageError(chatMessage.MessageText, chatMessage.Timestamp);
					m_messagePanel.Invalidate(true);
					return;
				}
			}
			else if (last != null && !last.IsBigMessage && last.IsOutbound == chatMessage.Outbound && last.JabberId == chatMessage.JabberIdPeer
				&& chatMessage.MessageText.Length <= BigMessageLength)
			{
				// Merging needs the last bubble to be small, of the same direction and peer
				// address, and the new text to be at most 4000 characters; a 4001-character text
				// always starts a bubble.
				last.AddChatMessage(chatMessage.MessageText, chatMessage.Timestamp);
				last.Width = m_messagePanel.ClientSize.Width;
				last.Invalidate();
				// Scrolls here itself because AddMessageControl is not used on this path.
				CountUnseen(chatMessage);
				ScrollToLatestMessage();
				return;
			}

			// A bubble made for a big message never takes later messages.
			VisualChatMessage message = CreateMessage(chatMessage.JabberIdPeer, chatMessage.MessageText.Length > BigMessageLength);
			message.SetChatMessage(chatMessage.DisplayName, chatMessage.MessageText, chatMessage.Timestamp, chatMessage.Outbound);
			if (isError)
			{
				message.AddChatMessageError(chatMessage.MessageText, chatMessage.Timestamp);
			}
			AddMessageControl(message);
			CountUnseen(chatMessage);
			// Trimming runs only when a new bubble was added, since merging does not change the
			// count.
			ReduceCountOfMessagesToMaxAllowed(m_chatManager.MaxChatMessageCountPerSession);
		}

		void CountUnseen(UccChatMessage chatMessage)
		{
			// Own messages are not counted, nor are those arriving while this tab is selected and
			// the chat manager is visible.
			if (chatMessage.Outbound || (m_isSelectedChatSession && m_chatManager.IsChatManagerVisible()))
			{
				return;
			}
			m_countUnseenMessages++;
			LastUnseenMessageTimeStamp = chatMessage.Timestamp;
			UpdateTabText();
		}

		VisualChatMessage CreateMessage(string jabberId, bool isBigMessage)
		{
			// GetBlf may return null and start a search; the bubble then gets its field later in
			// OnSearchResult.
			VisualChatMessage message = new VisualChatMessage(this, m_serverConnection, m_barManager, m_mainForm, GetBlf(jabberId), jabberId, isBigMessage);
			// The bubble's own mouse handlers are wired to its events.
			message.MouseDown += message.OnMouseDown;
			message.MouseMove += message.OnMouseMove;
			message.MouseUp += message.OnMouseUp;
			message.MouseLeave += message.OnMouseLeave;
			message.MouseClick += message.OnMouseClick;
			message.MouseDoubleClick += message.OnMouseDoubleClick;
			return message;
		}

		void AddMessageControl(VisualChatMessage message)
		{
			// The width is set before adding, so the bubble is laid out at full width.
			message.Width = m_messagePanel.ClientSize.Width;
			m_messagePanel.Controls.Add(message);
			ScrollToLatestMessage();
		}

		/// <summary>Removes the oldest bubbles beyond the given count.</summary>
		internal void ReduceCountOfMessagesToMaxAllowed(int maxCount)
		{
			// The typing bubble is left out of the count and never removed here. With 105 bubbles
			// and a maximum of 100, the first 5 are removed and disposed; with fewer than the
			// maximum the loop does not run.
			List<VisualChatMessage> messages = m_messagePanel.Messages.Where(m => m != m_composingMessage).ToList();
			for (int i = 0; i < messages.Count - maxCount; i++)
			{
				m_messagePanel.Controls.Remove(messages[i]);
				messages[i].Dispose();
			}
		}

		#endregion

		#region Busy lamp fields

		/// <summary>The field of the chat address; unknown ones are looked up and shown when found.</summary>
		WidgetBusyLampField GetBlf(string jabberId)
		{
			// Removing the resource lets every resource of one address share a field; an empty
			// address returns null without a search.
			jabberId = UccUtils.RemoveResourceFromJabberId(jabberId ?? string.Empty);
			if (jabberId.Length == 0)
			{
				return null;
			}
			if (m_blfs.TryGetValue(jabberId, out WidgetBusyLampField blf))
			{
				return blf;
			}
			// Returns null until the search result arrives, so callers must cope with a bubble
			// that has no field.
			StartSearch(jabberId);
			return null;
		}

		void StartSearch(string jabberId)
		{
			// At most one search per address is pending at a time.
			if (m_searchIdToJabberId.ContainsValue(jabberId))
			{
				return;
			}
			string searchId = Guid.NewGuid().ToString();
			m_searchIdToJabberId[searchId] = jabberId;
			m_serverConnection.SearchFunctionKeysByJabberIdAsync(jabberId, searchId, true);
		}

		/// <summary>Search results come on the event queue's thread; they are handled on the UI thread.</summary>
		void OnUccEventQueueEvent(UccEventBase uccEvent)
		{
			// Other events are ignored, as are results that reach a session already disposed.
			if (!(uccEvent is UccSearchFunctionKeyAsyncEvent searchEvent) || IsDisposed)
			{
				return;
			}
			try
			{
				// The main window has a handle for sure; a session in a tab never shown has none.
				m_mainForm.BeginInvoke(new MethodInvoker(() => OnSearchResult(searchEvent.SearchResult)));
			}
			catch (Exception ex)
			{
				// A failing BeginInvoke is logged and not thrown back onto the event queue's
				// thread.
				m_logger.ErrorException("", ex);
			}
		}

		void OnSearchResult(UccFunctionKeySearchResult searchResult)
		{
			// Checked again on the UI thread, since the session may have been disposed or the
			// search ended after the post.
			if (IsDisposed || searchResult == null || !m_searchIdToJabberId.TryGetValue(searchResult.SearchId, out string jabberId))
			{
				return;
			}
			// With the pending entry removed and the request ended, a later StartSearch for this
			// address can run again.
			m_searchIdToJabberId.Remove(searchResult.SearchId);
			m_serverConnection.TerminateSearchRequest(searchResult.SearchId);

			// Only the first key is used; when there are none nothing changes, but the address can
			// still be searched again.
			UccFunctionKey functionKey = searchResult.FunctionKeys?.FirstOrDefault();
			if (functionKey == null)
			{
				return;
			}
			// A one-to-one session the user started has no name until the peer writes: the peer's key names it.
			if (!IsMultiUserChat && m_title.Length == 0 && jabberId == m_peerJabberId)
			{
				m_title = functionKey.Name;
				UpdateTabText();
			}

			if (m_blfs.TryGetValue(jabberId, out WidgetBusyLampField blf))
			{
				// A known field is updated in place, and the bubbles keep the same field object.
				blf.SetFunctionKey(functionKey);
			}
			else
			{
				blf = new WidgetBusyLampField(functionKey, m_serverConnection, m_mainForm, m_barManager, BlfVisualizationType.BlfChatBubble);
				m_blfs[jabberId] = blf;
				// Bubbles created before the field existed receive it now, matched on the bare
				// address.
				foreach (VisualChatMessage message in m_messagePanel.Messages)
				{
					if (!message.HasBlf && UccUtils.RemoveResourceFromJabberId(message.JabberId ?? string.Empty) == jabberId)
					{
						message.SetBlf(blf);
					}
				}
			}
			// Only this address's pictures are dropped, so the new state is drawn on the next
			// paint.
			ClearBlfBitmaps(jabberId);
			m_messagePanel.Invalidate(true);
		}

		/// <summary>The function key of the chat address once it was found; lookUp starts a search otherwise.</summary>
		internal UccFunctionKey GetFunctionKeyForJabberId(string jabberId, bool lookUp)
		{
			string bareJabberId = UccUtils.RemoveResourceFromJabberId(jabberId ?? string.Empty);
			// A known field answers at once, without a new search.
			if (m_blfs.TryGetValue(bareJabberId, out WidgetBusyLampField blf))
			{
				return blf.FunctionKey;
			}
			// An unknown address is searched only when asked for, and StartSearch skips it if a
			// search is already pending.
			if (lookUp && bareJabberId.Length > 0)
			{
				StartSearch(bareJabberId);
			}
			return null;
		}

		/// <summary>The picture of the field of the chat address, drawn once per state; null while unknown.</summary>
		internal Bitmap GetCachedBusyLampFieldBitmap(string jabberId, bool mouseOver)
		{
			string bareJabberId = UccUtils.RemoveResourceFromJabberId(jabberId ?? string.Empty);
			if (!m_blfs.TryGetValue(bareJabberId, out WidgetBusyLampField blf))
			{
				return null;
			}
			// There is one cached picture per address and mouse state, so each is rendered once
			// until the cache is cleared.
			string key = bareJabberId + (mouseOver ? "|1" : "|0");
			if (!m_blfBitmaps.TryGetValue(key, out Bitmap bitmap))
			{
				bitmap = blf.RenderBitmap(mouseOver);
				m_blfBitmaps[key] = bitmap;
			}
			return bitmap;
		}

		void ClearBlfBitmaps(string jabberId = null)
		{
			foreach (string key in m_blfBitmaps.Keys.ToList())
			{
				// The "|" in the prefix keeps an address that is the start of a longer one from
				// matching that longer address's pictures.
				if (jabberId == null || key.StartsWith(jabberId + "|"))
				{
					m_blfBitmaps[key].Dispose();
					m_blfBitmaps.Remove(key);
				}
			}
		}

		internal void ShowAllBlfsAsOffline()
		{
			foreach (WidgetBusyLampField blf in m_blfs.Values)
			{
				// The fields are marked offline, then their pictures are redrawn from the cleared
				// cache.
				blf.ShowOffline = true;
			}
			ClearBlfBitmaps();
			m_messagePanel.Invalidate(true);
		}

		/// <summary>Looks every field up again; each shows its new state when found.</summary>
		internal void RefreshAllBlfStates()
		{
			// StartSearch changes only the pending searches and not m_blfs, so this loop can run
			// over its keys; addresses with a search already pending are skipped.
			foreach (string jabberId in m_blfs.Keys)
			{
				StartSearch(jabberId);
			}
		}

		#endregion
	}
}
