using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using UccAPI;
using UcClient.Properties;
using Xunit;

// One client at a time: the tests share the settings, the servers' users and the X display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UcClient.Tests
{
   /// <summary>
   /// The client as Program.Main starts it (settings, localization, skins, FormMain on the GUI
   /// thread), against the UC server stand-in and prosody of .ci/run.
   /// </summary>
   internal static class ClientTestSupport
   {
      internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

      internal static void ProgramStart(string loginId, string password)
      {
         // Each test starts as a first start: no saved settings or panel layout of an earlier test.
         string settingsDirectory = UccSettingsUtils.UccSettingsLoader.GetSettingsDirectory("UccClient");
         foreach (string file in new[] { "user.config", "PanelLayout.txt" })
         {
            System.IO.File.Delete(System.IO.Path.Combine(settingsDirectory, file));
         }
         Settings.Default.Reset();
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
      internal static FormMain RunMainWindow()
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

      internal static void WaitUntil(Func<bool> condition, string what)
      {
         DateTime end = DateTime.Now + Timeout;
         while (!condition())
         {
            Assert.True(DateTime.Now < end, what);
            Thread.Sleep(100);
         }
      }

      internal static void Close(FormMain form)
      {
         form.Invoke(new MethodInvoker(() =>
         {
            typeof(FormMain).GetField("m_quitAppRequested", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
            form.Close();
         }));
      }

      /// <summary>The text of the tray icon's last balloon.</summary>
      internal static string BalloonText(FormMain form)
      {
         return (string)form.Invoke(new Func<string>(() => (string)typeof(FormMain).GetField("m_lastStatusMessage", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)));
      }

      internal static void ClickMenuItem(FormMain form, string handler)
      {
         form.Invoke(new MethodInvoker(() => typeof(FormMain).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(form, new object[] { form, new DevExpress.XtraBars.ItemClickEventArgs(null) })));
      }
   }
}
