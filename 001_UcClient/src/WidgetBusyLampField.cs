using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraBars;
using UccAPI;

namespace UcClient
{
	/// <summary>
	/// How a busy lamp field is drawn.
	/// </summary>
	public enum BlfVisualizationType
	{
		/// <summary>The small picture, as beside a chat bubble.</summary>
		BlfChatBubble
	}

	/// <summary>
	/// A busy lamp field: the picture of the user of a function key with the user's telephony and
	/// chat states. A double click calls the user, a right click opens the menu to call one of the
	/// numbers or to chat, resting the mouse on it shows the name, the presence message and the
	/// numbers. A control that draws the field itself passes its mouse events on and sets where
	/// the field is on the screen (SetOverrideControlPosition).
	/// </summary>
	public class WidgetBusyLampField : DevExpress.XtraEditors.XtraUserControl
	{
		static UccSkinFormat m_formatInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfInfoPopUp");
		static readonly ToolTip m_infoPopUp = new ToolTip { UseAnimation = false, UseFading = false };

		readonly UccServerConnection m_serverConnection;
		readonly FormMain m_mainForm;
		readonly BarManager m_barManager;
		UccFunctionKey m_functionKey;
		Image m_avatar;
		bool m_showOffline;

		Control m_popUpControl;
		Rectangle m_popUpScreenRect;
		bool m_isInfoPopUpShown;
		bool m_isMouseOver;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		public WidgetBusyLampField(UccFunctionKey functionKey, UccServerConnection serverConnection, FormMain mainForm, BarManager barManager, BlfVisualizationType visualizationType)
		{
			m_serverConnection = serverConnection;
			m_mainForm = mainForm;
			m_barManager = barManager;
			DoubleBuffered = true;
			Size = UccSkinManager.UpScaleSize(42, 36);
			SetFunctionKey(functionKey);

			MouseEnter += (sender, e) => { m_isMouseOver = true; Invalidate(); };
			MouseMove += OnMouseMove;
			MouseLeave += (sender, e) => { m_isMouseOver = false; HidePopUps(); Invalidate(); };
			MouseDoubleClick += WidgetBusyLampField_DoubleClick;
			MouseUp += WidgetBusyLampField_MouseUp;
			Disposed += (sender, e) => m_avatar?.Dispose();
		}

		internal static void ApplySkinStatic()
		{
			m_formatInfoPopUp = UccSkinManager.GetFormat("BusyLampFields", "BlfInfoPopUp");
			m_infoPopUp.BackColor = m_formatInfoPopUp.BackColor;
			m_infoPopUp.ForeColor = m_formatInfoPopUp.ForeColor;
		}

		public UccFunctionKey FunctionKey => m_functionKey;

		/// <summary>True when the function key is the user's own.</summary>
		public bool IsSelfBlf
		{
			get
			{
				string loginId = m_serverConnection?.LoginId;
				if (string.IsNullOrEmpty(loginId) || string.IsNullOrEmpty(m_functionKey?.JabberId))
				{
					return false;
				}
				return string.Equals(UccUtils.GetUserIdFromJabberId(m_functionKey.JabberId), loginId, StringComparison.OrdinalIgnoreCase);
			}
		}

		/// <summary>Shows the user as offline whatever the function key says, e.g. while disconnected.</summary>
		internal bool ShowOffline
		{
			get => m_showOffline;
			set
			{
				m_showOffline = value;
				Invalidate();
			}
		}

		/// <summary>Takes the new state (and picture) of the function key.</summary>
		internal void SetFunctionKey(UccFunctionKey functionKey)
		{
			string oldHash = m_functionKey?.ImageHash;
			m_functionKey = functionKey ?? new UccFunctionKey();
			m_showOffline = false;
			if (m_avatar == null || oldHash != m_functionKey.ImageHash)
			{
				m_avatar?.Dispose();
				m_avatar = null;
				try
				{
					if (!string.IsNullOrEmpty(m_functionKey.ImageHash))
					{
						m_avatar = m_serverConnection?.PhoneClient?.GetImageOfHash(m_functionKey.ImageHash);
					}
				}
				catch (Exception ex)
				{
					m_logger.ErrorException("", ex);
				}
			}
			Invalidate();
		}

		/// <summary>The field as a picture; highlighted as under the mouse.</summary>
		internal Bitmap RenderBitmap(bool highlighted)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				PaintField(g, new Rectangle(Point.Empty, bitmap.Size), highlighted);
			}
			return bitmap;
		}

		void PaintField(Graphics g, Rectangle bounds, bool highlighted)
		{
			UccFunctionKeyUserState state = m_functionKey.UserState ?? new UccFunctionKeyUserState();
			UccTelephonyUserState telephonyState = m_showOffline ? UccTelephonyUserState.Unknown : state.TelephonyState;
			UccXmppPresenceState presence = m_showOffline ? UccXmppPresenceState.Unavailable : state.ChatPresence;
			VisualAvatarWithOverlays.PaintAvatar(g, bounds, m_avatar, telephonyState, presence, !m_showOffline && state.DoNotDisturb,
				!m_showOffline && state.RedirectAlways, highlighted);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			PaintField(e.Graphics, ClientRectangle, m_isMouseOver);
		}

		/// <summary>
		/// The field is drawn by the given control at the given screen area; the info pop-up is
		/// shown there.
		/// </summary>
		internal void SetOverrideControlPosition(Control control, Rectangle screenRect)
		{
			m_popUpControl = control;
			m_popUpScreenRect = screenRect;
		}

		/// <summary>Shows the info pop-up below the field.</summary>
		internal void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (m_isInfoPopUpShown)
			{
				return;
			}

			Control control = m_popUpControl ?? this;
			Rectangle screenRect = m_popUpControl != null ? m_popUpScreenRect : RectangleToScreen(ClientRectangle);
			Point location = control.PointToClient(new Point(screenRect.Left, screenRect.Bottom));
			m_infoPopUp.Show(GetInfoText(), control, location);
			m_isInfoPopUpShown = true;
		}

		internal void HidePopUps()
		{
			if (!m_isInfoPopUpShown)
			{
				return;
			}
			m_infoPopUp.Hide(m_popUpControl ?? this);
			m_isInfoPopUpShown = false;
		}

		string GetInfoText()
		{
			List<string> lines = new List<string> { m_functionKey.Name };
			if (!string.IsNullOrEmpty(m_functionKey.UserState?.ChatPresenceMessage))
			{
				lines.Add(m_functionKey.UserState.ChatPresenceMessage);
			}
			foreach (string number in GetPhoneNumbers())
			{
				lines.Add(number);
			}
			return string.Join(Environment.NewLine, lines);
		}

		/// <summary>The numbers of the function key: internal, phone, phone 2, mobile, home.</summary>
		List<string> GetPhoneNumbers()
		{
			List<string> numbers = new List<string>();
			foreach (string number in new[] { m_functionKey.InternalPhone, m_functionKey.Phone, m_functionKey.Phone2, m_functionKey.MobilePhone, m_functionKey.HomePhone })
			{
				if (!string.IsNullOrEmpty(number) && !numbers.Contains(number))
				{
					numbers.Add(number);
				}
			}
			return numbers;
		}

		/// <summary>The number a double click calls: a personal key's id, otherwise its first number.</summary>
		string GetPrimaryPhoneNumber()
		{
			if (m_functionKey.KeyType == UccFunctionKeyType.UCCFunctionKeyPersonal)
			{
				return m_functionKey.Id;
			}
			List<string> numbers = GetPhoneNumbers();
			return numbers.Count > 0 ? numbers[0] : null;
		}

		internal void WidgetBusyLampField_DoubleClick(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Left || IsSelfBlf)
			{
				return;
			}

			string number = GetPrimaryPhoneNumber();
			if (string.IsNullOrEmpty(number))
			{
				return;
			}
			m_logger.Info("Place call to: {0}", number);
			m_serverConnection.PlaceCallEx(number, UccPhoneNumberSource.ContactListDirectory, true);
		}

		void WidgetBusyLampField_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button != MouseButtons.Right)
			{
				return;
			}
			HidePopUps();
			GetBlfPopUpMenu().ShowPopup(m_barManager, PointToScreen(e.Location));
		}

		/// <summary>The menu: call each phone number of the user, start a chat with the user, show the chat history with the user.</summary>
		internal PopupMenu GetBlfPopUpMenu()
		{
			PopUpMenuEx menu = new PopUpMenuEx(m_barManager, true);

			foreach (string number in GetPhoneNumbers())
			{
				BarButtonItem callItem = new BarButtonItem(m_barManager, string.Format(UccUtils.GetString("MenuEntryPlaceCallToNumber"), number));
				callItem.Tag = number;
				callItem.Enabled = !IsSelfBlf;
				callItem.ItemClick += PlaceCall_ItemClick;
				menu.AddItem(callItem);
			}

			if (!string.IsNullOrEmpty(m_functionKey.JabberId))
			{
				BarButtonItem chatItem = new BarButtonItem(m_barManager, UccUtils.GetString("AddressbookEntryPopUpButtonStartChat"));
				chatItem.Enabled = !IsSelfBlf && m_serverConnection.IsInstantMessagingAllowed;
				chatItem.ItemClick += StartChat_ItemClick;
				menu.AddItem(chatItem);

				BarButtonItem historyItem = new BarButtonItem(m_barManager, UccUtils.GetString("MenuEntryShowChatHistory"));
				historyItem.Enabled = m_mainForm.HasChatHistory(m_functionKey.JabberId);
				historyItem.ItemClick += (sender, e) => m_mainForm.ShowChatHistory(m_functionKey.JabberId);
				menu.AddItem(historyItem);
			}
			return menu;
		}

		void PlaceCall_ItemClick(object sender, ItemClickEventArgs e)
		{
			string number = e.Item.Tag as string;
			if (string.IsNullOrEmpty(number))
			{
				return;
			}
			m_serverConnection.PlaceCallEx(number, UccPhoneNumberSource.ContactListDirectory, true);
		}

		void StartChat_ItemClick(object sender, ItemClickEventArgs e)
		{
			m_serverConnection.CreateChatSession(m_functionKey.JabberId, true);
		}
	}
}
