/*
 * Runs each REST job of the wrapper against the server as the client calls it, through a logged-in
 * user's connection with chat off. The jobs cover session re-login and logout, password change,
 * address book tags, search, paging and contact life cycle, users, accounts, profile with avatar,
 * function keys and managed conferences. The static helpers, also used by RestApiRuleTests, make
 * callback calls blocking and read the wrapper's private session token. They end that session
 * through a separate DefaultApi client, so the wrapper keeps a token the server no longer accepts.
 * Tests that change server data undo it in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using IO.Swagger.Model;
using UccAPI;
using UcClient;
using Xunit;
using DisplayKey = IO.Swagger.Model.Attribute.DisplayKeyEnum;

namespace UccAPI.Tests
{
   /// <summary>
   /// The REST jobs of UccRestApiWrapper, called through UccServerConnection.RestApiWrapper as the
   /// client calls them, against the UC server stand-in's REST side.
   /// </summary>
   [Collection("servers")]
   public class RestApiTests
   {
      /// <summary>
      /// Waits for the one answer an asynchronous wrapper call hands to its callback.
      /// </summary>
      internal static T Answer<T>(Action<Action<T>> call, int timeoutMs = 15000)
      {
         // TrySetResult lets a second callback call pass without throwing; only the first answer
         // counts.
         var answer = new TaskCompletionSource<T>();
         call(result => answer.TrySetResult(result));
         // Wait returns false on timeout, so the assert fails with the limit in its message
         // instead of hanging.
         Assert.True(answer.Task.Wait(timeoutMs), "no answer within " + timeoutMs + " ms");
         return answer.Task.Result;
      }

      /// <summary>
      /// The inner lambda adapts the wrapper's callback delegate type to
      /// Action&lt;RestApiResult&gt;, since the two delegate types do not convert into each other.
      /// </summary>
      internal static RestApiResult Rest(Action<UccRestApiWrapper.CallbackAsyncRestApiResult> call)
      {
         return Answer<RestApiResult>(done => call(result => done(result)));
      }

      /// <summary>
      /// Ends the wrapper's REST session at the server, as an expiry there would.
      /// </summary>
      internal static void EndSessionAtServer(UccRestApiWrapper wrapper)
      {
         // The token is both sent as a header and passed to Logout, so the server ends the
         // wrapper's own session.
         RawApi(Token(wrapper)).Logout(Token(wrapper));
      }

      /// <summary>
      /// The session token the wrapper sends (it keeps it to itself).
      /// </summary>
      internal static string Token(UccRestApiWrapper wrapper)
      {
         // GetField returns null if the private field is renamed, and the call then throws
         // NullReferenceException; every helper that uses the token depends on this name.
         return (string)typeof(UccRestApiWrapper).GetField("m_authToken", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
      }

      internal static IO.Swagger.Api.DefaultApi RawApi(string token)
      {
         // The base URL uses TestClient's host and the port from TestClient.Port with
         // UCC_REST_PORT and 7280.
         var api = new IO.Swagger.Api.DefaultApi($"http://{TestClient.Host}:{TestClient.Port("UCC_REST_PORT", 7280)}/api");
         // The default header puts the token on every request of this client.
         api.Configuration.AddDefaultHeader("authToken", token);
         return api;
      }

      [Fact]
      public void ConnectReloginAfterExpiryAndDisconnect()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            Assert.True(rest.IsLoggedIn);
            // The user record is cached right after login, before any explicit call.
            Assert.Equal("Clark", rest.GetCachedUserMe().FamilyName);

            var connects = new List<bool>();
            // Subscribing after login means only a re-login is counted, so one successful call
            // after the ended session must add exactly one true.
            rest.RestClientConnectResult += (connected, ex, errorCode, errorMessage) => connects.Add(connected);
            EndSessionAtServer(rest);
            var me = (RestApiResultGetUser)Rest(done => rest.GetUserMeAsync(done));
            Assert.True(me.Succeeded);
            Assert.Equal("Carol", me.Result.FirstName);
            Assert.Equal(new[] { true }, connects);

            // The token is kept to show after logout that the server no longer accepts it; the raw
            // call then throws ApiException with 401.
            string token = Token(rest);
            carol.Connection.Logout();
            Assert.False(rest.IsLoggedIn);
            var ended = Assert.Throws<IO.Swagger.Client.ApiException>(() => RawApi(token).UsersMeGet());
            Assert.Equal(401, ended.ErrorCode);
         }
      }

      [Fact]
      public void ChangePasswordTakesEffectAndIsRestored()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            // The current password here, carol123, is the one the restore below sets again.
            RestApiResult changed = Rest(done => rest.ChangePasswordAsync("carol", Secure("carol123"), Secure("carol-new"), done));
            Assert.True(changed.Succeeded, changed.ErrorMessage);
            try
            {
               // the automatic re-login still uses the old password, which the server now refuses
               EndSessionAtServer(rest);
               RestApiResult refused = Rest(done => rest.GetUserMeAsync(done));
               // The re-login fails with 401, and the wrapper reports itself logged out.
               Assert.Equal(401, refused.ErrorCode);
               Assert.False(rest.IsLoggedIn);
            }
            finally
            {
               // Restoring runs even if the asserts above fail, so later logins with carol123
               // still work; it is called after the wrapper reported being logged out.
               RestApiResult restored = Rest(done => rest.ChangePasswordAsync("carol", Secure("carol-new"), Secure("carol123"), done));
               Assert.True(restored.Succeeded, restored.ErrorMessage);
            }
         }
      }

      [Fact]
      public void AddressBookTagsSummaryAndContactLifeCycle()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            var tags = (RestApiResultGetTags)Rest(done => rest.GetTagsAsync(done, "en"));
            Assert.True(tags.Succeeded);
            // The tags come in this order, ending with the user's private folder.
            Assert.Equal(new[] { "all", "users", "customers", "suppliers", "private-carol" }, tags.Result.Select(t => t.ID));

            // search and paging: the customers folder holds Diaz and Evans, sorted by family name
            var found = Answer<List<UccAddressbookEntrySummary>>(done => rest.GetSummaryTableAsync("customers", " 030 5550100", 0, 10, "familyname", true,
               (tagId, term, summaryAttributes, phoneAttributes, summaries, ex, code, message) => done(summaries)));
            Assert.Equal("c-1", Assert.Single(found).ID);
            var page1 = Answer<List<UccAddressbookEntrySummary>>(done => rest.GetSummaryTableAsync("customers", null, 1, 1, "familyname", true,
               (tagId, term, summaryAttributes, phoneAttributes, summaries, ex, code, message) => done(summaries)));
            // Page index 1 with page size 1 skips Diaz in the sorted list and yields Evans alone;
            // SummaryValues[0] holds the family name.
            Assert.Equal("Evans", Assert.Single(page1).SummaryValues[0]);

            // create (the form's new contact), write it, read it back, change it, delete it
            var created = (RestApiResultAddressBookEntry)Rest(done => rest.CreateContactAsync(string.Empty, "Gina", "Gold", "+49 40 5550199", false, "private-carol", done, "en"));
            Assert.True(created.Succeeded);
            // A new number gives a new contact, so IsExistingContact is false.
            Assert.False(created.IsExistingContact);
            Assert.Equal("private-carol", Assert.Single(created.Contact.Tags).ID);
            var written = (RestApiResultAddressBookEntry)Rest(done => rest.PutContactDetailsAsync(created.Contact, true, done));
            Assert.True(written.Succeeded, written.ErrorMessage);
            try
            {
               var read = (RestApiResultAddressBookEntry)Rest(done => rest.GetContactDetailsAsync(created.ContactId, done));
               Assert.True(read.Succeeded, read.ErrorMessage);
               Assert.Equal("Gold", Value(read.Contact, DisplayKey.SURNAME));
               // The number given at creation ends up as the office phone number.
               Assert.Equal("+49 40 5550199", Value(read.Contact, DisplayKey.OFFICEPHONENUMBER));

               // The comment is set on the entry just read, and the whole entry is written back.
               read.Contact.Blocks.SelectMany(b => b.BlockAttributes).First(a => a.DisplayKey == DisplayKey.COMMENT).Value = "met at the fair";
               Assert.True(Rest(done => rest.PutContactDetailsAsync(read.Contact, false, done)).Succeeded);
               var reread = (RestApiResultAddressBookEntry)Rest(done => rest.GetContactDetailsAsync(created.ContactId, done));
               Assert.Equal("met at the fair", Value(reread.Contact, DisplayKey.COMMENT));

               // the same number again finds the contact instead of creating one
               var existing = (RestApiResultAddressBookEntry)Rest(done => rest.CreateContactAsync(string.Empty, "Gina", "Gold", "040 5550199", true, null, done, "en"));
               Assert.True(existing.IsExistingContact);
               Assert.Equal(created.ContactId, existing.ContactId);
            }
            finally
            {
               var deleted = Answer<List<string>>(done => rest.DeleteContactsAsync(new List<string> { created.ContactId }, (requested, ids, ex, code, message) => done(ids)));
               // The callback's id list holds the one deleted contact.
               Assert.Equal(new[] { created.ContactId }, deleted);
            }
         }
      }

      [Fact]
      public void UsersMeListAccountsAndProfileUpdate()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            var me = (RestApiResultGetUser)Rest(done => rest.GetUserMeAsync(done));
            Assert.Equal("carol@localhost", me.Result.Email);
            // Assert.Same shows the cache holds the very object the last call returned.
            Assert.Same(me.Result, rest.GetCachedUserMe());
            var withNumbers = (RestApiResultGetUser)Rest(done => rest.GetUserMeWithPhoneNumbersAsync(done));
            // Phone numbers come internal first, then external.
            Assert.Equal(new[] { "103", "+49 89 4711 103" }, withNumbers.PhoneNumbers);
            Assert.Equal("Brown", ((RestApiResultGetUser)Rest(done => rest.GetUserAsync(2, done))).Result.FamilyName);
            var users = (RestApiResultGetUserList)Rest(done => rest.GetUserListAsync(done));
            // Users come in the order Adams, Brown, Clark, Dunn.
            Assert.Equal(new[] { "Adams", "Brown", "Clark", "Dunn" }, users.Result.Select(u => u.FamilyName));
            var accounts = (RestApiResultGetAccountList)Rest(done => rest.GetAccountsListAsync(done));
            // Account primary internal numbers run from 101 to 104.
            Assert.Equal(new[] { "101", "102", "103", "104" }, accounts.Result.Select(a => a.PrimaryInternalPhoneNumber));

            // the profile and avatar are saved after the current password is proven again
            string avatar = Path.Combine(Path.GetTempPath(), "UccAPI.Tests.avatar.png");
            // An 8 by 6 PNG is written so its width can be checked after the upload.
            using (var image = new System.Drawing.Bitmap(8, 6))
            {
               image.Save(avatar, System.Drawing.Imaging.ImageFormat.Png);
            }
            int id = me.Result.Id.Value;
            var changed = new User { Id = id, FirstName = "Carol", FamilyName = "Clark", Email = "carol.clark@localhost" };
            try
            {
               // A null exception means the profile and avatar were saved; the current password is
               // passed again.
               Assert.Null(Answer<Exception>(done => rest.PutUserAndAvatarAsync(id, changed, Secure("carol123"), avatar, false, (ex, code, message) => done(ex))));
               Assert.Equal("carol.clark@localhost", ((RestApiResultGetUser)Rest(done => rest.GetUserAsync(id, done))).Result.Email);
               string hash;
               using (var sha = System.Security.Cryptography.SHA1.Create())
               {
                  // The avatar is looked up by the lowercase hex SHA-1 of the file bytes, and its
                  // width of 8 shows the uploaded image was stored.
                  hash = string.Concat(sha.ComputeHash(File.ReadAllBytes(avatar)).Select(b => b.ToString("x2")));
               }
               Assert.Equal(8, carol.Connection.PhoneClient.GetImageOfHash(hash).Width);
            }
            finally
            {
               // The original record is put back with no avatar file, before the temporary PNG is
               // deleted.
               Assert.Null(Answer<Exception>(done => rest.PutUserAndAvatarAsync(id, me.Result, Secure("carol123"), null, true, (ex, code, message) => done(ex))));
               File.Delete(avatar);
            }
         }
      }

      [Fact]
      public void FunctionKeysEditProvisionAndDelete()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            // The user starts with no function keys, which the finally block also requires at the
            // end.
            Assert.Empty(Answer<List<FunctionKey>>(done => rest.GetFunctionKeysAsync((keys, ex, code, message) => done(keys))));
            EditFunctionKey defaults = Answer<EditFunctionKey>(done => rest.GetEditFunctionKeyDefaultsAsync((key, ex, code, message) => done(key)));
            // Defaults for an empty set put the new key at position 1.
            Assert.Equal(1, defaults.FunctionKey.Position);
            Assert.Contains("SpeedDial", defaults.Types);

            FunctionKey key = defaults.FunctionKey;
            key.Type = "SpeedDial";
            key.Name = "Alice";
            key.Number = "101";
            // Code 0 means the set was accepted.
            Assert.Equal(0, Answer<int>(done => rest.UpdateFunctionKeySetAsync(new List<FunctionKey> { key }, (keys, ex, code, message, errors, dialog) => done(code), DialogResult.OK)));
            try
            {
               key.Name = "Alice Adams";
               // This update has no callback; the read below expects the new name to be stored
               // already.
               rest.UpdateFunctionKeyAsync(key);
               EditFunctionKey edit = Answer<EditFunctionKey>(done => rest.GetEditFunctionKeyAsync(key.Id, (id, k, ex, code, message) => done(k)));
               Assert.Equal("Alice Adams", edit.FunctionKey.Name);
               Assert.Equal("101", edit.FunctionKey.Number);

               List<string> phones = Answer<List<string>>(done => rest.GetPhonesForFunctionKeySetAsync((p, ex, code, message) => done(p)));
               Assert.Equal(new[] { "SIP/103" }, phones);
               // Provisioning the only phone must end with no exception.
               Assert.Null(Answer<Exception>(done => rest.ProvisionFunctionKeySetAsync(phones[0], (phone, ex, code, message, dialog) => done(ex), DialogResult.OK)));
            }
            finally
            {
               // Delete also has no callback; the list read afterwards must be empty.
               rest.DeleteFunctionKeyAsync(key.Id);
               Assert.Empty(Answer<List<FunctionKey>>(done => rest.GetFunctionKeysAsync((keys, ex, code, message) => done(keys))));
            }
         }
      }

      [Fact]
      public void ManagedConferencesCreateSaveStartAndDelete()
      {
         using (var carol = TestClient.LoggedIn("carol", chat: false))
         {
            UccRestApiWrapper rest = carol.Connection.RestApiWrapper;
            var defaults = (RestApiResultConferenceConfiguration)Rest(done => rest.GetManagedConferenceDefaultsAsync("en", done));
            // Defaults in English give the dial-in number 700.
            Assert.Equal("700", defaults.Result.DialInNumber);

            var conference = new ManagedConference
            {
               Name = "Weekly",
               StartTime = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeMilliseconds(),
               Participants = new List<ManagedConferenceParticipant> { new ManagedConferenceParticipant { UserId = 1, DisplayName = "Alice Adams", PhoneNumber = "101", CallOnStart = false } }
            };
            Assert.True(Rest(done => rest.CreateManagedConferenceAsync(conference, done)).Succeeded);
            var list = (RestApiResultManagedConferenceSummaries)Rest(done => rest.GetManagedConferencesAsync(done));
            // The user has exactly one conference, whose id the remaining steps and the cleanup
            // use.
            int id = Assert.Single(list.Result).ConferenceId.Value;
            try
            {
               var read = (RestApiResultManagedConference)Rest(done => rest.GetManagedConferenceAsync(id, done));
               Assert.Equal("Alice Adams", Assert.Single(read.Result.Participants).DisplayName);
               read.Result.Name = "Weekly sync";
               Assert.True(Rest(done => rest.SaveManagedConferenceAsync(read.Result, done)).Succeeded);
               // The renamed conference is read back by id.
               Assert.Equal("Weekly sync", ((RestApiResultManagedConference)Rest(done => rest.GetManagedConferenceAsync(id, done))).Result.Name);

               // starting puts the owner's phone into a new conference room
               Assert.True(Rest(done => rest.StartManagedConferenceAsync(id, done)).Succeeded);
               UccNewConferenceEvent room = carol.WaitFor<UccNewConferenceEvent>();
               // Hanging up the owner's new call ends the room, which the wait on its RoomId
               // checks.
               carol.Connection.HangupCall(carol.WaitFor<UccNewCallEvent>().Call.UciCallId);
               carol.WaitFor<UccConferenceRemovedEvent>(e => e.RoomId == room.RoomId);
            }
            finally
            {
               Assert.True(Rest(done => rest.DeleteManagedConferenceAsync(id, done)).Succeeded);
               // After deleting, the user has no conferences left.
               Assert.Empty(((RestApiResultManagedConferenceSummaries)Rest(done => rest.GetManagedConferencesAsync(done))).Result);
            }
         }
      }

      internal static string Value(UccAddressbookEntry entry, DisplayKey displayKey)
      {
         // First throws when the entry has no attribute with that key.
         return entry.Blocks.SelectMany(b => b.BlockAttributes).First(a => a.DisplayKey == displayKey).Value;
      }

      internal static System.Security.SecureString Secure(string text)
      {
         // Turns the literal into a SecureString through PasswordEncryption, the form in which the
         // wrapper takes passwords.
         return PasswordEncryption.StringToSecureString(text);
      }
   }
}
