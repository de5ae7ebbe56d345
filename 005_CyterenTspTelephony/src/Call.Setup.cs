/*
 * Builds a Call and fills in its parties. The constructor stores TAPI's call handle, the line, the
 * origin and the number prefix settings, starts in CallState.Unknown and stamps the local creation
 * time. SetProperties copies peer, own and forwarder data from a client call, using the TAPI forms
 * of the numbers.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using UccWrapper.UccServiceReference;

    internal partial class Call
    {
        public unsafe Call(IntPtr handle, HTAPICALL__* tapiHandle, CallOrigin origin, string callId, Line line,
            string removeNumberPrefix, string prefixReplacement, int callerIdType)
        {
            m_Handle = handle;
            m_TapiHandle = tapiHandle;
            m_Origin = origin;
            m_Id = callId;
            m_Line = line;
            m_RemoveNumberPrefix = removeNumberPrefix;
            m_PrefixReplacement = prefixReplacement;
            m_callerIdType = callerIdType;
            // The state stays Unknown until a state is set on the call.
            m_State = CallState.Unknown;
            // Local time, taken when the TAPI side of the call is created.
            m_tapiCallCreatedTimeStamp = DateTime.Now;
        }

        /// <summary>The parties of the client's call; the changes are signalled with the next state.</summary>
        public void SetProperties(ref UccCall call)
        {
            // The Tapi variants of the client's numbers are taken, not the plain ones.
            PeerNumber = call.PeerNumberTapi;
            PeerName = call.PeerName;
            OwnNumber = call.OwnNumberTapi;
            OwnName = call.OwnName;
            ForwarderNumber = call.ForwarderNumberTapi;
            ForwarderName = call.ForwarderName;
            ForwardType = call.ForwardType;
        }
    }
}
