/*
 * Builds a MINIDUMP_EXCEPTION_INFORMATION for the calling thread and hands it, with this process's
 * handle and id, to MiniDumpWriteDump, which writes into the caller's open file using the caller's
 * dump-type flags. When ExceptionInfo.Present is passed, the record also carries the pointers of
 * the exception being handled on this thread. If dbghelp or its entry point cannot be reached, the
 * failure is logged and Write returns false instead of throwing.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace UcClient
{
    /// <summary>
    /// Writes a memory dump of this process into a file (dbghelp MiniDumpWriteDump).
    /// </summary>
    public static class MiniDump
    {
        public enum ExceptionInfo
        {
            Present
        }

        /// <summary>
        /// Pack = 4 lays the three fields out the way the native structure expects. Without it the
        /// marshalled record would not match what MiniDumpWriteDump reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct MINIDUMP_EXCEPTION_INFORMATION
        {
            public uint ThreadId;
            public IntPtr ExceptionPointers;
            /// <summary>
            /// Set to 0 so MiniDumpWriteDump reads ExceptionPointers in the calling program's
            /// memory, which here is the dumped process itself.
            /// </summary>
            public int ClientPointers;
        }

        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", SetLastError = true)]
        private static extern bool NativeMiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType,
            ref MINIDUMP_EXCEPTION_INFORMATION exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern uint NativeGetCurrentThreadId();

        /// <summary>
        /// Writes the dump with the given MINIDUMP_TYPE flags; with ExceptionInfo.Present the
        /// exception being handled on this thread is included. False if no dump was written.
        /// </summary>
        public static bool Write(SafeHandle fileHandle, uint dumpType, ExceptionInfo exceptionInfo)
        {
            try
            {
                Process currentProcess = Process.GetCurrentProcess();
                MINIDUMP_EXCEPTION_INFORMATION exceptionInformation = new MINIDUMP_EXCEPTION_INFORMATION
                {
                    ThreadId = NativeGetCurrentThreadId(),
                    ClientPointers = 0
                };
                if (exceptionInfo == ExceptionInfo.Present)
                {
                    // Marshal.GetExceptionPointers only yields pointers while an exception is
                    // being handled on this thread, so this is meant to be called from a handler.
                    exceptionInformation.ExceptionPointers = Marshal.GetExceptionPointers();
                }

                return NativeMiniDumpWriteDump(currentProcess.Handle, (uint)currentProcess.Id, fileHandle, dumpType,
                    ref exceptionInformation, IntPtr.Zero, IntPtr.Zero);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("MiniDumpWriteDump", ex);
                return false;
            }
        }
    }
}
