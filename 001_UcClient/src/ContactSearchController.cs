using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.DXErrorProvider;
using UccAPI;

namespace UcClient
{
	/// <summary>
	/// What a contact search in a text box is for.
	/// </summary>
	public enum ContactSearchUseCase
	{
		/// <summary>A picked number is put into the box.</summary>
		ContactSearchChoosePhoneNumber
	}

	/// <summary>
	/// Searches the chat contacts and the address book for what is typed into a text box (at
	/// least two characters, not only digits) and offers what it found in a menu below the box:
	/// the contacts' busy lamp fields first, then the numbers of the address book's contacts.
	/// A picked field is reported by FunctionKeyPressEventHandler with the field as sender, a
	/// picked number by MenuItemClickEventHandler with the ItemClickEventArgs of the item, whose
	/// Tag is the number.
	/// </summary>
	internal class ContactSearchController : IDisposable
	{
		const int MinimumSearchLength = 2;
		const int MaxResults = 20;

		readonly Control m_owner;
		readonly TextEdit m_textEdit;
		readonly UccServerConnection m_serverConnection;
		readonly BarManager m_barManager;
		readonly ContactSearchUseCase m_useCase;
		readonly Timer m_timer = new Timer { Interval = 400 };
		readonly FormMain m_mainForm;
		readonly List<WidgetBusyLampField> m_blfs = new List<WidgetBusyLampField>();
		string m_searchTerm = string.Empty;

		static NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

		public event EventHandler FunctionKeyPressEventHandler;
		public event EventHandler MenuItemClickEventHandler;

		internal ContactSearchController(Control owner, TextEdit textEdit, UccServerConnection serverConnection, FormMain mainForm, BarManager barManager,
			DXErrorProvider errorProvider, ContactSearchUseCase useCase)
		{
			m_owner = owner;
			m_textEdit = textEdit;
			m_serverConnection = serverConnection;
			m_mainForm = mainForm;
			m_barManager = barManager;
			m_useCase = useCase;

			m_timer.Tick += Timer_Tick;
			m_textEdit.TextChanged += TextEdit_TextChanged;
		}

		public void Dispose()
		{
			m_textEdit.TextChanged -= TextEdit_TextChanged;
			m_timer.Dispose();
			DisposeBlfs();
		}

		void DisposeBlfs()
		{
			foreach (WidgetBusyLampField blf in m_blfs)
			{
				blf.Dispose();
			}
			m_blfs.Clear();
		}

		void TextEdit_TextChanged(object sender, EventArgs e)
		{
			m_timer.Stop();
			if (m_textEdit.Focused)
			{
				m_timer.Start();
			}
		}

		void Timer_Tick(object sender, EventArgs e)
		{
			m_timer.Stop();
			string searchTerm = m_textEdit.Text.Trim();
			if (searchTerm.Length < MinimumSearchLength || searchTerm.All(c => char.IsDigit(c) || c == '+'))
			{
				return;
			}

			m_searchTerm = searchTerm;
			try
			{
				m_serverConnection.RestApiWrapper.GetSummaryTableAsync(string.Empty, searchTerm, 0, MaxResults, string.Empty, true, OnSummaryReceived);
			}
			catch (Exception ex)
			{
				m_logger.ErrorException("", ex);
			}
		}

		/// <summary>Comes on the REST thread; the menu is shown on the UI thread if the text is still the searched one.</summary>
		void OnSummaryReceived(string tagId, string searchTerm, List<UccAddressbookAttribute> summaryAttributes, List<UccAddressbookAttribute> phoneNumberAttributes,
			List<UccAddressbookEntrySummary> contactSummaries, Exception ex, int errorCode, string errorMessage)
		{
			if (m_owner.IsDisposed || !m_owner.IsHandleCreated)
			{
				return;
			}
			if (ex != null || contactSummaries == null)
			{
				contactSummaries = new List<UccAddressbookEntrySummary>();
			}
			m_owner.BeginInvoke(new MethodInvoker(() => ShowResults(searchTerm, contactSummaries)));
		}

		void ShowResults(string searchTerm, List<UccAddressbookEntrySummary> contactSummaries)
		{
			if (searchTerm != m_searchTerm || m_textEdit.Text.Trim() != searchTerm || !m_textEdit.Focused)
			{
				return;
			}

			DisposeBlfs();
			PopUpMenuEx menu = new PopUpMenuEx(m_barManager, true);
			foreach (UccFunctionKey functionKey in m_serverConnection.FindFunctionKeysByName(searchTerm).Take(MaxResults))
			{
				WidgetBusyLampField blf = new WidgetBusyLampField(functionKey, m_serverConnection, m_mainForm, m_barManager, BlfVisualizationType.BlfChatBubble);
				m_blfs.Add(blf);
				BarButtonItem item = new BarButtonItem(m_barManager, functionKey.Name);
				item.Glyph = blf.RenderBitmap(false);
				item.Tag = blf;
				item.ItemClick += BlfItem_ItemClick;
				menu.AddItem(item);
			}
			foreach (UccAddressbookEntrySummary contact in contactSummaries)
			{
				string name = string.Join(" ", contact.SummaryValues.Where(v => !string.IsNullOrEmpty(v)));
				foreach (string number in contact.PhoneNumbers.Where(n => !string.IsNullOrEmpty(n)))
				{
					BarButtonItem item = new BarButtonItem(m_barManager, string.Format("{0}: {1}", name, number));
					item.Tag = number;
					item.ItemClick += Item_ItemClick;
					menu.AddItem(item);
				}
			}
			if (menu.ItemLinks.Count == 0)
			{
				return;
			}
			menu.ShowPopup(m_barManager, m_textEdit.PointToScreen(new Point(0, m_textEdit.Height)));
		}

		void BlfItem_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (e.Item.Tag is WidgetBusyLampField blf)
			{
				FunctionKeyPressEventHandler?.Invoke(blf, EventArgs.Empty);
			}
		}

		void Item_ItemClick(object sender, ItemClickEventArgs e)
		{
			if (m_useCase == ContactSearchUseCase.ContactSearchChoosePhoneNumber)
			{
				MenuItemClickEventHandler?.Invoke(this, e);
			}
		}
	}
}
