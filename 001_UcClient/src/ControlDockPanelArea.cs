/*
 * Keeps at most one tab for each widget type, tracked in m_pages. Each tab page holds a DockPanel,
 * and the widget sits inside that panel's ControlContainer, so every lookup walks from the page
 * through Controls[0] to the container. Initialize and the BarManager property must be set before
 * AddWidget, because CreateWidget passes them into the widget constructors. SavePanelLayout writes
 * the widget types in tab order, and RestorePanelLayout replays them through AddWidget. Each
 * replayed AddWidget also selects its tab, so the last type in the file ends up selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using NLog;
using UccAPI;
using UccSettingsUtils;

namespace UcClient
{
    /// <summary>
    /// The main window's panel area: one tab a panel, each holding its widget in a dock panel.
    /// The open panels are saved on close and opened again at the next start.
    /// </summary>
    public class ControlDockPanelArea : XtraUserControl
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private const string PanelLayoutFileName = "PanelLayout.txt";

        private readonly XtraTabControl m_tabControl = new XtraTabControl { Dock = DockStyle.Fill };
        /// <summary>
        /// The keys are the widget types whose panels are open. AddWidget adds a page both here and
        /// to m_tabControl, and CloseWidget removes it from both, so the two always hold the same
        /// pages.
        /// </summary>
        private readonly Dictionary<WidgetTypes, XtraTabPage> m_pages = new Dictionary<WidgetTypes, XtraTabPage>();
        private UccServerConnection m_serverConnection;
        private FormMain m_mainForm;

        public ControlDockPanelArea()
        {
            Controls.Add(m_tabControl);
        }

        /// <summary>
        /// The value is handed to the chat, function key and redirection widgets when they are
        /// created. Setting it later does not reach widgets that already exist.
        /// </summary>
        public BarManager BarManager { get; set; }

        /// <summary>
        /// These properties return null while the matching panel is not open.
        /// </summary>
        public WidgetCallmanager CallManagerWidget => GetWidget<WidgetCallmanager>(WidgetTypes.WidgetCallManager);
        public WidgetAddressbook AddressbookWidget => GetWidget<WidgetAddressbook>(WidgetTypes.WidgetAddressbook);
        public WidgetChatManager ChatPanelWidget => GetWidget<WidgetChatManager>(WidgetTypes.WidgetChatManager);
        public WidgetChatHistory ChatHistoryWidget => GetWidget<WidgetChatHistory>(WidgetTypes.WidgetChatHistory);
        public WidgetFunctionKeys FunctionKeysWidget => GetWidget<WidgetFunctionKeys>(WidgetTypes.WidgetFunctionKeys);
        public WidgetRedirections RedirectionsWidget => GetWidget<WidgetRedirections>(WidgetTypes.WidgetRedirections);
        public WidgetFmcPhoneList FmcPhoneListWidget => GetWidget<WidgetFmcPhoneList>(WidgetTypes.WidgetIFmc);
        public WidgetConferences ConferencesWidget => GetWidget<WidgetConferences>(WidgetTypes.WidgetConferences);
        public WidgetCallList CallListWidget => GetWidget<WidgetCallList>(WidgetTypes.WidgetCallList);
        public WidgetVoicemailList VoicemailListWidget => GetWidget<WidgetVoicemailList>(WidgetTypes.WidgetVoicemailList);
        public WidgetFaxList FaxListWidget => GetWidget<WidgetFaxList>(WidgetTypes.WidgetFaxList);

        internal void Initialize(UccServerConnection serverConnection, FormMain mainForm)
        {
            m_serverConnection = serverConnection;
            m_mainForm = mainForm;
        }

        private T GetWidget<T>(WidgetTypes widgetType) where T : XtraUserControl
        {
            // The cast works because AddWidget makes the DockPanel the page's only control. OfType
            // yields null when the container holds no control of type T.
            return m_pages.TryGetValue(widgetType, out XtraTabPage page)
                ? ((DockPanel)page.Controls[0]).ControlContainer.Controls.OfType<T>().FirstOrDefault()
                : null;
        }

        private XtraUserControl CreateWidget(WidgetTypes widgetType)
        {
            // A widget type with no case here gets null, and AddWidget then adds no page for it.
            switch (widgetType)
            {
                case WidgetTypes.WidgetCallManager: return new WidgetCallmanager(m_serverConnection, m_mainForm);
                case WidgetTypes.WidgetAddressbook: return new WidgetAddressbook(m_serverConnection, m_mainForm);
                case WidgetTypes.WidgetChatManager: return new WidgetChatManager(m_serverConnection, BarManager, m_mainForm);
                case WidgetTypes.WidgetChatHistory: return new WidgetChatHistory(m_serverConnection);
                case WidgetTypes.WidgetFunctionKeys: return new WidgetFunctionKeys(m_serverConnection, m_mainForm, BarManager);
                case WidgetTypes.WidgetRedirections: return new WidgetRedirections(m_serverConnection, BarManager, m_mainForm);
                case WidgetTypes.WidgetIFmc: return new WidgetFmcPhoneList(m_serverConnection);
                case WidgetTypes.WidgetConferences: return new WidgetConferences(m_serverConnection);
                case WidgetTypes.WidgetCallList: return new WidgetCallList(m_serverConnection);
                case WidgetTypes.WidgetVoicemailList: return new WidgetVoicemailList(m_serverConnection);
                case WidgetTypes.WidgetFaxList: return new WidgetFaxList(m_serverConnection);
                default: return null;
            }
        }

        internal void AddWidget(WidgetTypes widgetType)
        {
            // Adding a type that is already open skips creation and only selects its existing tab.
            if (!m_pages.ContainsKey(widgetType))
            {
                XtraUserControl widget = CreateWidget(widgetType);
                if (widget == null)
                {
                    return;
                }
                widget.Dock = DockStyle.Fill;
                DockPanel dockPanel = new DockPanel { Dock = DockStyle.Fill };
                dockPanel.ControlContainer.Controls.Add(widget);
                // The tab text is the enum name without "Widget", for example WidgetCallList gives
                // "CallList" and WidgetIFmc gives "IFmc".
                XtraTabPage page = new XtraTabPage { Text = widgetType.ToString().Replace("Widget", string.Empty) };
                page.Controls.Add(dockPanel);
                m_pages[widgetType] = page;
                m_tabControl.TabPages.Add(page);
            }
            ShowWidget(widgetType, true);
        }

        internal void ShowWidget(WidgetTypes widgetType, bool activate)
        {
            // With activate false the call changes nothing.
            if (activate && m_pages.TryGetValue(widgetType, out XtraTabPage page))
            {
                m_tabControl.SelectedTabPage = page;
            }
        }

        internal void CloseWidget(WidgetTypes widgetType)
        {
            if (!m_pages.TryGetValue(widgetType, out XtraTabPage page))
            {
                return;
            }
            m_pages.Remove(widgetType);
            m_tabControl.TabPages.Remove(page);
            // Disposing the page also disposes its child controls, that is the dock panel and the
            // widget.
            page.Dispose();
        }

        public bool IsPanelWithWidgetVisible(XtraUserControl widget)
        {
            // A widget's Parent is the dock panel's container and its Parent.Parent is the
            // DockPanel, which is compared with the first control of every open page.
            return widget != null && m_pages.Values.Any(page => page.Controls[0] == widget.Parent?.Parent);
        }

        public bool IsWidgetOnFloatForm(XtraUserControl widget)
        {
            // The result is false for a null widget or one not inside a DockPanel, and true only
            // while that dock panel has a float form.
            return (widget?.Parent?.Parent as DockPanel)?.FloatForm != null;
        }

        public void ApplySkin()
        {
            ChatPanelWidget?.ApplySkin();
        }

        public void CalculateLayout()
        {
            ChatPanelWidget?.CalculateLayout();
        }

        private static string PanelLayoutPath => Path.Combine(UccSettingsLoader.GetSettingsDirectory("UccClient"), PanelLayoutFileName);

        /// <summary>Writes the open panels, in tab order, one widget type a line.</summary>
        public void SavePanelLayout()
        {
            // CreateDirectory does nothing when the settings directory already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(PanelLayoutPath));
            // The widget type of each tab is found by a reverse search of m_pages. For example,
            // tabs for CallManager and then ChatHistory give the lines "WidgetCallManager" and
            // "WidgetChatHistory".
            File.WriteAllLines(PanelLayoutPath, m_tabControl.TabPages.Cast<XtraTabPage>()
                .Select(page => m_pages.First(entry => entry.Value == page).Key.ToString()));
        }

        /// <summary>Opens the panels of the last run; a line naming no widget type means the file is corrupt.</summary>
        internal void RestorePanelLayout()
        {
            if (!File.Exists(PanelLayoutPath))
            {
                return;
            }
            // Empty lines are skipped. A type that appears twice only selects its tab again.
            foreach (string line in File.ReadAllLines(PanelLayoutPath).Where(line => line.Length != 0))
            {
                if (!Enum.TryParse(line, out WidgetTypes widgetType))
                {
                    m_logger.Error("Panel layout file {0} holds '{1}'", PanelLayoutPath, line);
                    // Panels opened for the lines before the bad one stay open when this throws.
                    throw new PanelLayoutCorruptException(PanelLayoutPath, null);
                }
                AddWidget(widgetType);
            }
        }
    }
}
