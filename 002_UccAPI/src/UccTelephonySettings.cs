using System.Collections.Generic;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;

namespace UccAPI
{
    /// <summary>
    /// One call forwarding rule of the user or of one of the user's groups.
    /// </summary>
    public class UccRedirectSetting
    {
        public UccRedirectSetting()
        {
            Mailboxes = new List<UccMailbox>();
            CalledNumber = string.Empty;
            Destination = string.Empty;
            LastDestinationNumber = string.Empty;
            LastDestinationMailbox = string.Empty;
        }

        internal UccRedirectSetting(RedirectSetting redirectSetting) : this()
        {
            var type = redirectSetting.getType();
            RedirectType = type == null ? UccRedirectSettingType.UCCRedirectSettingAlways : (UccRedirectSettingType)type.ordinal();
            CalledNumber = redirectSetting.getCalledNumber() ?? string.Empty;
            GroupId = redirectSetting.getGroupId();
            DestinationType = redirectSetting.getDestinationType() == RedirectSettingDestinationType.VOICEMAIL
                ? UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox
                : UccRedirectSettingDestinationType.UCCRedirectDestinationNumber;
            Destination = redirectSetting.getDestination() ?? string.Empty;
            Timeout = redirectSetting.getTimeout();
            IsEnabled = redirectSetting.isEnabled();
            if (DestinationType == UccRedirectSettingDestinationType.UCCRedirectDestinationMailbox)
            {
                LastDestinationMailbox = Destination;
            }
            else
            {
                LastDestinationNumber = Destination;
            }
        }

        /// <summary>A copy whose lists can be changed without touching the original.</summary>
        public UccRedirectSetting(UccRedirectSetting other)
        {
            RedirectType = other.RedirectType;
            CalledNumber = other.CalledNumber;
            GroupId = other.GroupId;
            DestinationType = other.DestinationType;
            Destination = other.Destination;
            Timeout = other.Timeout;
            IsEnabled = other.IsEnabled;
            LastDestinationNumber = other.LastDestinationNumber;
            LastDestinationMailbox = other.LastDestinationMailbox;
            Mailboxes = new List<UccMailbox>(other.Mailboxes ?? new List<UccMailbox>());
        }

        public UccRedirectSettingType RedirectType { get; set; }
        /// <summary>The number whose calls are forwarded.</summary>
        public string CalledNumber { get; set; }
        /// <summary>Group the rule belongs to; null or empty for the user's own number.</summary>
        public string GroupId { get; set; }
        public bool IsGroupRedirect => !string.IsNullOrEmpty(GroupId) && GroupId != "NON_GROUP";
        public UccRedirectSettingDestinationType DestinationType { get; set; }
        /// <summary>Number, or the mailbox id for a mailbox destination.</summary>
        public string Destination { get; set; }
        /// <summary>Seconds before a no-answer rule forwards.</summary>
        public int Timeout { get; set; }
        public bool IsEnabled { get; set; }
        public string LastDestinationNumber { get; set; }
        public string LastDestinationMailbox { get; set; }
        /// <summary>Mailboxes the user may choose as destination.</summary>
        public List<UccMailbox> Mailboxes { get; set; }

        public bool IsEqual(UccRedirectSetting other)
        {
            return other != null
                && RedirectType == other.RedirectType
                && CalledNumber == other.CalledNumber
                && GroupId == other.GroupId
                && DestinationType == other.DestinationType
                && Destination == other.Destination
                && Timeout == other.Timeout
                && IsEnabled == other.IsEnabled;
        }

        public override string ToString()
        {
            return $"{RedirectType} {CalledNumber} (group {GroupId}) -> {DestinationType} {Destination}, {Timeout} s, enabled: {IsEnabled}";
        }
    }

    /// <summary>A voicemail box the user can reach.</summary>
    public class UccMailbox
    {
        public UccMailbox(string mailboxId, string mailboxName)
        {
            MailboxId = mailboxId;
            MailboxName = mailboxName;
        }

        public string MailboxId { get; }
        public string MailboxName { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(MailboxName) ? MailboxId : MailboxName;
        }
    }

    /// <summary>A hunt group the user belongs to.</summary>
    public class UccGroupSetting
    {
        internal UccGroupSetting(GroupSetting groupSetting)
        {
            GroupId = groupSetting.getGroupId();
            Name = groupSetting.getName() ?? string.Empty;
            Number = groupSetting.getNumber() ?? string.Empty;
        }

        public string GroupId { get; }
        public string Name { get; }
        public string Number { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? GroupId : Name;
        }
    }

    /// <summary>
    /// A mobile or external phone that rings along with the user's phone (fixed-mobile
    /// convergence), on the days and times of its schedules.
    /// </summary>
    public class UccFmcPhone
    {
        public UccFmcPhone()
        {
            FmcId = string.Empty;
            TelephoneId = string.Empty;
            Number = string.Empty;
            Schedules = new List<UccFmcPhoneScheduleEntry>();
        }

        internal UccFmcPhone(FmcPhone fmcPhone) : this()
        {
            FmcId = fmcPhone.getFmcId() ?? string.Empty;
            TelephoneId = fmcPhone.getTelephoneId() ?? string.Empty;
            Active = fmcPhone.getActive();
            Number = fmcPhone.getNumber() ?? string.Empty;
            Delay = fmcPhone.getDelay();
            ConfirmByDtmf = fmcPhone.getConfirm();
            var schedules = fmcPhone.getSchedules();
            for (int i = 0; schedules != null && i < schedules.size(); i++)
            {
                var schedule = schedules.get(i) as FmcScheduleEntry;
                if (schedule != null)
                {
                    Schedules.Add(new UccFmcPhoneScheduleEntry(schedule));
                }
            }
        }

        public string FmcId { get; set; }
        public string TelephoneId { get; set; }
        public bool Active { get; set; }
        public string Number { get; set; }
        /// <summary>Seconds after which the phone rings too.</summary>
        public int Delay { get; set; }
        /// <summary>The call is put through only after a DTMF key press on that phone.</summary>
        public bool ConfirmByDtmf { get; set; }
        public List<UccFmcPhoneScheduleEntry> Schedules { get; set; }
    }

    /// <summary>Days and time span ("HH:mm") in which an FMC phone rings.</summary>
    public class UccFmcPhoneScheduleEntry
    {
        public UccFmcPhoneScheduleEntry()
        {
            TimeBegin = "00:00";
            TimeEnd = "23:59";
        }

        internal UccFmcPhoneScheduleEntry(FmcScheduleEntry entry)
        {
            Monday = entry.getMonday();
            Tuesday = entry.getTuesday();
            Wednesday = entry.getWednesday();
            Thursday = entry.getThursday();
            Friday = entry.getFriday();
            Saturday = entry.getSaturday();
            Sunday = entry.getSunday();
            TimeBegin = entry.getTimeBegin();
            TimeEnd = entry.getTimeEnd();
        }

        public bool Monday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }
        public bool Thursday { get; set; }
        public bool Friday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public string TimeBegin { get; set; }
        public string TimeEnd { get; set; }
    }

    /// <summary>A number of the redial list with the name it was dialled under.</summary>
    public class UccRedialInfo
    {
        public UccRedialInfo(string phoneNumber, string name)
        {
            PhoneNumber = phoneNumber;
            Name = name;
        }

        public string PhoneNumber { get; }
        /// <summary>Filled in later when the number was dialled without a name.</summary>
        public string Name { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? PhoneNumber : $"{Name} ({PhoneNumber})";
        }
    }
}
