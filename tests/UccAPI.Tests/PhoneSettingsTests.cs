/*
 * Round trips the user's telephony settings with chat off. These are the primary phone, which a
 * second client of the same user also sees; an FMC phone with a weekly schedule; a single
 * no-answer redirection; and a batch of redirections. Results are checked from the server's change
 * events and cached values, not from the calls. Each test sends the old state back in finally,
 * clearing recorded events first so the wait after the restore matches the new event.
 */
using System.Collections.Generic;
using System.Linq;
using UccAPI;
using Xunit;

namespace UccAPI.Tests
{
    [Collection("servers")]
    public class PhoneSettingsTests
    {
        /// <summary>Alice picks her soft phone as primary phone; her second client follows; then she picks the desk phone again.</summary>
        [Fact]
        public void PrimaryPhoneIsChangedAndReported()
        {
            using (var alice = TestClient.LoggedIn("alice", chat: false))
            using (var second = TestClient.LoggedIn("alice", chat: false))
            {
                Assert.Equal("SIP/101", alice.Connection.PhoneClient.PrimaryPhoneId);
                // The phone list starts with the primary phone: before the change it is SIP/101
                // then SIP/101-soft, and after it the event lists SIP/101-soft first.
                Assert.Equal(new[] { "SIP/101", "SIP/101-soft" }, alice.Connection.PhoneClient.GetPhoneIds());
                try
                {
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101-soft");
                    UccPhoneSelectionChangedEvent own = alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101-soft");
                    Assert.Equal(new[] { "SIP/101-soft", "SIP/101" }, own.PhoneIds);
                    // The second client of the same account gets the change too, and its own
                    // PrimaryPhoneId follows.
                    second.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101-soft");
                    Assert.Equal("SIP/101-soft", second.Connection.PhoneClient.PrimaryPhoneId);
                }
                finally
                {
                    alice.ClearEvents();
                    alice.Connection.PhoneClient.SetPrimaryPhoneId("SIP/101");
                    alice.WaitFor<UccPhoneSelectionChangedEvent>(e => e.PrimaryPhoneId == "SIP/101");
                }
            }
        }

        /// <summary>Carol adds an FMC phone with a schedule, reads it back from the server's notice and deletes it.</summary>
        [Fact]
        public void FmcPhoneIsSavedReadAndDeleted()
        {
            using (var carol = TestClient.LoggedIn("carol", chat: false))
            {
                // The FMC list the server sends after login is awaited before saving.
                carol.WaitFor<UccFmcPhonesChangedEvent>();
                var mobile = new UccFmcPhone { TelephoneId = "SIP/103", Active = true, Number = "0170 5550199", Delay = 5, ConfirmByDtmf = true };
                mobile.Schedules.Add(new UccFmcPhoneScheduleEntry { Monday = true, Friday = true, TimeBegin = "08:00", TimeEnd = "17:30" });
                carol.Connection.FmcPhoneRequests.SaveFmcPhone(mobile);

                // The server assigns FmcId, so the saved phone is found by its number.
                UccFmcPhone saved = carol.WaitFor<UccFmcPhonesChangedEvent>(e => e.FmcPhones.Any(p => p.Number == mobile.Number))
                    .FmcPhones.Single(p => p.Number == mobile.Number);
                Assert.NotEmpty(saved.FmcId);
                // Four fields are compared at once as object arrays; Assert.Equal compares them
                // element by element, so a boxed 5 equals a boxed 5.
                Assert.Equal(new object[] { "SIP/103", true, 5, true }, new object[] { saved.TelephoneId, saved.Active, saved.Delay, saved.ConfirmByDtmf });
                UccFmcPhoneScheduleEntry schedule = saved.Schedules.Single();
                // Days not set in the schedule, Tuesday and Sunday here, must come back false.
                Assert.Equal(new object[] { true, false, true, false, "08:00", "17:30" },
                    new object[] { schedule.Monday, schedule.Tuesday, schedule.Friday, schedule.Sunday, schedule.TimeBegin, schedule.TimeEnd });
                Assert.Contains(carol.Connection.FmcPhoneRequests.GetCachedFmcPhones(), p => p.FmcId == saved.FmcId);

                carol.ClearEvents();
                carol.Connection.FmcPhoneRequests.DeleteFmcPhone(saved);
                // All also holds when the list comes back empty, so the wait only needs the
                // deleted id to be gone.
                carol.WaitFor<UccFmcPhonesChangedEvent>(e => e.FmcPhones.All(p => p.FmcId != saved.FmcId));
                Assert.DoesNotContain(carol.Connection.FmcPhoneRequests.GetCachedFmcPhones(), p => p.FmcId == saved.FmcId);
            }
        }

        /// <summary>Carol reads her own and her group's redirections, forwards her number on no answer to her mailbox, and takes it back.</summary>
        [Fact]
        public void RedirectionIsReadSavedAndReported()
        {
            using (var carol = TestClient.LoggedIn("carol", chat: false))
            {
                // The first event that is not an update carries the whole list.
                List<UccRedirectSetting> all = carol.WaitFor<UccRedirectionsChangedEvent>(e => !e.IsUpdate).Redirections;
                Assert.Equal(new[] { "103", "103", "103", "610", "610", "610" }, all.Select(r => r.CalledNumber).ToArray());
                // There are six rules: three for the own number 103 with no group, and three for
                // number 610 with group id 2. The tests use their Always, Busy and NoAnswer types.
                Assert.Equal(new[] { null, null, null, "2", "2", "2" }, all.Select(r => r.GroupId).ToArray());
                UccRedirectSetting noAnswer = carol.Connection.Redirections.GetCachedRedirectSettings()
                    .Single(r => !r.IsGroupRedirect && r.RedirectType == UccRedirectSettingType.UCCRedirectSettingNoAnswer);

                // The new rule is built from noAnswer, which finally sends back to restore the old
                // one.
                var changed = new UccRedirectSetting(noAnswer)
                {
                    IsEnabled = true,
                    DestinationType = UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox,
                    Destination = "1103",
                    Timeout = 20
                };
                try
                {
                    carol.Connection.Redirections.SetRedirectSetting(changed);
                    // An update event carries only the rules just saved, here the one.
                    UccRedirectSetting reported = carol.WaitFor<UccRedirectionsChangedEvent>(e => e.IsUpdate).Redirections.Single();
                    Assert.True(reported.IsEqual(changed));
                    Assert.Equal("1103", reported.LastDestinationMailbox);
                    // A fresh server query for the non-group no-answer rule must also match the
                    // saved rule.
                    UccRedirectSetting read = carol.Connection.Redirections.GetRedirectSettings(UccRedirectSettingType.UCCRedirectSettingNoAnswer,
                        "NON_GROUP", UccRedirectSettingsProperties.CalledNumber, true).Single();
                    Assert.True(read.IsEqual(changed));
                    // A no-answer redirection to the mailbox does not count as do not disturb.
                    Assert.False(carol.Connection.IsTelephonyDnd);
                }
                finally
                {
                    carol.ClearEvents();
                    carol.Connection.Redirections.SetRedirectSetting(noAnswer);
                    // This IsUpdate wait could match the update from the try block, hence
                    // ClearEvents first.
                    carol.WaitFor<UccRedirectionsChangedEvent>(e => e.IsUpdate);
                }
            }
        }

        /// <summary>
        /// Saving several redirections sends the whole list with the changes applied; a setting that matches no
        /// known rule is dropped. Only the own number's "always" rule means do not disturb, not a group's.
        /// </summary>
        [Fact]
        public void SavingSeveralRedirectionsSendsTheWholeList()
        {
            using (var carol = TestClient.LoggedIn("carol", chat: false))
            {
                List<UccRedirectSetting> all = carol.WaitFor<UccRedirectionsChangedEvent>(e => !e.IsUpdate).Redirections;
                UccRedirectSetting busy = all.Single(r => !r.IsGroupRedirect && r.RedirectType == UccRedirectSettingType.UCCRedirectSettingBusy);
                UccRedirectSetting groupAlways = all.Single(r => r.IsGroupRedirect && r.RedirectType == UccRedirectSettingType.UCCRedirectSettingAlways);
                var changedBusy = new UccRedirectSetting(busy) { IsEnabled = true, Destination = "102" };
                var changedGroup = new UccRedirectSetting(groupAlways) { IsEnabled = true, Destination = "0301234" };
                // The stray copy has called number 999, which no rule of the user has.
                var stray = new UccRedirectSetting(busy) { CalledNumber = "999", Destination = "555" };
                try
                {
                    carol.Connection.Redirections.SetRedirectSettings(new List<UccRedirectSetting> { changedBusy, changedGroup, stray });
                    List<UccRedirectSetting> sent = carol.WaitFor<UccRedirectionsChangedEvent>(e => e.IsUpdate).Redirections;
                    // Six is the whole list, not the three settings passed in.
                    Assert.Equal(6, sent.Count);
                    Assert.DoesNotContain(sent, r => r.CalledNumber == "999" || r.Destination == "555");
                    Assert.True(sent.Single(r => r.CalledNumber == "103" && r.RedirectType == UccRedirectSettingType.UCCRedirectSettingBusy).IsEqual(changedBusy));
                    // For a group rule sent to a number, the destination shows in
                    // LastDestinationNumber.
                    Assert.Equal("0301234", sent.Single(r => r.IsGroupRedirect && r.RedirectType == changedGroup.RedirectType).LastDestinationNumber);
                    Assert.True(carol.Connection.Redirections.GetCachedRedirectSettings()
                        .Single(r => r.IsGroupRedirect && r.RedirectType == changedGroup.RedirectType).IsEqual(changedGroup));
                    Assert.False(carol.Connection.IsTelephonyDnd);
                }
                finally
                {
                    carol.ClearEvents();
                    // Only the two real rules are restored; the stray one never reached the server
                    // list.
                    carol.Connection.Redirections.SetRedirectSettings(new List<UccRedirectSetting> { busy, groupAlways });
                    carol.WaitFor<UccRedirectionsChangedEvent>(e => e.IsUpdate);
                }
            }
        }
    }
}
