// Stand-in for the UC server's REST resources besides login and the address book: users and avatars, accounts,
// function keys and sets (and provisioning a set on a phone), managed conferences and the conference configuration,
// phone numbers and their assignments to users and phones, FMC phones and groups.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UccServer
{
    internal partial class RestServer
    {
        private object UserJson(User user)
        {
            return new { id = IdOf(user), firstName = FirstName(user), familyName = FamilyName(user), email = user.Email };
        }

        private void MapUsers()
        {
            Map("GET", "users/me", call =>
            {
                lock (m_state.Sync)
                    return UserJson(call.Me);
            });
            Map("GET", "users", call =>
            {
                string term = call.Query["searchTerm"];
                lock (m_state.Sync)
                {
                    return m_state.Users.Where(u => string.IsNullOrEmpty(term)
                        || new[] { u.Login, u.Name, u.Number, u.Email }.Any(v => v != null && v.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0))
                        .Select(UserJson).ToList();
                }
            });
            Map("GET", "users/{}", call =>
            {
                lock (m_state.Sync)
                    return UserJson(UserById(call.Args[0]));
            });
            Map("PUT", "users/{}", call =>
            {
                JToken body = call.Json;
                lock (m_state.Sync)
                {
                    User user = Acting(call, call.Args[0]);
                    user.Name = (((string)body["firstName"] ?? FirstName(user)) + " " + ((string)body["familyName"] ?? FamilyName(user))).Trim();
                    user.Email = (string)body["email"] ?? user.Email;
                }
                return null;
            });
            Map("PUT", "users/{}/avatar", call =>
            {
                if (call.Body.Length == 0)
                    throw new RestError(400, "No image");
                lock (m_state.Sync)
                    Acting(call, call.Args[0]).Avatar = Convert.ToBase64String(call.Body);
                return null;
            });
            Map("DELETE", "users/{}/avatar", call =>
            {
                lock (m_state.Sync)
                    Acting(call, call.Args[0]).Avatar = string.Empty;
                return null;
            });
            Map("GET", "accounts", call =>
            {
                lock (m_state.Sync)
                    return m_state.Users.Select(u => new { id = IdOf(u), displayInformation = u.Name, primaryInternalPhoneNumber = u.Number }).ToList();
            });
        }

        // ---- function keys: set "0" is the set of the acting user, any other set id is a user id ----

        private User SetOwner(RestCall call, string setId)
        {
            return Acting(call, setId == "0" ? call.Query["actOnBehalfOf"] : setId);
        }

        private List<RestKey> KeysOf(RestCall call, string setId)
        {
            User owner = SetOwner(call, setId);
            List<RestKey> keys;
            if (!m_settings.FunctionKeys.TryGetValue(owner.Login, out keys))
                m_settings.FunctionKeys[owner.Login] = keys = new List<RestKey>();
            return keys;
        }

        private static RestKey FindKey(List<RestKey> keys, string id)
        {
            RestKey key = keys.FirstOrDefault(k => k.Id == id);
            if (key == null)
                throw new RestError(404, "No such function key: " + id);
            return key;
        }

        /// <summary>Replaces the keys of a set when every key has a type the server offers and its own position from 1 up;
        /// otherwise answers 400 with one FunctionKeySetError per refused key.</summary>
        private void Store(List<RestKey> set, List<RestKey> keys)
        {
            var errors = new List<object>();
            foreach (RestKey key in keys)
            {
                string message = null;
                if (key.Position.GetValueOrDefault() < 1)
                    message = "The position must be 1 or more";
                else if (keys.Count(k => k.Position == key.Position) > 1)
                    message = "Position " + key.Position + " is used by more than one key";
                else if (!m_settings.FunctionKeyTypes.Contains(key.Type))
                    message = "Unknown function key type: " + key.Type;
                if (message != null)
                    errors.Add(new { functionKeyId = key.Id, position = key.Position, message });
            }
            if (errors.Count > 0)
                throw new RestError(400, "Function key set refused", errors);
            set.Clear();
            set.AddRange(keys);
        }

        private void MapFunctionKeys()
        {
            Map("GET", "functionkeysets/{}/functionkeys", call =>
            {
                lock (m_state.Sync)
                    return KeysOf(call, call.Args[0]).OrderBy(k => k.Position).ToList();
            });
            Map("GET", "functionkeysets/{}/functionkeys/{}/edit", call =>
            {
                lock (m_state.Sync)
                    return new { functionKey = FindKey(KeysOf(call, call.Args[0]), call.Args[1]), types = m_settings.FunctionKeyTypes };
            });
            Map("GET", "functionkeydefaults", call =>
            {
                lock (m_state.Sync)
                {
                    List<RestKey> keys = KeysOf(call, "0");
                    int position = 1;
                    while (keys.Any(k => k.Position == position))
                        position++;
                    var key = new RestKey { Id = m_state.NewId(), Name = string.Empty, Position = position, Type = m_settings.FunctionKeyTypes.FirstOrDefault() };
                    return new { functionKey = key, types = m_settings.FunctionKeyTypes };
                }
            });
            Map("PUT", "functionkeysets/{}/functionkeys/{}", call =>
            {
                RestKey key = call.Read<RestKey>();
                key.Id = call.Args[1];
                lock (m_state.Sync)
                {
                    List<RestKey> set = KeysOf(call, call.Args[0]);
                    Store(set, set.Where(k => k.Id != key.Id).Concat(new[] { key }).ToList());
                }
                return null;
            });
            Map("PUT", "functionkeysets/{}", call =>
            {
                List<RestKey> keys = call.Read<List<RestKey>>();
                lock (m_state.Sync)
                {
                    foreach (RestKey key in keys.Where(k => string.IsNullOrEmpty(k.Id)))
                        key.Id = m_state.NewId();
                    Store(KeysOf(call, call.Args[0]), keys);
                }
                return null;
            });
            Map("DELETE", "functionkeysets/{}/functionkeys/{}", call =>
            {
                lock (m_state.Sync)
                {
                    List<RestKey> set = KeysOf(call, call.Args[0]);
                    set.Remove(FindKey(set, call.Args[1]));
                }
                return null;
            });
            Map("GET", "functionkeysets/{}/phones", call =>
            {
                lock (m_state.Sync)
                    return SetOwner(call, call.Args[0]).Phones.Where(p => !p.Soft).Select(p => p.Id).ToList();
            });
            Map("PUT", "functionkeysets/{}/phone", call =>
            {
                string phone = call.Query["phone"];
                lock (m_state.Sync)
                {
                    List<RestKey> keys = KeysOf(call, call.Args[0]);
                    User owner = SetOwner(call, call.Args[0]);
                    if (!owner.Phones.Any(p => p.Id == phone && !p.Soft))
                        throw new RestError(404, "No such desk phone of " + owner.Login + ": " + phone);
                    // In this stub, provisioning stops here. It only checks that the phone is one
                    // of the set owner's desk phones and writes a console line. The UC server's
                    // resource instead provisions the set on that phone.
                    Console.WriteLine("REST provisioned {0} function keys of {1} on phone {2}", keys.Count, owner.Login, phone);
                }
                return null;
            });
        }

        // ---- managed conferences (kept as sent, with the ids the server gives) and the conference configuration ----

        private List<JObject> ConferencesOf(RestCall call)
        {
            User user = Acting(call, call.Args[0]);
            List<JObject> conferences;
            if (!m_conferences.TryGetValue(user.Login, out conferences))
                m_conferences[user.Login] = conferences = new List<JObject>();
            return conferences;
        }

        private JObject FindConference(RestCall call)
        {
            JObject conference = ConferencesOf(call).FirstOrDefault(c => (string)c["conferenceId"] == call.Args[1]);
            if (conference == null)
                throw new RestError(404, "No such conference: " + call.Args[1]);
            return conference;
        }

        private JObject ConferenceBody(RestCall call, int conferenceId)
        {
            var conference = call.Json as JObject;
            if (conference == null)
                throw new RestError(400, "A conference object is required");
            conference["conferenceId"] = conferenceId;
            foreach (JObject participant in (conference["participants"] as JArray ?? new JArray()).OfType<JObject>())
            {
                if (participant["participantId"] == null || participant["participantId"].Type == JTokenType.Null)
                    participant["participantId"] = int.Parse(m_state.NewId());
            }
            return conference;
        }

        private void MapConferences()
        {
            Map("GET", "conferenceConfiguration", call =>
            {
                lock (m_state.Sync)
                {
                    JObject configuration;
                    return m_conferenceConfigurations.TryGetValue(Acting(call, call.Query["userId"]).Login, out configuration) ? configuration : m_settings.Conference;
                }
            });
            Map("PUT", "conferenceConfiguration", call =>
            {
                var configuration = call.Json as JObject;
                if (configuration == null)
                    throw new RestError(400, "A configuration object is required");
                lock (m_state.Sync)
                    m_conferenceConfigurations[Acting(call, call.Query["userId"]).Login] = configuration;
                return null;
            });
            Map("GET", "users/{}/managedConferences", call =>
            {
                string sort = call.Query["sort"] ?? "startTime";
                lock (m_state.Sync)
                {
                    IEnumerable<JObject> conferences = ConferencesOf(call);
                    conferences = string.Equals(call.Query["sortdirection"], "DESC", StringComparison.OrdinalIgnoreCase)
                        ? conferences.OrderByDescending(c => c[sort] as JValue)
                        : conferences.OrderBy(c => c[sort] as JValue);
                    return Page(conferences, IntQuery(call, "page"), IntQuery(call, "pagesize"))
                        .Select(c => new { conferenceId = (int?)c["conferenceId"], name = (string)c["name"], startTime = (long?)c["startTime"] }).ToList();
                }
            });
            Map("POST", "users/{}/managedConferences", call =>
            {
                lock (m_state.Sync)
                    ConferencesOf(call).Add(ConferenceBody(call, int.Parse(m_state.NewId())));
                return null;
            });
            Map("GET", "users/{}/managedConferences/{}", call =>
            {
                lock (m_state.Sync)
                    return FindConference(call);
            });
            Map("PUT", "users/{}/managedConferences/{}", call =>
            {
                lock (m_state.Sync)
                {
                    JObject old = FindConference(call);
                    List<JObject> conferences = ConferencesOf(call);
                    conferences[conferences.IndexOf(old)] = ConferenceBody(call, (int)old["conferenceId"]);
                }
                return null;
            });
            Map("DELETE", "users/{}/managedConferences/{}", call =>
            {
                lock (m_state.Sync)
                    ConferencesOf(call).Remove(FindConference(call));
                return null;
            });
            Map("POST", "users/{}/managedConferences/{}/start", StartConference);
        }

        // Starting opens a conference room of the owner on the PBX: the owner's primary phone joins it and every
        // participant to be called on start is dialled out from the room (answering joins it).
        private object StartConference(RestCall call)
        {
            lock (m_state.Sync)
            {
                JObject conference = FindConference(call);
                User owner = Acting(call, call.Args[0]);
                Room room = m_state.Pbx.NewRoom(owner, null);
                m_state.Pbx.JoinNewLeg(owner, room, owner.PrimaryPhoneId);
                foreach (JObject participant in (conference["participants"] as JArray ?? new JArray()).OfType<JObject>())
                {
                    string number = (string)participant["phoneNumber"];
                    if ((bool?)participant["callOnStart"] == true && !string.IsNullOrEmpty(number) && number != owner.Number)
                        m_state.Pbx.DialOut(number, room.Id, (string)conference["name"] ?? "Conference", room.Id);
                }
                conference["startTime"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                Console.WriteLine("REST conference {0} of {1} started in room {2}", conference["conferenceId"], owner.Login, room.Id);
            }
            return null;
        }

        // ---- phone numbers: every user owns an internal and an external number from the start ----

        private object NumberJson(RestNumber number)
        {
            return new
            {
                id = number.Id,
                number = number.Number,
                type = number.External ? "EXTERNAL" : "INTERNAL",
                nationalPrefix = number.External ? m_settings.NationalPrefix : null,
                localPrefix = number.External ? m_settings.LocalPrefix : null
            };
        }

        private RestNumber FindNumber(string id)
        {
            RestNumber number = m_numbers.FirstOrDefault(n => n.Id.ToString() == id);
            if (number == null)
                throw new RestError(404, "No such phone number: " + id);
            return number;
        }

        private void Unassign(User user, string numberId)
        {
            RestNumber number = FindNumber(numberId);
            if (number.Owner != user.Login)
                throw new RestError(404, "Phone number " + numberId + " is not assigned to " + user.Login);
            number.Owner = null;
            number.Phones.Clear();
        }

        /// <summary>Phones are addressed by their 1-based place in the user's phone list.</summary>
        private static Phone PhoneOf(User user, string id)
        {
            int index;
            if (!int.TryParse(id, out index) || index < 1 || index > user.Phones.Count)
                throw new RestError(404, "No such phone: " + id);
            return user.Phones[index - 1];
        }

        private void MapNumbers()
        {
            Map("GET", "phonenumbers/{}", call =>
            {
                lock (m_state.Sync)
                    return NumberJson(FindNumber(call.Args[0]));
            });
            Map("GET", "users/{}/phonenumberconfig", call =>
            {
                lock (m_state.Sync)
                {
                    User user = Acting(call, call.Args[0]);
                    return m_numbers.Where(n => n.Owner == user.Login || n.Owner == null).Select(NumberJson).ToList();
                }
            });
            Map("GET", "users/{}/phonenumberconfig/phonenumbers", call =>
            {
                lock (m_state.Sync)
                {
                    User user = Acting(call, call.Args[0]);
                    return m_numbers.Where(n => n.Owner == user.Login).Select(n => new { phoneNumberId = n.Id, serviceId = 1 }).ToList();
                }
            });
            Map("DELETE", "users/{}/phonenumberconfig/phonenumbers/{}", call =>
            {
                lock (m_state.Sync)
                    Unassign(Acting(call, call.Args[0]), call.Args[1]);
                return null;
            });
            Map("POST", "users/{}/phonenumberconfig/phonenumbers/delete", call =>
            {
                JToken assignments = call.Json;
                lock (m_state.Sync)
                {
                    User user = Acting(call, call.Args[0]);
                    foreach (JToken assignment in assignments)
                        Unassign(user, (string)assignment["phoneNumberId"]);
                }
                return null;
            });
            Map("GET", "users/{}/phoneconfig/phones/{}/phonenumbers", call =>
            {
                lock (m_state.Sync)
                {
                    User user = Acting(call, call.Args[0]);
                    Phone phone = PhoneOf(user, call.Args[1]);
                    return m_numbers.Where(n => n.Owner == user.Login).Select(n => new { phoneNumberId = n.Id, number = n.Number, assigned = n.Phones.Contains(phone.Id) }).ToList();
                }
            });
            Map("DELETE", "users/{}/phoneconfig/phones/{}", call =>
            {
                User user;
                lock (m_state.Sync)
                {
                    user = Acting(call, call.Args[0]);
                    Phone phone = PhoneOf(user, call.Args[1]);
                    user.Phones.Remove(phone);
                    if (user.PrimaryPhoneId == phone.Id)
                        user.PrimaryPhoneId = user.Phones.Select(p => p.Id).FirstOrDefault();
                    foreach (RestNumber number in m_numbers)
                        number.Phones.Remove(phone.Id);
                }
                m_state.Notify(user, Topics.Phones);
                return null;
            });
        }

        // ---- groups and FMC phones live in the shared state: changes are pushed to the UCI clients ----

        private Group FindGroup(string id)
        {
            Group group = m_state.Groups.FirstOrDefault(g => g.Id == id);
            if (group == null)
                throw new RestError(404, "No such group: " + id);
            return group;
        }

        private void MapGroupsAndFmc()
        {
            Map("GET", "groups", call =>
            {
                string term = call.Query["searchTerm"];
                lock (m_state.Sync)
                {
                    return m_state.Groups.Where(g => string.IsNullOrEmpty(term) || g.Name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(g => new { id = int.Parse(g.Id), name = g.Name }).ToList();
                }
            });
            Map("GET", "groups/{}", call =>
            {
                lock (m_state.Sync)
                {
                    Group group = FindGroup(call.Args[0]);
                    return new { id = int.Parse(group.Id), name = group.Name, number = group.Number, members = group.Members };
                }
            });
            Map("DELETE", "groups/{}", call =>
            {
                lock (m_state.Sync)
                    m_state.Groups.Remove(FindGroup(call.Args[0]));
                m_state.Notify(null, Topics.Groups);
                return null;
            });
            Map("PUT", "fmcPhones/{}", call =>
            {
                JToken body = call.Json;
                User user;
                lock (m_state.Sync)
                {
                    user = Acting(call, call.Query["userId"]);
                    FmcPhone fmc = user.FmcPhones.FirstOrDefault(f => f.FmcId == call.Args[0]);
                    if (fmc == null)
                        throw new RestError(404, "No such FMC phone: " + call.Args[0]);
                    fmc.TelephoneId = (string)body["telephoneId"] ?? fmc.TelephoneId;
                    fmc.Active = (bool?)body["active"] ?? fmc.Active;
                    fmc.Number = (string)body["number"] ?? fmc.Number;
                    fmc.Delay = (int?)body["delay"] ?? fmc.Delay;
                    fmc.Confirm = (bool?)body["confirm"] ?? fmc.Confirm;
                }
                m_state.Notify(user, Topics.FmcPhones);
                return null;
            });
        }
    }
}
