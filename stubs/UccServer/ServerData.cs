// Stand-in for the UC server's user and PBX configuration: the shape of data.json (loaded once at start, then kept
// in memory by ServerState; nothing is written back).
//
// data.json = { "Groups": [Group...], "Users": [User...] } plus any further top-level sections the REST side reads
// with its own classes (unknown keys are ignored here). Every list may be left out.
//   Group : Id (string of digits), Name, Number (hunt group number), Members (user logins)
//   User  : Login, Password (plain text), Name (display name), Number (extension, what others dial), Email, Jid (XMPP),
//           Phones [Phone], PrimaryPhoneId, Mailboxes [Mailbox], FmcPhones [FmcPhone], Redirects [Redirect],
//           Avatar (base64 image, may be empty)
//   Phone : Id ("SIP/<device>", the channel prefix), Name, Soft (true = the SIP soft phone the client registers,
//           its SIP user id is Id without "SIP/"; false = desk phone)
//   Mailbox : Id, Name, Number (number dialled to reach the box)
//   FmcPhone : FmcId, TelephoneId, Active, Number, Delay, Confirm, Schedules [FmcSchedule]
//   FmcSchedule : Monday..Sunday (bool), TimeBegin, TimeEnd ("HH:mm")
//   Redirect : Type ("ALWAYS", "BUSY", "TIMEOUT"), GroupId (null = the user's own number), CalledNumber (the user's
//              or the group's number), Enabled, DestinationType ("PHONENUMBER", "VOICEMAIL"), Destination (number or
//              mailbox id), Timeout (seconds, for TIMEOUT)
// Runtime lists (calls list, voicemails, faxes, monitor entries) live on User too but start empty unless given.
using System;
using System.Collections.Generic;

namespace UccServer
{
    public class DataFile
    {
        public List<Group> Groups = new List<Group>();
        public List<User> Users = new List<User>();
    }

    public class Group
    {
        public string Id;
        public string Name;
        public string Number;
        public List<string> Members = new List<string>();
    }

    public class Phone
    {
        public string Id;
        public string Name;
        public bool Soft;
    }

    public class Mailbox
    {
        public string Id;
        public string Name;
        public string Number;
    }

    public class FmcSchedule
    {
        public bool Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday;
        public string TimeBegin;
        public string TimeEnd;
    }

    public class FmcPhone
    {
        public string FmcId;
        public string TelephoneId;
        public bool Active;
        public string Number;
        public int Delay;
        public bool Confirm;
        public List<FmcSchedule> Schedules = new List<FmcSchedule>();
    }

    public class Redirect
    {
        public string Type;
        public string GroupId;
        public string CalledNumber;
        public bool Enabled;
        public string DestinationType;
        public string Destination;
        public int Timeout;
    }

    /// <summary>One entry of a user's call list (CDR): written when a call ends, for both sides.</summary>
    public class CallListItem
    {
        public string Id;
        public DateTime Start;
        public int Duration;          // seconds connected, 0 when never connected
        public bool Outgoing;
        public bool Connected;
        public string Number;          // the other side's number
        public string Name;            // the other side's name ("" for unknown numbers)
        public string GroupId;         // group the call came in through, or null
    }

    /// <summary>A voicemail, fax or monitor (recording) entry of a user.</summary>
    public class ListItem
    {
        public string Id;
        public DateTime Time;
        public string Number;          // caller / sender number
        public string Name;
        public int Duration;           // seconds (voicemail, recording) or pages (fax)
        public string Folder;          // voicemail: "INBOX", "Old", "Private"; fax: "NEW", "OLD", "PRIVATE", "SENT"
        public bool Read;
        public string MailboxId;       // voicemail only
        public string GroupId;
        public string File;            // path of the stored audio / fax document on the server
        public bool Outgoing;          // fax: sent by this user
    }

    public class User
    {
        public string Login;
        public string Password;
        public string Name;
        public string Number;
        public string Email;
        public string Jid;
        public string Avatar;
        public List<Phone> Phones = new List<Phone>();
        public string PrimaryPhoneId;
        public string SoftPhonePassword;        // set by registerSipPhone (null: Password)
        public bool PasswordExpired;            // UCI login refused (10006) until the REST password change
        public List<Mailbox> Mailboxes = new List<Mailbox>();
        public List<FmcPhone> FmcPhones = new List<FmcPhone>();
        public List<Redirect> Redirects = new List<Redirect>();
        public List<CallListItem> CallList = new List<CallListItem>();
        public List<ListItem> Voicemails = new List<ListItem>();
        public List<ListItem> Faxes = new List<ListItem>();
        public List<ListItem> Monitors = new List<ListItem>();
    }
}
