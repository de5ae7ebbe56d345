/*
 * Paints a borderless button whose icon and caption are centred together in CaptionRect, or in the
 * whole control when CaptionRect is empty. The enabled flag controls the cursor, the hover fill
 * and grey rendering. It does not block mouse events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace UcClient
{
	/// <summary>
	/// A flat button of the contact card's button bar: an icon and a caption, centred in
	/// CaptionRect. A disabled button (ButtonEnabled) is drawn grey; the owner acts on MouseUp.
	/// </summary>
	public class VisualCallButton : Control
	{
		Image m_overlayBitmap;
		string m_caption = string.Empty;
		bool m_buttonEnabled = true;
		Rectangle m_captionRect;
		bool m_isMouseOver;

		public VisualCallButton()
		{
			// With a transparent back colour and double buffering, the parent's background shows
			// through and hover repaints do not flicker.
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			ForeColor = Color.White;
		}

		public Image OverlayBitmap
		{
			get => m_overlayBitmap;
			set { m_overlayBitmap = value; Invalidate(); }
		}

		public string Caption
		{
			get => m_caption;
			set { m_caption = value ?? string.Empty; Invalidate(); }
		}

		public bool ButtonEnabled
		{
			get => m_buttonEnabled;
			set
			{
				m_buttonEnabled = value;
				// Only an enabled button shows the hand cursor.
				Cursor = value ? Cursors.Hand : Cursors.Default;
				Invalidate();
			}
		}

		/// <summary>The area icon and caption are centred in.</summary>
		public Rectangle CaptionRect
		{
			get => m_captionRect;
			set { m_captionRect = value; Invalidate(); }
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_isMouseOver = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_isMouseOver = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The hover fill is a lighter shade of the parent's colour, because this control's own
			// BackColor is transparent. It needs a parent and an enabled button.
			if (m_isMouseOver && m_buttonEnabled && Parent != null)
			{
				using (SolidBrush brush = new SolidBrush(ControlPaint.Light(Parent.BackColor)))
				{
					e.Graphics.FillRectangle(brush, ClientRectangle);
				}
			}

			Rectangle area = m_captionRect.IsEmpty ? ClientRectangle : m_captionRect;
			Size textSize = TextRenderer.MeasureText(e.Graphics, m_caption, Font);
			// The 4 extra pixels are the gap between the icon and the caption.
			int iconWidth = m_overlayBitmap == null ? 0 : m_overlayBitmap.Width + 4;
			// Icon and text are centred as one block. Example: an area 100 px wide with a 16 px
			// icon (20 with the gap) and 50 px of text gives x = Left + 15. Math.Max keeps
			// oversized content left-aligned, and EndEllipsis then trims the text.
			int x = area.Left + Math.Max(0, (area.Width - iconWidth - textSize.Width) / 2);
			Color color = m_buttonEnabled ? ForeColor : SystemColors.GrayText;

			if (m_overlayBitmap != null)
			{
				Point iconLocation = new Point(x, area.Top + (area.Height - m_overlayBitmap.Height) / 2);
				if (m_buttonEnabled)
				{
					e.Graphics.DrawImage(m_overlayBitmap, new Rectangle(iconLocation, m_overlayBitmap.Size));
				}
				else
				{
					// A disabled button draws its icon greyed, matching the grey caption.
					ControlPaint.DrawImageDisabled(e.Graphics, m_overlayBitmap, iconLocation.X, iconLocation.Y, Color.Transparent);
				}
			}
			// The text box starts right after the icon and runs to the area's right edge.
			TextRenderer.DrawText(e.Graphics, m_caption, Font, new Rectangle(x + iconWidth, area.Top, area.Right - x - iconWidth, area.Height), color,
				TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}
	}
}
