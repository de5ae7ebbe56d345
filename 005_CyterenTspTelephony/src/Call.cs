/*
 * Holds the state and caller data of one telephone call and reports changes to TAPI through the
 * owning line's FireEvent. The number setters pass values through i18nNumber. Each property setter
 * compares the old and new value and ORs a bit group into m_InfoChanged. SignalInfo later sends
 * all pending bits in one event and clears them. SetState refreshes the connected data on
 * Connected or OnHold, flushes pending info, stores the new state and then signals it. Removal is
 * stamped with the time so that ShouldBeRemoved can hold the object back for one second.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.Runtime.InteropServices;
    using NLog;

    internal partial class Call
    {
        private CallOrigin m_Origin;
        private CallState m_State;
        /// <summary>
        /// The mode passed to TAPI with the state; SignalState sends it only for Disconnected.
        /// </summary>
        private uint m_CallStateMode;
        private IntPtr m_Handle;
        /// <summary>
        /// Bit set of call-info groups that changed since the last SignalInfo; zero means nothing
        /// is pending.
        /// </summary>
        private uint m_InfoChanged;
        private unsafe HTAPICALL__* m_TapiHandle;
        /// <summary>
        /// When this is nonzero, i18nNumber returns numbers untouched.
        /// </summary>
        private int m_callerIdType;
        private string m_RemoveNumberPrefix;
        private string m_PrefixReplacement;
        private Line m_Line;
        private string m_PeerNumber;
        private string m_PeerName;
        private string m_OwnNumber;
        private string m_OwnName;
        private string m_ForwarderNumber;
        private string m_ForwarderName;
        private UccWrapper.UccServiceReference.UccForwardType m_forwardType;
        private string m_ConnectedNumber;
        private string m_ConnectedName;
        private string m_SrcPhone;
        private string m_Id;
        private bool m_wasActiveHangup;
        private bool m_wasRemoved;
        private bool m_connectedStateWasIgnored;
        private bool m_signaledIdle;
        private bool m_wasCreatedByTapi;
        private uint m_hangupCallStateMode;
        /// <summary>
        /// Set each time WasRemoved becomes true; read only by ShouldBeRemoved.
        /// </summary>
        private DateTime m_removalTimeStamp;
        private DateTime m_tapiCallCreatedTimeStamp;
        private static Logger log = LogManager.GetLogger("Call");

        /// <summary>
        /// Rewrites a number only when m_callerIdType is 0 and a prefix is configured and matches.
        /// With prefix "0" and replacement "9", "0123" becomes "123" and then "9123". With no
        /// replacement it becomes just "123". A null number, a number without the prefix, or a
        /// nonzero caller id type returns the input unchanged.
        /// </summary>
        private string i18nNumber(string number)
        {
            if (this.m_callerIdType != 0)
                return number;
            if (number == null)
                return number;
            if (!string.IsNullOrEmpty(this.m_RemoveNumberPrefix) && number.StartsWith(this.m_RemoveNumberPrefix))
            {
                number = number.Substring(this.m_RemoveNumberPrefix.Length);
                if (!string.IsNullOrEmpty(this.m_PrefixReplacement))
                    number = this.m_PrefixReplacement + number;
            }
            return number;
        }

        /// <summary>
        /// Writes through the properties, not the fields, so the connected info bit is marked
        /// whenever the value really changes. Outside hold, the connected party is taken to be the
        /// current peer.
        /// </summary>
        private void UpdateConnectedInfo(CallState state)
        {
            if (state == CallState.OnHold)
            {
                this.ConnectedNumber = string.Empty;
                this.ConnectedName = string.Empty;
                Call.log.Trace("On hold. Clear connected number / name.");
            }
            else
            {
                this.ConnectedNumber = this.m_PeerNumber;
                this.ConnectedName = this.m_PeerName;
                Call.log.Trace("Connected. Peer: {1} / {2}.", false, this.m_ConnectedNumber, this.m_ConnectedName);
            }
        }

        /// <summary>
        /// Marks the given bits only when the forward type actually differs.
        /// </summary>
        private void SetInfoChanged(UccWrapper.UccServiceReference.UccForwardType oldValue, UccWrapper.UccServiceReference.UccForwardType newValue, uint changedInfo)
        {
            if (oldValue == newValue)
                return;
            this.m_InfoChanged |= changedInfo;
        }

        /// <summary>
        /// Null and empty count as the same value, so going from null to "" marks nothing.
        /// Otherwise the comparison is case-sensitive, so "Abc" to "abc" marks a change.
        /// </summary>
        private void SetInfoChanged(string oldValue, string newValue, uint changedInfo)
        {
            bool unchanged;
            if (string.IsNullOrEmpty(oldValue))
                unchanged = string.IsNullOrEmpty(newValue);
            else
                unchanged = oldValue.Equals(newValue);
            if (unchanged)
                return;
            this.m_InfoChanged |= changedInfo;
        }

        /// <summary>
        /// Does nothing when no bits are pending. Otherwise it fires message 1 with the accumulated
        /// bits, then resets them so the same changes are not reported again.
        /// </summary>
        public unsafe void SignalInfo()
        {
            if (this.m_InfoChanged == 0U)
                return;
            HTAPICALL__* tapiHandle = this.m_TapiHandle;
            if (Call.log.IsDebugEnabled)
                Call.log.Trace("SignalInfo: TAPI  <---  TSP # LineEvent.CallInfo(tapiCallHandle=0x{0:X8}, infoChanged={1:X8})", (object)(uint)tapiHandle, (object)this.m_InfoChanged);
            this.m_Line.FireEvent(tapiHandle, 1U, this.m_InfoChanged, 0U, 0U);
            this.m_InfoChanged = 0U;
        }

        /// <summary>
        /// Fires message 2 with the numeric state for every known state. Only Disconnected carries
        /// m_CallStateMode; all other states send 0 as the mode. An unknown value is logged and
        /// nothing is sent.
        /// </summary>
        public unsafe void SignalState()
        {
            HTAPICALL__* tapiHandle = this.m_TapiHandle;
            switch (this.m_State)
            {
                case CallState.Idle:
                case CallState.Proceeding:
                case CallState.Accepted:
                case CallState.Connected:
                case CallState.Busy:
                case CallState.RingBack:
                case CallState.Offering:
                case CallState.OnHold:
                case CallState.OnHoldPendConf:
                case CallState.OnHoldPendTransfer:
                case CallState.Conferenced:
                    if (Call.log.IsDebugEnabled)
                        Call.log.Trace("SignalState: LineEvent.CallState(tapiCallHandle=0x{0:X8}, state={1})", (object)(uint)tapiHandle, (object)Enum.GetName(typeof(CallState), (object)this.m_State));
                    this.m_Line.FireEvent(tapiHandle, 2U, (uint)this.m_State, 0U, 4U);
                    break;
                case CallState.Disconnected:
                    if (Call.log.IsDebugEnabled)
                        Call.log.Trace("SignalState: LineEvent.CallState(tapiCallHandle=0x{0:X8}, state={1})", (object)(uint)tapiHandle, (object)Enum.GetName(typeof(CallState), (object)this.m_State));
                    this.m_Line.FireEvent(tapiHandle, 2U, (uint)this.m_State, this.m_CallStateMode, 4U);
                    break;
                default:
                    Call.log.Error("SignalState: Trying to signal unknown state.");
                    break;
            }
        }

        /// <summary>
        /// Connected and OnHold first refresh the connected number and name, so their info bits are
        /// already pending when signalling starts.
        /// </summary>
        public void SetState(CallState state, uint callStateMode, [MarshalAs(UnmanagedType.U1)] bool signalNewState)
        {
            if (Call.log.IsDebugEnabled)
            {
                string id = this.m_Id;
                Call.log.Trace("SetState: Setting state to {0} of call {1}, mode {2}.", (object)Enum.GetName(typeof(CallState), (object)state), (object)id, (object)callStateMode);
            }
            if (state == CallState.Connected)
                this.UpdateConnectedInfo(CallState.Connected);
            else if (state == CallState.OnHold)
                this.UpdateConnectedInfo(CallState.OnHold);
            // A call that is already Idle keeps its state and mode and sends no event, although
            // the connected data update above has still run.
            if (this.m_State == CallState.Idle)
            {
                string id = this.m_Id;
                Call.log.Trace("Call {0} is already idle, do not send signal property or state", (object)id);
            }
            else
            {
                // Pending info goes out before the state is stored and signalled, so TAPI receives
                // the updated caller data ahead of the new state. Without signalling, the bits
                // stay pending for a later SignalInfo.
                if (signalNewState)
                    this.SignalInfo();
                this.m_State = state;
                this.m_CallStateMode = callStateMode;
                if (!signalNewState)
                    return;
                this.SignalState();
            }
        }

        public void SetUciCallId(string newCallId)
        {
            string id = this.m_Id;
            this.m_Id = newCallId;
            Call.log.Trace("Call id changed : id = {0} -> {1}", (object)id, (object)newCallId);
        }

        public CallOrigin Origin
        {
            get
            {
                return this.m_Origin;
            }
        }

        public bool WasCreatedByTapi
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_wasCreatedByTapi;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_wasCreatedByTapi = value;
            }
        }

        public DateTime TapiCallCreatedTimeStamp
        {
            get
            {
                return this.m_tapiCallCreatedTimeStamp;
            }
        }

        public CallState State
        {
            get
            {
                return this.m_State;
            }
            set
            {
                this.m_State = value;
            }
        }

        public uint CallStateMode
        {
            get
            {
                return this.m_CallStateMode;
            }
            set
            {
                this.m_CallStateMode = value;
            }
        }

        public IntPtr Handle
        {
            get
            {
                return this.m_Handle;
            }
        }

        public unsafe HTAPICALL__* TapiHandle
        {
            get
            {
                return this.m_TapiHandle;
            }
        }

        public Line TelLine
        {
            get
            {
                return this.m_Line;
            }
        }

        public bool WasActiveHangup
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_wasActiveHangup;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_wasActiveHangup = value;
            }
        }

        public bool ConnectedStateWasIgnored
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_connectedStateWasIgnored;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_connectedStateWasIgnored = value;
            }
        }

        public bool SignaledIdle
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_signaledIdle;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_signaledIdle = value;
            }
        }

        public bool WasRemoved
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_wasRemoved;
            }
            // Setting true stamps the current time. Setting false keeps the old stamp, which
            // ShouldBeRemoved ignores because it checks the flag first.
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_wasRemoved = value;
                if (!value)
                    return;
                DateTime now = DateTime.Now;
                this.m_removalTimeStamp = now;
            }
        }

        /// <summary>
        /// True only once the call is marked removed and at least 1000 ms have passed. A call
        /// marked at t returns false at t+0.4 s and true at t+1.2 s.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool ShouldBeRemoved()
        {
            if (!this.m_wasRemoved)
                return false;
            TimeSpan timeSpan = DateTime.Now.Subtract(this.m_removalTimeStamp);
            if (timeSpan.TotalMilliseconds < 1000.0)
                return false;
            return true;
        }

        public uint HangupCallStateMode
        {
            get
            {
                return this.m_hangupCallStateMode;
            }
            set
            {
                this.m_hangupCallStateMode = value;
            }
        }

        public string PeerNumber
        {
            get
            {
                return this.m_PeerNumber;
            }
            // The comparison uses the converted number, so a raw value that converts to the stored
            // one marks no change. Peer and own number and name all share the bit value 98304.
            set
            {
                string oldPeerNumber = this.m_PeerNumber;
                string number = this.i18nNumber(value);
                this.m_PeerNumber = number;
                this.SetInfoChanged(oldPeerNumber, number, 98304U);
            }
        }

        public string PeerName
        {
            get
            {
                return this.m_PeerName;
            }
            set
            {
                string oldPeerName = this.m_PeerName;
                this.m_PeerName = value;
                this.SetInfoChanged(oldPeerName, value, 98304U);
            }
        }

        public string OwnNumber
        {
            get
            {
                return this.m_OwnNumber;
            }
            set
            {
                string oldOwnNumber = this.m_OwnNumber;
                string number = this.i18nNumber(value);
                this.m_OwnNumber = number;
                this.SetInfoChanged(oldOwnNumber, number, 98304U);
            }
        }

        public string OwnName
        {
            get
            {
                return this.m_OwnName;
            }
            set
            {
                string oldOwnName = this.m_OwnName;
                this.m_OwnName = value;
                this.SetInfoChanged(oldOwnName, value, 98304U);
            }
        }

        public string ForwarderNumber
        {
            get
            {
                return this.m_ForwarderNumber;
            }
            // Forwarder number, forwarder name and ForwardType all mark the bit value 524288.
            set
            {
                string oldForwarderNumber = this.m_ForwarderNumber;
                string number = this.i18nNumber(value);
                this.m_ForwarderNumber = number;
                this.SetInfoChanged(oldForwarderNumber, number, 524288U);
            }
        }

        public string ForwarderName
        {
            get
            {
                return this.m_ForwarderName;
            }
            set
            {
                string oldForwarderName = this.m_ForwarderName;
                this.m_ForwarderName = value;
                this.SetInfoChanged(oldForwarderName, value, 524288U);
            }
        }

        public UccWrapper.UccServiceReference.UccForwardType ForwardType
        {
            get
            {
                return this.m_forwardType;
            }
            set
            {
                UccWrapper.UccServiceReference.UccForwardType oldForwardType = this.m_forwardType;
                this.m_forwardType = value;
                this.SetInfoChanged(oldForwardType, value, 524288U);
            }
        }

        public string ConnectedNumber
        {
            get
            {
                return this.m_ConnectedNumber;
            }
            // UpdateConnectedInfo also writes here with the peer number, which passes through
            // i18nNumber again. Connected number and name share the bit value 131072.
            set
            {
                string oldConnectedNumber = this.m_ConnectedNumber;
                string number = this.i18nNumber(value);
                this.m_ConnectedNumber = number;
                this.SetInfoChanged(oldConnectedNumber, number, 131072U);
            }
        }

        public string ConnectedName
        {
            get
            {
                return this.m_ConnectedName;
            }
            set
            {
                string oldConnectedName = this.m_ConnectedName;
                this.m_ConnectedName = value;
                this.SetInfoChanged(oldConnectedName, value, 131072U);
            }
        }

        public string SrcPhone
        {
            get
            {
                return this.m_SrcPhone;
            }
        }

        public string Id
        {
            get
            {
                return this.m_Id;
            }
            set
            {
                this.m_Id = value;
            }
        }
    }
}
