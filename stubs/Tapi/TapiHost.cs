// Stand-in for Windows' telephony service (TAPI) and the provider's native layer: it starts the
// managed provider as TSPI_providerEnumDevices/providerInit/lineOpen would, prints every LINE_*
// event the provider sends, and turns typed commands into the TSPI calls on lines and calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Cyteren.Tsp.Telephony;
using Cyteren.Tsp.Telephony.TapiCyterenBroker;

namespace TapiHost
{
    internal static class TapiHostProgram
    {
        private static readonly Dictionary<uint, string> MessageNames = new Dictionary<uint, string>
        {
            { 1, "LINE_CALLINFO" }, { 2, "LINE_CALLSTATE" }, { 7, "LINE_GENERATE" }, { 0x13, "LINE_CREATE" }, { 0x1F4, "LINE_NEWCALL" },
        };

        private static readonly Dictionary<uint, string> CallStateNames = new Dictionary<uint, string>();
        private static LineEventProcDelegate s_eventProc;
        private static int s_nextTapiCallHandle = 0x1000;
        private static TextWriter s_out = Console.Out;

        public static int Main(string[] args)
        {
            LineManager lineManager = Start(Console.Out);
            string command;
            while ((command = Console.ReadLine()) != null)
            {
                if (command.Trim() == "quit")
                {
                    break;
                }
                Execute(lineManager, command);
            }
            Stop(lineManager);
            return 0;
        }

        /// <summary>Closes every line (TSPI_lineClose), then shuts the provider down.</summary>
        public static void Stop(LineManager lineManager)
        {
            foreach (uint deviceId in DeviceIds(lineManager))
            {
                lineManager.LineClose(lineManager.FindById(deviceId).Handle);
            }
            lineManager.Dispose();
        }

        /// <summary>
        /// Starts the provider: the LineManager with a provider handle and the LINE_CREATE
        /// procedure, device ids from 0, and every line opened with the event procedure.
        /// </summary>
        public static unsafe LineManager Start(TextWriter output)
        {
            s_out = output;
            foreach (CallState state in Enum.GetValues(typeof(CallState)))
            {
                CallStateNames[(uint)state] = state.ToString();
            }
            s_eventProc = OnLineEvent;
            IntPtr eventProc = Marshal.GetFunctionPointerForDelegate(s_eventProc);
            var lineManager = new LineManager((HPROVIDER__*)0x10, eventProc);
            lineManager.InitLineDeviceIdBase(0);
            foreach (uint deviceId in DeviceIds(lineManager))
            {
                Line line = lineManager.FindById(deviceId);
                Print("line {0}: {1}", deviceId, line.Name);
                line.Open(new IntPtr(0x100 + (int)deviceId), eventProc);
            }
            return lineManager;
        }

        private static IEnumerable<uint> DeviceIds(LineManager lineManager)
        {
            for (uint deviceId = 0; deviceId < lineManager.GetNumLines(); deviceId++)
            {
                yield return deviceId;
            }
        }

        /// <summary>
        /// The event procedure TAPI gives the provider. For LINE_NEWCALL it writes TAPI's handle of
        /// the new call where param2 points, as TAPI does.
        /// </summary>
        private static unsafe void OnLineEvent(IntPtr htLine, IntPtr htCall, uint msg, UIntPtr param1, UIntPtr param2, UIntPtr param3)
        {
            if (msg == 0x1F4)
            {
                IntPtr newHandle = new IntPtr(System.Threading.Interlocked.Increment(ref s_nextTapiCallHandle));
                *(IntPtr*)param2.ToPointer() = newHandle;
                Print("{0} line=0x{1:X} driverCall=0x{2:X} tapiCall=0x{3:X}", MessageNames[msg], htLine.ToInt64(), param1.ToUInt64(), newHandle.ToInt64());
                return;
            }
            string name = MessageNames.TryGetValue(msg, out string known) ? known : "LINE_0x" + msg.ToString("X");
            string detail = msg == 2 && CallStateNames.TryGetValue(param1.ToUInt32(), out string state) ? state : "0x" + param1.ToUInt64().ToString("X");
            Print("{0} line=0x{1:X} tapiCall=0x{2:X} param1={3} param2=0x{4:X} param3=0x{5:X}", name, htLine.ToInt64(), htCall.ToInt64(), detail, param2.ToUInt64(), param3.ToUInt64());
        }

        private static void Print(string format, params object[] args)
        {
            lock (s_out)
            {
                s_out.WriteLine(format, args);
                s_out.Flush();
            }
        }

        /// <summary>
        /// One typed command: call LINE NUMBER, answer CALL, drop CALL, hold CALL, unhold CALL,
        /// transfer CALL HELDCALL, forward CALL NUMBER, dtmf CALL DIGITS, close CALL (CALL is the
        /// provider's call handle the events and "call" print).
        /// </summary>
        public static void Execute(LineManager lineManager, string command)
        {
            string[] words = command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }
            try
            {
                CallManager calls = lineManager.CallManager;
                switch (words[0])
                {
                    case "call":
                        IntPtr callHandle = IntPtr.Zero;
                        IntPtr tapiCallHandle = new IntPtr(System.Threading.Interlocked.Increment(ref s_nextTapiCallHandle));
                        lineManager.FindById(uint.Parse(words[1])).MakeCall(tapiCallHandle, 49, words[2], ref callHandle);
                        Print("call 0x{0:X} (tapiCall=0x{1:X})", callHandle.ToInt64(), tapiCallHandle.ToInt64());
                        break;
                    case "answer": calls.AnswerCall(Handle(words[1])); break;
                    case "drop": calls.DropCall(Handle(words[1])); break;
                    case "hold": calls.HoldCall(Handle(words[1])); break;
                    case "unhold": calls.ResumeCall(Handle(words[1])); break;
                    case "transfer": calls.TransferCall(Handle(words[1]), Handle(words[2])); break;
                    case "forward": calls.ForwardCall(Handle(words[1]), words[2]); break;
                    case "dtmf": Print("dtmf result 0x{0:X}", calls.GenerateDigits(Handle(words[1]), 1, words[2])); break;
                    case "close": calls.CloseCall(Handle(words[1])); break;
                    default: Print("unknown command: {0}", words[0]); return;
                }
                Print("ok");
            }
            catch (TapiException e)
            {
                Print("error 0x{0:X8}: {1}", e.ErrorCode, e.Message);
            }
        }

        private static IntPtr Handle(string text)
        {
            return new IntPtr(Convert.ToInt32(text, text.StartsWith("0x") ? 16 : 10));
        }
    }
}
