using System;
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
   /// The client as Program.Main starts it (settings, localization, skins, FormMain on the GUI
   /// thread), against the UC server stand-in and prosody of .ci/run.
   /// </summary>
   public sealed class ClientStartTests
   {
      private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

      private static void ProgramStart(string loginId, string password)
      {
         foreach (string step in new[] { "LoadSettings", "InitializeLocalization", "InitializeDevExpressUiAndSkins" })
         {
            typeof(FormMain).Assembly.GetType("UcClient.Program").GetMethod(step, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
         }
         Settings.Default.NetworkHost = "localhost";
         Settings.Default.LoginID = loginId;
         Settings.Default.UseSoftPhone = false;
         Settings.Default.SavePassword = true;
         Settings.Default.ProtectedPassword = PasswordEncryption.ProctectSecureString(PasswordEncryption.StringToSecureString(password));
      }

      /// <summary>FormMain on its own GUI thread, as Application.Run in Main runs it.</summary>
      private static FormMain RunMainWindow()
      {
         FormMain form = null;
         var created = new ManualResetEventSlim();
         var thread = new Thread(() =>
         {
            form = new FormMain();
            // The closing form starts a timer that kills the process; the tests' host stays.
            form.FormClosed += (s, e) => ((System.Windows.Forms.Timer)typeof(FormMain).GetField("selfDestructTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Stop();
            form.Load += (s, e) => created.Set();
            Application.Run(form);
         }) { Name = "MainGUI" };
         thread.SetApartmentState(ApartmentState.STA);
         thread.Start();
         Assert.True(created.Wait(Timeout), "main window did not load");
         return form;
      }

      private static void WaitUntil(Func<bool> condition, string what)
      {
         DateTime end = DateTime.Now + Timeout;
         while (!condition())
         {
            Assert.True(DateTime.Now < end, what);
            Thread.Sleep(100);
         }
      }

      private static void Close(FormMain form)
      {
         form.Invoke(new MethodInvoker(() =>
         {
            typeof(FormMain).GetField("m_quitAppRequested", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
            form.Close();
         }));
      }

      private static void ClickMenuItem(FormMain form, string handler)
      {
         form.Invoke(new MethodInvoker(() => typeof(FormMain).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { form, new DevExpress.XtraBars.ItemClickEventArgs(null) })));
      }

      [Fact]
      public void MainWindowLogsAliceInToTelephonyChatAndRestAndOutFromTheMenu()
      {
         ProgramStart("alice", "alice123");
         FormMain form = RunMainWindow();
         try
         {
            UccServerConnection connection = form.ServerConnection;
            WaitUntil(() => form.TelephonyConnected && connection.ChatClient.IsLoggedIn, "alice is not logged in");
            Assert.Equal(UccServerConnectionState.Online, connection.ConnectionState());
            Assert.Contains("alice", form.Text);

            ClickMenuItem(form, "barButtonItemLogout_ItemClick");
            WaitUntil(() => !form.UciConnected && connection.ConnectionState() == UccServerConnectionState.LoggedOut, "alice is not logged out");
         }
         finally
         {
            Close(form);
         }
      }

      [Fact]
      public void WrongPasswordBringsTheLoginDialogBackWithTheServersError()
      {
         ProgramStart("alice", "wrong");
         FormMain form = RunMainWindow();
         try
         {
            FormEnterPassword dialog = null;
            WaitUntil(() => (dialog = (FormEnterPassword)form.Invoke(new Func<FormEnterPassword>(() =>
               Application.OpenForms.OfType<FormEnterPassword>().FirstOrDefault()))) != null, "no login dialog");
            Assert.Equal(401, dialog.LoginErrorCode);
            Assert.Equal("alice", dialog.LoginId);
            dialog.Invoke(new MethodInvoker(() => dialog.DialogResult = DialogResult.Cancel));
         }
         finally
         {
            Close(form);
         }
      }
   }
}
