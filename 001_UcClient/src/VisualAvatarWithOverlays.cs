/*
 * Draws a contact's picture with its state overlays as one self-painting control. The setters
 * store a state and invalidate, and OnPaint hands all stored values to the static PaintAvatar. The
 * picture is fetched by hash through the server connection, and the control owns that image. It
 * disposes the image when the hash changes or when the control is disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using DevExpress.XtraBars;
using UccAPI;

namespace UcClient
{
	/// <summary>
	/// A contact's picture with its states laid over it: a frame in the colour of the telephony
	/// state, a dot in the colour of the chat presence, a red bar for do-not-disturb and an arrow
	/// for a redirection of all calls. Without a picture the area stays grey.
	/// </summary>
	public class VisualAvatarWithOverlays : Control
	{
		readonly UccServerConnection m_serverConnection;

		string m_avatarHash = string.Empty;
		Image m_avatar;
		UccTelephonyUserState m_ownTelephonyState;
		UccXmppPresenceState m_ownPresenceState;
		bool m_doNotDisturb;
		bool m_redirectAlways;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		public VisualAvatarWithOverlays(UccServerConnection serverConnection, BarManager barManager)
		{
			m_serverConnection = serverConnection;
			// Double buffering and a transparent back colour let the square frame and the marks
			// draw over the parent without flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			Size = UccSkinManager.UpScaleSize(48, 48);
			// The fetched image belongs to this control, so it is released here along with the
			// control.
			Disposed += (sender, e) => m_avatar?.Dispose();
		}

		public FormMain MainForm { get; set; }

		/// <summary>Hash of the picture; the picture is fetched from the server by it.</summary>
		public string AvatarHash
		{
			get => m_avatarHash;
			set
			{
				value = value ?? string.Empty;
				// Returns early when the hash is unchanged and either a picture is loaded or the
				// hash is empty. If the same non-empty hash is set again after a fetch that
				// produced no image, the fetch is retried.
				if (value == m_avatarHash && (m_avatar != null || value.Length == 0))
				{
					return;
				}
				m_avatarHash = value;
				// The old image is disposed before the lookup, so a failed or empty lookup leaves
				// no stale picture.
				m_avatar?.Dispose();
				m_avatar = null;
				try
				{
					if (value.Length > 0)
					{
						// With no connection or phone client, the result is null and the area is
						// painted grey.
						m_avatar = m_serverConnection?.PhoneClient?.GetImageOfHash(value);
					}
				}
				catch (Exception ex)
				{
					// A failed fetch is only logged; the picture stays null and the control still
					// repaints.
					m_logger.ErrorException("", ex);
				}
				Invalidate();
			}
		}

		public UccTelephonyUserState OwnTelephonyState
		{
			get => m_ownTelephonyState;
			set { m_ownTelephonyState = value; Invalidate(); }
		}

		public UccXmppPresenceState OwnPresenceState
		{
			get => m_ownPresenceState;
			set { m_ownPresenceState = value; Invalidate(); }
		}

		public bool DoNotDisturb
		{
			get => m_doNotDisturb;
			set { m_doNotDisturb = value; Invalidate(); }
		}

		public bool RedirectAlways
		{
			get => m_redirectAlways;
			set { m_redirectAlways = value; Invalidate(); }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The false argument means the control itself never draws the lighter highlighted
			// frame.
			PaintAvatar(e.Graphics, ClientRectangle, m_avatar, m_ownTelephonyState, m_ownPresenceState, m_doNotDisturb, m_redirectAlways, false);
		}

		internal static Color GetTelephonyStateColor(UccTelephonyUserState state)
		{
			switch (state)
			{
				case UccTelephonyUserState.Available:
					return Color.FromArgb(76, 175, 80);
				case UccTelephonyUserState.Ringing:
					return Color.FromArgb(255, 152, 0);
				case UccTelephonyUserState.Active:
				case UccTelephonyUserState.OffHook:
					return Color.FromArgb(229, 57, 53);
				case UccTelephonyUserState.QueuePause:
					return Color.FromArgb(255, 193, 7);
				default:
					// States not listed here get the same fallback colour.
					return Color.FromArgb(158, 158, 158);
			}
		}

		internal static Color GetPresenceColor(UccXmppPresenceState state)
		{
			switch (state)
			{
				case UccXmppPresenceState.Available:
					return Color.FromArgb(76, 175, 80);
				case UccXmppPresenceState.DoNotDisturb:
					return Color.FromArgb(229, 57, 53);
				case UccXmppPresenceState.ucXmppPresenceStateDefault:
					// Color.Empty signals to PaintAvatar that no presence dot is drawn at all.
					return Color.Empty;
				default:
					return Color.FromArgb(158, 158, 158);
			}
		}

		/// <summary>
		/// Draws the picture and the state overlays into the bounds;
		/// highlighted draws a lighter frame, as under the mouse.
		/// </summary>
		internal static void PaintAvatar(Graphics g, Rectangle bounds, Image avatar, UccTelephonyUserState telephonyState,
			UccXmppPresenceState presenceState, bool doNotDisturb, bool redirectAlways, bool highlighted)
		{
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// The frame is a sixteenth of the height, but at least 2 px; at 48 px high it is 3 px,
			// so the picture is inset 3 px on each side.
			int frame = Math.Max(2, bounds.Height / 16);
			Rectangle picture = Rectangle.Inflate(bounds, -frame, -frame);

			Color frameColor = GetTelephonyStateColor(telephonyState);
			if (highlighted)
			{
				frameColor = ControlPaint.Light(frameColor);
			}
			using (SolidBrush frameBrush = new SolidBrush(frameColor))
			{
				// The whole bounds are filled with the state colour, and the picture drawn over
				// the inset rectangle leaves only the ring visible as the frame.
				g.FillRectangle(frameBrush, bounds);
			}

			if (avatar != null)
			{
				g.DrawImage(avatar, picture);
			}
			else
			{
				g.FillRectangle(Brushes.Gainsboro, picture);
			}

			// Every corner mark is a quarter of the height, but at least 6 px; at 48 px that is 12
			// px.
			int mark = Math.Max(6, bounds.Height / 4);
			Color presenceColor = GetPresenceColor(presenceState);
			if (!presenceColor.IsEmpty)
			{
				// The dot sits in the bottom-right corner and is one pixel smaller than the mark
				// (11 px at 48), so its white outline stays inside the bounds.
				Rectangle dot = new Rectangle(bounds.Right - mark, bounds.Bottom - mark, mark - 1, mark - 1);
				using (SolidBrush dotBrush = new SolidBrush(presenceColor))
				{
					g.FillEllipse(dotBrush, dot);
				}
				g.DrawEllipse(Pens.White, dot);
			}

			if (doNotDisturb)
			{
				Rectangle dnd = new Rectangle(bounds.Right - mark, bounds.Top, mark - 1, mark - 1);
				using (SolidBrush dndBrush = new SolidBrush(Color.FromArgb(229, 57, 53)))
				{
					g.FillEllipse(dndBrush, dnd);
				}
				// The bar thickness is a fifth of the mark, but at least 1. With mark 12, bar is
				// 2, so the white bar is 7 px wide, starts 2 px in, and is centred vertically in
				// the top-right dot.
				int bar = Math.Max(1, mark / 5);
				g.FillRectangle(Brushes.White, dnd.Left + bar, dnd.Top + dnd.Height / 2 - bar / 2, dnd.Width - 2 * bar, Math.Max(1, bar));
			}

			if (redirectAlways)
			{
				// The redirection mark is a white square in the top-left corner with an arrow
				// glyph sized by the mark in pixels.
				Rectangle arrow = new Rectangle(bounds.Left, bounds.Top, mark, mark);
				using (Font font = new Font(FontFamily.GenericSansSerif, mark, GraphicsUnit.Pixel))
				{
					g.FillRectangle(Brushes.White, arrow);
					g.DrawString("\u2192", font, Brushes.Black, arrow.Location);
				}
			}
		}
	}
}
