using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;

namespace UcClient
{
	/// <summary>
	/// Word-wrapped text with hyperlinks that its owner control lays out and paints: the owner
	/// places it (Location, Width), calls OnPaint from its own paint and passes its mouse clicks
	/// on. The text is the chat markup of UccUtils.EncodeHyperLinksEmoticonsAndPhoneNumbersForDevExpress:
	/// &lt;href=target&gt;text&lt;/href&gt; links, &lt;size=n&gt; emoticons and the escapes &amp;amp;,
	/// &amp;lt;, &amp;gt;. Text can be selected glyph by glyph between two points, by word or as a whole.
	/// </summary>
	public class VisualHyperlinkLabelControl
	{
		readonly bool m_hasLinks;
		readonly Control m_owner;

		readonly List<string> m_glyphs = new List<string>();
		readonly List<string> m_links = new List<string>();
		readonly List<RectangleF> m_glyphRects = new List<RectangleF>();
		float m_lineHeight;

		string m_text = string.Empty;
		Font m_font;
		int m_width;
		Point m_location;

		int m_selectionStart;
		int m_selectionEnd;

		static readonly StringFormat m_format = CreateFormat();

		public event Action<HyperlinkClickEventArgs> HyperlinkClickEvent;

		/// <param name="hasLinks">Whether the text holds links, as the encoder reported.</param>
		/// <param name="ownerAppearance">Appearance of the owner; its font is the default font.</param>
		/// <param name="owner">The control that shows this text.</param>
		public VisualHyperlinkLabelControl(bool hasLinks, AppearanceObject ownerAppearance, Control owner)
		{
			m_hasLinks = hasLinks;
			m_owner = owner;
			Appearance = new AppearanceObject();
			m_font = ownerAppearance?.Font ?? owner.Font;
			ForeColor = owner.ForeColor;
			BackColor = owner.BackColor;
			LinkColor = Color.Blue;
		}

		static StringFormat CreateFormat()
		{
			StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
			return format;
		}

		public AppearanceObject Appearance { get; }

		public Color BackColor { get; set; }

		public Color ForeColor { get; set; }

		public Color LinkColor { get; set; }

		/// <summary>The text as it was before encoding.</summary>
		public string UnEncodedText { get; set; }

		public Font Font
		{
			get => m_font;
			set
			{
				m_font = value;
				Layout();
			}
		}

		/// <summary>The encoded text; setting it clears the selection.</summary>
		public string Text
		{
			get => m_text;
			set
			{
				m_text = value ?? string.Empty;
				Parse();
				Layout();
			}
		}

		public int Width
		{
			get => m_width;
			set
			{
				m_width = value;
				Layout();
			}
		}

		/// <summary>Height of the wrapped text, at least one line.</summary>
		public int Height { get; private set; }

		/// <summary>Top left corner in the owner's client coordinates.</summary>
		public Point Location
		{
			get => m_location;
			set => m_location = value;
		}

		/// <summary>The area of the text in the owner's client coordinates.</summary>
		public Rectangle ClientRectangle => new Rectangle(m_location, new Size(m_width, Height));

		public Point LowerRight => new Point(m_location.X + m_width, m_location.Y + Height);

		public bool HasSelection => m_selectionEnd > m_selectionStart;

		public string SelectedText
		{
			get
			{
				StringBuilder text = new StringBuilder();
				for (int i = m_selectionStart; i < m_selectionEnd; i++)
				{
					text.Append(m_glyphs[i]);
				}
				return text.ToString();
			}
		}

		void Parse()
		{
			m_glyphs.Clear();
			m_links.Clear();
			m_selectionStart = m_selectionEnd = 0;

			string link = null;
			int i = 0;
			while (i < m_text.Length)
			{
				char c = m_text[i];
				if (c == '<')
				{
					int end = m_text.IndexOf('>', i);
					if (end > i)
					{
						string tag = m_text.Substring(i + 1, end - i - 1);
						if (tag.StartsWith("href=", StringComparison.OrdinalIgnoreCase))
						{
							link = tag.Substring(5);
						}
						else if (tag.Equals("/href", StringComparison.OrdinalIgnoreCase))
						{
							link = null;
						}
						i = end + 1;
						continue;
					}
				}

				string glyph = c.ToString();
				int length = 1;
				if (c == '&')
				{
					foreach (string entity in new[] { "&amp;", "&lt;", "&gt;" })
					{
						if (string.CompareOrdinal(m_text, i, entity, 0, entity.Length) == 0)
						{
							glyph = entity == "&amp;" ? "&" : entity == "&lt;" ? "<" : ">";
							length = entity.Length;
							break;
						}
					}
				}
				else if (char.IsHighSurrogate(c) && i + 1 < m_text.Length)
				{
					glyph = m_text.Substring(i, 2);
					length = 2;
				}

				m_glyphs.Add(glyph);
				m_links.Add(link);
				i += length;
			}
		}

		/// <summary>
		/// Places every glyph: words move to the next line as a whole when they pass the width,
		/// a word wider than a line breaks where it passes it.
		/// </summary>
		void Layout()
		{
			m_glyphRects.Clear();
			if (m_font == null)
			{
				return;
			}

			Graphics g = DevExpress.Utils.Drawing.GraphicsInfo.Default.AddGraphics(null);
			try
			{
				m_lineHeight = (float)Math.Ceiling(m_font.GetHeight(g));
				bool wrap = Appearance.TextOptions.WordWrap == WordWrap.Wrap;
				float x = 0;
				float y = 0;
				int i = 0;
				while (i < m_glyphs.Count)
				{
					string glyph = m_glyphs[i];
					if (glyph == "\n")
					{
						m_glyphRects.Add(new RectangleF(x, y, 0, m_lineHeight));
						x = 0;
						y += m_lineHeight;
						i++;
						continue;
					}
					if (glyph == "\r" || char.IsWhiteSpace(glyph[0]))
					{
						float w = glyph == "\r" ? 0 : g.MeasureString(glyph, m_font, PointF.Empty, m_format).Width;
						m_glyphRects.Add(new RectangleF(x, y, w, m_lineHeight));
						x += w;
						i++;
						continue;
					}

					int wordEnd = i;
					float wordWidth = 0;
					List<float> widths = new List<float>();
					while (wordEnd < m_glyphs.Count && !char.IsWhiteSpace(m_glyphs[wordEnd][0]))
					{
						float w = g.MeasureString(m_glyphs[wordEnd], m_font, PointF.Empty, m_format).Width;
						widths.Add(w);
						wordWidth += w;
						wordEnd++;
					}

					if (wrap && x > 0 && x + wordWidth > m_width)
					{
						x = 0;
						y += m_lineHeight;
					}
					for (int k = 0; k < widths.Count; k++)
					{
						if (wrap && x > 0 && x + widths[k] > m_width)
						{
							x = 0;
							y += m_lineHeight;
						}
						m_glyphRects.Add(new RectangleF(x, y, widths[k], m_lineHeight));
						x += widths[k];
					}
					i = wordEnd;
				}
				Height = (int)Math.Ceiling(y + m_lineHeight);
			}
			finally
			{
				DevExpress.Utils.Drawing.GraphicsInfo.Default.ReleaseGraphics();
			}
		}

		/// <summary>The glyph under the point (owner coordinates), or -1.</summary>
		int GlyphAt(Point pt)
		{
			PointF local = new PointF(pt.X - m_location.X, pt.Y - m_location.Y);
			for (int i = 0; i < m_glyphRects.Count; i++)
			{
				if (m_glyphRects[i].Contains(local))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>The glyph boundary nearest to the point (owner coordinates).</summary>
		int BoundaryAt(Point pt)
		{
			float localX = pt.X - m_location.X;
			float localY = pt.Y - m_location.Y;
			if (localY < 0)
			{
				return 0;
			}
			if (localY >= Height)
			{
				return m_glyphRects.Count;
			}

			int result = -1;
			for (int i = 0; i < m_glyphRects.Count; i++)
			{
				RectangleF r = m_glyphRects[i];
				if (localY < r.Top || localY >= r.Bottom)
				{
					continue;
				}
				if (localX < r.Left + r.Width / 2)
				{
					return i;
				}
				result = i + 1;
			}
			return result < 0 ? m_glyphRects.Count : result;
		}

		public bool IsHyperlink(Point pt, out string link)
		{
			link = null;
			if (!m_hasLinks)
			{
				return false;
			}
			int index = GlyphAt(pt);
			if (index < 0)
			{
				return false;
			}
			link = m_links[index];
			return link != null;
		}

		/// <summary>A click on a link raises HyperlinkClickEvent; returns true then.</summary>
		public bool OnMouseClick(object sender, MouseEventArgs e)
		{
			if (!IsHyperlink(e.Location, out string link))
			{
				return false;
			}
			HyperlinkClickEvent?.Invoke(new HyperlinkClickEventArgs { Link = link, MouseArgs = e });
			return true;
		}

		/// <summary>Selects from one point to the other, both in owner coordinates.</summary>
		public void SelectText(Point startPoint, Point endPoint)
		{
			int start = BoundaryAt(startPoint);
			int end = BoundaryAt(endPoint);
			SetSelection(Math.Min(start, end), Math.Max(start, end));
		}

		/// <summary>Selects the word under the point.</summary>
		public void SelectByDoubleclick(Point pt)
		{
			int index = GlyphAt(pt);
			if (index < 0 || char.IsWhiteSpace(m_glyphs[index][0]))
			{
				return;
			}
			int start = index;
			while (start > 0 && !char.IsWhiteSpace(m_glyphs[start - 1][0]))
			{
				start--;
			}
			int end = index + 1;
			while (end < m_glyphs.Count && !char.IsWhiteSpace(m_glyphs[end][0]))
			{
				end++;
			}
			SetSelection(start, end);
		}

		public void SelectAllText()
		{
			SetSelection(0, m_glyphs.Count);
		}

		public void UnSelectText()
		{
			SetSelection(0, 0);
		}

		void SetSelection(int start, int end)
		{
			if (start == m_selectionStart && end == m_selectionEnd)
			{
				return;
			}
			m_selectionStart = start;
			m_selectionEnd = end;
			m_owner.Invalidate(ClientRectangle);
		}

		/// <summary>Paints the text onto the owner's graphics.</summary>
		public void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			using (SolidBrush back = new SolidBrush(BackColor))
			using (SolidBrush fore = new SolidBrush(ForeColor))
			using (SolidBrush linkBrush = new SolidBrush(LinkColor))
			using (Font linkFont = new Font(m_font, m_font.Style | FontStyle.Underline))
			{
				g.FillRectangle(back, ClientRectangle);
				for (int i = 0; i < m_glyphRects.Count; i++)
				{
					RectangleF r = m_glyphRects[i];
					r.Offset(m_location);
					bool selected = i >= m_selectionStart && i < m_selectionEnd;
					if (selected)
					{
						g.FillRectangle(SystemBrushes.Highlight, r);
					}
					if (char.IsWhiteSpace(m_glyphs[i][0]))
					{
						continue;
					}

					bool isLink = m_links[i] != null;
					Brush brush = selected ? SystemBrushes.HighlightText : isLink ? linkBrush : fore;
					g.DrawString(m_glyphs[i], isLink ? linkFont : m_font, brush, r.Location, m_format);
				}
			}
		}
	}
}
