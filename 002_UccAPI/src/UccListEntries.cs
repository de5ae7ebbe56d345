/*
 * Wraps entries of the server's voicemail, fax and monitor (recording) lists as data contract
 * classes the client can show and serialize. Each constructor reads a server entry once: numbers
 * are trimmed with null turned into empty, times go through
 * UccUtils.ConvertUciTimestampWithAdjustment, and PhoneNumber and Name are filled as the peer to
 * display. Voicemail and fax entries turn their group id into a name through a dictionary the
 * caller passes, using the shared LookupGroupName. Only members marked DataMember are serialized;
 * IsNew, Id and IsIncomingFax are computed from them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace UccAPI
{
    /// <summary>
    /// One voicemail of the server's voicemail list.
    /// </summary>
    [DataContract(Name = "UccVoicemailListEntry")]
    public class UccVoicemailListEntry
    {
        internal UccVoicemailListEntry(de.cyteren.integration.uci.java.v30.types.VoicemailListEntry entry, Dictionary<string, string> groupNameDictionary)
        {
            VoicemailId = entry.getId();
            MailboxId = entry.getMailboxId();
            MailboxName = entry.getMailboxName();
            // Trimmed, with null turned into empty, so PhoneNumber, which copies it below, is
            // never null.
            CallerNumber = entry.getCallerNumber()?.Trim() ?? string.Empty;
            CalledNumber = entry.getCalledNumber()?.Trim() ?? string.Empty;
            CallDescription = entry.getCallDescription() ?? string.Empty;
            GroupId = entry.getGroupId();
            GroupName = LookupGroupName(GroupId, groupNameDictionary);
            var folder = entry.getFolder();
            // A missing folder counts as the inbox, so IsNew is true for it; otherwise the server
            // value's enum position is cast, which matches only while UccVoicemailFolder lists its
            // values in the server's order.
            Folder = folder == null ? UccVoicemailFolder.VoicemailInbox : (UccVoicemailFolder)folder.ordinal();
            PhoneNumber = CallerNumber;
            Name = CallDescription;
            // "---" is treated like an empty description: HasName is false for it, while Name
            // keeps the text as it came.
            HasName = !string.IsNullOrEmpty(Name) && Name != "---";
            Timestamp = UccUtils.ConvertUciTimestampWithAdjustment(entry.getStartTime());
            // Negative durations are clamped to zero, e.g. -5 seconds gives TimeSpan.Zero, and
            // FormattedDuration is built from the clamped value.
            Duration = TimeSpan.FromSeconds(Math.Max(0, entry.getDuration()));
            FormattedDuration = UccUtils.TimespanToString(Duration);
        }

        /// <summary>
        /// Returns empty for an empty id, a null dictionary or an id the dictionary lacks, so
        /// GroupName is never null; UccFaxListEntry uses it too.
        /// </summary>
        internal static string LookupGroupName(string groupId, Dictionary<string, string> groupNameDictionary)
        {
            string groupName;
            if (!string.IsNullOrEmpty(groupId) && groupNameDictionary != null && groupNameDictionary.TryGetValue(groupId, out groupName))
            {
                return groupName;
            }
            return string.Empty;
        }

        public override string ToString()
        {
            return $"Voicemail {VoicemailId} in {Folder} of mailbox {MailboxId}, from {PhoneNumber} ({Name}), {Timestamp}, {FormattedDuration}";
        }

        [DataMember] public string VoicemailId { get; set; }
        [DataMember] public string MailboxId { get; set; }
        [DataMember] public string MailboxName { get; set; }
        [DataMember] public UccVoicemailFolder Folder { get; set; }
        [DataMember] public string CallerNumber { get; set; }
        [DataMember] public string CalledNumber { get; set; }
        [DataMember] public string CallDescription { get; set; }
        [DataMember] public string GroupId { get; set; }
        [DataMember] public string GroupName { get; set; }
        /// <summary>The caller's number.</summary>
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool HasName { get; set; }
        [DataMember] public DateTime Timestamp { get; set; }
        [DataMember] public TimeSpan Duration { get; set; }
        [DataMember] public string FormattedDuration { get; set; }
        /// <summary>
        /// Not serialized; computed from Folder, so it is true only while the voicemail sits in the
        /// inbox.
        /// </summary>
        public bool IsNew => Folder == UccVoicemailFolder.VoicemailInbox;
    }

    /// <summary>
    /// One fax of the server's fax list: received faxes and sent ones.
    /// </summary>
    [DataContract(Name = "UccFaxListEntry")]
    public class UccFaxListEntry
    {
        internal UccFaxListEntry(de.cyteren.integration.uci.java.v30.types.FaxListEntry entry, Dictionary<string, string> groupNameDictionary)
        {
            FaxId = entry.getId();
            var folder = entry.getFolder();
            // A missing folder counts as FaxNew, which IsIncomingFax treats as received; otherwise
            // the enum position is cast onto UccFaxFolder.
            Folder = folder == null ? UccFaxFolder.FaxNew : (UccFaxFolder)folder.ordinal();
            CallerNumber = entry.getCallerNumber()?.Trim() ?? string.Empty;
            CalledNumber = entry.getCalledNumber()?.Trim() ?? string.Empty;
            CallDescription = entry.getCallDescription() ?? string.Empty;
            GroupId = entry.getGroupId();
            GroupName = UccVoicemailListEntry.LookupGroupName(GroupId, groupNameDictionary);
            Pages = entry.getPages();
            IsPartial = entry.isPartial();
            Timestamp = UccUtils.ConvertUciTimestampWithAdjustment(entry.getReceptionTime());
            // Must run after Folder is set, because IsIncomingFax reads it: a fax in the sent
            // folder shows its receiver, any other folder its sender. E.g. Folder FaxSent with
            // CalledNumber "0721123" gives PhoneNumber "0721123".
            PhoneNumber = IsIncomingFax ? CallerNumber : CalledNumber;
            Name = CallDescription;
            HasName = !string.IsNullOrEmpty(Name) && Name != "---";
        }

        public override string ToString()
        {
            return $"Fax {FaxId} in {Folder}, peer {PhoneNumber} ({Name}), {Pages} pages, {Timestamp}";
        }

        [DataMember] public string FaxId { get; set; }
        /// <summary>
        /// Read-only alias of FaxId; it is not serialized and follows FaxId after deserialization.
        /// </summary>
        public string Id => FaxId;
        [DataMember] public UccFaxFolder Folder { get; set; }
        [DataMember] public string CallerNumber { get; set; }
        [DataMember] public string CalledNumber { get; set; }
        [DataMember] public string CallDescription { get; set; }
        [DataMember] public string GroupId { get; set; }
        [DataMember] public string GroupName { get; set; }
        [DataMember] public int Pages { get; set; }
        [DataMember] public bool IsPartial { get; set; }
        [DataMember] public DateTime Timestamp { get; set; }
        /// <summary>The sender for a received fax, the receiver for a sent one.</summary>
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public bool HasName { get; set; }
        /// <summary>Every folder but the sent folder holds received faxes.</summary>
        public bool IsIncomingFax => Folder != UccFaxFolder.FaxSent;
    }

    /// <summary>
    /// One recorded (monitored) call of the server's monitor list.
    /// </summary>
    [DataContract(Name = "UccMonitorListEntry")]
    public class UccMonitorListEntry
    {
        internal UccMonitorListEntry(de.cyteren.integration.uci.java.v30.types.MonitorListEntry entry)
        {
            MonitorId = entry.getId();
            // Trimmed, with null turned into empty, so the fallback to it below never yields null.
            CallerNumber = entry.getCallercallerid()?.Trim() ?? string.Empty;
            CalledNumber = entry.getCalledcallerid()?.Trim() ?? string.Empty;
            CallbackNumber = entry.getCallbacknumber()?.Trim() ?? string.Empty;
            File = entry.getFile();
            Timestamp = UccUtils.ConvertUciTimestampWithAdjustment(entry.getMonitortimestart());
            // The end time goes through the same conversion as the start, so both are in the same
            // local time.
            EndTimestamp = UccUtils.ConvertUciTimestampWithAdjustment(entry.getMonitortimeend());
            Duration = TimeSpan.FromSeconds(Math.Max(0, entry.getDuration()));
            FormattedDuration = UccUtils.TimespanToString(Duration);
            // The callback number, when set, wins over the caller number: caller "123" with
            // callback "0721555" gives "0721555", an empty callback gives "123".
            PhoneNumber = string.IsNullOrEmpty(CallbackNumber) ? CallerNumber : CallbackNumber;
            // Starts empty because the server entry carries no name; HasName does not exist here,
            // unlike the voicemail and fax entries.
            Name = string.Empty;
        }

        public override string ToString()
        {
            return $"Recording {MonitorId}, peer {PhoneNumber}, {Timestamp}, {FormattedDuration}";
        }

        [DataMember] public string MonitorId { get; set; }
        /// <summary>
        /// Read-only alias of MonitorId, not serialized.
        /// </summary>
        public string Id => MonitorId;
        [DataMember] public string CallerNumber { get; set; }
        [DataMember] public string CalledNumber { get; set; }
        /// <summary>Number to call the peer back.</summary>
        [DataMember] public string CallbackNumber { get; set; }
        /// <summary>The recording's file on the server.</summary>
        [DataMember] public string File { get; set; }
        [DataMember] public DateTime Timestamp { get; set; }
        [DataMember] public DateTime EndTimestamp { get; set; }
        [DataMember] public TimeSpan Duration { get; set; }
        [DataMember] public string FormattedDuration { get; set; }
        [DataMember] public string PhoneNumber { get; set; }
        [DataMember] public string Name { get; set; }
    }
}
