/*
 * UI tests of the address book panel run inside carol's client window. Each test passes a lambda
 * to Run, which starts the client, waits for telephony and the REST login, opens the panel, and
 * hands the form and the panel's widget to the test. Every access to a control goes through
 * form.Invoke, because the tests run off the GUI thread. Checks poll with
 * ClientTestSupport.WaitUntil. The helpers read list rows as "first|last|company" strings, find a
 * card's value boxes by their labels, and press the card's private picture buttons through
 * reflection. In its finally step, Run deletes any contacts matching "Quinn" or "Nameless" from
 * the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UccAPI;
using Xunit;

namespace UcClient.Tests
{
   /// <summary>
   /// The address book panel and the contact card, logged in as carol, against the address book
   /// of the UC server stand-in (stubs/UccServer/data.json).
   /// </summary>
   public sealed class AddressbookTests
   {
      [Fact]
      public void SearchNarrowsTheListToAContactOfTheAddressBook()
      {
         Run((form, widget) =>
         {
            // At least six rows mean the address book has loaded; the row for Dora Diaz is then
            // checked among them.
            ClientTestSupport.WaitUntil(() => Rows(form, widget).Count >= 6, "the address book is not listed");
            Assert.Contains("Dora|Diaz|Acme", Rows(form, widget));

            // Typing in the search box is all that filters here; no button is pressed, and the
            // list must end up with exactly one row.
            form.Invoke(new MethodInvoker(() => widget.SearchBox.Text = "Diaz"));
            ClientTestSupport.WaitUntil(() => Rows(form, widget).SequenceEqual(new[] { "Dora|Diaz|Acme" }), "the search does not narrow the list to Dora Diaz");
         });
      }

      [Fact]
      public void APrivateContactIsCreatedChangedAndDeletedThroughItsCard()
      {
         Run((form, widget) =>
         {
            // The search is set to the new surname first, so the later checks can expect exactly
            // the one row for the created contact.
            form.Invoke(new MethodInvoker(() => widget.SearchBox.Text = "Quinn"));
            VisualAddressbookEntry card = NewContactCard(form, widget);
            SetValue(form, card, "First name", "Quentin");
            SetValue(form, card, "Last name", "Quinn");
            Click(form, card, "pictBoxButtonConfirmEdit");
            // The new contact has no company, so its row ends with an empty third column.
            ClientTestSupport.WaitUntil(() => Rows(form, widget).SequenceEqual(new[] { "Quentin|Quinn|" }), "the new contact is not listed");
            Close(form, card);

            // OpenContact opens the card for the summary stored in the first row's Tag.
            card = (VisualAddressbookEntry)form.Invoke(new Func<VisualAddressbookEntry>(() => widget.OpenContact((UccAddressbookEntrySummary)widget.ContactList.Items[0].Tag)));
            ClientTestSupport.WaitUntil(() => AttributeBoxes(form, card).Count > 0, "the card shows no attributes");
            // On the opened card, Edit is pressed before the value is changed, and Save is pressed
            // after.
            Click(form, card, "pictBoxButtonEdit");
            SetValue(form, card, "Company", "Quinn & Sons");
            Click(form, card, "pictBoxButtonConfirmEdit");
            ClientTestSupport.WaitUntil(() => Rows(form, widget).SequenceEqual(new[] { "Quentin|Quinn|Quinn & Sons" }), "the change is not listed");
            Close(form, card);

            form.Invoke(new MethodInvoker(() =>
            {
               widget.ContactList.Items[0].Selected = true;
               // Deleting goes through the list's context menu: the row is selected first, and
               // then the item whose text is the localised delete entry is clicked.
               widget.ContactList.ContextMenuStrip.Items.Cast<ToolStripItem>().Single(i => i.Text == UccUtils.GetString("AddressbookMenuDeleteContact")).PerformClick();
            }));
            // Because the search still filters for "Quinn", an empty list shows the contact is
            // gone.
            ClientTestSupport.WaitUntil(() => Rows(form, widget).Count == 0, "the deleted contact is still listed");
         });
      }

      [Fact]
      public void SavingAContactWithoutANameIsRefusedAndTheCardStaysInEditMode()
      {
         Run((form, widget) =>
         {
            form.Invoke(new MethodInvoker(() => widget.SearchBox.Text = "Nameless"));
            VisualAddressbookEntry card = NewContactCard(form, widget);
            // Only the company is filled in, so first and last name stay empty.
            SetValue(form, card, "Company", "Nameless Ltd");
            Click(form, card, "pictBoxButtonConfirmEdit");

            Form message = null;
            // The refusal shows up as an open form whose type name contains "MessageBox"; its
            // title must be the application name.
            ClientTestSupport.WaitUntil(() => (message = (Form)form.Invoke(new Func<Form>(() =>
               Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name.Contains("MessageBox"))))) != null, "no message");
            Assert.Equal(UccUtils.GetString("ApplicationName"), (string)form.Invoke(new Func<string>(() => message.Text)));
            form.Invoke(new MethodInvoker(() => message.Close()));

            // After the message is closed, the card must still be open and still in edit mode.
            Assert.True((bool)form.Invoke(new Func<bool>(() => card.EditMode && !card.IsDisposed)));
            // ReloadAndWait makes the list show the server's current answer, so the empty list
            // means nothing was saved.
            ReloadAndWait(form, widget);
            Assert.Empty(Rows(form, widget));
            Close(form, card);
         });
      }

      /// <summary>Carol's client with the address book panel open; what the test leaves on the server goes.</summary>
      static void Run(Action<FormMain, WidgetAddressbook> test)
      {
         ClientTestSupport.ProgramStart("carol", "carol123");
         FormMain form = ClientTestSupport.RunMainWindow();
         UccServerConnection connection = form.ServerConnection;
         try
         {
            // Both telephony and the REST login are awaited, because the cleanup below uses the
            // REST API wrapper.
            ClientTestSupport.WaitUntil(() => form.TelephonyConnected && connection.RestApiWrapper.IsLoggedIn, "carol is not logged in");
            form.Invoke(new MethodInvoker(form.OnShowAddressbookToggle));
            // The dock area is a private field of FormMain, read by reflection to reach the
            // address book widget.
            var area = (ControlDockPanelArea)typeof(FormMain).GetField("dockPanelArea", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
            test(form, area.AddressbookWidget);
         }
         finally
         {
            // The terms match the surnames the tests create, so contacts left by a failed test are
            // removed as well.
            foreach (string term in new[] { "Quinn", "Nameless" })
            {
               List<UccAddressbookEntrySummary> left = null;
               var found = new System.Threading.ManualResetEventSlim();
               // The callback stores the returned summaries and signals the event.
               connection.RestApiWrapper.GetSummaryTableAsync(string.Empty, term, 0, 10, string.Empty, true, (tag, t, a, p, rows, ex, code, message) => { left = rows; found.Set(); });
               // If no answer comes within the timeout, the term is skipped; otherwise every
               // contact found is deleted by its id.
               if (found.Wait(ClientTestSupport.Timeout) && left.Count > 0)
               {
                  connection.RestApiWrapper.DeleteContacts(left.Select(c => c.ID).ToList(), null);
               }
            }
            // The form is closed last, after the cleanup has finished using its connection.
            ClientTestSupport.Close(form);
         }
      }

      static VisualAddressbookEntry NewContactCard(FormMain form, WidgetAddressbook widget)
      {
         // CreatePrivateContact opens the card as its own form. The wait finds the open card in
         // edit mode and also waits until its attribute rows exist, so SetValue can find their
         // boxes.
         form.Invoke(new MethodInvoker(widget.CreatePrivateContact));
         VisualAddressbookEntry card = null;
         ClientTestSupport.WaitUntil(() => (card = (VisualAddressbookEntry)form.Invoke(new Func<VisualAddressbookEntry>(() =>
            Application.OpenForms.OfType<VisualAddressbookEntry>().FirstOrDefault(c => c.EditMode)))) != null && AttributeBoxes(form, card).Count > 0,
            "no card for the new contact");
         return card;
      }

      static List<string> Rows(FormMain form, WidgetAddressbook widget)
      {
         // Each row becomes the texts of its subitems joined by "|"; for example, first name, last
         // name and company give "Dora|Diaz|Acme".
         return (List<string>)form.Invoke(new Func<List<string>>(() => widget.ContactList.Items.Cast<ListViewItem>()
            .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList()));
      }

      /// <summary>The wrapper runs its requests in order: once a later one has answered, the list's answer is on the GUI thread's queue.</summary>
      static void ReloadAndWait(FormMain form, WidgetAddressbook widget)
      {
         form.Invoke(new MethodInvoker(widget.ReloadAddressbook));
         var done = new System.Threading.ManualResetEventSlim();
         // The later request's callback signals that the reload's answer has already arrived.
         form.ServerConnection.RestApiWrapper.GetTagsAsync((tags, ex, code, message) => done.Set(), "en");
         Assert.True(done.Wait(ClientTestSupport.Timeout));
         // This empty call returns only after the GUI thread has worked through everything queued
         // before it.
         form.Invoke(new MethodInvoker(() => { }));
      }

      /// <summary>The value boxes of the card's shown attribute rows, by the rows' names.</summary>
      static Dictionary<string, TextBox> AttributeBoxes(FormMain form, VisualAddressbookEntry card)
      {
         // A disposed card yields an empty map, so waits on Count > 0 keep polling instead of
         // failing on a closed form. Each attribute row must hold exactly one label and one text
         // box, and the label texts must be distinct, or Single and ToDictionary throw.
         return (Dictionary<string, TextBox>)form.Invoke(new Func<Dictionary<string, TextBox>>(() => card.IsDisposed ? new Dictionary<string, TextBox>() :
            Descendants(card).OfType<VisualAddressBookEntryAttribute>().ToDictionary(
               a => a.Controls.OfType<DevExpress.XtraEditors.LabelControl>().Single().Text, a => a.Controls.OfType<TextBox>().Single())));
      }

      static IEnumerable<Control> Descendants(Control control)
      {
         // This walks the control tree depth first, with each control followed by its own
         // descendants.
         return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));
      }

      static void SetValue(FormMain form, VisualAddressbookEntry card, string name, string value)
      {
         // This throws KeyNotFoundException when the card shows no row with that label.
         TextBox box = AttributeBoxes(form, card)[name];
         form.Invoke(new MethodInvoker(() => box.Text = value));
      }

      /// <summary>A click on one of the card's picture buttons (edit, save).</summary>
      static void Click(FormMain form, VisualAddressbookEntry card, string button)
      {
         // The button is the private field with the given name. Control.OnClick is protected, so
         // it is invoked by reflection on the GUI thread to raise Click.
         var pictBoxButton = (PictBoxButton)typeof(VisualAddressbookEntry).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(card);
         form.Invoke(new MethodInvoker(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(pictBoxButton, new object[] { EventArgs.Empty })));
      }

      static void Close(FormMain form, VisualAddressbookEntry card)
      {
         // Close is skipped for a card that is already disposed, so this helper can be called in
         // any state.
         form.Invoke(new MethodInvoker(() => { if (!card.IsDisposed) card.Close(); }));
      }
   }
}
