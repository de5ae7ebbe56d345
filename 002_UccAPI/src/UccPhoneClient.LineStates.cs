/*
 * Turns each line state the server pushes into a queued function-key event. The call state picks a
 * telephony user state, and the key and state are placed on the server connection's event queue.
 * Any failure is logged and is not passed back to the caller.
 */
using System;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace UccAPI
{
    /// <summary>
    /// The line states of the PBX's numbers (busy lamp fields): each one the server reports goes
    /// out as UccFunctionKeyStateEvent with a number key (Id and InternalPhone are the number).
    /// </summary>
    public partial class UccPhoneClient : UciLineStateEvents
    {
        public void receiveLineState(LineState lineState)
        {
            try
            {
                // Any call state other than the three checked below stays Available.
                UccTelephonyUserState state = UccTelephonyUserState.Available;
                if (lineState.getState() == CallState.CONNECTED)
                {
                    state = UccTelephonyUserState.Active;
                }
                else if (lineState.getState() == CallState.RINGING)
                {
                    state = UccTelephonyUserState.Ringing;
                }
                else if (lineState.getState() == CallState.OUTGOING)
                {
                    // An outgoing call maps to OffHook, not Active.
                    state = UccTelephonyUserState.OffHook;
                }
                // A null number is stored as an empty string rather than null in both key fields.
                string number = lineState.getNumber() ?? string.Empty;
                ServerConnection.EventQueue.Enqueue(new UccFunctionKeyStateEvent(new UccFunctionKey
                {
                    Id = number,
                    KeyType = UccFunctionKeyType.UCCFunctionKeyNumber,
                    InternalPhone = number,
                    UserState = new UccFunctionKeyUserState { TelephonyState = state }
                }));
            }
            catch (Exception e)
            {
                // If any step throws, the error is logged and no event is queued for this line
                // state.
                m_logger.ErrorException("receiveLineState", e);
            }
        }
    }
}
