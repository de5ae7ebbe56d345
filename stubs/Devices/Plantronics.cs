// Stand-in for the Plantronics COM SDK's interop types (namespace Interop.Plantronics): the call
// event arguments the client's embedded event delegate names, and the session manager a soft phone
// tells its calls to and gets the headset's call buttons from.
// A headset is attached only when the environment variable PLANTRONICS_HEADSET names it (read at
// first use) or after COMSessionManager.AttachHeadset. The hardware side: PressAccept and PressEnd
// act as the user on the headset; RingingCallId and ActiveCallId show its state.
using System;
using System.Collections.Generic;

namespace Interop.Plantronics
{
    public enum COMCallAction
    {
        Accepted,
        Rejected,
        Ended,
        DialPhoneNumber,
        DialDtmf
    }

    public interface COMCallEventArgs
    {
        /// <summary>The soft phone's id of the call; -1 for dialling.</summary>
        int CallId { get; }
        COMCallAction Action { get; }
        /// <summary>Digits dialled on the headset, empty for the other actions.</summary>
        string Number { get; }
    }

    public class COMSessionManager : IDisposable
    {
        private class CallEventArgs : COMCallEventArgs
        {
            public int CallId { get; set; }
            public COMCallAction Action { get; set; }
            public string Number { get; set; } = string.Empty;
        }

        private static readonly object s_lock = new object();
        private static readonly List<COMSessionManager> s_managers = new List<COMSessionManager>();
        private static string s_headset = Environment.GetEnvironmentVariable("PLANTRONICS_HEADSET");

        public COMSessionManager()
        {
            lock (s_lock)
                s_managers.Add(this);
        }

        public event Action<COMCallEventArgs> onCallStateChanged;

        public static bool IsHeadsetAttached
        {
            get { lock (s_lock) return !string.IsNullOrEmpty(s_headset); }
        }

        public static int RingingCallId { get; private set; } = -1;
        public static int ActiveCallId { get; private set; } = -1;

        /// <summary>The headset rings for callId.</summary>
        public void IncomingCall(int callId, string number, string name)
        {
            lock (s_lock)
            {
                CheckAttached();
                RingingCallId = callId;
            }
        }

        /// <summary>The headset's audio is in callId; a ringing call of that id stops ringing.</summary>
        public void CallConnected(int callId)
        {
            lock (s_lock)
            {
                CheckAttached();
                if (RingingCallId == callId)
                    RingingCallId = -1;
                ActiveCallId = callId;
            }
        }

        /// <summary>callId rings or runs no more on the headset.</summary>
        public void CallEnded(int callId)
        {
            lock (s_lock)
            {
                CheckAttached();
                if (RingingCallId == callId)
                    RingingCallId = -1;
                if (ActiveCallId == callId)
                    ActiveCallId = -1;
            }
        }

        public void Dispose()
        {
            lock (s_lock)
                s_managers.Remove(this);
        }

        public static void AttachHeadset(string name)
        {
            lock (s_lock)
                s_headset = name;
        }

        public static void DetachHeadset()
        {
            lock (s_lock)
            {
                s_headset = null;
                RingingCallId = ActiveCallId = -1;
            }
        }

        public static void PressAccept()
        {
            Raise(COMCallAction.Accepted, RingingCallId);
        }

        public static void PressEnd()
        {
            Raise(COMCallAction.Ended, ActiveCallId);
        }

        private static void Raise(COMCallAction action, int callId)
        {
            List<COMSessionManager> managers;
            lock (s_lock)
            {
                CheckAttached();
                if (callId == -1)
                    return; // nothing rings or runs that the button could act on
                managers = new List<COMSessionManager>(s_managers);
            }
            var args = new CallEventArgs { CallId = callId, Action = action };
            foreach (var manager in managers)
                manager.onCallStateChanged?.Invoke(args);
        }

        private static void CheckAttached()
        {
            if (string.IsNullOrEmpty(s_headset))
                throw new InvalidOperationException("No headset attached");
        }
    }
}
