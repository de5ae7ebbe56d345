/*
 * Seeds the registry keys and values that a UC client installation leaves behind, runs the
 * clean-up tool's button handler and checks that the keys are gone and written to the log. Form1
 * is shown and the private click handler is called through reflection. Meanwhile a timer closes
 * any other open form, so the confirmation box shown during the clean-up does not block the test.
 * The log path is then read from a private static field of CleanupProtocol, and each removed item
 * is looked up in the log text, ignoring case.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CleanupInstallation.Tests
{
   public class CleanupTests
   {
      const string SquishedUpgradeCode = "9E5AE01FC7F3EED4F8E3DA134DC51FE1";
      const string SquishedProductCode = "87654321DCBA10FE32547698BADCFE10";

      /// <summary>
      /// Seeding and checking both use the 64-bit view, so they look at the same keys whatever the
      /// bitness of the test process.
      /// </summary>
      static RegistryKey Base(RegistryHive hive) => RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);

      [Fact]
      public void CleanUpRemovesSeededKeysAndLogsThem()
      {
         Base(RegistryHive.LocalMachine).CreateSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT").SetValue("RegistryServiceTcpBinding", "net.tcp://localhost:1/");
         Base(RegistryHive.ClassesRoot).CreateSubKey(@"cyteren.callto\shell");
         // Under Installer\UpgradeCodes the value names are packed product codes, so this value
         // links the seeded upgrade code to the Products key seeded next.
         Base(RegistryHive.ClassesRoot).CreateSubKey(@"Installer\UpgradeCodes\" + SquishedUpgradeCode).SetValue(SquishedProductCode, "");
         Base(RegistryHive.ClassesRoot).CreateSubKey(@"Installer\Products\" + SquishedProductCode + @"\SourceList");
         RegistryKey user = Base(RegistryHive.Users).CreateSubKey("S-1-5-21-cleanup-test");
         user.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").SetValue("CyterenUcClient", "client.exe");
         // A second value in the same Run key checks that the clean-up deletes only the client's
         // entry and keeps the key and its other values.
         user.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").SetValue("Other", "other.exe");

         // Mono's shell execute does not hand a document to xdg-open, so ShowLog's Process.Start
         // throws while the form closes; the handler keeps that from ending the message loop.
         Exception closingError = null;
         Application.ThreadException += (s, e) => closingError = e.Exception;
         var form = new Form1();
         form.Show();
         // Closes the confirmation message box once the clean-up shows it.
         var timer = new Timer { Interval = 200 };
         // ToList copies the forms first because closing one changes Application.OpenForms while
         // it is being enumerated.
         timer.Tick += (s, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList()) open.Close(); };
         timer.Start();
         // Invoke runs the handler synchronously; the message box it shows runs a modal loop that
         // keeps dispatching Tick, which lets the timer close the box.
         typeof(Form1).GetMethod("buttonCleanUp_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { form, EventArgs.Empty });
         timer.Stop();

         Assert.Null(Base(RegistryHive.LocalMachine).OpenSubKey(@"SOFTWARE\CYTEREN\UC_CLIENT"));
         Assert.Null(Base(RegistryHive.ClassesRoot).OpenSubKey("cyteren.callto"));
         Assert.Null(Base(RegistryHive.ClassesRoot).OpenSubKey(@"Installer\UpgradeCodes\" + SquishedUpgradeCode));
         Assert.Null(Base(RegistryHive.ClassesRoot).OpenSubKey(@"Installer\Products\" + SquishedProductCode));
         RegistryKey run = Base(RegistryHive.Users).OpenSubKey(@"S-1-5-21-cleanup-test\Software\Microsoft\Windows\CurrentVersion\Run");
         Assert.Null(run.GetValue("CyterenUcClient"));
         Assert.Equal("other.exe", run.GetValue("Other"));

         string logFile = (string)typeof(Form1).Assembly.GetType("CleanupInstallation.CleanupProtocol")
            .GetField("m_logFileName", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
         string log = File.ReadAllText(logFile);
         Assert.Contains(@"SOFTWARE\CYTEREN\UC_CLIENT", log, StringComparison.OrdinalIgnoreCase);
         Assert.Contains("cyteren.callto", log, StringComparison.OrdinalIgnoreCase);
         // The packed form reverses the first three GUID groups and swaps the two digits of each
         // byte in the last two, so 12345678 becomes 87654321, abcd becomes dcba, ef01 becomes
         // 10fe, 2345 becomes 3254 and 6789abcdef01 becomes 7698badcfe10.
         Assert.Contains("Installed product code 12345678-abcd-ef01-2345-6789abcdef01 / " + SquishedProductCode, log, StringComparison.OrdinalIgnoreCase);
         Assert.Contains(@"Products\" + SquishedProductCode, log, StringComparison.OrdinalIgnoreCase);
         Assert.Contains(@"Run\CyterenUcClient", log, StringComparison.OrdinalIgnoreCase);
         Assert.True(closingError == null || closingError is System.ComponentModel.Win32Exception, closingError?.ToString());
      }
   }
}
