using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace UccAPI.Tests
{
   /// <summary>
   /// A user's desk phone: it has no client of its own, the server learns of its hook from the UCI message
   /// "device answer" (see the UC server stand-in's README lines), sent here on a UCI connection of that user.
   /// </summary>
   public static class DeskPhone
   {
      public static void Answer(string loginId, string uciCallId)
      {
         Send(loginId, $"\"op\":\"device\",\"method\":\"answer\",\"args\":[\"{uciCallId}\"]");
      }

      /// <summary>Logs in on a UCI connection of its own and sends one message (its fields after the id).</summary>
      internal static void Send(string loginId, string fields)
      {
         using (var tcp = new TcpClient(TestClient.Host, TestClient.Port("UCC_UCI_PORT", 7222)))
         {
            var reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
            var writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
            writer.WriteLine($"{{\"id\":1,\"op\":\"login\",\"args\":[\"{loginId}\",\"{loginId}123\"]}}");
            writer.WriteLine($"{{\"id\":2,{fields}}}");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
               if (line.Contains("\"error\""))
               {
                  throw new InvalidOperationException(line);
               }
               if (line.StartsWith("{\"re\":2"))
               {
                  return;
               }
            }
            throw new IOException("UCI connection closed");
         }
      }
   }
}
