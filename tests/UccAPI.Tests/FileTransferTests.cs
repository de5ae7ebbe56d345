/*
 * Sends a file of 10000 bytes from one logged-in client to another, checks the offer's name,
 * description and sender, accepts it into an inbox folder and compares the bytes. It then sends
 * the file again, rejects that offer and checks that the inbox still holds one file. Each side's
 * outcome is also checked through the chat text it sees, which names files by absolute file URI.
 * All files live under a fresh temporary folder that is deleted in finally.
 */
using System;
using System.IO;
using System.Linq;
using UccAPI;
using Xunit;
using static UccAPI.Tests.ChatTestSupport;

namespace UccAPI.Tests
{
   [Collection("servers")]
   public class FileTransferTests : IClassFixture<ChatHistoryFolder>
   {
      [Fact]
      public void FileIsAcceptedIntoAFolderOrRejected()
      {
         var folder = Path.Combine(Path.GetTempPath(), "UccAPI.Tests-files-" + Guid.NewGuid().ToString("N"));
         Directory.CreateDirectory(folder);
         var file = Path.Combine(folder, "report.txt");
         // (byte)i wraps every 256 values, so the content repeats 0 to 255, and a shifted or cut
         // copy fails the byte comparison.
         File.WriteAllBytes(file, Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray());
         var inbox = Path.Combine(folder, "inbox");
         try
         {
            using (var alice = LoggedIn("alice"))
            using (var bob = LoggedIn("bob"))
            {
               Until(() => alice.Connection.ChatClient.RosterManager.GetPresencesForJabberid(Bob).Any(), "alice sees bob online");
               alice.Connection.SendFile(Bob, file, "The report", false);
               var offer = bob.WaitFor<UccFileReceiveRequestEvent>();
               Assert.Equal("report.txt", offer.FilePath);
               Assert.Equal("The report", offer.Description);
               Assert.StartsWith(Alice + "/", offer.Sender);

               bob.Connection.AcceptFile(offer.StreamID, inbox);
               var received = Path.Combine(inbox, "report.txt");
               bob.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText == "File received: " + new Uri(received).AbsoluteUri, 30000);
               Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(received));
               alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.Outbound && e.ChatMessage.MessageText == "File sent: " + new Uri(file).AbsoluteUri, 30000);

               alice.Connection.SendFile(Bob, file, string.Empty, false);
               // Excluding the first StreamID keeps the first offer from matching this wait.
               var second = bob.WaitFor<UccFileReceiveRequestEvent>(e => e.StreamID != offer.StreamID);
               bob.Connection.RejectFile(second.StreamID);
               alice.WaitFor<UccChatMessageEvent>(e => e.ChatMessage.MessageText.StartsWith("The file was refused"), 30000);
               Assert.Single(Directory.GetFiles(inbox));
            }
         }
         finally
         {
            Directory.Delete(folder, true);
         }
      }
   }
}
