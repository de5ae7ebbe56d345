using System;
using System.Drawing;
using System.Windows.Forms;

namespace UcClient
{
	/// <summary>
	/// A picture that acts as a button: it shows RegularImage, MouseOverImage while the mouse is on
	/// it and DisabledImage while it is disabled (EnableButton), and raises PictBoxButtonClicked
	/// when clicked while enabled. The images lie over the background image.
	/// </summary>
	public class PictBoxButton : PictureBox
	{
		static readonly ToolTip m_toolTip = new ToolTip();

		Image m_regularImage;
		Image m_mouseOverImage;
		Image m_disabledImage;
		bool m_buttonEnabled = true;
		bool m_isMouseOver;

		public event EventHandler PictBoxButtonClicked;

		public PictBoxButton()
		{
			Cursor = Cursors.Hand;
		}

		public Image RegularImage
		{
			get => m_regularImage;
			set { m_regularImage = value; UpdateImage(); }
		}

		public Image MouseOverImage
		{
			get => m_mouseOverImage;
			set { m_mouseOverImage = value; UpdateImage(); }
		}

		public Image DisabledImage
		{
			get => m_disabledImage;
			set { m_disabledImage = value; UpdateImage(); }
		}

		public void EnableButton(bool enable)
		{
			m_buttonEnabled = enable;
			Cursor = enable ? Cursors.Hand : Cursors.Default;
			UpdateImage();
		}

		public void SetTooltipText(string text)
		{
			m_toolTip.SetToolTip(this, text);
		}

		void UpdateImage()
		{
			if (!m_buttonEnabled)
			{
				Image = m_disabledImage ?? m_regularImage;
			}
			else if (m_isMouseOver && m_mouseOverImage != null)
			{
				Image = m_mouseOverImage;
			}
			else
			{
				Image = m_regularImage;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			m_isMouseOver = true;
			UpdateImage();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			m_isMouseOver = false;
			UpdateImage();
			base.OnMouseLeave(e);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (m_buttonEnabled)
			{
				PictBoxButtonClicked?.Invoke(this, e);
			}
		}
	}
}
