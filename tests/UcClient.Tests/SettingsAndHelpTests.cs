/*
 * These tests start the client as Program.Main would, with NLog configured first, and then drive
 * the form's private menu handlers through reflection. Handlers that open modal dialogs are queued
 * with BeginInvoke through Later. This leaves the test thread free to find each dialog with
 * WaitForForm and close it with Answer. AnswerMessageBox reads a message box's text in the same
 * way. Each test puts back what it changed, such as a settings flag, the NLog configuration, a
 * changed password or an updates folder, and closes the form in finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using NLog;
using UccAPI;
using UccNlog;
using UcClient.Properties;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The main window's settings, password and Help menu jobs, as a user runs them from the menus.
   /// </summary>
   public sealed class SettingsAndHelpTests
   {
      [Fact]
      public void SettingChangedInTheSettingsDialogIsSavedAndApplied()
      {
         FormMain form = StartLoggedIn("alice", "alice123");
         try
         {
            // Later is needed because the settings dialog is modal. The arguments fill the
            // handler's sender and event-args parameters.
            Later(form, "barButtonItemSettings_ItemClick", form, new DevExpress.XtraBars.ItemClickEventArgs(null));
            FormSettings settings = WaitForForm<FormSettings>(form);
            form.Invoke(new MethodInvoker(() =>
            {
               // Controls are found by their resource captions, so a changed resource string
               // changes what is matched.
               Controls<CheckBox>(settings).Single(box => box.Text == UccUtils.GetString("SettingsShowWindowTopmost")).Checked = true;
               Controls<Button>(settings).Single(button => button.Text == UccUtils.GetString("ButtonOk")).PerformClick();
            }));
            // TopMost is read on the GUI thread, and the poll covers the time the OK handler
            // takes.
            ClientTestSupport.WaitUntil(() => (bool)form.Invoke(new Func<bool>(() => form.TopMost)), "the window is not topmost");
            // The flag is reset in memory and then reloaded from user.config, which proves the
            // true value was written to the file and not only held in memory.
            Settings.Default.ShowWindowTopmost = false;
            UccSettingsUtils.UccSettingsLoader.LoadSettings(Settings.Default, "UccClient", "user.config");
            Assert.True(Settings.Default.ShowWindowTopmost);
         }
         finally
         {
            // Only the in-memory value is reset, so later tests in this process do not start with
            // a topmost window.
            Settings.Default.ShowWindowTopmost = false;
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void WebLinksSavedInTheSettingsShowInTheMainMenuAndCallActionLinksOpenOncePerCallAndTrigger()
      {
         FormMain form = StartLoggedIn("alice", "alice123");
         // The ${message} layout keeps only the message text, so whole log lines can be compared
         // below.
         var log = new NLog.Targets.MemoryTarget { Layout = "${message}" };
         NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(log, LogLevel.Info); // Mono has no browser: the attempt is logged
         try
         {
            Later(form, "barButtonItemSettings_ItemClick", form, new DevExpress.XtraBars.ItemClickEventArgs(null));
            FormSettings settings = WaitForForm<FormSettings>(form);
            form.Invoke(new MethodInvoker(() =>
            {
               // The multiline boxes are taken in enumeration order: the first holds menu links,
               // the second holds call action links.
               TextBox[] links = Controls<TextBox>(settings).Where(box => box.Multiline).ToArray();
               // IsInputKey returning true for Enter means Return adds a line instead of
               // triggering the dialog's default button.
               Assert.True((bool)typeof(TextBox).GetMethod("IsInputKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(links[0], new object[] { Keys.Enter }), "Return does not start a new line");
               links[0].Text = "http://localhost/intranet";
               // Each line is an event name followed by a URL in which {number} stands for the
               // peer's number.
               links[1].Lines = new[] { "ringing http://localhost/crm?ringing={number}", "connected http://localhost/crm?connected={number}", "hangup http://localhost/crm?hangup={number}" };
               Controls<Button>(settings).Single(button => button.Text == UccUtils.GetString("ButtonOk")).PerformClick();
            }));
            // The Functions submenu's caption is read from the private field and then looked for
            // among the main menu strip's items.
            string functions = ((DevExpress.XtraBars.BarItem)typeof(FormMain).GetField("barSubItemFunctions", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Caption;
            ClientTestSupport.WaitUntil(() => (bool)form.Invoke(new Func<bool>(() => form.MainMenuStrip.Items.OfType<ToolStripMenuItem>()
               .Any(item => item.Text == functions && item.Available && item.DropDownItems.Cast<ToolStripItem>().Any(link => link.Text == "http://localhost/intranet")))), "the web link is not in the main menu");

            using (UccAPI.Tests.TestClient bob = UccAPI.Tests.TestClient.LoggedIn("bob", chat: false))
            {
               string bobId = bob.Connection.PlaceCallEx("101", UccPhoneNumberSource.IsFromUnknownSource, false);
               UccCall call = null;
               // Captures the call that rings at the first login, so that it can be answered, held
               // and resumed.
               ClientTestSupport.WaitUntil(() => (call = form.ServerConnection.GetActiveCalls().SingleOrDefault(c => c.CallState == UccCallState.CallStateRinging)) != null, "bob's call does not ring at alice");
               // Single asserts that only one call is active at the first login while waiting for
               // the given state.
               Action<UccCallState> waitFor = state => ClientTestSupport.WaitUntil(() => form.ServerConnection.GetActiveCalls().Single().CallState == state, "alice's call is not " + state);
               // The call is answered through the desk phone helper rather than through the
               // client.
               UccAPI.Tests.DeskPhone.Answer("alice", call.UciCallId);
               waitFor(UccCallState.CallStateConnected);
               form.ServerConnection.Hold(call.UciCallId);
               waitFor(UccCallState.CallStateParked);
               form.ServerConnection.Resume(call.UciCallId, string.Empty); // connected a second time: its links stay opened once
               waitFor(UccCallState.CallStateConnected);
               bob.Connection.HangupCall(bobId);
               // Polls the log for the hangup link, the last of the three.
               ClientTestSupport.WaitUntil(() => log.Logs.Contains("Open web link http://localhost/crm?hangup=102"), "the hangup link is not opened");
               form.Invoke(new MethodInvoker(() => { })); // the events before are handled
               Assert.Equal(new[] { "ringing=102", "connected=102", "hangup=102" }, log.Logs.Where(line => line.StartsWith("Open web link http://localhost/crm?")).Select(line => line.Substring(line.IndexOf('?') + 1)));
            }
         }
         finally
         {
            // Dropping the configuration removes the memory target, so later tests do not log into
            // it.
            NLog.LogManager.Configuration = null;
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void DavesExpiredPasswordAsksForANewOneRefusesAWrongOldOneAndLogsInWithTheNewOne()
      {
         // The dave login starts with an expired password, so the first login is refused.
         ClientTestSupport.ProgramStart("dave", "dave123");
         FormMain form = ClientTestSupport.RunMainWindow();
         bool changed = false;
         try
         {
            // The server refuses the login with 10006 and its text, which FormMain shows before the change dialog.
            Assert.Equal("The password has expired and must be changed.", AnswerMessageBox(form, DialogResult.OK));
            // A wrong old password must be refused with the server's login error text.
            SubmitPasswordChange(form, WaitForForm<FormChangePassword>(form), "wrong", "dave-new", "dave-new");
            Assert.Contains("wrong login or password", AnswerMessageBox(form, DialogResult.OK));
            // The filter on an empty old password picks the freshly opened dialog, not the one
            // that is still closing.
            SubmitPasswordChange(form, WaitForForm<FormChangePassword>(form, d => d.OldPassword.Length == 0), "dave123", "dave-new", "dave-new");
            Assert.Equal(UccUtils.GetString("MessageLoginWithNewPassword"), AnswerMessageBox(form, DialogResult.OK));
            // Set only after the server accepted the change, so finally reverts the password only
            // when it was really changed.
            changed = true;
            FormEnterPassword login = WaitForForm<FormEnterPassword>(form);
            form.Invoke(new MethodInvoker(() => login.Password = "dave-new"));
            Answer(form, login, DialogResult.OK);
            // Both telephony and the server connection must be online with the new password.
            ClientTestSupport.WaitUntil(() => form.TelephonyConnected && form.ServerConnection.ConnectionState() == UccServerConnectionState.Online, "dave is not logged in with the new password");
         }
         finally
         {
            if (changed)
            {
               var restored = new ManualResetEventSlim();
               RestApiResult result = null;
               // Sets the password back to the old one through the REST API. The callback stores
               // the result and signals the wait.
               form.ServerConnection.RestApiWrapper.ChangePasswordAsync("dave", Secure("dave-new"), Secure("dave123"), r => { result = r; restored.Set(); });
               // If the wait times out, result stays null and the assertion below fails.
               restored.Wait(ClientTestSupport.Timeout);
               Assert.True(result != null && result.Succeeded, "dave's password is not put back");
            }
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void PasswordChangeRefusesUnequalNewPasswords()
      {
         FormMain form = StartLoggedIn("carol", "carol123");
         try
         {
            // The method is invoked with 0 and null as its arguments; it opens a message box
            // first, which is answered next.
            Later(form, "PromptPasswordChangeAndLogin", 0, null);
            AnswerMessageBox(form, DialogResult.OK);
            FormChangePassword dialog = WaitForForm<FormChangePassword>(form);
            // The new and confirm passwords differ, which must be refused before anything is sent.
            SubmitPasswordChange(form, dialog, "carol123", "carol-new", "carol-other");
            Assert.Equal(UccUtils.GetString("MessagePasswordsDoNotMatch"), AnswerMessageBox(form, DialogResult.OK));
            Answer(form, dialog, DialogResult.Cancel);
            // Cancelling the login prompt can end the client, which is why finally checks
            // IsDisposed.
            Answer(form, WaitForForm<FormEnterPassword>(form), DialogResult.Cancel);
         }
         finally
         {
            if (!form.IsDisposed)
               ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void LoggingItemsSetNLogsLevelAndSendLogFilesWritesAZipWithTheLog()
      {
         FormMain form = StartLoggedIn("alice", "alice123");
         try
         {
            // ClickMenuItem runs the handler, and the threshold is asserted right after, so each
            // item must set the level at once.
            ClientTestSupport.ClickMenuItem(form, "barButtonItemErrorLogging_ItemClick");
            Assert.Equal(LogLevel.Error, LogManager.GlobalThreshold);
            ClientTestSupport.ClickMenuItem(form, "barCheckItemStandardLogging_ItemClick");
            Assert.Equal(LogLevel.Info, LogManager.GlobalThreshold);
            ClientTestSupport.ClickMenuItem(form, "barCheckItemDebugLogging_ItemClick");
            Assert.Equal(LogLevel.Trace, LogManager.GlobalThreshold);
            // Flushed so that the log file has content before it is zipped.
            LogManager.Flush();

            string supportFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "UCC Client Support");
            // One second is subtracted so a zip written within the same second still counts.
            // Single fails if more than one zip is that new.
            DateTime before = DateTime.Now.AddSeconds(-1);
            ClientTestSupport.ClickMenuItem(form, "barButtonSendLogFiles_ItemClick");
            string zip = Directory.GetFiles(supportFolder, "*.zip").Single(file => File.GetLastWriteTime(file) >= before);
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
               // Backslashes are normalized so entries match on either separator, and the log
               // entry must not be empty.
               Assert.Contains(archive.Entries, entry => entry.FullName.Replace('\\', '/').Contains("UccClient/logs/") && entry.Length > 0);
            }
            // Removes the zip so the next run's Single finds only its own file.
            File.Delete(zip);
         }
         finally
         {
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void SoundTestPlaysTheShippedRingingWaveAndTheClientGoesOn()
      {
         FormMain form = StartLoggedIn("alice", "alice123");
         // Kept to restore the working folder in finally, since the test changes it.
         string workingFolder = Environment.CurrentDirectory;
         try
         {
            Environment.CurrentDirectory = Path.GetTempPath(); // started from another folder than the application's
            // The phone client's private notification player is read by reflection so its
            // PlaybackStopped event can be observed.
            var player = (UccSoundPlayer)typeof(UccPhoneClient).GetField("m_notificationSoundPlayer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form.ServerConnection.PhoneClient);
            var played = new ManualResetEventSlim();
            player.PlaybackStopped += (sender, e) => played.Set(); // raised when a wave the engine took has ended
            ClientTestSupport.ClickMenuItem(form, "barButtonItemSoundTest_ItemClick");
            // The wave must finish within the shared timeout, even with a working folder that is
            // not the application's.
            Assert.True(played.Wait(ClientTestSupport.Timeout), "the ringing wave is not played");
            // The client must still be connected after the sound test.
            Assert.True(form.TelephonyConnected);
         }
         finally
         {
            Environment.CurrentDirectory = workingFolder;
            ClientTestSupport.Close(form);
         }
      }

      [Fact]
      public void CheckForUpdatesOffersTheUpdateServersNewerBuildOrSaysThereIsNone()
      {
         // The tests' build folder (not the shadow copy xunit runs), five levels below the worktree.
         string updates = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SettingsAndHelpTests).Assembly.CodeBase).LocalPath),
            "../../../../../stubs/UccServer/bin/Debug/net48/updates"));
         FormMain form = StartLoggedIn("alice", "alice123");
         try
         {
            Later(form, "barButtonItemCheckForUpdate_ItemClick", form, new DevExpress.XtraBars.ItemClickEventArgs(null));
            // With no updates folder present, the check must report that no update is available.
            Assert.Equal(UccUtils.GetString("AutoUpdateMessageNoUpdateAvailable"), AnswerMessageBox(form, DialogResult.OK));

            Directory.CreateDirectory(Path.Combine(updates, "99.1.0.0"));
            File.WriteAllText(Path.Combine(updates, "99.1.0.0", "UcClientSetup.exe"), "setup");
            Later(form, "barButtonItemCheckForUpdate_ItemClick", form, new DevExpress.XtraBars.ItemClickEventArgs(null));
            FormAutoUpdate offer = WaitForForm<FormAutoUpdate>(form);
            Assert.Equal("99.1.0.0", offer.UpdateVersion);
            Answer(form, offer, DialogResult.Cancel);
         }
         finally
         {
            // Deletes the whole updates folder, so the next run starts again with no update
            // available.
            if (Directory.Exists(updates))
               Directory.Delete(updates, true);
            ClientTestSupport.Close(form);
         }
      }

      /// <summary>The client as Program.Main starts it, NLog first, logged in.</summary>
      private static FormMain StartLoggedIn(string loginId, string password)
      {
         // NLog is configured before login, as Program.Main does, so the logging tests see the
         // client's real configuration.
         NLogConfigurator.Configure("UccClient", true, Settings.Default.MaxCountArchiveFiles);
         ClientTestSupport.ProgramStart(loginId, password);
         FormMain form = ClientTestSupport.RunMainWindow();
         ClientTestSupport.WaitUntil(() => form.TelephonyConnected && form.ServerConnection.ConnectionState() == UccServerConnectionState.Online, loginId + " is not logged in");
         return form;
      }

      /// <summary>Fills the password change dialog and presses OK; OK may open a message box, so the click is not waited for.</summary>
      private static void SubmitPasswordChange(FormMain form, FormChangePassword dialog, string oldPassword, string newPassword, string confirmPassword)
      {
         // BeginInvoke is used so that a message box opened by OK does not block the test thread.
         form.BeginInvoke(new MethodInvoker(() =>
         {
            // The dialog's text boxes are private, so they are set through reflection.
            SetField(dialog, "m_textBoxOldPassword", oldPassword);
            SetField(dialog, "m_textBoxNewPassword", newPassword);
            SetField(dialog, "m_textBoxConfirmPassword", confirmPassword);
            Controls<Button>(dialog).Single(button => button.Text == UccUtils.GetString("ButtonOk")).PerformClick();
         }));
      }

      /// <summary>Calls a FormMain method on the GUI thread without waiting: it opens modal dialogs.</summary>
      private static void Later(FormMain form, string method, params object[] args)
      {
         // The method is looked up by name among the non-public instance methods; args are passed
         // on unchanged.
         form.BeginInvoke(new MethodInvoker(() => typeof(FormMain).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args)));
      }

      /// <summary>Waits for the modal dialog; once it runs modal, it takes answers.</summary>
      private static T WaitForForm<T>(FormMain form, Func<T, bool> match = null) where T : Form
      {
         T found = null;
         // Only visible modal forms count, so a dialog that is still closing or not yet shown is
         // skipped. The optional match narrows the result further.
         ClientTestSupport.WaitUntil(() => (found = (T)form.Invoke(new Func<T>(() =>
            Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f.Modal && (match == null || match(f)))))) != null, "no " + typeof(T).Name);
         return found;
      }

      /// <summary>Closes the dialog with that result, again until it is gone.</summary>
      private static void Answer(FormMain form, Form dialog, DialogResult answer)
      {
         // A cancelled login ends the client, so a main window gone away also counts as closed.
         ClientTestSupport.WaitUntil(() =>
         {
            // Setting DialogResult may take effect only after the dialog's modal loop runs, so
            // each poll sets it again and reports whether the dialog is gone.
            try
            {
               return (bool)form.Invoke(new Func<bool>(() =>
               {
                  if (dialog.Visible)
                     dialog.DialogResult = answer;
                  return !dialog.Visible;
               }));
            }
            catch (Exception e) when (e is InvalidOperationException || e is ObjectDisposedException)
            {
               // Invoke throws these exceptions once the form is disposed or its handle is gone.
               // Only in that case does the dialog count as closed.
               return form.IsDisposed || !form.IsHandleCreated;
            }
         }, dialog.GetType().Name + " does not close");
      }

      /// <summary>Waits for the message box, answers it and returns its text.</summary>
      private static string AnswerMessageBox(FormMain form, DialogResult answer)
      {
         // Message boxes are found by the type name MessageBoxForm, since no public type is used
         // here.
         Form box = WaitForForm<Form>(form, f => f.GetType().Name == "MessageBoxForm");
         // The text is read on the GUI thread from the box's private field msgbox_text.
         string text = (string)form.Invoke(new Func<string>(() => (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box)));
         Answer(form, box, answer);
         return text;
      }

      private static System.Collections.Generic.IEnumerable<T> Controls<T>(Control parent) where T : Control
      {
         // Walks depth first and yields every match, nested ones included; unlike Named, it
         // selects by type instead of by name.
         foreach (Control child in parent.Controls)
         {
            if (child is T match)
               yield return match;
            foreach (T inner in Controls<T>(child))
               yield return inner;
         }
      }

      private static void SetField(Form dialog, string field, string text)
      {
         ((TextBox)dialog.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = text;
      }

      private static SecureString Secure(string text)
      {
         // The REST call takes SecureString passwords, so the plain text is copied in character by
         // character.
         var secure = new SecureString();
         foreach (char c in text)
            secure.AppendChar(c);
         return secure;
      }
   }
}
