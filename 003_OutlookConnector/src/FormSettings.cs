/*
 * Builds in code a fixed-size dialog that edits four user settings and shows how many contacts the
 * phone number cache holds. The controls start from the current values. Clicking OK writes them
 * back into the same Settings instance it was given and stores that instance through
 * SettingsStore; Cancel changes nothing. Because the instance itself is changed, other code
 * holding the same object sees the new values at once.
 */
using System;
using System.Windows.Forms;

namespace OutlookConnector
{
    /// <summary>
    /// The user's settings: incoming-call popups, group calls and length of the call history. OK
    /// takes them into the settings and stores them.
    /// </summary>
    public class FormSettings : Form
    {
        private readonly Settings m_settings;
        private readonly CheckBox m_popupInternal;
        private readonly CheckBox m_popupExternal;
        private readonly CheckBox m_showGroupCalls;
        private readonly NumericUpDown m_maxCallLogEntries;

        public FormSettings(Settings settings, PhoneNumberCache phoneNumberCache)
        {
            m_settings = settings;
            Text = OutlookConnectorStrings.SettingsTitle;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;

            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(10), AutoSize = true };
            m_popupInternal = new CheckBox { Text = OutlookConnectorStrings.SettingsPopupInternal, Checked = settings.IsCallPopupEnabledForInternalIncomingCalls, AutoSize = true };
            m_popupExternal = new CheckBox { Text = OutlookConnectorStrings.SettingsPopupExternal, Checked = settings.IsCallPopupEnabledForExternalIncomingCalls, AutoSize = true };
            m_showGroupCalls = new CheckBox { Text = OutlookConnectorStrings.SettingsShowGroupCalls, Checked = settings.ShowGroupCallsInProtocol, AutoSize = true };
            // Minimum and Maximum are assigned before Value in the initializer, and the stored
            // number is clamped to that range, because NumericUpDown rejects a Value outside it. A
            // stored 0 shows as 1, and 900 shows as 500.
            m_maxCallLogEntries = new NumericUpDown { Minimum = 1, Maximum = 500, Value = Math.Max(1, Math.Min(500, settings.MaxCallLogEntries)) };
            var ok = new Button { Text = OutlookConnectorStrings.ButtonOk, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = OutlookConnectorStrings.ButtonCancel, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Apply();

            panel.Controls.Add(m_popupInternal);
            panel.Controls.Add(m_popupExternal);
            panel.Controls.Add(m_showGroupCalls);
            panel.Controls.Add(new Label { Text = OutlookConnectorStrings.SettingsMaxCallLogEntries, AutoSize = true });
            panel.Controls.Add(m_maxCallLogEntries);
            // The count is read once, when the dialog is built, so the label does not follow later
            // changes to the cache.
            panel.Controls.Add(new Label { Text = string.Format(OutlookConnectorStrings.SettingsContacts, phoneNumberCache.ContactCount), AutoSize = true });
            panel.Controls.Add(ok);
            panel.Controls.Add(cancel);
            Controls.Add(panel);
            AcceptButton = ok;
            CancelButton = cancel;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        private void Apply()
        {
            m_settings.IsCallPopupEnabledForInternalIncomingCalls = m_popupInternal.Checked;
            m_settings.IsCallPopupEnabledForExternalIncomingCalls = m_popupExternal.Checked;
            m_settings.ShowGroupCallsInProtocol = m_showGroupCalls.Checked;
            // Value is a decimal held between 1 and 500, so the cast gives an int in that range.
            m_settings.MaxCallLogEntries = (int)m_maxCallLogEntries.Value;
            // SettingsStore logs write errors instead of throwing them. The dialog therefore
            // closes normally even when the file cannot be written, and the in-memory settings
            // keep the new values.
            new SettingsStore().Store(m_settings);
        }
    }
}
