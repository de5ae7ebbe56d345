/*
 * Draws one chat message as a bubble with a title bar (author and time), a text area and a rounded
 * footer. It also handles mouse selection, link clicks, copying, context menus, and dragging calls
 * onto the sender's busy lamp field. A message is shown as a single hyperlink label, as a
 * read-only multiline TextBox for big messages, or as a list of CombinedMessagePart entries once
 * AddChatMessage or AddChatMessageError has been called. CreateChatMessageControls builds the text
 * controls, then CalculateLayout and AdjustHeight size the title, text and footer rectangles and
 * the control's Height. OnPaint draws from those rectangles with skin colors and cached corner
 * bitmaps. Skin formats and fonts are static and shared by all instances; the fonts stay null
 * until ApplySkinStatic builds them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using UccAPI;

// ReSharper disable PossibleNullReferenceException

namespace UcClient
{
	/// <summary>
	/// Derives from UccDragDropControl; the overrides at the end decide when a drag may start from
	/// the busy lamp field area and when a call may be dropped onto it.
	/// </summary>
	public class VisualChatMessage : UccDragDropControl
	{
		#region Member fields

		/// <summary>
		/// Collaborators given to the constructor; Disposed sets them all to null, so handlers
		/// running after dispose must not rely on them.
		/// </summary>
		UccServerConnection m_serverConnection;
		BarManager m_barManager;
		FormMain m_mainForm;
		WidgetChatSession m_parentChatSession;

		/// <summary>
		/// Read once when the type loads and again by ApplySkinStatic; instances read them at paint
		/// and build time, so a skin change reaches every message at its next repaint.
		/// </summary>
		static UccSkinFormat m_formatOwnMessageTitle = UccSkinManager.GetFormat("ChatManager", "OwnMessageTitle");
		static UccSkinFormat m_formatOwnMessage = UccSkinManager.GetFormat("ChatManager", "OwnMessage");
		static UccSkinFormat m_formatOwnMessageError = UccSkinManager.GetFormat("ChatManager", "OwnMessageError");
		static UccSkinFormat m_formatPeerMessageTitle = UccSkinManager.GetFormat("ChatManager", "PeerMessageTitle");
		static UccSkinFormat m_formatPeerMessage = UccSkinManager.GetFormat("ChatManager", "PeerMessage");
		static UccSkinFormat m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
		static UccSkinFormat m_formatTooltip = UccSkinManager.GetFormat("Common", "Tooltip");
		static UccSkinFormat m_formatInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfInfoPopUp");
		static UccSkinFormat m_formatCallGrabbingInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfCallGrabbingPopUp");

		/// <summary>
		/// Built only by ApplySkinStatic; CreateChatMessageControls,
		/// AdjustCombinedMessageTimestampWidth and OnPaint use them, so ApplySkinStatic must have
		/// run before the first message is built.
		/// </summary>
		static Font m_fontText = null;
		static Font m_fontTextItalic = null;
		static Font m_fontAuthorBold = null;
		static Font m_fontError = null;

		/// <summary>
		/// Per-color bitmap caches shared by all instances; entries are added on first use in
		/// OnPaint and kept, so each distinct title or text color costs one bitmap per dictionary.
		/// </summary>
		static readonly Dictionary<Color, Bitmap> m_leftTitleBackgroundBitmaps = new Dictionary<Color, Bitmap>();
		static readonly Dictionary<Color, Bitmap> m_rightTitleBackgroundBitmaps = new Dictionary<Color, Bitmap>();
		static readonly Dictionary<Color, Bitmap> m_leftFooterBackgroundBitmaps = new Dictionary<Color, Bitmap>();
		static readonly Dictionary<Color, Bitmap> m_rightFooterBackgroundBitmaps = new Dictionary<Color, Bitmap>();
		static readonly Dictionary<Color, Bitmap> m_speakingBubbleBitmaps = new Dictionary<Color, Bitmap>();
		/// <summary>
		/// Sizes pass through UpScale so they follow display scaling; m_pictBoxCornersWidth is the
		/// width of the rounded-corner bitmap drawn at each end of the title and footer.
		/// </summary>
		static readonly int m_cornerLen = UccSkinManager.UpScale(3);
		/// <summary>
		/// Not readonly: AdjustCombinedMessageTimestampWidth replaces this default with a measured
		/// time width, and the result is the space reserved at the right of each combined part for
		/// its time.
		/// </summary>
		static int m_combinedMessageTimestampOffsetRight = UccSkinManager.UpScale(42);
		static readonly int m_pictBoxCornersWidth = UccSkinManager.UpScale(10);
		static readonly int m_titleHeight = UccSkinManager.UpScale(17);
		static readonly int m_footerHeight = UccSkinManager.UpScale(3);

		/// <summary>
		/// Client-space rectangles recomputed by CalculateLayout; the Center variants leave out one
		/// corner bitmap width at each end, and the corner bitmaps are drawn into those gaps.
		/// </summary>
		Rectangle m_rectTitle;
		Rectangle m_rectTitleCenter;
		Rectangle m_rectFooter;
		Rectangle m_rectFooterCenter;

		/// <summary>
		/// Area of the sender's busy lamp field, to the left of the bubble; its height stays fixed
		/// while SetBlf and CalculateLayout copy the widget's width into it.
		/// </summary>
		Rectangle m_rectBlf = new Rectangle(WidgetChatSession.LeftPadding, WidgetChatSession.TopPadding, UccSkinManager.UpScale(42), UccSkinManager.UpScale(36));
		/// <summary>
		/// Text area between title and footer; its height comes from the text controls and is
		/// stretched to reach at least the bottom of m_rectBlf.
		/// </summary>
		Rectangle m_rectMessages;

		/// <summary>
		/// Left-button press position used by drag selection and by the click tolerance in
		/// OnMouseClick; Empty means no press has been recorded and SelectText does nothing.
		/// </summary>
		Point m_mouseDownPoint = Point.Empty;
		bool m_isSelectingByMouse;

		VisualHyperlinkLabelControl m_textboxMessage;

		/// <summary>
		/// Fixed at construction: when true, a plain read-only TextBox is used instead of the
		/// hyperlink label, and the selection and link helpers here, which only handle hyperlink
		/// labels, do nothing for it.
		/// </summary>
		public readonly bool IsBigMessage;
		TextBox m_textBoxBigMessage;

		WidgetBusyLampField m_blf;
		bool m_isMouseOverBlf;

		string m_author;
		string m_jabberId;
		string m_chatMessage;
		DateTime m_timestamp;
		string m_shortTimeString;

		bool m_outbound;

		/// <summary>
		/// Set by SetDummyMessage: the text is shown in italics, no time is drawn, and
		/// CopyFullMessageToString returns an empty string.
		/// </summary>
		bool m_isComposingDummyMessage;

		/// <summary>
		/// Becomes true at the first AddChatMessage or AddChatMessageError and is not reset; from
		/// then on m_combinedMessages holds the original text as its first part, and all text
		/// handling goes through the parts instead of m_textboxMessage.
		/// </summary>
		bool m_isCombinedMessage;
		List<CombinedMessagePart> m_combinedMessages;

		/// <summary>
		/// When set, OnPaint uses m_peerColor for the title background and speaking bubble instead
		/// of the skin color; the text background is unaffected.
		/// </summary>
		bool m_usePeerColor;
		Color m_peerColor = Color.Pink;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		#endregion

		#region Constructor/Destructor

		/// <summary>
		/// Hooks SizeChanged so every resize reruns CalculateLayout. The first CalculateLayout runs
		/// before any text exists, so the height then covers only the title, the footer and the
		/// busy lamp field area.
		/// </summary>
		public VisualChatMessage(WidgetChatSession parentSession, UccServerConnection serverConnection, BarManager barManager, FormMain mainForm, WidgetBusyLampField blf, string jabberId, bool isBigMessage)
		{
			m_parentChatSession = parentSession;
			m_serverConnection = serverConnection;
			m_barManager = barManager;
			m_mainForm = mainForm;
			m_blf = blf;
						
			m_jabberId = jabberId;
			IsBigMessage = isBigMessage;

			InitializeComponent();
			SizeChanged += VisualChatMessage_SizeChanged;
			Load += VisualChatMessage_Load;
			BackColor = m_formatChatSession.BackColor;
			Disposed += VisualChatMessage_Disposed;

			CalculateLayout();
		}

		/// <summary>
		/// Drag-drop is set up on Load rather than in the constructor; Disposed tears it down with
		/// the same false argument.
		/// </summary>
		void VisualChatMessage_Load(object sender, EventArgs e)
		{
			InitializeDragDrop(false);
			DoubleBuffered = true;
		}

		/// <summary>
		/// Unhooks the handlers added in the constructor and in CreateChatMessageControls, and
		/// drops references to shared objects. SetBlf(null) clears the widget before the window
		/// handle is destroyed.
		/// </summary>
		void VisualChatMessage_Disposed(object sender, EventArgs e)
		{
			Disposed -= VisualChatMessage_Disposed;
			SizeChanged -= VisualChatMessage_SizeChanged;
			UnInitializeDragDrop(false);

			if (m_textBoxBigMessage != null)
			{
				m_textBoxBigMessage.MouseWheel -= M_textBoxBigMessage_MouseWheel;
			}

			SetBlf(null);
			m_serverConnection = null;
			m_parentChatSession = null;
			m_barManager = null;
			m_mainForm = null;
			m_blf = null;
			DestroyHandle();
		}

		/// <summary>
		/// Reloads every skin format and rebuilds the shared fonts; call it after a skin change and
		/// before building messages. ApplySkin on an instance refreshes only its back color.
		/// </summary>
		internal static void ApplySkinStatic()
		{
			m_formatOwnMessageTitle = UccSkinManager.GetFormat("ChatManager", "OwnMessageTitle");
			m_formatOwnMessage = UccSkinManager.GetFormat("ChatManager", "OwnMessage");
			m_formatOwnMessageError = UccSkinManager.GetFormat("ChatManager", "OwnMessageError");
			m_formatPeerMessageTitle = UccSkinManager.GetFormat("ChatManager", "PeerMessageTitle");
			m_formatPeerMessage = UccSkinManager.GetFormat("ChatManager", "PeerMessage");
			m_formatChatSession = UccSkinManager.GetFormat("ChatManager", "ChatSession");
			m_formatTooltip = UccSkinManager.GetFormat("Common", "Tooltip");
			m_formatInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfInfoPopUp");
			m_formatCallGrabbingInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfCallGrabbingPopUp");

			m_fontText = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, m_formatPeerMessage.FontUnit);
			m_fontAuthorBold = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, FontStyle.Bold, m_formatPeerMessage.FontUnit);
			// The error font takes family, size and unit from the own-error format and adds italic
			// or bold only when that format sets them; for example, Italic true and Bold false
			// gives FontStyle.Italic.
			FontStyle fontStyleError = FontStyle.Regular;
			if (m_formatOwnMessageError.Italic)
			{
				fontStyleError |= FontStyle.Italic;
			}
			if (m_formatOwnMessageError.Bold)
			{
				fontStyleError |= FontStyle.Bold;
			}
			m_fontError = new Font(m_formatOwnMessageError.Font, m_formatOwnMessageError.FontSize, fontStyleError, m_formatOwnMessageError.FontUnit);
			m_fontTextItalic = new Font(m_formatPeerMessage.Font, m_formatPeerMessage.FontSize, FontStyle.Italic, m_formatPeerMessage.FontUnit);
		}

		internal void ApplySkin()
		{
			BackColor = m_formatChatSession.BackColor;
		}

		/// <summary>
		/// Measures a fixed sample time in the current culture's short time format with m_fontText,
		/// rounds up and adds 2 scaled pixels; a width of 37.2 becomes 38 plus that margin. The
		/// value is shared by all instances, and the graphics object is released in finally whether
		/// or not measuring throws.
		/// </summary>
		internal void AdjustCombinedMessageTimestampWidth()
		{
			try
			{
				Graphics g = DevExpress.Utils.Drawing.GraphicsInfo.Default.AddGraphics(null);
				DateTime dt = new DateTime(1966, 11, 09, 11, 59, 59);
				string str = dt.ToShortTimeString();

				m_combinedMessageTimestampOffsetRight = (int)Math.Ceiling(g.MeasureString(str, m_fontText).Width) + UccSkinManager.UpScale(2);
			}
			catch (Exception e)
			{
				m_logger.ErrorException("", e);
			}
			finally
			{
				DevExpress.Utils.Drawing.GraphicsInfo.Default.ReleaseGraphics();
			}
		}
		#endregion


		#region Mouse events

		/// <summary>
		/// Only the left button starts a drag selection; the press point is kept for SelectText and
		/// for OnMouseClick's movement tolerance.
		/// </summary>
		internal void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			m_mouseDownPoint = e.Location;
			
			m_isSelectingByMouse = true;
		}

		/// <summary>
		/// Updates the busy lamp field hover state and forwards the move to that widget with
		/// coordinates shifted into its own space; a point at 50,20 with m_rectBlf at 10,5 becomes
		/// 40,15. Outside the area, it hides the widget's pop-ups instead. It then sets the hand
		/// cursor over a link and, while the left button is held after a press, extends the
		/// selection from the press point.
		/// </summary>
		internal void OnMouseMove(object sender, MouseEventArgs e)
		{
			SetMouseOverBlf(m_rectBlf.Contains(e.Location));
			bool isHyperlink = false;
			if (m_blf != null)
			{
				if (m_rectBlf.Contains(e.Location))
				{
					
					MouseEventArgs mea = new MouseEventArgs(e.Button, e.Clicks, e.X - m_rectBlf.X, e.Y - m_rectBlf.Y, e.Delta);
					m_blf.SetOverrideControlPosition(this, RectangleToScreen(m_rectBlf));
					m_blf.OnMouseMove(sender, mea);
				}
				else
				{
					m_blf.HidePopUps();
				}
			}

			// In a combined message, only the first part whose ClientRectangle contains the point
			// decides the cursor.
			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						if(m.TextBoxMessage.ClientRectangle.Contains(e.Location))
						{
							isHyperlink = m.TextBoxMessage.IsHyperlink(e.Location, out var _);
							break;
						}
					}
				}
			}
			else
			{
				isHyperlink = m_textboxMessage?.IsHyperlink(e.Location, out var _) ?? false;
			}
			Cursor = isHyperlink ? Cursors.Hand : Cursors.Default;
			
			if (e.Button != MouseButtons.Left)
			{
				return;
			}

			if (!m_isSelectingByMouse)
			{
				return;
			}

			SelectText(m_mouseDownPoint, e.Location);
		}

		/// <summary>
		/// Leaving the control clears hover, hides the widget's pop-ups and ends a drag selection,
		/// so moving back in with the button held does not continue it.
		/// </summary>
		internal void OnMouseLeave(object sender, EventArgs e)
		{
			SetMouseOverBlf(false);
			if (m_blf != null)
			{
				m_blf.HidePopUps();
			}
			m_isSelectingByMouse = false;
		}


		internal void OnMouseUp(object sender, MouseEventArgs e)
		{
			m_isSelectingByMouse = false;
		}

		/// <summary>
		/// A right click on the busy lamp field opens that widget's menu. Otherwise, only clicks
		/// inside the text area count. A text control that handles the click stops further
		/// handling, and a right click it does not handle opens this message's copy menu.
		/// </summary>
		internal void OnMouseClick(object sender, MouseEventArgs e)
		{
			if (m_blf != null && m_rectBlf.Contains(e.Location))
			{
				if (e.Button == MouseButtons.Right)
				{
					m_blf.GetBlfPopUpMenu().ShowPopup(m_barManager, PointToScreen(e.Location));
					return;
				}
			}

			if (!m_rectMessages.Contains(e.Location))
			{
				return;
			}

			if (e.Button == MouseButtons.Left)
			{
				// A left release more than 2 pixels from the press on either axis ends a drag, not
				// a click; a press at 100,40 and release at 103,40 differ by 3 on X, so the click
				// is ignored.
				if (Math.Abs(m_mouseDownPoint.X - e.X) > 2)
				{
					return;
				}
				if (Math.Abs(m_mouseDownPoint.Y - e.Y) > 2)
				{
					return;
				}
			}

			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						if(m.TextBoxMessage.ClientRectangle.Contains(e.Location))
						{
							if(m.TextBoxMessage.OnMouseClick(sender, e))
							{
								return;
							}
						}
					}
				}
			}
			else
			{
				if (m_textboxMessage == null)
				{
					return;
				}
				if (!m_textboxMessage.ClientRectangle.Contains(e.Location))
				{
					return;
				}
				if (m_textboxMessage.OnMouseClick(sender, e))
				{
					return;
				}
			}

			if (e.Button != MouseButtons.Right)
			{
				return;
			}

			ShowContextMenu(sender, e);
		}

		/// <summary>
		/// A double-click on the busy lamp field goes to the widget with shifted coordinates.
		/// Elsewhere it clears any selection, takes focus and lets the text control under the point
		/// select by double-click.
		/// </summary>
		internal void OnMouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (m_blf != null && m_rectBlf.Contains(e.Location))
			{
				MouseEventArgs mea = new MouseEventArgs(e.Button, e.Clicks, e.X - m_rectBlf.X, e.Y - m_rectBlf.Y, e.Delta);
				m_blf.WidgetBusyLampField_DoubleClick(sender, mea);
				return;
			}

			UnSelectText();

			Focus();

			if (!m_rectMessages.Contains(e.Location))
			{
				return;
			}

			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						if(m.TextBoxMessage.ClientRectangle.Contains(e.Location))
						{
							m.TextBoxMessage.SelectByDoubleclick(e.Location);
							return;
						}
					}
				}
			}
			else
			{
				if (m_textboxMessage == null)
				{
					return;
				}
				if (!m_textboxMessage.ClientRectangle.Contains(e.Location))
				{
					return;
				}

				m_textboxMessage.SelectByDoubleclick(e.Location);
			}
		}

		/// <summary>
		/// Maps the drag rectangle onto one text control. A rectangle that misses the control
		/// clears its selection, and two cases select all text: a drag from above to below the
		/// control, or one starting above its bottom, left of it and ending below it. Otherwise a
		/// drag inside selects between the points, a drag ending inside starts at the control's
		/// top-left or at the start's height, and a drag starting inside runs to the lower right or
		/// to the end's height.
		/// </summary>
		void SelectText(VisualHyperlinkLabelControl textControl, Rectangle selectionRect, Point selectionStartPoint, Point selectionEndPoint)
		{
			if (!selectionRect.IntersectsWith(textControl.ClientRectangle))
			{
				textControl.UnSelectText();
				return;
			}

			// For a control spanning Y 20 to 60, a drag from Y 10 to Y 80 passes both tests and
			// selects all text.
			if (selectionRect.Top < textControl.ClientRectangle.Top)
			{
				if (selectionRect.Bottom > textControl.ClientRectangle.Bottom)
				{
					textControl.SelectAllText();
					return;
				}
			}

			if (selectionRect.Top < textControl.ClientRectangle.Bottom)
			{
				if (selectionRect.Left < textControl.ClientRectangle.Left)
				{
					if (selectionRect.Bottom > textControl.ClientRectangle.Bottom)
					{
						textControl.SelectAllText();
						return;
					}
				}
			}

			if (textControl.ClientRectangle.Contains(selectionRect))
			{
				textControl.SelectText(selectionStartPoint, selectionEndPoint);
			}
			else if (textControl.ClientRectangle.Contains(selectionEndPoint))
			{
				if (selectionStartPoint.Y < textControl.ClientRectangle.Top)
				{
					textControl.SelectText(textControl.Location, selectionEndPoint);
				}
				else
				{
					textControl.SelectText(new Point(textControl.Location.X, selectionStartPoint.Y), selectionEndPoint);
				}
			}
			else if (textControl.ClientRectangle.Contains(selectionStartPoint))
			{
				if (selectionEndPoint.Y > textControl.ClientRectangle.Bottom)
				{
					textControl.SelectText(selectionStartPoint, textControl.LowerRight);
				}
				else
				{
					textControl.SelectText(selectionStartPoint, new Point(textControl.LowerRight.X, selectionEndPoint.Y));
				}
			}
			else
			{
				textControl.UnSelectText();
			}
		}

		/// <summary>
		/// Orders the two points in reading order, then applies the bounding rectangle to every
		/// text control, so a drag across several combined parts selects in each of them.
		/// </summary>
		void SelectText(Point clickStartPoint, Point clickEndPoint)
		{
			// An Empty press point means no left press was recorded since the last reset.
			if (clickStartPoint.IsEmpty)
			{
				return;
			}
			if (clickEndPoint.IsEmpty)
			{
				return;
			}

			Point minPoint = new Point(Math.Min(clickStartPoint.X, clickEndPoint.X), Math.Min(clickStartPoint.Y, clickEndPoint.Y));
			Point maxPoint = new Point(Math.Max(clickStartPoint.X, clickEndPoint.X), Math.Max(clickStartPoint.Y, clickEndPoint.Y));

			Point selectionStartPoint;
			Point selectionEndPoint;

			// The higher point starts; on the same row the left one starts, and equal points are
			// kept as given. A press at 200,80 with the current point at 50,30 gives start 50,30,
			// end 200,80 and a rectangle at 50,30 sized 150x50.
			if (clickStartPoint.Y < clickEndPoint.Y)
			{
				selectionStartPoint = clickStartPoint;
				selectionEndPoint = clickEndPoint;
			}
			else if (clickStartPoint.Y > clickEndPoint.Y)
			{
				selectionStartPoint = clickEndPoint;
				selectionEndPoint = clickStartPoint;
			}
			else if (clickStartPoint.X < clickEndPoint.X)
			{
				selectionStartPoint = clickStartPoint;
				selectionEndPoint = clickEndPoint;
			}
			else if (clickStartPoint.X > clickEndPoint.X)
			{
				selectionStartPoint = clickEndPoint;
				selectionEndPoint = clickStartPoint;
			}
			else
			{
				selectionStartPoint = clickStartPoint;
				selectionEndPoint = clickEndPoint;
			}



			Rectangle selectionRect = new Rectangle(minPoint.X, minPoint.Y, maxPoint.X - minPoint.X, maxPoint.Y - minPoint.Y);

			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						SelectText(m.TextBoxMessage, selectionRect, selectionStartPoint, selectionEndPoint);
					}
				}
			}
			else
			{
				if (m_textboxMessage == null)
				{
					return;
				}
				SelectText(m_textboxMessage, selectionRect, selectionStartPoint, selectionEndPoint);
			}
		}

		/// <summary>
		/// Acts on every part of a combined message or on the single label; a big message has no
		/// label, so nothing happens.
		/// </summary>
		internal void UnSelectText()
		{
			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						m.TextBoxMessage.UnSelectText();
					}
				}
			}
			else
			{
				if (m_textboxMessage == null)
				{
					return;
				}
				m_textboxMessage.UnSelectText();
			}
		}

		internal void SelectAllText()
		{
			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null)
					{
						m.TextBoxMessage.SelectAllText();
					}
				}
			}
			else
			{
				if (m_textboxMessage == null)
				{
					return;
				}
				m_textboxMessage.SelectAllText();
			}
		}

		#endregion


		/// <summary>
		/// Repaints only the busy lamp field area, and only when the hover state changes; OnPaint
		/// picks the hover bitmap from m_isMouseOverBlf.
		/// </summary>
		void SetMouseOverBlf(bool mouseOver)
		{
			if (mouseOver == m_isMouseOverBlf)
			{
				return;
			}

			m_isMouseOverBlf = mouseOver;

			// force OnPaint
			Invalidate(m_rectBlf);
		}

		void VisualChatMessage_SizeChanged(object sender, EventArgs e)
		{
			CalculateLayout();
		}

		/// <summary>
		/// Sets the content of a single message and fixes its time string in the current culture's
		/// short time format. The label is created only while none exists, so later calls update
		/// the stored text and time but not the label already shown.
		/// </summary>
		public void SetChatMessage(string author, string chatMessage, DateTime timestamp, bool outbound)
		{
			m_author = author;
			m_chatMessage = chatMessage;
			m_timestamp = timestamp;
			m_shortTimeString = m_timestamp.ToShortTimeString();
			m_outbound = outbound;
			
			CreateChatMessageControls();
		}

		/// <summary>
		/// The first call turns the message into a combined one: the existing text and time become
		/// part one, and the new text becomes part two. Each call goes through
		/// CreateChatMessageControls, which creates labels only for parts that have none and then
		/// relays out. Exceptions are logged and swallowed.
		/// </summary>
		public void AddChatMessage(string chatMessage, DateTime timestamp)
		{
			try
			{
				if(!m_isCombinedMessage)
				{
					m_isCombinedMessage = true;
					m_combinedMessages = new List<CombinedMessagePart>();
					m_combinedMessages.Add(new CombinedMessagePart(m_chatMessage, m_timestamp, false));
					m_combinedMessages.Add(new CombinedMessagePart(chatMessage, timestamp, false));

					CreateChatMessageControls();
				}
				else
				{
					m_combinedMessages.Add(new CombinedMessagePart(chatMessage, timestamp, false));
					CreateChatMessageControls();
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		/// <summary>
		/// Same as AddChatMessage, but the new part is marked as an error, so it gets the error
		/// color and font; the first part created here is always a normal message.
		/// </summary>
		public void AddChatMessageError(string errorMessage, DateTime timestamp)
		{
			try
			{
				if(!m_isCombinedMessage)
				{
					m_isCombinedMessage = true;
					m_combinedMessages = new List<CombinedMessagePart>();
					m_combinedMessages.Add(new CombinedMessagePart(m_chatMessage, m_timestamp, false));
					m_combinedMessages.Add(new CombinedMessagePart(errorMessage, timestamp, true));

					CreateChatMessageControls();
				}
				else
				{
					m_combinedMessages.Add(new CombinedMessagePart(errorMessage, timestamp, true));
					CreateChatMessageControls();
				}
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		/// <summary>
		/// Shows a placeholder in italics with no time. It is treated as inbound, so OnPaint draws
		/// the busy lamp field instead of the speaking bubble.
		/// </summary>
		public void SetDummyMessage(string author, string chatMessage)
		{
			try
			{
				m_author = author;
				m_chatMessage = chatMessage;

				m_outbound = false;

				m_isComposingDummyMessage = true;

				CreateChatMessageControls();
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		/// <summary>
		/// Null clears the widget; otherwise m_rectBlf takes its width immediately. This method
		/// neither relays out nor repaints; CalculateLayout copies the width again on the next
		/// resize.
		/// </summary>
		public void SetBlf(WidgetBusyLampField blf)
		{
			try
			{
				m_blf = blf;
				if (blf == null)
				{
					return;
				}
				
				m_rectBlf.Width = blf.Width;
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		public bool HasBlf
		{
			get
			{
				return m_blf != null;
			}
		}

		internal WidgetBusyLampField Blf
		{
			get
			{
				return m_blf;
			}
		}

		public bool IsOutbound
		{
			get
			{
				return m_outbound;
			}
		}

		public string JabberId
		{
			get
			{
				return m_jabberId;
			}
		}

		public bool UsePeerColor
		{
			get => m_usePeerColor;
			set => m_usePeerColor = value;
		}

		public Color PeerColor
		{
			get => m_peerColor;
			set => m_peerColor = value;
		}

		public DateTime TimeStamp
		{
			get => m_timestamp;
		}

		/// <summary>
		/// Returns the cached left title corner for a color, creating it on a miss with the first
		/// of the four corner flags set and radius m_cornerLen. The other three getters set the
		/// second, third and fourth flag. Any exception yields false and no cache entry, so OnPaint
		/// skips that corner.
		/// </summary>
		static bool GetLeftTitleBackgroundImage(Color color, out Bitmap bmp)
		{
			bmp = null;
			try
			{
				if (m_leftTitleBackgroundBitmaps.TryGetValue(color, out bmp))
				{
					return true;
				}

				Size bmpSize = new Size(m_pictBoxCornersWidth, m_titleHeight);
				bmp = ImageUtils.ColoredRectangle(bmpSize, color, true, false, false, false, m_cornerLen);
				m_leftTitleBackgroundBitmaps.Add(color, bmp);

				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		static bool GetRightTitleBackgroundImage(Color color, out Bitmap bmp)
		{
			bmp = null;
			try
			{
				if (m_rightTitleBackgroundBitmaps.TryGetValue(color, out bmp))
				{
					return true;
				}

				Size bmpSize = new Size(m_pictBoxCornersWidth, m_titleHeight);
				bmp = ImageUtils.ColoredRectangle(bmpSize, color, false, true, false, false, m_cornerLen);
				m_rightTitleBackgroundBitmaps.Add(color, bmp);

				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}


		static bool GetLeftFooterBackgroundImage(Color color, out Bitmap bmp)
		{
			bmp = null;
			try
			{
				if (m_leftFooterBackgroundBitmaps.TryGetValue(color, out bmp))
				{
					return true;
				}

				Size bmpSize = new Size(m_pictBoxCornersWidth, m_footerHeight);
				bmp = ImageUtils.ColoredRectangle(bmpSize, color, false, false, true, false, m_cornerLen);
				m_leftFooterBackgroundBitmaps.Add(color, bmp);

				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		static bool GetRightFooterBackgroundImage(Color color, out Bitmap bmp)
		{
			bmp = null;
			try
			{
				if (m_rightFooterBackgroundBitmaps.TryGetValue(color, out bmp))
				{
					return true;
				}

				Size bmpSize = new Size(m_pictBoxCornersWidth, m_footerHeight);
				bmp = ImageUtils.ColoredRectangle(bmpSize, color, false, false, false, true, m_cornerLen);

				m_rightFooterBackgroundBitmaps.Add(color, bmp);

				return true;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Colors the SVG shape: a bitmap of the same size is filled with the brush, and the SVG's
		/// alpha is applied to it. The key is the color alone, so the brush must be of that color.
		/// A null result is cached as well, so rendering is not retried for that color and later
		/// calls return false.
		/// </summary>
		static bool GetChatSpeakingBubbleImage(Color color, Brush brush, out Bitmap bmp)
		{
			bmp = null;
			try
			{
				if (m_speakingBubbleBitmaps.TryGetValue(color, out bmp))
				{
					return bmp != null;
				}

				Bitmap svgBmp = UccSkinManager.RenderSvg("Chat", "chat_nase.svg", UccSkinManager.UpScaleSize(8, 11), false);
				if (svgBmp != null)
				{
					using(Bitmap colorBmp = new Bitmap(svgBmp.Width, svgBmp.Height))
					{
						using(Graphics gSv = Graphics.FromImage(colorBmp))
						{
							gSv.FillRectangle(brush, new Rectangle(0, 0, svgBmp.Width, svgBmp.Height));
							bmp = ImageUtils.AddAlphaChannelFromBitmap(colorBmp, svgBmp, new Point(0, 0), new Point(0, 0), svgBmp.Size);
						}
					}
				}
				m_speakingBubbleBitmaps.Add(color, bmp);

				return bmp != null;
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Draws, in order: the speaking bubble left of the title for own messages or the cached
		/// busy lamp field image for others, the title corners and fill, the bold author, and the
		/// title time for plain messages only. It then draws the footer corners, the text and
		/// footer backgrounds, and the text controls. Any exception abandons the rest of the frame
		/// silently.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				Color colorBackTitle = m_outbound ? m_formatOwnMessageTitle.BackColor : m_formatPeerMessageTitle.BackColor;
				Color colorBackText = m_outbound ? m_formatOwnMessage.BackColor : m_formatPeerMessage.BackColor;
				Color colorTextTitle = m_outbound ? m_formatOwnMessageTitle.ForeColor : m_formatPeerMessageTitle.ForeColor;
				Color colorText = m_outbound? m_formatOwnMessage.ForeColor : m_formatPeerMessage.ForeColor;
				if (m_usePeerColor)
				{
					colorBackTitle = m_peerColor;
				}

				Brush brushTitle = UccSkinManager.GetSolidColorBrush(colorBackTitle);
				
				
				if (m_outbound)
				{
					// draw speaking bubble
					if (GetChatSpeakingBubbleImage(colorBackTitle, brushTitle, out Bitmap bmpSpeakingBubble))
					{
						Point location = new Point(m_rectTitle.X - bmpSpeakingBubble.Width, m_rectTitle.Y + UccSkinManager.UpScale(4));
						e.Graphics.DrawImage(bmpSpeakingBubble, location);
					}
				}
				else
				{
					WidgetChatSession session = m_parentChatSession;
					if (session != null)
					{
						Bitmap bmpBlf = session.GetCachedBusyLampFieldBitmap(m_jabberId, m_isMouseOverBlf);
						try
						{
							e.Graphics.DrawImage(bmpBlf, m_rectBlf);
						}
						catch (Exception)
						{
						}
					}
				}

				if (GetLeftTitleBackgroundImage(colorBackTitle, out Bitmap bmpLeftTitle))
				{
					e.Graphics.DrawImage(bmpLeftTitle, m_rectTitle.Location);
				}
				if (GetRightTitleBackgroundImage(colorBackTitle, out Bitmap bmpRightTitle))
				{
					e.Graphics.DrawImage(bmpRightTitle, new Point(m_rectTitleCenter.Right, m_rectTitle.Y));
				}

				e.Graphics.FillRectangle(brushTitle, m_rectTitleCenter);
				Brush brushTitleFore = UccSkinManager.GetSolidColorBrush(colorTextTitle);
				Point ptAuthor = m_rectTitle.Location;

				// The author starts 8 scaled pixels right of the title's left edge and 1 pixel
				// down.
				ptAuthor.Offset(UccSkinManager.UpScale(8), 1);
				e.Graphics.DrawString(m_author, m_fontAuthorBold, brushTitleFore, ptAuthor);

				if (!m_isComposingDummyMessage && !m_isCombinedMessage)
				{
					SizeF measuredSize = e.Graphics.MeasureString(m_shortTimeString, m_fontText);
					// The time is right-aligned with a 1 pixel gap; with title X 52, width 300 and
					// a time 36.4 wide, X = 52 + 300 - 37 - 1 = 314.
					Point ptTime = new Point(m_rectTitle.X + m_rectTitle.Width - (int)Math.Ceiling(measuredSize.Width) - 1, m_rectTitle.Y + 1);
					e.Graphics.DrawString(m_shortTimeString, m_fontText, brushTitleFore, ptTime);
				}


				if (GetLeftFooterBackgroundImage(colorBackText, out Bitmap bmpLeftFooter))
				{
					e.Graphics.DrawImage(bmpLeftFooter, m_rectFooter.Location);
				}
				if (GetRightFooterBackgroundImage(colorBackText, out Bitmap bmpRightFooter))
				{
					e.Graphics.DrawImage(bmpRightFooter, new Point(m_rectFooterCenter.Right, m_rectFooter.Y));
				}

				Brush brushText = UccSkinManager.GetSolidColorBrush(colorBackText);
				e.Graphics.FillRectangle(brushText, m_rectMessages);

				e.Graphics.FillRectangle(brushText, m_rectFooterCenter);

				if(!m_isCombinedMessage)
				{
					if (m_textboxMessage != null)
					{
						m_textboxMessage.OnPaint(e);
					}
				}
				else
				{
					int partCount = m_combinedMessages.Count;
					int counter = 0;
					foreach(var m in m_combinedMessages)
					{
						if(m.TextBoxMessage != null)
						{
							m.TextBoxMessage.OnPaint(e);

							Brush brush = UccSkinManager.GetSolidColorBrush(colorText);
							// Each combined part gets its own time,
							// m_combinedMessageTimestampOffsetRight from the text area's right
							// edge and level with the part's top.
							Point ptTime = new Point(m_rectMessages.X + m_rectMessages.Width - m_combinedMessageTimestampOffsetRight, m.TextBoxMessage.Location.Y);
							e.Graphics.DrawString(m.ShortTimeString, m_fontText, brush, ptTime);

							// Separator lines are drawn under each part except the last, spanning
							// the full text-area width.
							if (counter < partCount - 1)
							{
								Pen pen = UccSkinManager.GetSolidColorPen(colorText);
								Point pt1 = new Point(m_rectMessages.X, m.TextBoxMessage.Location.Y + m.TextBoxMessage.Height);
								Point pt2 = pt1;
								pt2.Offset(m_rectMessages.Width, 0);
								e.Graphics.DrawLine(pen, pt1, pt2);
							}

							counter++;
						}
					}
				}

				
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Derives all rectangles from the current Width. The title starts after left padding and
		/// indent and ends before right padding, and the text area sits right below it.
		/// AdjustHeight then sets the text height and Height, and the footer is placed last because
		/// it reads the new Height.
		/// </summary>
		void CalculateLayout()
		{
			// With Width 400, both paddings 5 and indent 50, the title is 340 wide and its center
			// is 340 minus two corner widths.
			m_rectTitle.Width = Width - WidgetChatSession.LeftPadding - WidgetChatSession.MessageIndent - WidgetChatSession.RightPadding;
			m_rectTitle.Height = m_titleHeight;
			m_rectTitle.X = WidgetChatSession.LeftPadding + WidgetChatSession.MessageIndent;
			m_rectTitle.Y = WidgetChatSession.TopPadding;

			m_rectTitleCenter.Width = m_rectTitle.Width - 2 * m_pictBoxCornersWidth;
			m_rectTitleCenter.Height = m_rectTitle.Height;
			m_rectTitleCenter.X = m_rectTitle.X + m_pictBoxCornersWidth;
			m_rectTitleCenter.Y = m_rectTitle.Y;

			if (m_blf != null)
			{
				m_rectBlf.Width = m_blf.Width;
			}

			m_rectMessages.Height = 0;
			m_rectMessages.Width = m_rectTitle.Width;
			m_rectMessages.X = m_rectTitle.X;
			m_rectMessages.Y = m_rectTitle.Y + m_rectTitle.Height;

			AdjustHeight();

			m_rectFooter.Width = m_rectTitle.Width;
			m_rectFooter.Height = m_footerHeight;
			m_rectFooter.X = m_rectTitle.X;
			m_rectFooter.Y = Height - m_rectFooter.Height;

			m_rectFooterCenter.Width = m_rectTitleCenter.Width;
			m_rectFooterCenter.Height = m_rectFooter.Height;
			m_rectFooterCenter.X = m_rectFooter.X + m_pictBoxCornersWidth;
			m_rectFooterCenter.Y = m_rectFooter.Y;
		}

		/// <summary>
		/// Builds text controls for the current mode, summing their heights into
		/// m_rectMessages.Height, and then runs CalculateLayout to reposition and resize. Controls
		/// are created only where none exist, so repeated calls reuse them. Labels receive text
		/// with links, emoticons and phone numbers encoded per user settings, and the raw text goes
		/// to UnEncodedText.
		/// </summary>
		public void CreateChatMessageControls()
		{
			try
			{
				// Measured first so that combined parts created below reserve the right width for
				// their times.
				AdjustCombinedMessageTimestampWidth();
				Margin = new Padding(0);

				Color colorBackText = m_outbound ? m_formatOwnMessage.BackColor : m_formatPeerMessage.BackColor;
				Color colorText = m_outbound ? m_formatOwnMessage.ForeColor : m_formatPeerMessage.ForeColor;
				Color colorTextError = m_formatOwnMessageError.ForeColor;

				m_rectMessages.Height = 0;
				// A big message gets a read-only multiline TextBox added to Controls; its height
				// is fitted to its wrapped lines once width, font and text are set.
				if (IsBigMessage)
				{
					if (m_textBoxBigMessage == null)
					{
						m_textBoxBigMessage = new TextBox()
						{
						    BackColor = colorBackText,
							ForeColor = colorText,
                            Font = m_isComposingDummyMessage ? m_fontTextItalic : m_fontText,
                            Text = m_chatMessage,
							Width = m_rectMessages.Width - UccSkinManager.UpScale(5) - m_pictBoxCornersWidth,
							ReadOnly = true,
							Multiline = true,
							BorderStyle = BorderStyle.None,
							Location = new Point(m_rectMessages.X + m_pictBoxCornersWidth, m_rectMessages.Y + UccSkinManager.UpScale(1))
						};
						m_textBoxBigMessage.MouseWheel += M_textBoxBigMessage_MouseWheel;
						Controls.Add(m_textBoxBigMessage);
						AdjustTextBoxHeight(m_textBoxBigMessage);

						m_rectMessages.Height = m_textBoxBigMessage.Height + UccSkinManager.UpScale(1);
					}
				}
				else
				{
					if (!m_isCombinedMessage)
					{
						if (m_textboxMessage == null)
						{
							String chatMessageReplaced = m_chatMessage;
							bool hasLinks = UccUtils.EncodeHyperLinksEmoticonsAndPhoneNumbersForDevExpress(
								m_chatMessage,
								UccSkinManager.UpScale(16),
								ref chatMessageReplaced,
								Properties.Settings.Default.ShowGraphicalEmoticonsInChatMessage,
								Properties.Settings.Default.MarkPhonenumbersInChatMessage,
								Properties.Settings.Default.MarkPhonenumbersMinimumDigits);
							m_textboxMessage = new VisualHyperlinkLabelControl(hasLinks, Appearance, this);
							m_textboxMessage.BackColor = colorBackText;
							
							m_textboxMessage.ForeColor = colorText;
							m_textboxMessage.Font = m_textboxMessage.Appearance.Font = m_isComposingDummyMessage ? m_fontTextItalic : m_fontText;
							m_textboxMessage.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
							m_textboxMessage.Appearance.Options.UseTextOptions = true;
							m_textboxMessage.LinkColor = m_textboxMessage.ForeColor;
							m_textboxMessage.HyperlinkClickEvent += TextBoxMessage_HyperlinkClick;
							m_textboxMessage.Width = m_rectMessages.Width - UccSkinManager.UpScale(5) - m_pictBoxCornersWidth;
							m_textboxMessage.Text = chatMessageReplaced;
							m_textboxMessage.UnEncodedText = m_chatMessage;
							m_textboxMessage.Location = new Point(m_rectMessages.X + m_pictBoxCornersWidth,
							                                      m_rectMessages.Y + UccSkinManager.UpScale(1));

							m_rectMessages.Height = m_textboxMessage.Height + UccSkinManager.UpScale(1);
						}
					}
					else
					{
						// Each part is placed 1 scaled pixel below the height summed so far and
						// adds its height plus 2; at scale 1, parts 20 and 30 high get Y offsets 1
						// and 23 and a total of 54.
						int py = m_rectMessages.Y + UccSkinManager.UpScale(1);

						for(int i = 0; i < m_combinedMessages.Count; i++)
						{
							py = m_rectMessages.Y + m_rectMessages.Height + UccSkinManager.UpScale(1);
							var part = m_combinedMessages[i];
							
							if(part.TextBoxMessage == null)
							{
								String chatMessageReplaced = part.ChatMessage;
								bool partHasLinks = UccUtils.EncodeHyperLinksEmoticonsAndPhoneNumbersForDevExpress(
									part.ChatMessage,
									UccSkinManager.UpScale(16),
									ref chatMessageReplaced,
									Properties.Settings.Default.ShowGraphicalEmoticonsInChatMessage,
									Properties.Settings.Default.MarkPhonenumbersInChatMessage,
									Properties.Settings.Default.MarkPhonenumbersMinimumDigits);
								part.TextBoxMessage = new VisualHyperlinkLabelControl(partHasLinks, Appearance, this);
								part.TextBoxMessage.BackColor = colorBackText;

								part.TextBoxMessage.ForeColor = part.IsErrorMessage ? colorTextError : colorText;
								part.TextBoxMessage.Font = part.TextBoxMessage.Appearance.Font = part.IsErrorMessage ? m_fontError : m_fontText;
								part.TextBoxMessage.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
								part.TextBoxMessage.Appearance.Options.UseTextOptions = true;
								part.TextBoxMessage.LinkColor = part.TextBoxMessage.ForeColor;
								part.TextBoxMessage.HyperlinkClickEvent += TextBoxMessage_HyperlinkClick;
								// Combined parts are narrower than a single label by the reserved
								// time width plus 20 scaled pixels, so text does not run under the
								// time.
								part.TextBoxMessage.Width = m_rectMessages.Width -
								                             UccSkinManager.UpScale(5) -
								                             m_pictBoxCornersWidth -
								                             m_combinedMessageTimestampOffsetRight -
								                             UccSkinManager.UpScale(20);
								part.TextBoxMessage.Text = chatMessageReplaced;
								part.TextBoxMessage.UnEncodedText = part.ChatMessage;
								part.TextBoxMessage.Location = new Point(m_rectMessages.X + m_pictBoxCornersWidth, py);
							}
							
							m_rectMessages.Height += part.TextBoxMessage.Height + UccSkinManager.UpScale(2);
						}
					}
				}

				CalculateLayout();
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		/// <summary>
		/// Passes wheel events from the big message box to the parent session's OnTextBoxScrolled;
		/// nothing happens once dispose has cleared the session.
		/// </summary>
		void M_textBoxBigMessage_MouseWheel(object sender, MouseEventArgs eventArgs)
		{
			m_parentChatSession?.OnTextBoxScrolled(eventArgs);
		}

		/// <summary>
		/// Height is the font height plus 1 scaled pixel per line times the control's line count,
		/// plus a 3 scaled pixel margin and the border. Font 15, scale 1, 4 lines and no border
		/// give 16*4+3 = 67. If counting throws, the height falls back to 50 scaled pixels.
		/// </summary>
		void AdjustTextBoxHeight(TextBox textBox)
		{
			try
			{
				int heightSecurityMargin = UccSkinManager.UpScale(3);
				int lineCount = InteropUtils.TextBoxGetLineCount(textBox.Handle);
				int borderHeight = textBox.Height - textBox.ClientSize.Height;
				textBox.Height = (textBox.Font.Height + UccSkinManager.UpScale(1)) * lineCount + heightSecurityMargin + borderHeight;
			}
			catch (Exception)
			{
				textBox.Height = UccSkinManager.UpScale(50);
			}
		}

		/// <summary>
		/// Builds a two-entry menu: copy the selection through the parent panel, and copy the whole
		/// chat. It is shown at the click in the sender control's screen coordinates, or at this
		/// control's Location when the sender is not a control.
		/// </summary>
		void ShowContextMenu(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}

			PopupMenuBase popupMenu = new PopUpMenuEx(m_barManager, true);

			BarButtonItem bbItem = new BarButtonItem(m_barManager, UccUtils.GetString("MenuEntryCopy"));
			bbItem.Tag = this;
			bbItem.ItemClick += copyChatMessage_ItemClick;
			popupMenu.AddItem(bbItem);

            bbItem = new BarButtonItem(m_barManager, UccUtils.GetString("MenuEntryCopyAll"));
			bbItem.Tag = m_parentChatSession;
            bbItem.ItemClick += copyChatDialog_ItemClick;
			popupMenu.AddItem(bbItem);

			Control control = sender as Control;

			Point pt = Location;
			if (control != null)
			{
				pt = control.PointToScreen(e.Location);
			}
			popupMenu.ShowPopup(pt);
		}

		void copyChatMessage_ItemClick(object sender, ItemClickEventArgs e)
		{
			CopySelectedTextToClipboard();
		}

		/// <summary>
		/// Copying goes through the parent ChatMessageFlowLayoutPanel, passing this message;
		/// outside such a panel nothing is copied. WM_COPY in WndProc uses the same path.
		/// </summary>
		void CopySelectedTextToClipboard()
		{
			if (!(Parent is ChatMessageFlowLayoutPanel panel))
			{
				return;
			}

			panel.CopySelectedTextToClipboard(this);
		}

		void copyChatDialog_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (!(Parent is ChatMessageFlowLayoutPanel panel))
			{
				return;
			}

			panel.CopyAllMessagesToClipboard();
		}

		/// <summary>
		/// A callto: link places a call on left click or offers a call entry on right click. Other
		/// links go to Process.Start on left click; on right click they get open and copy entries,
		/// and file links also get an open-folder entry. The menu exists only for right clicks and
		/// is shown at the end; exceptions are logged.
		/// </summary>
		void TextBoxMessage_HyperlinkClick(HyperlinkClickEventArgs hyperlinkEvent)
		{
			if (string.IsNullOrEmpty(hyperlinkEvent.Link))
			{
				return;
			}

			m_logger.Trace("{0}", hyperlinkEvent.Link);

			PopUpMenuEx menu = null;
			if (hyperlinkEvent.MouseArgs.Button == MouseButtons.Right)
			{
				menu = new PopUpMenuEx(m_barManager, true);
			}
			
			try
			{
				if (hyperlinkEvent.Link.StartsWith("callto:"))
				{
					// special case, internal UC call

					string targetUri = hyperlinkEvent.Link.Substring("callto:".Length);

					if (hyperlinkEvent.MouseArgs.Button == MouseButtons.Left)
					{
						m_serverConnection.PlaceCallEx(targetUri, UccPhoneNumberSource.CalltoUri, true);
					}
					else
					{
						string name = string.Format(UccUtils.GetString("MenuEntryPlaceCallToNumber"), targetUri);
						BarButtonItem bbItem = new BarButtonItem(m_barManager, name);
						bbItem.ItemClick += PlaceCall_ItemClick;
						bbItem.Tag = targetUri;

						menu?.AddItem(bbItem);
					}
				}
				else if (hyperlinkEvent.MouseArgs.Button == MouseButtons.Left)
				{
					string url = hyperlinkEvent.Link.StartsWith("file:///") ? UccUtils.UnEscapeGermanUmlauts(hyperlinkEvent.Link) : hyperlinkEvent.Link;
					
					m_logger.Trace("Open link: " + url);
					Process.Start(url);
				}
				else
				{
					string menuItemText;
					BarButtonItem bbItemLink;

					menuItemText = UccUtils.GetString("MenuEntryOpenLink");
					bbItemLink = new BarButtonItem(m_barManager, menuItemText);
					bbItemLink.ItemClick += OpenLink_ItemClick;
					bbItemLink.Tag = hyperlinkEvent.Link;
					menu?.AddItem(bbItemLink);

					if (hyperlinkEvent.Link.StartsWith("file:///"))
					{
						// The folder comes from the local path of the unescaped URI, so it needs a
						// well-formed file URI; a parse failure lands in the catch below.
						Uri uri = new Uri(UccUtils.UnEscapeGermanUmlauts(hyperlinkEvent.Link));
						string dirPath = Path.GetDirectoryName(uri.LocalPath);
						menuItemText = UccUtils.GetString("MenuEntryOpenContainingFolder");
						bbItemLink = new BarButtonItem(m_barManager, menuItemText);
						bbItemLink.ItemClick += OpenLink_ItemClick;
						bbItemLink.Tag = dirPath;
						menu?.AddItem(bbItemLink);
					}

					menuItemText = UccUtils.GetString("MenuEntryCopyLink");
					bbItemLink = new BarButtonItem(m_barManager, menuItemText);
					bbItemLink.ItemClick += CopyLink_ItemClick;
					bbItemLink.Tag = hyperlinkEvent.Link;
					menu?.AddItem(bbItemLink);
				}

				menu?.ShowPopup(PointToScreen(hyperlinkEvent.MouseArgs.Location));
			}
			catch(Exception ex)
			{
				m_logger.ErrorException("Could not execute link: ", ex);
			}			
		}

		/// <summary>
		/// The Tag holds the call target set when the entry was built; a null or empty tag does
		/// nothing.
		/// </summary>
		void PlaceCall_ItemClick(object sender, ItemClickEventArgs e)
		{
			BarButtonItem bbItem = e.Item as BarButtonItem;
			if (bbItem == null)
			{
				return;
			}

			string targetUri = bbItem.Tag as string;
			if (string.IsNullOrEmpty(targetUri))
			{
				return;
			}

			// special case, internal UC call
			m_serverConnection.PlaceCallEx(targetUri, UccPhoneNumberSource.CalltoUri, true);
		}

		/// <summary>
		/// The Tag holds the link or folder path, which is passed to Process.Start unchanged.
		/// </summary>
		void OpenLink_ItemClick(object sender, ItemClickEventArgs e)
		{
			BarButtonItem bbItem = e.Item as BarButtonItem;
			if (bbItem == null)
			{
				return;
			}

			Process.Start(bbItem.Tag as string);
		}

		void CopyLink_ItemClick(object sender, ItemClickEventArgs e)
		{
			BarButtonItem bbItem = e.Item as BarButtonItem;
			if (bbItem == null)
			{
				return;
			}

			KeyboardHelper.PutClipboardText(bbItem.Tag as string);
		}

		/// <summary>
		/// For a combined message, counts one per part with a selection; otherwise the result is 0
		/// or 1.
		/// </summary>
		internal int GetCountOfMessagePartsWithSelection()
		{
			int result = 0;

			if(m_isCombinedMessage)
			{
				foreach(var m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null && m.TextBoxMessage.HasSelection)
					{
						result++;
					}
				}
			}
			else if(m_textboxMessage != null && m_textboxMessage.HasSelection)
			{
				result = 1;
			}

			return result;
		}

		/// <summary>
		/// For a combined message, joins the selected text of each part with new lines, optionally
		/// formatted with the part's own time and the shared author. A single message returns an
		/// empty string when nothing is selected, whatever the flag.
		/// </summary>
		internal string CopySelectedMessageTextToString(bool includeTimeStampAndAuthor)
		{
			if(m_isCombinedMessage)
			{
				string result = String.Empty;
				foreach(CombinedMessagePart m in m_combinedMessages)
				{
					if(m.TextBoxMessage != null && m.TextBoxMessage.HasSelection)
					{
						if(!string.IsNullOrEmpty(result))
						{
							result += Environment.NewLine;
						}

						if(includeTimeStampAndAuthor)
						{
							result += CopyMessagePartToString(m.Timestamp, m_author, m.TextBoxMessage.SelectedText);
						}
						else
						{
							result += m.TextBoxMessage.SelectedText;
						}
					}
				}
				return result;
			}

			string chatMessage = string.Empty;

			if (m_textboxMessage != null && m_textboxMessage.HasSelection)
			{
				chatMessage = m_textboxMessage.SelectedText;
			}
			if (string.IsNullOrEmpty(chatMessage))
			{
				return chatMessage;
			}

			if (!includeTimeStampAndAuthor)
			{
				return chatMessage;
			}

			return CopyMessagePartToString(m_timestamp, m_author, chatMessage);
		}

		/// <summary>
		/// Full text for copy-all: one formatted line per part with that part's time, or one line
		/// for a single message; a placeholder yields an empty string.
		/// </summary>
		internal string CopyFullMessageToString()
		{
			if (m_isComposingDummyMessage)
			{
				return string.Empty;
			}

			if(!m_isCombinedMessage)
			{
				return CopyMessagePartToString(m_timestamp, m_author, m_chatMessage);
			}

			string result = String.Empty;

			foreach(var m in m_combinedMessages)
			{
				if(!string.IsNullOrEmpty(result))
				{
					result += Environment.NewLine;
				}

				result += CopyMessagePartToString(m.Timestamp, m_author, m.ChatMessage);
			}

			return result;
		}

		/// <summary>
		/// Time 14:05, author A and text hi give "[14:05] &lt;A&gt; hi"; the time uses the current
		/// culture's short format.
		/// </summary>
		string CopyMessagePartToString(DateTime timestamp, string author, string text)
		{
			string shortTime = timestamp.ToShortTimeString();
			
			return string.Format("[{0}] <{1}> {2}", shortTime, author, text);
		}
		#region Layout methods

		/// <summary>
		/// Fits the text controls to the current text-area width and sets the text height from
		/// them, using the big box, the restacked combined parts, or the single label. The area
		/// then extends to at least the busy lamp field's bottom, and Height becomes title plus
		/// text plus footer plus top padding.
		/// </summary>
		public void AdjustHeight()
		{
			try
			{
				if (IsBigMessage && m_textBoxBigMessage != null)
				{
					m_textBoxBigMessage.Width = m_rectMessages.Width - UccSkinManager.UpScale(5) - m_pictBoxCornersWidth;
					AdjustTextBoxHeight(m_textBoxBigMessage);
					m_rectMessages.Height = m_textBoxBigMessage.Height + UccSkinManager.UpScale(1);
				}
				else if (m_combinedMessages != null)
				{
					int heightAll = 0;
					foreach(CombinedMessagePart m in m_combinedMessages)
					{
						int py = m_rectMessages.Y + heightAll + UccSkinManager.UpScale(1);
						if(m.TextBoxMessage != null)
						{
							m.TextBoxMessage.Width = m_rectMessages.Width -
							                         UccSkinManager.UpScale(5) -
							                         m_pictBoxCornersWidth -
							                         m_combinedMessageTimestampOffsetRight -
							                         UccSkinManager.UpScale(20);
							m.TextBoxMessage.Location = new Point(m_rectMessages.X + m_pictBoxCornersWidth, py);

							heightAll += m.TextBoxMessage.Height + UccSkinManager.UpScale(2);
						}
					}

					// heightAll stays 0 when no part has a label yet, and then the height computed
					// earlier is kept.
					if (heightAll != 0)
					{
						m_rectMessages.Height = heightAll;
					}
				}
				else if (m_textboxMessage != null)
				{
					m_textboxMessage.Width = m_rectMessages.Width - UccSkinManager.UpScale(5) - m_pictBoxCornersWidth;
					m_rectMessages.Height = m_textboxMessage.Height + UccSkinManager.UpScale(1);
				}

				// If the text area ends at 40 and m_rectBlf ends at 41, the text area grows by 1.
				if (m_rectMessages.Bottom < m_rectBlf.Bottom)
				{
					m_rectMessages.Height += (m_rectBlf.Bottom - m_rectMessages.Bottom);
				}

				// Setting a new Height raises SizeChanged, which reruns CalculateLayout; that pass
				// computes the same height, so the chain stops there.
				Height = m_titleHeight + m_rectMessages.Height + m_footerHeight + WidgetChatSession.TopPadding;
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}
		#endregion

		#region Windows Form Designer generated code

		void InitializeComponent()
		{
			SuspendLayout();
			//
			// VisualChatMessage
			//
			Name = "VisualChatMessage";
			ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// After default processing, a WM_COPY message copies the current selection through the
		/// parent panel.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			base.WndProc(ref m);

			const int WM_COPY = 769;

			if (m.Msg != WM_COPY)
			{
				return;
			}

			CopySelectedTextToClipboard();
		}

		/// <summary>
		/// A drag may start only from an inbound message's busy lamp field area, and only when a
		/// widget is set.
		/// </summary>
		protected override bool CanStartDragDropHere(Point pt)
		{
			if(m_outbound)
			{
				return false;
			}

			if (m_blf == null)
			{
				return false;
			}
			if (!m_rectBlf.Contains(pt))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The drag data describes the widget's function key; when its name is a known roster group
		/// name, the data is also marked as a group drag with that name.
		/// </summary>
		protected override void OnInitDragDropData(out UccDragDropData uccDragDropData)
		{
			uccDragDropData = null;
			if (m_blf != null)
			{
				uccDragDropData = new UccDragDropData(UccDragDropSource.DragDropSourceBusyLampField, this)
				{
					PhoneNumber = m_blf.FunctionKey.InternalPhone,
					FunctionKeyId = m_blf.FunctionKey.Id,
					JabberId = m_blf.FunctionKey.JabberId,
					IsSelfBlf = m_blf.IsSelfBlf
				};

				if (!m_serverConnection.ChatClient.RosterManager.IsKnownRosterGroupName(m_blf.FunctionKey.Name))
				{
					return;
				}
				uccDragDropData.IsGroupBlf = true;
				uccDragDropData.GroupName = m_blf.FunctionKey.Name;
			}
		}

		/// <summary>
		/// Accepts only a call drag that has a call id, onto a widget that is not the user's own,
		/// with a softphone license. A consultation call becomes a consultation drop, a paused or
		/// connected call a transfer, and any other state is refused.
		/// </summary>
		protected override bool CanDropHere(UccDragDropData uccDragDropData, Point mousePosClientCoordinates, ref UccDragDropEffect uccDragDropEffect)
		{
			if (m_blf == null)
			{
				return false;
			}
			// only accept internal calls
			if (uccDragDropData.DragDropSource != UccDragDropSource.DragDropSourceCall)
			{
				return false;
			}
			if (m_blf.IsSelfBlf)
			{
				// no transfer or consultation to a self BLF
				return false;
			}
			if (string.IsNullOrEmpty(uccDragDropData.UciCallId))
			{
				return false;
			}
			if (!m_serverConnection.IsSoftPhoneLicensed)
			{
				// no transfer or consultation without softphone license
				return false;
			}

			switch (uccDragDropData.CallStateSource)
			{
				case UccCallState.Consultation:
					uccDragDropEffect = UccDragDropEffect.DragDropConsultation;
					return true;

				case UccCallState.Paused:
				case UccCallState.Connected:
					uccDragDropEffect = UccDragDropEffect.DragDropTransfer;
					return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only when the call state and chosen effect still match what CanDropHere set: a
		/// consultation places a consultation call to the widget's internal number, and a paused or
		/// connected call is forwarded there.
		/// </summary>
		protected override void DropHere(UccDragDropData dragDropData, Point mousePosClientCoordinates, UccDragDropEffect uccDragDropEffect)
		{
			if (m_blf == null)
			{
				return;
			}

			string blfPhoneNumber = m_blf.FunctionKey.InternalPhone;

			switch (dragDropData.CallStateSource)
			{
				case UccCallState.Consultation:
					if (uccDragDropEffect != UccDragDropEffect.DragDropConsultation)
					{
						return;
					}
					m_serverConnection.PlaceConsultationCallEx(blfPhoneNumber, dragDropData.UciCallId, UccPhoneNumberSource.DragDrop);
					break;

				case UccCallState.Paused:
				case UccCallState.Connected:

					if (uccDragDropEffect != UccDragDropEffect.DragDropTransfer)
					{
						return;
					}
					m_serverConnection.ForwardEx(dragDropData.UciCallId, blfPhoneNumber, UccPhoneNumberSource.DragDrop);
					break;
			}
		}
	}
}
