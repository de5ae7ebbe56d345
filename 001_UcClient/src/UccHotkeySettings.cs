/*
 * Converts between the hotkey values stored as separate entries of Settings.Default and a list of
 * id/key/modifier records: FromSettings reads them into a fresh list, ToSettings writes the list
 * back, matched by HotkeyId. Callers can edit the list in between; the ids tie each record to its
 * setting pair.
 */
using System.Collections.Generic;
using UcClient.Properties;

namespace UcClient
{
    /// <summary>
    /// The user's global hotkeys, kept in the settings: dial the selected text and dial the
    /// clipboard.
    /// </summary>
    public class UccHotkeySettings
    {
        public List<UccHotkeySetting> ConfiguredHotkeys { get; } = new List<UccHotkeySetting>();

        /// <summary>
        /// Always yields exactly two records, dial-selected first and dial-clipboard second, each
        /// with the stored integer cast to a KeyboardHelper.Key.
        /// </summary>
        internal static UccHotkeySettings FromSettings()
        {
            UccHotkeySettings hotkeySettings = new UccHotkeySettings();
            hotkeySettings.ConfiguredHotkeys.Add(new UccHotkeySetting
            {
                HotkeyId = FormMain.HOTKEYID_DIAL_SELECTED_STRING,
                HotkeyChar = (KeyboardHelper.Key)Settings.Default.DialHokey,
                HotkeyModifier = Settings.Default.DialHotkeyModifiers
            });
            hotkeySettings.ConfiguredHotkeys.Add(new UccHotkeySetting
            {
                HotkeyId = FormMain.HOTKEYID_DIAL_CLIPBOARD_STRING,
                HotkeyChar = (KeyboardHelper.Key)Settings.Default.DialClipboardHotkey,
                HotkeyModifier = Settings.Default.DialClipboardModifieres
            });
            return hotkeySettings;
        }

        /// <summary>
        /// Only assigns Settings.Default values and does not persist them. A record whose id
        /// matches neither case is ignored, and if two records share an id the later one wins.
        /// </summary>
        internal void ToSettings()
        {
            foreach (UccHotkeySetting hotkeySetting in ConfiguredHotkeys)
            {
                switch (hotkeySetting.HotkeyId)
                {
                    case FormMain.HOTKEYID_DIAL_SELECTED_STRING:
                        Settings.Default.DialHokey = (int)hotkeySetting.HotkeyChar;
                        Settings.Default.DialHotkeyModifiers = hotkeySetting.HotkeyModifier;
                        break;
                    case FormMain.HOTKEYID_DIAL_CLIPBOARD_STRING:
                        Settings.Default.DialClipboardHotkey = (int)hotkeySetting.HotkeyChar;
                        Settings.Default.DialClipboardModifieres = hotkeySetting.HotkeyModifier;
                        break;
                }
            }
        }
    }
}
