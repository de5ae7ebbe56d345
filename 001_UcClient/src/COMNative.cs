using System;
using System.Runtime.InteropServices;

namespace UcClient
{
    /// <summary>
    /// COM class-object registration of the client (ole32).
    /// </summary>
    public static class COMNative
    {
        private const int E_FAIL = unchecked((int)0x80004005);

        [DllImport("ole32.dll", EntryPoint = "CoRevokeClassObject")]
        private static extern int NativeCoRevokeClassObject(int dwRegister);

        /// <summary>
        /// Revokes the class object registered with the given cookie; returns the HRESULT.
        /// </summary>
        public static int CoRevokeClassObject(int cookie)
        {
            try
            {
                return NativeCoRevokeClassObject(cookie);
            }
            catch (Exception ex) when (InteropUtils.IsMissingNativeCall(ex))
            {
                InteropUtils.LogMissingNativeCall("CoRevokeClassObject", ex);
                return E_FAIL;
            }
        }
    }
}
