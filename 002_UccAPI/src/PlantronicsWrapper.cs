/*
 * Bridges the soft phone and a Plantronics headset through the SDK's COM session manager. The
 * Async methods queue ringing, connected and inactive changes on the inherited sequential action
 * processor, and those actions report calls to the SDK. The SDK's call-state callbacks come back
 * as this class's events. Two IDs, m_ringingCallId and m_connectedCallId, remember what the
 * headset was last told, with -1 meaning none. Queued actions skip repeats and end other known
 * calls before a new one is connected, and Dispose detaches the callback and releases the session
 * manager.
 */
using System;
using Interop.Plantronics;
using Microsoft.Win32;
using NLog;

namespace UccAPI
{
    /// <summary>
    /// Connects a Plantronics headset through the Plantronics COM SDK: tells the headset which
    /// soft phone call rings or runs, and turns its accept, reject and end buttons and its
    /// keypad into call actions and numbers to dial. Calls to the SDK run one at a time on the
    /// wrapper's queue.
    /// </summary>
    internal class PlantronicsWrapper : UccSequentialActionProcessor
    {
        internal delegate void PlantronicsCallHandler(int callId);
        /// <summary>
        /// Receives digits from the headset's keypad; the same delegate serves whole numbers and
        /// DTMF.
        /// </summary>
        internal delegate void PlantronicsDialPhoneNumberHandler(string phoneNumber);

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        private readonly COMSessionManager m_sessionManager;
        /// <summary>
        /// -1 means no call. Only the queued actions change these IDs, through EndKnownCalls and
        /// the Async methods.
        /// </summary>
        private int m_ringingCallId = -1;
        private int m_connectedCallId = -1;

        internal event PlantronicsCallHandler IncomingCallAccepted;
        internal event PlantronicsCallHandler IncomingCallRejected;
        internal event PlantronicsCallHandler CallEnded;
        internal event PlantronicsDialPhoneNumberHandler DialPhoneNumber;
        internal event PlantronicsDialPhoneNumberHandler DialDtmf;

        internal PlantronicsWrapper()
        {
            m_sessionManager = new COMSessionManager();
            // The handler is subscribed once here and removed in Dispose.
            m_sessionManager.onCallStateChanged += OnCallStateChanged;
        }

        /// <summary>
        /// Read straight from the SDK's static flag rather than through the queue.
        /// </summary>
        internal bool IsHeadsetConnected => COMSessionManager.IsHeadsetAttached;

        /// <summary>The headset's audio goes to the soft phone call callId.</summary>
        internal void SetHeadsetConnectedAsync(string cyteRenPhoneId, string ucpPhoneId, int callId)
        {
            EnqueueSequentialAction(() =>
            {
                // Connecting the same call again does nothing, so the SDK is not told twice.
                if (callId == m_connectedCallId)
                {
                    return;
                }
                // Other known calls are ended first. With call 5 ringing and 7 connecting, 5 is
                // ended and both IDs reset before 7 is recorded. Connecting the ringing call 5
                // ends nothing and leaves 5 recorded as ringing as well.
                EndKnownCalls(callId);
                m_connectedCallId = callId;
                m_sessionManager.CallConnected(callId);
            }, nameof(SetHeadsetConnectedAsync));
        }

        /// <summary>The headset rings for callId and shows the caller.</summary>
        internal void SetHeadsetRingingAsync(string peerNumber, string peerName, int callId)
        {
            EnqueueSequentialAction(() =>
            {
                // A repeated ring for the same call is ignored. Ringing ends no other call, so a
                // connected call stays known.
                if (callId == m_ringingCallId)
                {
                    return;
                }
                m_ringingCallId = callId;
                m_sessionManager.IncomingCall(callId, peerNumber, peerName);
            }, nameof(SetHeadsetRingingAsync));
        }

        /// <summary>No call rings or runs on the headset any more.</summary>
        internal void SetHeadsetInactiveAsync()
        {
            // Passing -1 as the call to keep ends every known call and resets both IDs to -1.
            EnqueueSequentialAction(() => EndKnownCalls(-1), nameof(SetHeadsetInactiveAsync), true);
        }

        private void EndKnownCalls(int keepCallId)
        {
            foreach (var callId in new[] { m_ringingCallId, m_connectedCallId })
            {
                if (callId != -1 && callId != keepCallId)
                {
                    // Each failure is logged and the loop goes on, so one SDK error does not keep
                    // the other call from being ended.
                    try
                    {
                        m_sessionManager.CallEnded(callId);
                    }
                    catch (Exception e)
                    {
                        m_logger.Warn("Plantronics: end call {0}: {1}", callId, e.Message);
                    }
                }
            }
            // An ID survives only if it equals keepCallId. Every other ID becomes -1 whether or
            // not ending it succeeded.
            m_ringingCallId = keepCallId == m_ringingCallId ? m_ringingCallId : -1;
            m_connectedCallId = keepCallId == m_connectedCallId ? m_connectedCallId : -1;
        }

        private void OnCallStateChanged(COMCallEventArgs callEventArgs)
        {
            m_logger.Trace("Plantronics: {0} call {1} {2}", callEventArgs.Action, callEventArgs.CallId, callEventArgs.Number);
            // Actions not listed here are only logged above. Events without subscribers are
            // skipped by the null-conditional invoke.
            switch (callEventArgs.Action)
            {
                case COMCallAction.Accepted:
                    IncomingCallAccepted?.Invoke(callEventArgs.CallId);
                    break;
                case COMCallAction.Rejected:
                    IncomingCallRejected?.Invoke(callEventArgs.CallId);
                    break;
                case COMCallAction.Ended:
                    CallEnded?.Invoke(callEventArgs.CallId);
                    break;
                // For the dialling actions the SDK's Number carries the digits to pass on.
                case COMCallAction.DialPhoneNumber:
                    DialPhoneNumber?.Invoke(callEventArgs.Number);
                    break;
                case COMCallAction.DialDtmf:
                    DialDtmf?.Invoke(callEventArgs.Number);
                    break;
            }
        }

        /// <summary>
        /// Installed means the product's registry flag InstalledPlantronicsSDK under HKLM equals 1.
        /// </summary>
        internal static bool IsPlantronicsSdkInstalled()
        {
            try
            {
                using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                {
                    // The value must be a DWORD equal to 1. A missing key gives null and a missing
                    // value gives the default 0, so both count as not installed, as does a value
                    // of another type.
                    if (localMachine.OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT")?.GetValue("InstalledPlantronicsSDK", 0) is int installed && installed == 1)
                    {
                        m_logger.Trace("Installed");
                        return true;
                    }
                }
            }
            catch (Exception)
            {
                // no permission
            }
            m_logger.Trace("Not installed");
            return false;
        }

        /// <summary>
        /// This hides the base Dispose rather than overriding it, so it runs only when called
        /// through a PlantronicsWrapper reference. The base is disposed before the callback is
        /// detached and the session manager released.
        /// </summary>
        internal new void Dispose()
        {
            base.Dispose();
            m_sessionManager.onCallStateChanged -= OnCallStateChanged;
            m_sessionManager.Dispose();
        }
    }
}
