using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace UcClient
{
    /// <summary>
    /// The user's hotkeys (registered by id for a window), fake key presses sent to the system and
    /// the clipboard text the dial hotkeys read.
    /// </summary>
    public static class KeyboardHelper
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keys a hotkey can use; the values are the Windows virtual key codes.
        /// </summary>
        public enum Key
        {
            None = 0,
            D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
            A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
            F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
        }

        private const byte VK_SHIFT = 0x10;
        private const byte VK_CONTROL = 0x11;
        private const byte VK_MENU = 0x12;
        private const byte VK_C = 0x43;
        private const uint KEYEVENTF_KEYUP = 0x2;

        /// <summary>
        /// Registered hotkey ids and the window each belongs to.
        /// </summary>
        private static readonly Dictionary<int, IntPtr> m_registeredHotkeys = new Dictionary<int, IntPtr>();

        [DllImport("user32.dll", EntryPoint = "keybd_event")]
        private static extern void NativeKeybdEvent(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);

        public static bool RegisterHotkey(Key key, int modifiers, IntPtr hWnd, int hotkeyId)
        {
            if (!GlobalHotkeys.RegisterHotKey(hWnd, hotkeyId, modifiers, (int)key))
            {
                m_logger.Warn("Could not register hotkey {0}, modifiers {1}, id {2}", key, modifiers, hotkeyId);
                return false;
            }

            m_registeredHotkeys[hotkeyId] = hWnd;
            return true;
        }

        public static void UnregisterHotkey(int hotkeyId)
        {
            IntPtr hWnd;
            if (!m_registeredHotkeys.TryGetValue(hotkeyId, out hWnd))
                return;

            GlobalHotkeys.UnregisterHotKey(hWnd, hotkeyId);
            m_registeredHotkeys.Remove(hotkeyId);
        }

        public static void UnregisterAllHotkeys()
        {
            foreach (KeyValuePair<int, IntPtr> hotkey in m_registeredHotkeys)
            {
                GlobalHotkeys.UnregisterHotKey(hotkey.Value, hotkey.Key);
            }
            m_registeredHotkeys.Clear();
        }

        /// <summary>
        /// Presses Ctrl+Shift+key, the combination the internal set-foreground hotkey is registered on.
        /// </summary>
        public static void SendFakeHotey(Keys key)
        {
            PressKeys(new byte[] { VK_CONTROL, VK_SHIFT, (byte)key });
        }

        /// <summary>
        /// The trimmed text of the clipboard, empty if it holds none. With copySelectionFirst, the
        /// foreground application is first sent Ctrl+C (Shift and Alt of the hotkey released) so
        /// its selection lands in the clipboard.
        /// </summary>
        public static string GetDialstringFromClipboard(bool copySelectionFirst)
        {
            if (copySelectionFirst)
            {
                ReleaseKey(VK_SHIFT);
                ReleaseKey(VK_MENU);
                PressKeys(new byte[] { VK_CONTROL, VK_C });
                // The other application copies asynchronously.
                Thread.Sleep(200);
            }

            if (!Clipboard.ContainsText())
                return string.Empty;

            return Clipboard.GetText().Trim();
        }

        public static void PutClipboardText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;

            Clipboard.SetText(text);
        }

        /// <summary>
        /// Presses the keys in order and releases them in reverse order.
        /// </summary>
        private static void PressKeys(byte[] virtualKeys)
        {
            try
            {
                foreach (byte virtualKey in virtualKeys)
                {
                    NativeKeybdEvent(virtualKey, 0, 0, UIntPtr.Zero);
                }
                for (int i = virtualKeys.Length - 1; i >= 0; i--)
                {
                    NativeKeybdEvent(virtualKeys[i], 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
                }
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("keybd_event", ex);
            }
        }

        private static void ReleaseKey(byte virtualKey)
        {
            try
            {
                NativeKeybdEvent(virtualKey, 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("keybd_event", ex);
            }
        }
    }
}
