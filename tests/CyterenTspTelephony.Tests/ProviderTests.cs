using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Cyteren.Tsp.Telephony;
using TapiHost;
using UccAPI;
using UccAPI.Tests;
using UcClient;
using UcClient.Tests;
using Xunit;

namespace CyterenTspTelephony.Tests
{
   /// <summary>
   /// The TAPI provider as the driver (stubs/Tapi) starts it, with the registry service and a
   /// client logged in as alice that registers there; bob on his desk phone.
   /// </summary>
   public sealed class ProviderTests
   {
      /// <summary>What the driver prints, a line at a time.</summary>
      private sealed class Output : TextWriter
      {
         private readonly List<string> m_lines = new List<string>();

         public override Encoding Encoding => Encoding.UTF8;

         /// <summary>
         /// WriteLine and Line take the same lock, because Line reads the list while the driver may
         /// still be adding to it.
         /// </summary>
         public override void WriteLine(string value)
         {
            lock (m_lines)
               m_lines.Add(value);
         }

         /// <summary>The first line printed that starts with start and holds all of parts.</summary>
         public string Line(string start, params string[] parts)
         {
            string found = null;
            // Polls until a match appears and returns the first match in print order, so two calls
            // with the same arguments return the same line; the two reads of the call line below
            // rely on that.
            ClientTestSupport.WaitUntil(() =>
            {
               lock (m_lines)
                  found = m_lines.FirstOrDefault(line => line.StartsWith(start, StringComparison.Ordinal) && parts.All(line.Contains));
               return found != null;
            }, "no line " + start + " " + string.Join(" ", parts));
            return found;
         }
      }

      [Fact]
      public void RegisteredClientsLinePlacesDropsAndReceivesCalls()
      {
         var registryService = new UccApiRegistryService.UccApiRegistryWindowsService();
         registryService.Open();
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         LineManager lines = null;
         using (TestClient bob = TestClient.LoggedIn("bob", chat: false))
         {
            try
            {
               ClientTestSupport.WaitUntil(() => form.TelephonyConnected, "alice is not logged in");
               var output = new Output();
               lines = TapiHostProgram.Start(output);
               output.Line("line 0: ");
               Line line = lines.FindById(0);
               ClientTestSupport.WaitUntil(() => line.WcInfo.WindowsUserName == Environment.UserName && line.Connection != null && line.Connection.ServiceAvailable,
                  "the line does not reach alice's client");

               TapiHostProgram.Execute(lines, "call 0 10W2");
               output.Line("error 0x80000048: Could not parse destination number.");

               TapiHostProgram.Execute(lines, "call 0 102");
               // The TAPI call id is the text after the first '=' without the trailing ')', and
               // the handle is the second space-separated word, so a line shaped as call 0x10
               // (tapiCall=7) gives 7 and 0x10.
               string tapiCall = output.Line("call 0x").Split('=')[1].TrimEnd(')');
               string callHandle = output.Line("call 0x").Split(' ')[1];
               output.Line("LINE_CALLSTATE", "tapiCall=" + tapiCall, "Proceeding");
               UccCall ringing = null;
               ClientTestSupport.WaitUntil(() => (ringing = bob.Connection.GetActiveCalls().FirstOrDefault()) != null, "bob's phone does not ring");
               DeskPhone.Answer("bob", ringing.UciCallId);
               output.Line("LINE_CALLSTATE", "tapiCall=" + tapiCall, "param1=Connected");
               TapiHostProgram.Execute(lines, "drop " + callHandle);
               output.Line("LINE_CALLSTATE", "tapiCall=" + tapiCall, "param1=Disconnected");

               // The dropped call has ended on both phones before bob calls back.
               ClientTestSupport.WaitUntil(() => !bob.Connection.GetActiveCalls().Any() && !form.ServerConnection.GetActiveCalls().Any(), "the dropped call does not end");
               bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsUserInput, false);
               // The new call's TAPI id is the text after the last '=' of the LINE_NEWCALL line.
               string incoming = output.Line("LINE_NEWCALL").Split('=').Last();
               output.Line("LINE_CALLSTATE", "tapiCall=" + incoming, "param1=Offering");
               bob.Connection.HangupCall(bob.Connection.GetActiveCalls().First().UciCallId);
            }
            finally
            {
               // lines is still null if the test fails before the host starts; bob's client is
               // disposed only after this block, when the using statement ends.
               if (lines != null)
                  TapiHostProgram.Stop(lines);
               ClientTestSupport.Close(form);
               registryService.Close();
            }
         }
      }
   }
}
