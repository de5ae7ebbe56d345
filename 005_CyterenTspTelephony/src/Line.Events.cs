namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Threading;
    using Cyteren.Tsp.Telephony.TapiCyterenBroker;
    using UccWrapper.UccServiceReference;

    internal partial class Line
    {
        // The event procedure TAPI handed to TSPI_lineOpen; FireEvent calls it.
        private IntPtr m_EventProc;

        /// <summary>
        /// Opens the line for TAPI (TSPI_lineOpen): keeps TAPI's line handle and its event
        /// procedure, starts signalling idle calls and connects to the client.
        /// </summary>
        public void Open(IntPtr tapiLineHandle, IntPtr eventProc)
        {
            Monitor.Enter(this);
            try
            {
                log.Trace("LineOpen() for {0}", this.Name);
                m_TapiHandle = tapiLineHandle;
                m_EventProc = eventProc;
                m_Open = true;
                m_signalIdleCallsTimer.Enabled = true;
                ConnectToUcClient();
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        public unsafe void FireEvent(HTAPICALL__* tapiCallHandle, uint msg, uint param1, uint param2, uint param3)
        {
            FireEvent(new IntPtr(tapiCallHandle), msg, param1, param2, param3);
        }

        /// <summary>LINE_NEWCALL: param2 points to where TAPI writes its handle of the new call.</summary>
        public unsafe void FireEvent(int tapiCallHandle, uint msg, uint param1, HTAPICALL__** param2, uint param3)
        {
            if (m_Open)
            {
                Monitor.Enter(m_CallbackMonitor);
                try
                {
                    TapiMethods.LineEventProc(m_EventProc, m_TapiHandle, new IntPtr(tapiCallHandle), msg, param1, (ulong)param2, param3);
                }
                finally
                {
                    Monitor.Exit(m_CallbackMonitor);
                }
            }
        }

        /// <summary>
        /// A call of the client: an incoming one, or one the client placed itself, is offered to
        /// TAPI as a new call; a call TAPI placed is already known by its id.
        /// </summary>
        public virtual void ReceiveNewCall(UccCall uccCall)
        {
            Monitor.Enter(this);
            try
            {
                log.Trace("ReceiveNewCall(id={0}) for {1}", uccCall.UciCallId, this.Name);
                if (m_Open && this[uccCall.UciCallId] == null)
                {
                    m_CallManager.CreateNewIncomingCall(uccCall.UciCallId, uccCall.IsCaller ? CallOrigin.Outbound : CallOrigin.Inbound, this);
                }
                ReceiveCallState(uccCall);
            }
            catch (Exception e)
            {
                log.WarnException("ReceiveNewCall: Error during signal processing.", e);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>The client's call state, as TAPI's call state, with the call's parties.</summary>
        public virtual void ReceiveCallState(UccCall uccCall)
        {
            Monitor.Enter(this);
            try
            {
                log.Trace("ReceiveCallState(id={0}, state={1}) for {2}", uccCall.UciCallId, uccCall.CallState, this.Name);
                SetCallProperties(uccCall.UciCallId, ref uccCall);
                switch (uccCall.CallState)
                {
                    case UccCallState.CsOffered:
                        SetCallState(uccCall.UciCallId, CallState.Offering, 0, true);
                        break;
                    case UccCallState.CsOriginated:
                    case UccCallState.CsConnecting:
                        SetCallState(uccCall.UciCallId, CallState.Proceeding, 0, true);
                        break;
                    case UccCallState.CsAlerting:
                        SetCallState(uccCall.UciCallId, CallState.RingBack, 0, true);
                        break;
                    case UccCallState.CsConnected:
                        SetCallState(uccCall.UciCallId, CallState.Connected, 0, true);
                        break;
                    case UccCallState.Cls:
                        SetCallState(uccCall.UciCallId, CallState.Disconnected, TapiConstants.LINEDISCONNECTMODE_NORMAL, true);
                        break;
                }
            }
            catch (Exception e)
            {
                log.WarnException("ReceiveCallState: Error during signal processing.", e);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
