// Stand-in for the UC server's settings requests of the UCI interface: phones and the soft phone, groups, FMC phones and
// redirections, stored on the User records of ServerState and pushed to the user's other sessions when changed.
using System;
using System.Collections.Generic;
using System.Linq;
using de.cyteren.integration.uci.java.v30.exceptions;
using de.cyteren.integration.uci.java.v30.messages.events;
using de.cyteren.integration.uci.java.v30.types;
using de.cyteren.integration.uci.java.v30.values;
using de.cyteren.integration.uci.v30.client;
using UciFmcPhone = de.cyteren.integration.uci.java.v30.types.FmcPhone;

namespace UccServer
{
    public partial class UciSession
    {
        // ---- UciPhoneRequests ----

        public java.util.List getAvailableServerAddresses()
        {
            return JList(new[] { ((System.Net.IPEndPoint)m_client.Client.LocalEndPoint).Address.ToString() });
        }

        /// <summary>Sets the password of the user's soft phone (the one its SIP registration must give); users without one
        /// or without the soft phone licence have no right to it.</summary>
        public SoftPhoneConfig registerSipPhone(SoftPhoneSetting setting)
        {
            Phone soft = User.Phones.FirstOrDefault(p => p.Soft && m_state.SoftPhoneLicensed.Contains(User))
                ?? throw new UciIllegalAccessException("no soft phone privilege for " + User.Login);
            User.SoftPhonePassword = setting.getPassword();
            string sipUserId = soft.Id.StartsWith("SIP/") ? soft.Id.Substring(4) : soft.Id;
            m_server.Events<UciPhoneEvents>(User, this).newSoftPhoneRegisteredEvent(new SoftPhoneRegistrationInfo(sipUserId));
            return new SoftPhoneConfig("localhost", sipUserId, setting.getPassword(), m_state.SipPort);
        }

        public void setPrimaryPhoneId(string phoneId)
        {
            if (!User.Phones.Any(p => p.Id == phoneId))
                throw new InvalidOperationException("unknown phone " + phoneId);
            User.PrimaryPhoneId = phoneId;
            m_server.Events<UciPhoneEvents>(User, this).primaryPhoneChangedEvent(phoneId);
        }

        public string getPrimaryPhoneId() { return User.PrimaryPhoneId; }

        public java.util.List getPhoneIds() { return JList(User.Phones.Select(p => p.Id)); }

        // ---- UciGroupRequests ----

        public java.util.List getGroupSettings() { return GroupSettings(m_state, User); }

        internal static java.util.List GroupSettings(ServerState state, User u)
        {
            return JList(state.GroupsOf(u).Select(g => new GroupSetting(g.Id, g.Name, g.Number)));
        }

        // ---- UciFmcPhoneRequests ----

        public java.util.List getFmcPhones() { return FmcPhones(User); }

        internal static java.util.List FmcPhones(User u)
        {
            return JList(u.FmcPhones.Select(f =>
            {
                UciFmcPhone p = new UciFmcPhone();
                p.setFmcId(f.FmcId);
                p.setTelephoneId(f.TelephoneId);
                p.setActive(f.Active);
                p.setNumber(f.Number);
                p.setDelay(f.Delay);
                p.setConfirm(f.Confirm);
                p.setSchedules(JList(f.Schedules.Select(s =>
                {
                    FmcScheduleEntry e = new FmcScheduleEntry();
                    e.setMonday(s.Monday); e.setTuesday(s.Tuesday); e.setWednesday(s.Wednesday); e.setThursday(s.Thursday);
                    e.setFriday(s.Friday); e.setSaturday(s.Saturday); e.setSunday(s.Sunday);
                    e.setTimeBegin(s.TimeBegin); e.setTimeEnd(s.TimeEnd);
                    return e;
                })));
                return p;
            }));
        }

        /// <summary>Stores the phone (a new one when its FMC id is empty or unknown) and sends the whole list.</summary>
        public void saveFmcPhone(UciFmcPhone fmcPhone)
        {
            FmcPhone f = User.FmcPhones.FirstOrDefault(x => x.FmcId == fmcPhone.getFmcId() && !string.IsNullOrEmpty(x.FmcId));
            if (f == null)
                User.FmcPhones.Add(f = new FmcPhone { FmcId = m_state.NewId() });
            f.TelephoneId = fmcPhone.getTelephoneId();
            f.Active = fmcPhone.getActive();
            f.Number = fmcPhone.getNumber();
            f.Delay = fmcPhone.getDelay();
            f.Confirm = fmcPhone.getConfirm();
            f.Schedules = new List<FmcSchedule>();
            java.util.List schedules = fmcPhone.getSchedules();
            for (int i = 0; schedules != null && i < schedules.size(); i++)
            {
                FmcScheduleEntry e = (FmcScheduleEntry)schedules.get(i);
                f.Schedules.Add(new FmcSchedule
                {
                    Monday = e.getMonday(), Tuesday = e.getTuesday(), Wednesday = e.getWednesday(), Thursday = e.getThursday(),
                    Friday = e.getFriday(), Saturday = e.getSaturday(), Sunday = e.getSunday(), TimeBegin = e.getTimeBegin(), TimeEnd = e.getTimeEnd(),
                });
            }
            m_state.Notify(User, Topics.FmcPhones);
        }

        public void deleteFmcPhone(UciFmcPhone fmcPhone)
        {
            if (User.FmcPhones.RemoveAll(x => x.FmcId == fmcPhone.getFmcId()) == 0)
                throw new InvalidOperationException("unknown FMC phone " + fmcPhone.getFmcId());
            m_state.Notify(User, Topics.FmcPhones);
        }

        // ---- UciRedirectRequests ----

        /// <summary>The user's redirections of that type (null: every type) for the user's own number (group "NON_GROUP",
        /// null or empty) or for one group: the stored ones, and a disabled one where none is stored.</summary>
        public java.util.List getRedirectSettings(RedirectSettingType type, string groupId, RedirectSettingProperties orderBy, OrderDirection orderDirection)
        {
            List<(string group, string number)> targets = new List<(string, string)>();
            if (string.IsNullOrEmpty(groupId) || groupId == "NON_GROUP")
                targets.Add((null, User.Number));
            foreach (Group g in m_state.GroupsOf(User).Where(g => groupId == null || g.Id == groupId))
                targets.Add((g.Id, g.Number));
            List<RedirectSetting> result = new List<RedirectSetting>();
            foreach (var target in targets)
            {
                foreach (string t in type == null ? new[] { "ALWAYS", "BUSY", "TIMEOUT" } : new[] { type.toString() })
                {
                    Redirect r = User.Redirects.FirstOrDefault(x => x.Type == t && x.GroupId == target.group)
                        ?? new Redirect { Type = t, GroupId = target.group, CalledNumber = target.number, DestinationType = "PHONENUMBER", Destination = "" };
                    RedirectSetting s = new RedirectSetting();
                    s.setType((RedirectSettingType)JavaEnumConverter.EnumConstant(typeof(RedirectSettingType), r.Type));
                    s.setGroupId(r.GroupId);
                    s.setCalledNumber(r.CalledNumber ?? target.number);
                    s.setDestinationType(r.DestinationType == "VOICEMAIL" ? RedirectSettingDestinationType.VOICEMAIL : RedirectSettingDestinationType.PHONENUMBER);
                    s.setDestination(r.Destination);
                    s.setTimeout(r.Timeout);
                    s.setEnabled(r.Enabled);
                    result.Add(s);
                }
            }
            Func<RedirectSetting, object> key;
            switch (orderBy?.toString())
            {
                case "type": key = s => s.getType().ordinal(); break;
                case "groupId": key = s => s.getGroupId(); break;
                case "destination": key = s => s.getDestination(); break;
                case "timeout": key = s => s.getTimeout(); break;
                default: key = s => s.getCalledNumber(); break;
            }
            return JList(orderDirection == OrderDirection.DESCENDING ? result.OrderByDescending(key) : result.OrderBy(key));
        }

        public void setRedirectSettings(java.util.List redirectSettings)
        {
            java.util.ArrayList changed = new java.util.ArrayList();
            for (int i = 0; redirectSettings != null && i < redirectSettings.size(); i++)
                changed.add(Store((RedirectSetting)redirectSettings.get(i)));
            m_server.Events<UciRedirectEvents>(User).redirectSettingsChanged(changed);
        }

        public void setRedirectSetting(RedirectSetting redirectSetting)
        {
            setRedirectSettings(JList(new[] { redirectSetting }));
        }

        private RedirectSetting Store(RedirectSetting s)
        {
            if (s.getType() == null)
                throw new InvalidOperationException("redirection without type");
            string group = string.IsNullOrEmpty(s.getGroupId()) || s.getGroupId() == "NON_GROUP" ? null : s.getGroupId();
            if (group != null && !m_state.GroupsOf(User).Any(g => g.Id == group))
                throw new InvalidOperationException("not a member of group " + group);
            Redirect r = User.Redirects.FirstOrDefault(x => x.Type == s.getType().toString() && x.GroupId == group);
            if (r == null)
                User.Redirects.Add(r = new Redirect { Type = s.getType().toString(), GroupId = group });
            r.CalledNumber = s.getCalledNumber();
            r.Enabled = s.isEnabled();
            r.DestinationType = s.getDestinationType() == RedirectSettingDestinationType.VOICEMAIL ? "VOICEMAIL" : "PHONENUMBER";
            r.Destination = s.getDestination();
            r.Timeout = s.getTimeout();
            return s;
        }
    }
}
