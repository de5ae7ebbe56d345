using System;
using System.Runtime.InteropServices;

namespace UcClient
{
    /// <summary>
    /// System-wide hotkeys of a window (user32 RegisterHotKey). A pressed hotkey arrives at the
    /// window as WM_HOTKEY with its id in WParam.
    /// </summary>
    public static class GlobalHotkeys
    {
        public const int MOD_CONTROL = 0x2;
        public const int MOD_SHIFT = 0x4;

        [DllImport("user32.dll", EntryPoint = "RegisterHotKey", SetLastError = true)]
        private static extern bool NativeRegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll", EntryPoint = "UnregisterHotKey", SetLastError = true)]
        private static extern bool NativeUnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// False when another application owns the combination, or the system has no hotkeys.
        /// </summary>
        public static bool RegisterHotKey(IntPtr hWnd, int id, int modifiers, int virtualKey)
        {
            try
            {
                return NativeRegisterHotKey(hWnd, id, modifiers, virtualKey);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("RegisterHotKey", ex);
                return false;
            }
        }

        public static bool UnregisterHotKey(IntPtr hWnd, int id)
        {
            try
            {
                return NativeUnregisterHotKey(hWnd, id);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("UnregisterHotKey", ex);
                return false;
            }
        }
    }
}
