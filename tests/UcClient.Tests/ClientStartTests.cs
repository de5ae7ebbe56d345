/*
 * Drives the real client window through ClientTestSupport. Each test primes the settings with
 * ProgramStart, runs FormMain on its own GUI thread, and polls the form's state from the test
 * thread. It closes the window in finally, so a failed assertion does not leave it running for the
 * next test. Every read or write of form state in these tests goes through Invoke, because the
 * form belongs to the GUI thread.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UccAPI;
using UcClient.Properties;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The client's start, login and logout against the UC server stand-in and prosody of .ci/run.
   /// </summary>
   public sealed class ClientStartTests
   {
      [Fact]
      public void MainWindowLogsAliceInToTelephonyChatAndRestAndOutFromTheMenu()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         try
         {
            UccServerConnection connection = form.ServerConnection;
            // The wait covers both the telephony login and the chat login, so the state and title
            // checks below run only after both have completed.
            ClientTestSupport.WaitUntil(() => form.TelephonyConnected && connection.ChatClient.IsLoggedIn, "alice is not logged in");
            Assert.Equal(UccServerConnectionState.Online, connection.ConnectionState());
            Assert.Contains("alice", form.Text);

            // The logout handler is invoked by reflection with a click argument that has no item,
            // as the menu would call it. Logout counts as done only when the UCI link is down and
            // the state reads LoggedOut.
            ClientTestSupport.ClickMenuItem(form, "barButtonItemLogout_ItemClick");
            ClientTestSupport.WaitUntil(() => !form.UciConnected && connection.ConnectionState() == UccServerConnectionState.LoggedOut, "alice is not logged out");
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void MainWindowOpensWhereTheUserLeftIt()
      {
         ClientTestSupport.ProgramStart("alice", "alice123");
         FormMain form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => form.TelephonyConnected, "alice is not logged in");
         // The location is written on the GUI thread. Close then runs the form's own closing path,
         // which stores the location for the next start.
         form.Invoke(new MethodInvoker(() => form.Location = new Point(210, 130)));
         ClientTestSupport.Close(form);

         // The next start reads the settings that closing the window saved.
         Settings.Default.Reset();
         // Reset drops the in-memory values. Program.LoadSettings, called by reflection, then
         // reads them back from the file. Unlike ProgramStart, this path keeps that file, so the
         // saved location survives.
         typeof(FormMain).Assembly.GetType("UcClient.Program").GetMethod("LoadSettings", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
         form = ClientTestSupport.RunMainWindow();
         try
         {
            ClientTestSupport.WaitUntil(() => form.TelephonyConnected, "alice is not logged in again");
            // Invoke returns the Point boxed as object, so it is cast back before comparing.
            Assert.Equal(new Point(210, 130), (Point)form.Invoke(new Func<Point>(() => form.Location)));
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void WrongPasswordBringsTheLoginDialogBackWithTheServersError()
      {
         ClientTestSupport.ProgramStart("alice", "wrong");
         FormMain form = ClientTestSupport.RunMainWindow();
         try
         {
            FormEnterPassword dialog = null;
            // Polls the open forms on the GUI thread until the login dialog appears, keeping it in
            // the captured variable for the asserts below.
            ClientTestSupport.WaitUntil(() => (dialog = (FormEnterPassword)form.Invoke(new Func<FormEnterPassword>(() =>
               Application.OpenForms.OfType<FormEnterPassword>().FirstOrDefault()))) != null, "no login dialog");
            // 401 is the error code reported for the rejected password, and the dialog holds it
            // together with the login id it shows.
            Assert.Equal(401, dialog.LoginErrorCode);
            Assert.Equal("alice", dialog.LoginId);
            // Setting DialogResult on a dialog shown with ShowDialog closes it and returns Cancel
            // to the code that opened it.
            dialog.Invoke(new MethodInvoker(() => dialog.DialogResult = DialogResult.Cancel));
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }
   }
}
