namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Microsoft.Win32;
    using NLog;

    /// <summary>
    /// Owns the table from driver call handles to calls and the prefix and caller id settings every
    /// new call copies when it is created.
    /// </summary>
    internal class CallManager : IDisposable
    {
        private static Logger log = LogManager.GetLogger("CallManager");

        private uint m_CallCounter;
        private int m_callerIdType;
        private string m_RemoveNumberPrefix;
        private string m_PrefixReplacement;

        private IDictionary<IntPtr, Call> m_Calls;

        /// <summary>
        /// Creates a new Call object. This method registers the given callHandle with the newly
        /// created call object. After registering, this callHandle can be used to get the call
        /// object.
        /// </summary>
        /// <param name="callId">
        /// UCI call id. This id is used from the USP to identify calls. TAPI doesn't know this
        /// id.
        /// </param>
        /// <param name="origin">
        /// Inbound or Outbound. Determines who started the call. This information tells the TSP
        /// how the call information is evaluated.
        /// </param>
        /// <param name="tapiCallHandle">
        /// TAPI's call handle.
        /// </param>
        /// <param name="line">
        /// Reference to the line which "owns" this call.
        /// </param>
        public unsafe Call CreateNewCall(string callId, CallOrigin origin, HTAPICALL__* tapiCallHandle, Line line)
        {
            IntPtr newCallHandle = GetNewCallHandle();
            return CreateNewCall(newCallHandle, callId, origin, tapiCallHandle, line);
        }

        public unsafe Call CreateNewCall(string callId, CallOrigin origin, IntPtr tapiCallHandle, Line line)
        {
            return CreateNewCall(callId, origin, (HTAPICALL__*)tapiCallHandle, line);
        }

        /// <summary>
        /// A call TAPI did not place: TAPI is asked for its handle of the new call (LINE_NEWCALL)
        /// before the call object is made.
        /// </summary>
        public unsafe Call CreateNewIncomingCall(string callId, CallOrigin origin, Line line)
        {
            IntPtr newCallHandle = GetNewCallHandle();
            HTAPICALL__* tapiCallHandle = null;
            GetNewTapiCallHandle(newCallHandle, &tapiCallHandle, line);
            return CreateNewCall(newCallHandle, callId, origin, tapiCallHandle, line);
        }

        private unsafe Call CreateNewCall(IntPtr callHandle, string callId, CallOrigin origin, HTAPICALL__* tapiCallHandle, Line line)
        {
            // Settings are copied into each call, so registry changes only reach calls made after
            // a new CallManager is built.
            var call = new Call(callHandle, tapiCallHandle, origin, callId, line,
                            m_RemoveNumberPrefix, m_PrefixReplacement, m_callerIdType);
            AddCall(call);
            // Registered in both the manager table and the line; CloseCall removes it from both.
            line.AddCall(call);
            log.Trace("Created new call object. UCI call id: {0}, TAPI call handle: 0x{1:X8}, driver call handle: 0x{2:X8}", callId, (uint)tapiCallHandle, callHandle);
            return call;
        }


        /// <summary>
        /// Generates a new call handle. Each created call object will receive a unique id, which
        /// is used internally to address a call object.
        /// </summary>
        /// <returns>The new callhandle.</returns>
        private IntPtr GetNewCallHandle()
        {
            // Handles start at 1 and grow by one. The counter is not locked, and after the uint
            // wraps a handle can repeat, and AddCall then throws on the duplicate key.
            uint newHandle = ++m_CallCounter;
            IntPtr newCallHandle = new IntPtr((int)newHandle);
            return newCallHandle;
        }

        /// <summary>
        /// Removes the given call from the internal list of calls. This method should always
        /// be called if a call object is destroyed (e.g. if the call is closed).
        /// </summary>
        /// <param name="call">The call that should be removed.</param>
        private void RemoveCall(Call call)
        {
            Monitor.Enter(this);
            try
            {
                m_Calls.Remove(call.Handle);
            }
            finally { Monitor.Exit(this); }
        }

        /// <summary>
        /// Adds the given call to the internal list of calls. This method should always be
        /// called if a new call object is created.
        /// </summary>
        /// <param name="call">The call that should be added.</param>
        private void AddCall(Call call)
        {
            Monitor.Enter(this);
            try {
                m_Calls.Add(call.Handle, call);
            }
            finally { Monitor.Exit(this); }
        }

        /// <summary>
        /// Calls the line device and gets a new TAPI call handle. TAPI will allocate memory for
        /// this call handle and will returns the pointer. Before the invocation of this method
        /// the given call handle may point to any place (or null).
        /// </summary>
        /// <param name="callHandle">
        /// Driver's call handle. This handle can be used to identify a call object later.
        /// </param>
        /// <param name="hCall">
        /// This output parameter is used to store the pointer to the allocated call handle. This
        /// is the call handle, which needs to be supplied if we want to send TAPI events that
        /// are referring to this exact call.
        /// </param>
        /// <param name="line">Line on which the call should be created.</param>
        private static unsafe void GetNewTapiCallHandle(IntPtr callHandle, HTAPICALL__** hCall, Line line)
        {
            log.Trace("GetNewTapiCallHandle: TAPI  <---  TSP # LineEvent.NewCall(...)");
            // Asks TAPI to allocate its handle for the driver handle; TAPI writes it through
            // hCall, and zero means it refused.
            line.FireEvent(0, 0x1F4U, (uint)callHandle.ToInt32(), hCall, 0U);
            if (*(int*)hCall == 0)
            {
                log.Error("GetNewTapiCallHandle: TAPI didn't return a valid call handle. (Busy?)");
            }
        }

        /// <summary>
        /// Reads the optional value for stripping the CLID prefix from the registry
        /// </summary>
        private static string GetRemoveNumberPrefix()
        {
            string removeNumberPrefix = null;
            var tspKey = Registry.LocalMachine.OpenSubKey(@"Software\CYTEREN\TSP");
            if (tspKey != null)
            {
                try
                {
                    // A value of another registry type makes the cast throw, which is logged and
                    // treated as not configured.
                    removeNumberPrefix = (string)tspKey.GetValue("RemoveNumberPrefix");
                    log.Debug("Configured to remove prefix: {0}", removeNumberPrefix);
                    return removeNumberPrefix;
                }
                catch (Exception ex)
                {
                    log.DebugException("GetRemoveNumberPrefix: Could not read RemoveNumberPrefix from registry.", ex);
                }
            }
            log.Debug("Not configured to remove prefix");
            return null;
        }

        /// <summary>
        /// Reads the optional value for a CLID prefix replacement from the registry
        /// </summary>
        private static string GetPrefixReplacement()
        {
            string prefixReplacement = null;
            var tspKey = Registry.LocalMachine.OpenSubKey(@"Software\CYTEREN\TSP");
            if (tspKey != null)
            {
                try
                {
                    prefixReplacement = (string)tspKey.GetValue("PrefixReplacement");
                    log.Debug("Configured to replace prefix with: {0}", prefixReplacement);
                    return prefixReplacement;
                }
                catch (Exception ex)
                {
                    log.DebugException("GetPrefixReplacement: Could not read PrefixReplacement from registry.", ex);
                }
            }
            log.Debug("Not configured to replace prefix");
            return null;
        }

        private static int GetCallerIdType()
        {
            var tspKey = Registry.LocalMachine.OpenSubKey(@"Software\CYTEREN\TSP");
            if (tspKey != null)
            {
                try
                {
                    // A missing value makes the cast fail, so the type falls back to 0.
                    var type = (int)tspKey.GetValue("CallerIdType");

                    // number format can only be 0, 1, 2 or 3
                    if (type < 0)
                        type = 0;
                    else
                        type = type > 3 ? 3 : type;

                    log.Debug("Configured to use Caller id type: {0}", type);
                    return type;
                }
                catch (Exception ex)
                {
                    log.DebugException("GetUseGermanNumberFormat: Could not read CallerIdType from registry.", ex);
                }
            }

            log.Debug("Not configured to use any caller id format");
            return 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CallManager"/> class.
        /// </summary>
        public CallManager()
        {
            m_Calls = new Dictionary<IntPtr, Call>();

            m_RemoveNumberPrefix = GetRemoveNumberPrefix();
            m_PrefixReplacement = GetPrefixReplacement();
            m_callerIdType = GetCallerIdType();
        }

        private void Cleanup()
        {
        }

        #region Indexer methods

        [IndexerName("Calls")]
        public Call this[IntPtr handle]
        {
            get
            {
                Call call;
                Monitor.Enter(this);
                try
                {
                    // Unknown handles throw a TapiException with LINEERR_INVALCALLHANDLE rather
                    // than returning null, so callers never see null from this indexer.
                    if (!m_Calls.ContainsKey(handle))
                        throw new TapiException(String.Format("Invalid call handle 0x{0:X8}", handle),
                                                CallHandler.LINEERR_INVALCALLHANDLE);

                    call = m_Calls[handle];
                }
                finally { Monitor.Exit(this); }

                return call;
            }
        }

        #endregion

        #region Public methods

        [return: MarshalAs(UnmanagedType.U1)]
        public bool CanAnswerCall(IntPtr callHandle)
        {
            // Every request below looks the call up by handle and forwards it to the line owning
            // the call.
            return this[callHandle].TelLine.CanAnswerCalls();
        }

        public void AnswerCall(IntPtr callHandle)
        {
            log.Trace("AnswerCall: TAPI  --->  TSP # LineAnswer(callHandle=0x{0:X8})", callHandle);
            var call = this[callHandle];
            call.TelLine.AnswerCall(call);
        }
        public void HoldCall(IntPtr callHandle)
        {
            log.Trace("HoldCall: TAPI  --->  TSP # LineHold(callHandle=0x{0:X8})", callHandle);
            var call = this[callHandle];
            call.TelLine.HoldCall(call);
        }

        public void ResumeCall(IntPtr callHandle)
        {
            log.Trace("ResumeCall: TAPI  --->  TSP # LineUnHold(callHandle=0x{0:X8})", callHandle);
            var call = this[callHandle];
            call.TelLine.ResumeCall(call);
        }

        public void TransferCall(IntPtr callHandle, IntPtr callOnHoldHandle)
        {
            log.Trace("TransferCall: TAPI  --->  TSP # LineCompleteTransfer(callHandle=0x{0:X8}, callOnHoldHandle=0x{1:X8})",
                callHandle, callOnHoldHandle);

            var call = this[callHandle];
            if (call == null)
            {
                log.Warn("Did not find the active call -> do not transfer");
                return;
            }

            var callOnHold = this[callOnHoldHandle];
            log.Trace("Connected call: {0}, call on hold: {1}", call.Id, callOnHold.Id);
            call.TelLine.TransferCall(call, callOnHold);
        }
        
        /// <summary>
        /// Creates an outbound call on the same line with a fresh GUID as its UCI id and returns
        /// its driver handle through callHandleConsult.
        /// </summary>
        public unsafe void PrepareConsultationCall(IntPtr callHandle, HTAPICALL__* tapiCallHandleConsult, ref IntPtr callHandleConsult)
        {
            log.Trace("PrepareConsultationCall: TAPI  --->  TSP # LineSetupTransfer(callHandle=0x{0:X8})", callHandle);
            Call call = this[callHandle];
            if (call == null)
            {
                callHandleConsult = new IntPtr(0);
            }
            else
            {
                string uciCallIdConsultation = Guid.NewGuid().ToString();
                IntPtr mCallHandleConsult = GetNewCallHandle();
                IntPtr newCallHandleConsult = CreateNewCall(mCallHandleConsult, uciCallIdConsultation, CallOrigin.Outbound, tapiCallHandleConsult, call.TelLine).Handle;
                callHandleConsult = newCallHandleConsult;
            }
        }

        public void ForwardCall(IntPtr callHandle, string destination)
        {
            log.Trace("ForwardCall: TAPI  --->  TSP # LineBlindTransfer / LineRedirect(callHandle=0x{0:X8}, destination={1})",
                callHandle, destination);
            var call = this[callHandle];
            call.TelLine.ForwardCall(call, destination);
        }

        public int GenerateDigits(IntPtr callHandle, uint endToEndId, string digits)
        {
            log.Trace("GenerateDigits: TAPI  --->  TSP # LineGenerateDigits(callHandle=0x{0:X8}, digits={1})", callHandle, digits);
            var call = this[callHandle];
            return call.TelLine.GenerateDigits(call, endToEndId, digits);
        }

        public void DropCall(IntPtr callHandle)
        {
            log.Trace("DropCall: TAPI  --->  TSP # LineDrop(callHandle=0x{0:X8})", callHandle);
            var call = this[callHandle];
            call.TelLine.DropCall(call);
        }

        public void CloseCall(IntPtr callHandle)
        {
            log.Trace("CloseCall: TAPI  --->  TSP # LineCloseCall(callHandle=0x{0:X8})", callHandle);
            var call = this[callHandle];
            // Locked on the line so the state change and both removals happen together against
            // other code that locks the same line.
            lock (call.TelLine)
            {
                log.Trace("CloseCall: Call found, removing from list (id={0}, number={1}, phone={2})", call.Id, call.PeerNumber, call.SrcPhone);
                // Set directly, with no event sent to TAPI; once idle, SetState no longer changes
                // the state.
                call.State = CallState.Idle;
                RemoveCall(call);
                call.TelLine.RemoveCall(call);
            }
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Cleanup();
            }
        }

        /// <summary>
        /// Releases all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    #endregion
}
}
