namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Collections.Generic;

    internal partial class LineManager
    {
        /// <summary>
        /// The provider's start (TSPI_providerEnumDevices): TAPI's provider handle and its
        /// LINE_CREATE procedure. A server OS (terminal server) gets a line per registered client,
        /// any other one line. The lines come from the clients the registry service lists.
        /// </summary>
        public unsafe LineManager(HPROVIDER__* providerHandle, IntPtr lineCreateProc)
        {
            this.linesByHandle = new Dictionary<IntPtr, Line>();
            this.linesById = new Dictionary<uint, Line>();
            this.linesByWindowsName = new Dictionary<string, Line>();
            this.linesList = new List<Line>();
            this.callbackMonitor = new object();
            this.callManager = new CallManager();
            this.providerHandle = providerHandle;
            NativeMethods.LineCreateProc = lineCreateProc;
            this.m_isMultilineTapi = this.IsServerOs();
            this.rsTspClient = new RsTspClient(this);
            this.CreateInitialLines();
            log.Info("LineManager: {0} lines, multiline {1}", this.linesList.Count, this.m_isMultilineTapi);
        }

        public CallManager CallManager
        {
            get
            {
                return this.callManager;
            }
        }
    }
}
