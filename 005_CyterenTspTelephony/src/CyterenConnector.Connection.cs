/*
 * Connects a TAPI line to its desktop client over WCF and relays that client's events back to the
 * line. Connect builds one net.tcp binding with Windows transport security and three clients on
 * the same address, registers this object as the duplex callback for connection and call events,
 * then reads the connection state. OnUccEvent is the entry point of that callback and dispatches
 * each event type to the matching Line method. m_failedAttempts counts failures in a row and
 * resets on success.
 */
namespace Cyteren.Tsp.Telephony
{
    using System;
    using System.ServiceModel;
    using UccWrapper.UccServiceReference;

    internal partial class CyterenConnector
    {
        /// <summary>
        /// Connects to the client the line stands for: its service address is the one the
        /// registry service lists for it. Registers for the call and connection events and reads
        /// the client's connection state.
        /// </summary>
        private Boolean Connect()
        {
            lock (this)
            {
                // A missing WcInfo or an empty address returns false without counting a failed
                // attempt.
                string address = m_Line.WcInfo?.NamedPipe;
                if (string.IsNullOrEmpty(address))
                {
                    log.Trace("Connect: no client address for {0}", m_Line.Name);
                    return false;
                }
                try
                {
                    // Each attempt builds a new binding and endpoint, replacing those of an
                    // earlier attempt.
                    m_binding = new NetTcpBinding(SecurityMode.Transport);
                    m_binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
                    m_endpointAddress = new EndpointAddress(address);
                    // Only this client is duplex: InstanceContext(this) makes this object, and so
                    // OnUccEvent, the receiver of the callbacks registered below.
                    m_uccServerConnection = new UccServerConnectionClient(new InstanceContext(this), m_binding, m_endpointAddress);
                    m_uccCallRequestsClient = new UccCallRequestsClient(m_binding, m_endpointAddress);
                    m_uccSoftPhoneClient = new UccSoftPhoneClient(m_binding, m_endpointAddress);
                    // The flags are ORed into one int mask naming the event kinds asked for.
                    m_uccServerConnection.RegisterCallback((int)(
                        UccEventTypeFlag.ConnectionState |
                        UccEventTypeFlag.NewCall |
                        UccEventTypeFlag.CallRemoved |
                        UccEventTypeFlag.CallStateChanged |
                        UccEventTypeFlag.CallIdChanged));
                    // Set before ConnectionState is queried; if that query throws, the catch sets
                    // it back to false.
                    m_connectedToUcClient = true;
                    m_connectionState = m_uccServerConnection.ConnectionState();
                    log.Info("Connected {0} to {1}, connection state {2}", m_Line.Name, address, m_connectionState);
                    m_failedAttempts = 0;
                    return true;
                }
                catch (Exception e)
                {
                    // Example: three failed calls in a row log 3 failed attempts; the next success
                    // sets the count back to 0.
                    m_failedAttempts++;
                    log.InfoException(string.Format("Connect: {0} could not connect to {1} ({2} failed attempts)", m_Line.Name, address, m_failedAttempts), e);
                    m_connectedToUcClient = false;
                    m_uccServerConnection = null;
                    return false;
                }
            }
        }

        /// <summary>
        /// The client's events: its connection state, and new calls, their states, removals and
        /// id changes, handed on to the line.
        /// </summary>
        public void OnUccEvent(UccEventBase uccEvent)
        {
            try
            {
                // Type patterns pick the case; an event of any other type matches none and is
                // ignored.
                switch (uccEvent)
                {
                    case UccServerConnectionStateEvent stateEvent:
                        m_connectionState = stateEvent.ConnectionState;
                        // The line receives the result of IsConnected rather than the raw state.
                        m_Line.ReceiveServiceState(IsConnected());
                        break;
                    case UccNewCallEvent newCallEvent:
                        m_Line.ReceiveNewCall(newCallEvent.CallEventParams);
                        break;
                    case UccCallStateChangedEvent callStateEvent:
                        m_Line.ReceiveCallState(callStateEvent.CallEventParams);
                        break;
                    case UccCallRemovedEvent removedEvent:
                        m_Line.ReceiveRemoveCall(removedEvent.CallId);
                        break;
                    case UccCallIdChangedEvent idChangedEvent:
                        m_Line.ReceiveCallIdChanged(idChangedEvent.OldCallId, idChangedEvent.NewCallId);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from the line are logged and swallowed so they do not propagate out
                // of the callback operation.
                log.WarnException("OnUccEvent", e);
            }
        }
    }
}
