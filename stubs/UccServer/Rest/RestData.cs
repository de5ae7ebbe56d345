// Stand-in for the UC server's REST-side configuration and data: the "Rest" and "AddressBook" sections of data.json
// (read once at start, then kept in memory; nothing is written back).
//   Rest        : NationalPrefix, LocalPrefix (the site's number prefixes: every user's extension is also reachable
//                 from outside as +NationalPrefix LocalPrefix Number), SpareNumbers (extensions owned by nobody yet),
//                 Conference (the default conference configuration of every user: DialInNumber, MaxParticipants),
//                 FunctionKeyTypes (the key types offered for editing), FunctionKeys { login: [RestKey...] }
//   AddressBook : Blocks [ { Name, Attributes [ { Name, DisplayKey, I18nDisplayName } ] } ] (the contact scheme),
//                 Summary, PhoneNumbers (attribute names shown as the list columns / phone numbers of a contact),
//                 Tags [RestTag] (public folders), Contacts [ { Id, Owner (login, empty = public), Tags [tag id],
//                 Values { attribute name: value } } ]
// Besides these, every user has a private folder (id "private-<login>") and the users themselves are read-only
// contacts in folder "users"; folder "all" holds every contact a user can see.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UccServer
{
    public class RestDataFile
    {
        public RestSettings Rest = new RestSettings();
        public RestAddressBook AddressBook = new RestAddressBook();
    }

    public class RestSettings
    {
        public string NationalPrefix = string.Empty;
        public string LocalPrefix = string.Empty;
        public List<string> SpareNumbers = new List<string>();
        public JObject Conference = new JObject();
        public List<string> FunctionKeyTypes = new List<string>();
        public Dictionary<string, List<RestKey>> FunctionKeys = new Dictionary<string, List<RestKey>>();
    }

    public class RestAddressBook
    {
        public List<RestBlock> Blocks = new List<RestBlock>();
        public List<string> Summary = new List<string>();
        public List<string> PhoneNumbers = new List<string>();
        public List<RestTag> Tags = new List<RestTag>();
        public List<RestContact> Contacts = new List<RestContact>();
    }

    public class RestBlock
    {
        public string Name;
        public List<RestAttribute> Attributes = new List<RestAttribute>();
    }

    public class RestAttribute
    {
        public string Name;
        public string DisplayKey;
        public string I18nDisplayName;
    }

    public class RestTag
    {
        public string Id;
        public string Name;
        public string Owner;
        public string Alias;
    }

    public class RestContact
    {
        public string Id;
        public string Owner;
        public List<string> Tags = new List<string>();
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public Dictionary<string, Dictionary<string, string>> AdditionalValues = new Dictionary<string, Dictionary<string, string>>();
    }

    public class RestKey
    {
        public string Id;
        public string Name;
        public int? Position;
        public string Type;
        public string Number;
    }

    /// <summary>A phone number of the switch: Owner is the login it is assigned to (null = free), Phones the ids of
    /// the owner's phones it rings on.</summary>
    public class RestNumber
    {
        public int Id;
        public string Number;
        public bool External;
        public string Owner;
        public List<string> Phones = new List<string>();
    }

    internal partial class RestServer
    {
        private RestSettings m_settings;
        private RestAddressBook m_book;
        private readonly List<RestNumber> m_numbers = new List<RestNumber>();
        private readonly Dictionary<string, JObject> m_conferenceConfigurations = new Dictionary<string, JObject>();
        private readonly Dictionary<string, List<JObject>> m_conferences = new Dictionary<string, List<JObject>>();

        private void LoadData()
        {
            RestDataFile data = m_state.Data.ToObject<RestDataFile>();
            m_settings = data.Rest ?? new RestSettings();
            m_book = data.AddressBook ?? new RestAddressBook();
            lock (m_state.Sync)
            {
                foreach (User user in m_state.Users)
                {
                    List<string> phones = user.Phones.Select(p => p.Id).ToList();
                    m_numbers.Add(new RestNumber { Id = m_numbers.Count + 1, Number = user.Number, Owner = user.Login, Phones = phones });
                    m_numbers.Add(new RestNumber { Id = m_numbers.Count + 1, Number = user.Number, External = true, Owner = user.Login, Phones = phones.ToList() });
                }
                foreach (string number in m_settings.SpareNumbers)
                    m_numbers.Add(new RestNumber { Id = m_numbers.Count + 1, Number = number });
            }
        }
    }
}
