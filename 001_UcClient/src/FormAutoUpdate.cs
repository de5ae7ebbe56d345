/*
 * Shows an update offer as a dialog. The caller sets InstalledVersion, UpdateVersion and
 * ReleaseNotesUrl before showing it, because OnLoad reads them to fill the version label and
 * decide whether the release-notes link appears. Install closes with OK and the other button with
 * Cancel. The caller reads IgnoreThisUpdate after the dialog closes.
 */
using System.Diagnostics;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// Offers an update: the installed and the new version, the release notes, install or not,
    /// and whether to ignore this version.
    /// </summary>
    public class FormAutoUpdate : XtraForm
    {
        private readonly Label m_labelVersions = new Label { AutoSize = true };
        private readonly LinkLabel m_linkLabelReleaseNotes = new LinkLabel { AutoSize = true };
        private readonly CheckBox m_checkBoxIgnore = new CheckBox { AutoSize = true };

        public FormAutoUpdate()
        {
            Text = UccUtils.GetString("ApplicationName");
            m_checkBoxIgnore.Text = UccUtils.GetString("AutoUpdateIgnoreThisUpdate");
            m_linkLabelReleaseNotes.Text = UccUtils.GetString("AutoUpdateReleaseNotes");
            // The link stays hidden until OnLoad finds a non-empty URL.
            m_linkLabelReleaseNotes.Visible = false;
            // ReleaseNotesUrl is read when the link is clicked, not when the handler is attached.
            m_linkLabelReleaseNotes.LinkClicked += (sender, e) => Process.Start(ReleaseNotesUrl);
            Button buttonInstall = new Button { Text = UccUtils.GetString("AutoUpdateInstall"), DialogResult = DialogResult.OK, AutoSize = true };
            Button buttonLater = new Button { Text = UccUtils.GetString("ButtonCancel"), DialogResult = DialogResult.Cancel, AutoSize = true };
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { m_labelVersions, m_linkLabelReleaseNotes, m_checkBoxIgnore, buttonInstall, buttonLater });
            Controls.Add(panel);
            // Enter triggers install (OK) and Esc triggers cancel, through the buttons'
            // DialogResult values.
            AcceptButton = buttonInstall;
            CancelButton = buttonLater;
            // With GrowAndShrink the form fits the auto-sized panel and its translated texts.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            FormBorderStyle = FormBorderStyle.FixedDialog;
        }

        public string InstalledVersion { get; set; }

        public string UpdateVersion { get; set; }

        public string ReleaseNotesUrl { get; set; }

        public bool IgnoreThisUpdate => m_checkBoxIgnore.Checked;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // The installed and new versions are passed as the first and second format arguments
            // of the resource string.
            m_labelVersions.Text = string.Format(UccUtils.GetString("AutoUpdateVersions"), InstalledVersion, UpdateVersion);
            m_linkLabelReleaseNotes.Visible = !string.IsNullOrEmpty(ReleaseNotesUrl);
        }
    }
}
