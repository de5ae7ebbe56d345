using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;
using Attribute = IO.Swagger.Model.Attribute;

namespace UcClient
{
	/// <summary>
	/// One attribute row of the contact card: its name, and its value from ValueOffset on,
	/// read-only or (in edit mode) editable. ValidateAndGetValue checks the typed value (phone
	/// numbers, e-mail addresses) and writes it into the attribute.
	/// </summary>
	public class VisualAddressBookEntryAttribute : XtraUserControl
	{
		static readonly Attribute.DisplayKeyEnum[] m_phoneNumberKeys =
		{
			Attribute.DisplayKeyEnum.PHONENUMBER, Attribute.DisplayKeyEnum.OFFICEPHONENUMBER, Attribute.DisplayKeyEnum.MOBILEPHONENUMBER,
			Attribute.DisplayKeyEnum.PRIVATEPHONENUMBER, Attribute.DisplayKeyEnum.BUSINESSNUMBER, Attribute.DisplayKeyEnum.HOMENUMBER,
			Attribute.DisplayKeyEnum.MOBILE, Attribute.DisplayKeyEnum.BUSINESSFAX, Attribute.DisplayKeyEnum.PhoneNumber,
			Attribute.DisplayKeyEnum.HomeNumber, Attribute.DisplayKeyEnum.WorkNumber, Attribute.DisplayKeyEnum.MobileNumber
		};

		static readonly Attribute.DisplayKeyEnum[] m_emailKeys =
		{
			Attribute.DisplayKeyEnum.BUSINESSEMAIL, Attribute.DisplayKeyEnum.EmailAddress
		};

		readonly UccAddressbookAttribute m_attribute;
		readonly LabelControl m_label;
		readonly TextBox m_textBoxValue;
		readonly ErrorProvider m_errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
		int m_valueOffset = UccSkinManager.UpScale(100);

		public VisualAddressBookEntryAttribute(UccAddressbookAttribute attribute, bool editMode, UccServerConnection serverConnection)
		{
			m_attribute = attribute;

			m_label = new LabelControl
			{
				Text = string.IsNullOrEmpty(attribute.I18nDisplayName) ? attribute.Name : attribute.I18nDisplayName,
				Location = new System.Drawing.Point(0, UccSkinManager.UpScale(3))
			};
			m_textBoxValue = new TextBox
			{
				Text = attribute.Value,
				Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
			};
			Controls.Add(m_label);
			Controls.Add(m_textBoxValue);
			Height = m_textBoxValue.Height + UccSkinManager.UpScale(2);
			Margin = new Padding(0, 0, 0, UccSkinManager.UpScale(2));

			EditMode = editMode;
			LayoutValue();
			Disposed += (sender, e) => m_errorProvider.Dispose();
		}

		/// <summary>Width of the attribute's name.</summary>
		public int LabelWidth => m_label.PreferredSize.Width;

		/// <summary>Where the value starts.</summary>
		public int ValueOffset
		{
			get => m_valueOffset;
			set
			{
				m_valueOffset = value;
				LayoutValue();
			}
		}

		public bool EditMode
		{
			set
			{
				m_textBoxValue.ReadOnly = !value;
				m_textBoxValue.BorderStyle = value ? BorderStyle.Fixed3D : BorderStyle.None;
				m_textBoxValue.BackColor = value ? System.Drawing.SystemColors.Window : BackColor;
				if (!value)
				{
					m_errorProvider.SetError(m_textBoxValue, string.Empty);
				}
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			if (m_textBoxValue.ReadOnly)
			{
				m_textBoxValue.BackColor = BackColor;
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			LayoutValue();
		}

		void LayoutValue()
		{
			if (m_textBoxValue == null)
			{
				return;
			}
			m_textBoxValue.Location = new System.Drawing.Point(m_valueOffset, 0);
			m_textBoxValue.Width = Math.Max(UccSkinManager.UpScale(20), Width - m_valueOffset - UccSkinManager.UpScale(4));
		}

		/// <summary>The key presses of the value box go to the handler too, e.g. Escape to close the card.</summary>
		public void LinkKeyPressEvent(KeyPressEventHandler handler)
		{
			m_textBoxValue.KeyPress += handler;
		}

		/// <summary>
		/// Checks the typed value: a phone number holds digits, spaces and + - / ( ) . only, an
		/// e-mail address has text before and after an @. A valid value goes into the attribute;
		/// an invalid one is marked at the box.
		/// </summary>
		public bool ValidateAndGetValue()
		{
			string value = m_textBoxValue.Text.Trim();
			bool valid = true;
			if (value.Length > 0)
			{
				if (m_phoneNumberKeys.Contains(m_attribute.DisplayKey))
				{
					valid = value.All(c => char.IsDigit(c) || " +-/().".IndexOf(c) >= 0);
				}
				else if (m_emailKeys.Contains(m_attribute.DisplayKey))
				{
					int at = value.IndexOf('@');
					valid = at > 0 && at < value.Length - 1;
				}
			}

			m_errorProvider.SetError(m_textBoxValue, valid ? string.Empty : string.Format(UccUtils.GetString("AddressbookEntryInvalidValue"), m_label.Text));
			if (valid)
			{
				m_attribute.Value = value;
			}
			return valid;
		}
	}
}
