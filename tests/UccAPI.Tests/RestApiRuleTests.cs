/*
 * Checks the REST wrapper's edge rules through the static helpers of RestApiTests, which turn each
 * callback call into a blocking answer. Errors are compared by status code and message text. The
 * session is ended at the server before a call to force a re-login, and one login points REST at
 * an unreachable port. A contact written with additional attribute values is read back, cloned and
 * deleted in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IO.Swagger.Model;
using UccAPI;
using Xunit;
using static UccAPI.Tests.RestApiTests;
using DisplayKey = IO.Swagger.Model.Attribute.DisplayKeyEnum;

namespace UccAPI.Tests
{
   /// <summary>
   /// The rules the REST jobs rest on: how errors reach the callbacks, the re-login of both retry
   /// forms of the wrapper, and the mapping of the address book's attributes and summaries.
   /// </summary>
   [Collection("servers")]
   public class RestApiRuleTests
   {
      [Fact]
      public void ErrorsReachTheCallbacksWithStatusAndServerMessage()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            // No conference has id 9999, so the server answers 404, and its message is passed
            // through.
            RestApiResult missing = Rest(done => rest.GetManagedConferenceAsync(9999, done));
            Assert.False(missing.Succeeded);
            Assert.Equal(404, missing.ErrorCode);
            Assert.Equal("No such conference: 9999", missing.ErrorMessage);

            // the address book's callback form keeps the requested id and hands out an empty entry
            var contact = (RestApiResultAddressBookEntry)Rest(done => rest.GetContactDetailsAsync("c-404", done));
            Assert.Equal(404, contact.ErrorCode);
            Assert.Equal("No such contact: c-404", contact.ErrorMessage);
            Assert.Equal("c-404", contact.Contact.ID);
            Assert.Empty(contact.Contact.Blocks);

            var user = (RestApiResultAddressBookEntry)Rest(done => rest.GetContactDetailsAsync("user-alice", done));
            Assert.False(user.Contact.Editable);
            // Entries of user accounts are not editable, so writing one back gets 403.
            RestApiResult readOnly = Rest(done => rest.PutContactDetailsAsync(user.Contact, false, done));
            Assert.Equal(403, readOnly.ErrorCode);
            Assert.Equal("The contacts of users are read-only", readOnly.ErrorMessage);

            // a refused key set: the body is the list of per-key errors, not a message
            var keys = new List<FunctionKey>
            {
               new FunctionKey { Name = "Alice", Position = 1, Type = "Blf", Number = "101" },
               new FunctionKey { Name = "Bob", Position = 1, Type = "Blf", Number = "102" }
            };
            // Both keys take position 1, so the server refuses the set with one error per key; the
            // callback keeps the code, the message and the per-key errors.
            var refused = Answer<Tuple<int, string, List<FunctionKeySetError>>>(done => rest.UpdateFunctionKeySetAsync(keys,
               (k, ex, code, message, errors, dialog) => done(Tuple.Create(code, message, errors)), DialogResult.OK));
            Assert.Equal(400, refused.Item1);
            // The message text starts with the failed call's name rather than coming from the
            // body.
            Assert.StartsWith("Error calling UpdateFunctionKeySet", refused.Item2);
            Assert.Equal(new[] { "Position 1 is used by more than one key", "Position 1 is used by more than one key" }, refused.Item3.Select(e => e.Message));

            // A wrong current password in a password change gets 401 with the server's text.
            RestApiResult wrong = Rest(done => rest.ChangePasswordAsync("carol", Secure("wrong"), Secure("carol-new"), done));
            Assert.Equal(401, wrong.ErrorCode);
            Assert.Equal("Access denied: wrong login or password", wrong.ErrorMessage);

            // a wrong current password in the profile: the client's own text, and the session stays
            var profile = Answer<Tuple<int, string>>(done => rest.PutUserAndAvatarAsync(3, new User { Email = "x@localhost" }, Secure("wrong"), null, false,
               (ex, code, message) => done(Tuple.Create(code, message))));
            // The expected text is read through UccUtils.GetString with the same key, so the
            // compare holds whatever language the resources give.
            Assert.Equal(Tuple.Create(401, UccUtils.GetString("ErrorSaveProfileWrongPasswordAccessDenied")), profile);
            Assert.True(rest.IsLoggedIn);
            // A further call that succeeds shows the session is still usable.
            Assert.Equal("carol@localhost", ((RestApiResultGetUser)Rest(done => rest.GetUserMeAsync(done))).Result.Email);
         }
      }

      [Fact]
      public void UnreachableRestLeavesTelephonyOnlineWithoutAddressBook()
      {
         var client = new TestClient("bob");
         var results = new List<Tuple<bool, Exception, int>>();
         // The handler is added before Login so the connect result of the login is recorded.
         client.Connection.RestApiWrapper.RestClientConnectResult += (connected, ex, code, message) => results.Add(Tuple.Create(connected, ex, code));
         UccConnectionSettings settings = TestClient.Settings("bob", "bob123");
         settings.UseChatClient = false;
         // Chat is off and REST points at port 1, where no REST server is expected, so only the
         // REST connect fails.
         settings.RestPort = 1;
         client.Connection.Login(settings, UccXmppPresenceState.ucXmppPresenceStateOnline, 1, string.Empty);
         using (client)
         {
            client.WaitFor<UccServerConnectionStateEvent>(e => e.ConnectionState == UccServerConnectionState.Online);
            // Exactly one connect result comes back: a failure with an exception and code 0, since
            // no HTTP status was received.
            Tuple<bool, Exception, int> result = Assert.Single(results);
            Assert.False(result.Item1);
            Assert.NotNull(result.Item2);
            Assert.Equal(0, result.Item3);
            // Without REST the address book permission is not granted, while telephony still
            // reached Online.
            Assert.False(client.Connection.IsPermissionGranted("addressbook"));
         }
      }

      [Fact]
      public void ExpiredSessionIsRenewedByEveryRetryForm()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            // Ending the session at the server before each call makes both calls need a re-login;
            // a result that succeeds shows the wrapper renewed the session.
            EndSessionAtServer(rest);
            var tags = (RestApiResultGetTags)Rest(done => rest.GetTagsAsync(done, "en"));
            Assert.True(tags.Succeeded, tags.ErrorMessage);
            Assert.Contains(tags.Result, t => t.ID == "private-carol");

            EndSessionAtServer(rest);
            var conferences = Rest(done => rest.GetManagedConferencesAsync(done));
            // Only the result's type is checked; on failure its ErrorMessage is shown.
            Assert.True(conferences is RestApiResultManagedConferenceSummaries, conferences.ErrorMessage);
         }
      }

      [Fact]
      public void AddressBookAttributesAndSummariesMapTheServersScheme()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            // Only the phone attributes and the rows are kept from the eight-parameter callback.
            var users = Answer<Tuple<List<UccAddressbookAttribute>, List<UccAddressbookEntrySummary>>>(done => rest.GetSummaryTableAsync("users", null, 0, 10, "familyname", true,
               (tag, term, summaryAttributes, phoneAttributes, rows, ex, code, message) => done(Tuple.Create(phoneAttributes, rows))));
            // the client (and the Outlook connector) tells number kinds by the wire names of the keys
            Assert.Equal(new[] { "OFFICE_PHONE_NUMBER", "MOBILE_PHONE_NUMBER", "PRIVATE_PHONE_NUMBER" }, users.Item1.Select(a => a.DisplayKeyValue));
            Assert.Equal(new[] { DisplayKey.OFFICEPHONENUMBER, DisplayKey.MOBILEPHONENUMBER, DisplayKey.PRIVATEPHONENUMBER }, users.Item1.Select(a => a.DisplayKey).ToArray());
            Assert.Equal("Office", users.Item1[0].I18nDisplayName);

            // a user: internal and external number from the additional values, the internal one first
            UccAddressbookEntrySummary clark = users.Item2.Single(r => r.ID == "user-carol");
            // For user-carol the internal number is 103, the external one +49 89 4711 103, the
            // primary one the internal 103, and three numbers are configured in all.
            Assert.Equal("103", clark.InternalNumber);
            Assert.Equal("+49 89 4711 103", clark.ExternalNumber);
            Assert.Equal("103", clark.PrimaryPhoneNumber);
            Assert.Equal(3, clark.CountConfiguredPhoneNumbers);

            // a contact: its first number that is set
            var evans = Answer<UccAddressbookEntrySummary>(done => rest.GetSummaryTableAsync("customers", "Evans", 0, 10, "familyname", true,
               (tag, term, summaryAttributes, phoneAttributes, rows, ex, code, message) => done(rows.Single())));
            // A contact with no internal number gets an empty string, not null; its primary number
            // is its one set number.
            Assert.Equal(string.Empty, evans.InternalNumber);
            Assert.Equal("+49 170 5550101", evans.PrimaryPhoneNumber);
            Assert.Equal(1, evans.CountConfiguredPhoneNumbers);

            // additional values of an attribute go to the server and back; a clone has its own copy
            var created = (RestApiResultAddressBookEntry)Rest(done => rest.CreateContactAsync(string.Empty, "Hal", "Hill", "5550142", false, "private-carol", done, "en"));
            UccAddressbookAttribute office = created.Contact.Blocks.SelectMany(b => b.BlockAttributes).Single(a => a.DisplayKey == DisplayKey.OFFICEPHONENUMBER);
            // The extension value is set on the new contact's office number before the contact is
            // written.
            office.AdditionalValues = new Dictionary<string, string> { { "extension", "12" } };
            Assert.True(Rest(done => rest.PutContactDetailsAsync(created.Contact, true, done)).Succeeded);
            try
            {
               var read = (RestApiResultAddressBookEntry)Rest(done => rest.GetContactDetailsAsync(created.ContactId, done));
               Func<UccAddressbookEntry, UccAddressbookAttribute> officeOf = e => e.Blocks.SelectMany(b => b.BlockAttributes).Single(a => a.DisplayKey == DisplayKey.OFFICEPHONENUMBER);
               Assert.Equal("5550142", officeOf(read.Contact).Value);
               Assert.Equal("12", officeOf(read.Contact).AdditionalValues["extension"]);
               UccAddressbookEntry clone = read.Contact.Clone();
               officeOf(clone).AdditionalValues["extension"] = "13";
               officeOf(clone).Value = "5550143";
               Assert.Equal("12", officeOf(read.Contact).AdditionalValues["extension"]);
               Assert.Equal("5550142", officeOf(read.Contact).Value);
            }
            finally
            {
               // Cleanup removes the contact even when an assert above fails; the ids deleted are
               // not checked.
               Answer<List<string>>(done => rest.DeleteContactsAsync(new List<string> { created.ContactId }, (requested, ids, ex, code, message) => done(ids)));
            }
         }
      }
   }
}
