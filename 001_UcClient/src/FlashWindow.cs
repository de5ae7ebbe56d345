using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace UcClient
{
    /// <summary>
    /// Flashes a form's caption and taskbar button (user32 FlashWindowEx).
    /// </summary>
    public static class FlashWindow
    {
        private const uint FLASHW_ALL = 3;

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        [DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
        private static extern bool NativeFlashWindowEx(ref FLASHWINFO pwfi);

        /// <summary>
        /// Flashes the form count times. Returns the window's active state before the call as
        /// FlashWindowEx reports it, false if the system cannot flash.
        /// </summary>
        public static bool Flash(Form form, uint count)
        {
            FLASHWINFO info = new FLASHWINFO
            {
                hwnd = form.Handle,
                dwFlags = FLASHW_ALL,
                uCount = count,
                dwTimeout = 0
            };
            info.cbSize = (uint)Marshal.SizeOf(info);

            try
            {
                return NativeFlashWindowEx(ref info);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("FlashWindowEx", ex);
                return false;
            }
        }
    }
}
