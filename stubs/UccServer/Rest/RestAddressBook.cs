// Stand-in for the UC server's REST address book: folders (tags), the contact scheme, contact lists with tag filter,
// search, sorting and paging, and reading, creating, changing and deleting contacts.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UccServer
{
    internal partial class RestServer
    {
        private class ContactBody
        {
            public string Id;
            public List<RestTag> Tags = new List<RestTag>();
            public List<BlockBody> Blocks = new List<BlockBody>();
        }

        private class BlockBody
        {
            public string Name;
            public List<AttributeBody> Attributes = new List<AttributeBody>();
        }

        private class AttributeBody
        {
            public string Name;
            public string Value;
            public Dictionary<string, string> AdditionalValues;
        }

        private void MapAddressBook()
        {
            Map("GET", "tags", call =>
            {
                lock (m_state.Sync)
                    return Page(TagsOf(Acting(call, call.Query["userId"])), IntQuery(call, "page"), IntQuery(call, "pagesize"));
            });
            Map("GET", "contactsScheme", call =>
            {
                lock (m_state.Sync)
                {
                    Acting(call, call.Query["userId"]);
                    return new { detailBlocks = m_book.Blocks };
                }
            });
            Map("GET", "contacts", GetContacts);
            Map("GET", "contacts/{}", GetContact);
            Map("POST", "contacts", PostContact);
            Map("PUT", "contacts/{}", PutContact);
            Map("DELETE", "contacts/{}", DeleteContact);
        }

        private List<RestTag> TagsOf(User user)
        {
            var tags = new List<RestTag>
            {
                new RestTag { Id = "all", Name = "folder/all", Owner = string.Empty, Alias = "de.fensavex.cyteren.addressbook.folder.all" },
                new RestTag { Id = "users", Name = "folder/users", Owner = string.Empty, Alias = "Users" }
            };
            tags.AddRange(m_book.Tags);
            tags.Add(new RestTag { Id = "private-" + user.Login, Name = "folder/private/" + user.Login, Owner = user.Login, Alias = "Private" });
            return tags;
        }

        /// <summary>The users as read-only contacts (built from the current user data), then the address book's public
        /// contacts and the user's private ones.</summary>
        private IEnumerable<RestContact> VisibleContacts(User me)
        {
            foreach (User user in m_state.Users)
            {
                var contact = new RestContact { Id = "user-" + user.Login, Owner = user.Login, Tags = { "users" } };
                SetByKey(contact, FirstName(user), "NAME", "FIRST_NAME");
                SetByKey(contact, FamilyName(user), "SURNAME", "LAST_NAME");
                SetByKey(contact, user.Number, "OFFICE_PHONE_NUMBER", "PHONE_NUMBER", "BUSINESS_NUMBER");
                SetByKey(contact, user.Email, "BUSINESS_EMAIL");
                yield return contact;
            }
            foreach (RestContact contact in m_book.Contacts.Where(c => string.IsNullOrEmpty(c.Owner) || c.Owner == me.Login))
                yield return contact;
        }

        private void SetByKey(RestContact contact, string value, params string[] displayKeys)
        {
            List<RestAttribute> attributes = m_book.Blocks.SelectMany(b => b.Attributes).ToList();
            RestAttribute attribute = displayKeys.Select(k => attributes.FirstOrDefault(a => a.DisplayKey == k)).FirstOrDefault(a => a != null);
            if (attribute != null && !string.IsNullOrEmpty(value))
                contact.Values[attribute.Name] = value;
        }

        private static bool IsUserContact(RestContact contact)
        {
            return contact.Tags.Contains("users") && contact.Id.StartsWith("user-");
        }

        private static string Value(RestContact contact, string attribute)
        {
            string value;
            return attribute != null && contact.Values.TryGetValue(attribute, out value) ? value : string.Empty;
        }

        private static string Digits(string text)
        {
            return new string((text ?? string.Empty).Where(char.IsDigit).ToArray());
        }

        // A contact matches when any value contains the term, or, for a number of three digits and more, when the
        // digits of a value contain its digits without leading zeros (so "030 5550100" finds "+49 30 5550100").
        private static bool Matches(RestContact contact, string term)
        {
            if (string.IsNullOrWhiteSpace(term))
                return true;
            term = term.Trim();
            string digits = term.Any(char.IsLetter) ? string.Empty : Digits(term).TrimStart('0');
            return contact.Values.Values.Any(v => v.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0 || (digits.Length >= 3 && Digits(v).Contains(digits)));
        }

        private object SchemaBlock(string name, List<string> attributeNames)
        {
            List<RestAttribute> attributes = m_book.Blocks.SelectMany(b => b.Attributes).ToList();
            return new { name, attributes = attributeNames.Select(n => attributes.FirstOrDefault(a => a.Name == n)).Where(a => a != null).ToList() };
        }

        private Dictionary<string, string> SummaryExtras(RestContact contact)
        {
            if (!IsUserContact(contact))
                return null;
            User user = m_state.FindUser(contact.Owner);
            return new Dictionary<string, string>
            {
                { "INTERNAL_NUMBER", user.Number },
                { "EXTERNAL_NUMBER", ("+" + m_settings.NationalPrefix + " " + m_settings.LocalPrefix + " " + user.Number).Trim() },
                { "USER_ACCOUNT_ID", IdOf(user).ToString() }
            };
        }

        private object GetContacts(RestCall call)
        {
            lock (m_state.Sync)
            {
                User me = Acting(call, call.Query["userId"]);
                string[] tags = call.Query.GetValues("tag") ?? new string[0];
                string sort = string.IsNullOrEmpty(call.Query["sort"]) ? m_book.Summary.FirstOrDefault() : call.Query["sort"];
                IEnumerable<RestContact> found = VisibleContacts(me).Where(c => tags.All(t => t == "all" || c.Tags.Contains(t)) && Matches(c, call.Query["searchTerm"]));
                IOrderedEnumerable<RestContact> sorted = string.Equals(call.Query["sortdirection"], "DESC", StringComparison.OrdinalIgnoreCase)
                    ? found.OrderByDescending(c => Value(c, sort), StringComparer.CurrentCultureIgnoreCase)
                    : found.OrderBy(c => Value(c, sort), StringComparer.CurrentCultureIgnoreCase);
                return new
                {
                    summaryBlockSchema = SchemaBlock("summary", m_book.Summary),
                    phoneNumbersBlockSchema = SchemaBlock("phoneNumbers", m_book.PhoneNumbers),
                    contacts = Page(sorted.ThenBy(c => c.Id), IntQuery(call, "page"), IntQuery(call, "pagesize")).Select(c => new
                    {
                        id = c.Id,
                        summaryValues = m_book.Summary.Select(n => Value(c, n)).ToList(),
                        phoneNumberValues = m_book.PhoneNumbers.Select(n => Value(c, n)).ToList(),
                        additionalValues = SummaryExtras(c)
                    }).ToList()
                };
            }
        }

        private RestContact FindContact(User me, string id, bool forWriting)
        {
            RestContact contact = VisibleContacts(me).FirstOrDefault(c => c.Id == id);
            if (contact == null)
                throw new RestError(404, "No such contact: " + id);
            if (forWriting && IsUserContact(contact))
                throw new RestError(403, "The contacts of users are read-only");
            return contact;
        }

        private object GetContact(RestCall call)
        {
            lock (m_state.Sync)
            {
                User me = Acting(call, call.Query["userId"]);
                RestContact contact = FindContact(me, call.Args[0], false);
                List<RestTag> tags = TagsOf(me);
                bool isUser = IsUserContact(contact);
                return new
                {
                    id = contact.Id,
                    editable = !isUser,
                    jabberId = isUser ? m_state.FindUser(contact.Owner)?.Jid : null,
                    tags = contact.Tags.Select(t => tags.FirstOrDefault(x => x.Id == t)).Where(t => t != null).ToList(),
                    blocks = m_book.Blocks.Select(b => new
                    {
                        name = b.Name,
                        attributes = b.Attributes.Select(a => new
                        {
                            name = a.Name,
                            displayKey = a.DisplayKey,
                            i18nDisplayName = a.I18nDisplayName,
                            value = Value(contact, a.Name),
                            additionalValues = contact.AdditionalValues.ContainsKey(a.Name) ? contact.AdditionalValues[a.Name] : null
                        }).ToList()
                    }).ToList()
                };
            }
        }

        private static readonly string[] NameKeys = { "NAME", "SURNAME", "FIRST_NAME", "LAST_NAME", "firstName", "lastName" };

        // A contact in a private folder belongs to that folder's owner, any other contact is public. Only the scheme's
        // attributes are kept, and a write replaces all of them. A contact without a value in any of the scheme's name
        // attributes (first or last name) is refused with 400 and left as it was.
        private void Apply(RestContact contact, ContactBody body, User me)
        {
            HashSet<string> nameAttributes = new HashSet<string>(m_book.Blocks.SelectMany(b => b.Attributes).Where(a => NameKeys.Contains(a.DisplayKey)).Select(a => a.Name));
            if (!body.Blocks.SelectMany(b => b.Attributes).Any(a => nameAttributes.Contains(a.Name) && !string.IsNullOrWhiteSpace(a.Value)))
                throw new RestError(400, "A contact needs a first or last name");
            List<RestTag> tags = TagsOf(me);
            contact.Tags = body.Tags.Select(t => t.Id).Where(id => id != "users" && tags.Any(x => x.Id == id)).Distinct().ToList();
            contact.Owner = tags.Where(t => !string.IsNullOrEmpty(t.Owner) && contact.Tags.Contains(t.Id)).Select(t => t.Owner).FirstOrDefault();
            HashSet<string> names = new HashSet<string>(m_book.Blocks.SelectMany(b => b.Attributes).Select(a => a.Name));
            contact.Values.Clear();
            contact.AdditionalValues.Clear();
            foreach (AttributeBody attribute in body.Blocks.SelectMany(b => b.Attributes).Where(a => names.Contains(a.Name)))
            {
                if (!string.IsNullOrEmpty(attribute.Value))
                    contact.Values[attribute.Name] = attribute.Value;
                if (attribute.AdditionalValues != null && attribute.AdditionalValues.Count > 0)
                    contact.AdditionalValues[attribute.Name] = attribute.AdditionalValues;
            }
        }

        private object PostContact(RestCall call)
        {
            ContactBody body = call.Read<ContactBody>();
            lock (m_state.Sync)
            {
                User me = Acting(call, call.Query["userId"]);
                var contact = new RestContact { Id = string.IsNullOrEmpty(body.Id) ? Guid.NewGuid().ToString() : body.Id };
                if (m_book.Contacts.Any(c => c.Id == contact.Id) || contact.Id.StartsWith("user-"))
                    throw new RestError(409, "A contact with this id exists: " + contact.Id);
                Apply(contact, body, me);
                m_book.Contacts.Add(contact);
            }
            return null;
        }

        private object PutContact(RestCall call)
        {
            ContactBody body = call.Read<ContactBody>();
            lock (m_state.Sync)
            {
                User me = Acting(call, call.Query["userId"]);
                Apply(FindContact(me, call.Args[0], true), body, me);
            }
            return null;
        }

        private object DeleteContact(RestCall call)
        {
            lock (m_state.Sync)
                m_book.Contacts.Remove(FindContact(Acting(call, call.Query["userId"]), call.Args[0], true));
            return null;
        }
    }
}
