/*
 * Every public method here calls its private extern inside a try block and catches only the
 * exceptions IsMissingNativeCall accepts; the catch passes a call name to LogMissingNativeCall and
 * returns a zero value, false or IntPtr.Zero. All other exceptions propagate to the caller. Two
 * methods compute their answer in managed code instead: RegisterWindowMessage hands out ids from a
 * table of this process, and TextBoxGetLineCount asks the WinForms text box itself. The two static
 * collections are shared by every thread, so each is used only under a lock on itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UcClient
{
    /// <summary>
    /// The Win32 calls of the client (user32, kernel32, gdi32). Where the system lacks one (Mono on
    /// Linux has no user32/kernel32/gdi32), the failure is logged once per call and a neutral
    /// result is returned, so the caller goes on.
    /// </summary>
    public static class InteropUtils
    {
        private static readonly NLog.Logger m_logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each distinct name is added once and never removed. "SendMessage" and
        /// "SendMessage(EM_GETLINECOUNT)" are different names, so each of them logs its own
        /// warning.
        /// </summary>
        private static readonly HashSet<string> m_loggedMissingCalls = new HashSet<string>();
        /// <summary>
        /// Maps a message name to its fallback id. Entries are never removed, so the same name
        /// keeps the same id for the life of the process.
        /// </summary>
        private static readonly Dictionary<string, uint> m_fallbackWindowMessages = new Dictionary<string, uint>();

        /// <summary>
        /// Per Win32, sending WM_NCLBUTTONDOWN with HT_CAPTION as wParam makes a window act as if
        /// its title bar was pressed.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        /// <summary>
        /// Sent by TextBoxGetLineCount. Both parameters are zero and the result is the line count.
        /// </summary>
        private const int EM_GETLINECOUNT = 0xBA;

        /// <summary>
        /// SetWindowPos combines these bits from its bool parameters.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOZORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// SRCCOPY copies the source pixels to the destination unchanged.
        /// </summary>
        public enum TernaryRasterOperations : uint
        {
            SRCCOPY = 0x00CC0020
        }

        #region Native

        /// <summary>
        /// With CharSet.Unicode the string is marshalled as UTF-16 for the wide-character entry
        /// point.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "RegisterWindowMessage", CharSet = CharSet.Unicode)]
        private static extern uint NativeRegisterWindowMessage(string lpString);

        [DllImport("user32.dll", EntryPoint = "PostMessage")]
        private static extern bool NativePostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr NativeSendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        private static extern IntPtr NativeGetForegroundWindow();

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        private static extern bool NativeSetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool NativeSetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        private static extern uint NativeGetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        [DllImport("user32.dll", EntryPoint = "GetFocus")]
        private static extern IntPtr NativeGetFocus();

        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        private static extern bool NativeReleaseCapture();

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report why a zero handle was returned.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "CreateSemaphore", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr NativeCreateSemaphore(IntPtr lpSemaphoreAttributes, int initialCount, int maximumCount, string name);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool NativeCloseHandle(IntPtr handle);

        [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeCreateDC(string driver, string device, string output, IntPtr initData);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        private static extern bool NativeDeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "StretchBlt")]
        private static extern bool NativeStretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, TernaryRasterOperations rop);

        #endregion Native

        /// <summary>
        /// True for the failures of a Win32 call that the system does not have.
        /// </summary>
        internal static bool IsMissingNativeCall(Exception ex)
        {
            // A DllNotFoundException means the library is absent, and an
            // EntryPointNotFoundException means the library lacks that function.
            return ex is DllNotFoundException || ex is EntryPointNotFoundException;
        }

        /// <summary>
        /// Logs a missing Win32 call the first time it fails.
        /// </summary>
        internal static void LogMissingNativeCall(string call, Exception ex)
        {
            // The set is read and changed under its own lock, because these wrappers can be called
            // from any thread.
            lock (m_loggedMissingCalls)
            {
                // Add returns false when the name is already present. So even if two threads fail
                // on the same call at once, only one of them logs.
                if (!m_loggedMissingCalls.Add(call))
                    return;
            }
            // Logging happens outside the lock, so the logger never holds it.
            m_logger.Warn("{0} is not available on this system: {1}", call, ex.Message);
        }

        /// <summary>
        /// Without user32 the id comes from a table of this process, in the range Windows uses
        /// for registered messages (0xC000-0xFFFF), so it never equals a system message.
        /// </summary>
        public static uint RegisterWindowMessage(string name)
        {
            try
            {
                return NativeRegisterWindowMessage(name);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("RegisterWindowMessage", ex);
            }

            // This point is reached only after the native call failed as missing.
            lock (m_fallbackWindowMessages)
            {
                if (!m_fallbackWindowMessages.TryGetValue(name, out uint message))
                {
                    // Ids follow the count of names seen so far. The first name gets 0xC000 and
                    // the second 0xC001, and asking for the first name again returns 0xC000 from
                    // the table.
                    message = (uint)(0xC000 + m_fallbackWindowMessages.Count);
                    m_fallbackWindowMessages.Add(name, message);
                }
                return message;
            }
        }

        /// <summary>
        /// The message is queued and the call returns at once, without waiting for the window to
        /// handle it.
        /// </summary>
        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            try
            {
                return NativePostMessage(hWnd, msg, wParam, lParam);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("PostMessage", ex);
                return false;
            }
        }

        /// <summary>
        /// The int arguments are widened to IntPtr. The call is synchronous and returns the window
        /// procedure's result.
        /// </summary>
        public static IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, int lParam)
        {
            try
            {
                return NativeSendMessage(hWnd, msg, new IntPtr(wParam), new IntPtr(lParam));
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("SendMessage", ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Number of lines (wrapped lines included) of a text box. Without user32 (no answer or
        /// none above 0) the text box's own count is used.
        /// </summary>
        public static int TextBoxGetLineCount(IntPtr textBoxHandle)
        {
            try
            {
                // A result of zero or less, as on a system whose SendMessage does not answer this
                // message, falls through to the managed count below.
                int lineCount = NativeSendMessage(textBoxHandle, EM_GETLINECOUNT, IntPtr.Zero, IntPtr.Zero).ToInt32();
                if (lineCount > 0)
                    return lineCount;
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("SendMessage(EM_GETLINECOUNT)", ex);
            }

            // FromHandle finds only controls of this process. A handle that is no TextBoxBase, or
            // belongs to no control here, counts as one line.
            System.Windows.Forms.TextBoxBase textBox = System.Windows.Forms.Control.FromHandle(textBoxHandle) as System.Windows.Forms.TextBoxBase;
            if (textBox == null)
                return 1;
            // The difference to the first line's number, as Mono numbers lines from 1.
            return textBox.GetLineFromCharIndex(textBox.TextLength) - textBox.GetLineFromCharIndex(0) + 1;
        }

        /// <summary>
        /// IntPtr.Zero stands both for no foreground window and for a missing user32.
        /// </summary>
        public static IntPtr GetForegroundWindow()
        {
            try
            {
                return NativeGetForegroundWindow();
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("GetForegroundWindow", ex);
                return IntPtr.Zero;
            }
        }

        public static bool SetForegroundWindow(IntPtr hWnd)
        {
            try
            {
                return NativeSetForegroundWindow(hWnd);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("SetForegroundWindow", ex);
                return false;
            }
        }

        /// <summary>
        /// SetWindowPos with its SWP_NOSIZE, SWP_NOMOVE, SWP_NOZORDER, SWP_NOACTIVATE and
        /// SWP_SHOWWINDOW flags given as bools.
        /// </summary>
        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy,
            bool noSize, bool noMove, bool noZOrder, bool noActivate, bool showWindow)
        {
            // Worked example: noSize and noZOrder set give 0x0001 | 0x0004 = 0x0005. SetWindowPos
            // then ignores cx, cy and hWndInsertAfter.
            uint flags = 0;
            if (noSize)
                flags |= SWP_NOSIZE;
            if (noMove)
                flags |= SWP_NOMOVE;
            if (noZOrder)
                flags |= SWP_NOZORDER;
            if (noActivate)
                flags |= SWP_NOACTIVATE;
            if (showWindow)
                flags |= SWP_SHOWWINDOW;

            try
            {
                return NativeSetWindowPos(hWnd, hWndInsertAfter, x, y, cx, cy, flags);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("SetWindowPos", ex);
                return false;
            }
        }

        /// <summary>
        /// The return value is the id of the thread that created the window. Zero means the call
        /// failed or is missing.
        /// </summary>
        public static uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId)
        {
            try
            {
                return NativeGetWindowThreadProcessId(hWnd, out processId);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("GetWindowThreadProcessId", ex);
                // An out parameter must be assigned on every path, so the fallback reports process
                // id 0.
                processId = 0;
                return 0;
            }
        }

        /// <summary>
        /// Returns the focused window of the calling thread's message queue, or IntPtr.Zero.
        /// </summary>
        public static IntPtr GetFocus()
        {
            try
            {
                return NativeGetFocus();
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("GetFocus", ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Typically called before posting WM_NCLBUTTONDOWN, so the mouse capture of the pressed
        /// control does not keep the click.
        /// </summary>
        public static bool ReleaseCapture()
        {
            try
            {
                return NativeReleaseCapture();
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("ReleaseCapture", ex);
                return false;
            }
        }

        /// <summary>
        /// A named semaphore with default security. Returns its handle, IntPtr.Zero on failure.
        /// </summary>
        public static IntPtr CreateSemaphore(int initialCount, int maximumCount, string name)
        {
            try
            {
                // Passing IntPtr.Zero as the attributes gives default security. If a semaphore of
                // that name already exists, Windows returns a handle to that one.
                return NativeCreateSemaphore(IntPtr.Zero, initialCount, maximumCount, name);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("CreateSemaphore", ex);
                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Releases handles such as the one from CreateSemaphore.
        /// </summary>
        public static bool CloseHandle(IntPtr handle)
        {
            try
            {
                return NativeCloseHandle(handle);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("CloseHandle", ex);
                return false;
            }
        }

        /// <summary>
        /// A device context made here is released with DeleteDC. IntPtr.Zero means failure or
        /// missing gdi32.
        /// </summary>
        public static IntPtr CreateDC(string driver, string device, string output, IntPtr initData)
        {
            try
            {
                return NativeCreateDC(driver, device, output, initData);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("CreateDC", ex);
                return IntPtr.Zero;
            }
        }

        public static bool DeleteDC(IntPtr hdc)
        {
            try
            {
                return NativeDeleteDC(hdc);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("DeleteDC", ex);
                return false;
            }
        }

        /// <summary>
        /// Copies the source rectangle into the destination rectangle and scales it when the two
        /// sizes differ.
        /// </summary>
        public static bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int wDest, int hDest,
            IntPtr hdcSrc, int xSrc, int ySrc, int wSrc, int hSrc, TernaryRasterOperations rop)
        {
            try
            {
                return NativeStretchBlt(hdcDest, xDest, yDest, wDest, hDest, hdcSrc, xSrc, ySrc, wSrc, hSrc, rop);
            }
            catch (Exception ex) when (IsMissingNativeCall(ex))
            {
                LogMissingNativeCall("StretchBlt", ex);
                return false;
            }
        }
    }
}
