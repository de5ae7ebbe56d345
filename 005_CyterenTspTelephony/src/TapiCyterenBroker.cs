namespace Cyteren.Tsp.Telephony.TapiCyterenBroker
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The TAPI event procedure (LINEEVENT) the telephony service hands to the provider: line
    /// handle, call handle, message and three parameters.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    internal delegate void LineEventProcDelegate(IntPtr htLine, IntPtr htCall, uint msg, UIntPtr param1, UIntPtr param2, UIntPtr param3);

    /// <summary>
    /// The provider's native glue: calls an event procedure TAPI handed over, and the tick count
    /// TAPI events carry.
    /// </summary>
    internal static class TapiMethods
    {
        internal static void LineEventProc(IntPtr eventProc, IntPtr htLine, IntPtr htCall, uint msg, ulong param1, ulong param2, ulong param3)
        {
            if (eventProc == IntPtr.Zero)
            {
                return;
            }
            var proc = (LineEventProcDelegate)Marshal.GetDelegateForFunctionPointer(eventProc, typeof(LineEventProcDelegate));
            proc(htLine, htCall, msg, new UIntPtr(param1), new UIntPtr(param2), new UIntPtr(param3));
        }

        /// <summary>Milliseconds since the system started, as Windows' GetTickCount gives them.</summary>
        internal static uint GetTickCount()
        {
            return unchecked((uint)Environment.TickCount);
        }
    }

    /// <summary>TAPI's message, error and mode values the provider reports.</summary>
    internal static class TapiConstants
    {
        internal const uint LINE_GENERATE = 7;
        internal const uint LINEGENERATETERM_DONE = 1;
        internal const uint LINEDISCONNECTMODE_NORMAL = 1;
        internal const int LINEERR_OPERATIONFAILED = unchecked((int)0x80000048);
    }
}

namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Runtime.InteropServices;
    using Cyteren.Tsp.Telephony.TapiCyterenBroker;
    using NLog;

    /// <summary>TAPI's opaque handle of a call (HTAPICALL); only its address is used.</summary>
    public struct HTAPICALL__
    {
    }

    /// <summary>TAPI's opaque handle of the provider (HPROVIDER); only its address is used.</summary>
    public struct HPROVIDER__
    {
    }

    /// <summary>The call handle errors TAPI knows.</summary>
    internal static class CallHandler
    {
        internal const int LINEERR_INVALCALLHANDLE = unchecked((int)0x80000018);
    }

    /// <summary>
    /// Windows calls of the provider: the OS check, and the LINE_CREATE procedure TAPI handed to
    /// the provider when it enumerated the devices.
    /// </summary>
    internal static class NativeMethods
    {
        private static readonly Logger log = LogManager.GetLogger("NativeMethods");

        /// <summary>The lineCreateProc of TSPI_providerEnumDevices; set by the host.</summary>
        internal static IntPtr LineCreateProc { get; set; }

        [DllImport("shlwapi.dll", EntryPoint = "#437")]
        private static extern int NativeIsOS(int os);

        internal static int IsOS(int os)
        {
            try
            {
                return NativeIsOS(os);
            }
            catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
            {
                log.Info("IsOS not available: {0}", e.Message);
                return 0;
            }
        }

        internal static unsafe void lineCreateProc(int htLine, int htCall, uint msg, HPROVIDER__* providerHandle, uint tempId, uint param3)
        {
            TapiMethods.LineEventProc(LineCreateProc, new IntPtr(htLine), new IntPtr(htCall), msg, (ulong)providerHandle, tempId, param3);
        }
    }
}
