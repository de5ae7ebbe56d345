// Stand-in for the UC server's in-memory state, shared by the UCI side (Uci/) and the REST side (Rest/).
//
// Rules for both sides:
//  - lock (state.Sync) around every read or change of Users, Groups and anything on them;
//  - after changing a user's FmcPhones, PrimaryPhoneId or the Groups, call state.Notify(user, topic)
//    (user null = every user) with a Topics value, so the UCI side pushes the matching event to the logged-in
//    clients; call it outside the lock.
//  - FindUser/FindByNumber/CheckPassword are the lookups; NewId gives unique ids for any entry.
//  - Files (fax documents, voicemail recordings) go under FilesDir.
// Calls, conference rooms, parked calls and CCBS (telephony) live in Uci/Pbx.cs, reached through state.Pbx.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UccServer
{
    public static class Topics
    {
        public const string FmcPhones = "fmc";
        public const string Groups = "groups";
        public const string Phones = "phones";
    }

    public partial class ServerState
    {
        public readonly object Sync = new object();
        public readonly List<User> Users;
        public readonly List<Group> Groups;
        public readonly string FilesDir;
        public readonly JObject Data;           // data.json as loaded (the REST side reads its own sections from it)
        public readonly int SipPort;
        public Pbx Pbx;

        /// <summary>Users holding the soft phone licence: nobody at start; only the user's own UCI message
        /// "softPhoneLicense" grants or takes it back (see UciSession).</summary>
        public readonly HashSet<User> SoftPhoneLicensed = new HashSet<User>();

        /// <summary>Raised by Notify: (user or null for all, topic).</summary>
        public event Action<User, string> Changed;

        private long m_nextId = 1000;

        public ServerState(string dataFile, int sipPort)
        {
            SipPort = sipPort;
            Data = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(dataFile), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) ?? new JObject();
            DataFile data = Data.ToObject<DataFile>();
            Users = data.Users ?? new List<User>();
            Groups = data.Groups ?? new List<Group>();
            FilesDir = Path.Combine(Path.GetTempPath(), "UccServer-" + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(FilesDir);
        }

        public string NewId()
        {
            return Interlocked.Increment(ref m_nextId).ToString();
        }

        public User FindUser(string login)
        {
            lock (Sync)
                return Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        public User FindByNumber(string number)
        {
            lock (Sync)
                return Users.FirstOrDefault(u => u.Number == number);
        }

        public User CheckPassword(string login, string password)
        {
            User user = FindUser(login);
            return user != null && user.Password == password ? user : null;
        }

        public List<Group> GroupsOf(User user)
        {
            lock (Sync)
                return Groups.Where(g => g.Members.Contains(user.Login)).ToList();
        }

        public void Notify(User user, string topic)
        {
            Changed?.Invoke(user, topic);
        }
    }
}
