using System;
using System.Collections.Generic;
using System.IO;

namespace UccAPI
{
    /// <summary>
    /// The client's voicemail, fax and recording (monitor) lists, the mailboxes and the soft
    /// phone's call levels: forwarded to the phone client, which does the work.
    /// </summary>
    public partial class UccServerConnection
    {
        #region Voicemail

        public List<UccVoicemailListEntry> GetVoicemailList(DateTime endDate, DateTime startDate, string mailboxFilter, UccVoicemailFolder folder,
            UccVoicemailListEntryProperties orderBy, UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            return PhoneClient.GetVoicemailList(endDate, startDate, mailboxFilter, folder, orderBy, orderDirection, startOffset, requestCount);
        }

        public void DeleteVoicemailListEntry(string voicemailId)
        {
            PhoneClient.DeleteVoicemailListEntry(voicemailId);
        }

        public void DeleteVoicemailEntries(List<string> voicemailIds)
        {
            PhoneClient.DeleteVoicemailEntries(voicemailIds);
        }

        public void MoveVoicemailListEntry(string voicemailId, UccVoicemailFolder voicemailFolder)
        {
            PhoneClient.MoveVoicemailListEntry(voicemailId, voicemailFolder);
        }

        public void MoveVoicemailListEntries(List<string> voicemailIds, UccVoicemailFolder voicemailFolder)
        {
            PhoneClient.MoveVoicemailListEntries(voicemailIds, voicemailFolder);
        }

        public void CallVoicemailWithPhone(string voicemailId, string phoneId)
        {
            PhoneClient.CallVoicemailWithPhone(voicemailId, phoneId);
        }

        public void CallVoicemailWithNumber(string voicemailId, string number)
        {
            PhoneClient.CallVoicemailWithNumber(voicemailId, number);
        }

        public void CallMailboxWithPhone(string mailboxId, string phoneId)
        {
            PhoneClient.CallMailboxWithPhone(mailboxId, phoneId);
        }

        public void CallMailboxWithNumber(string mailboxId, string number)
        {
            PhoneClient.CallMailboxWithNumber(mailboxId, number);
        }

        public string GetVoicemailFileUrl(string voicemailId)
        {
            return PhoneClient.GetVoicemailFileUrl(voicemailId);
        }

        /// <summary>The caller disposes the stream; null when there is none.</summary>
        public FileStream GetVoicemailFile(string voicemailId)
        {
            return PhoneClient.GetVoicemailFile(voicemailId);
        }

        public List<UccMailbox> GetMailboxes()
        {
            return PhoneClient.GetMailboxes();
        }

        #endregion

        #region Fax

        public List<UccFaxListEntry> GetFaxList(DateTime endDate, DateTime startDate, UccFaxFolder folder, string groupRestriction,
            UccFaxListEntryProperties orderBy, UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            return PhoneClient.GetFaxList(endDate, startDate, folder, groupRestriction, orderBy, orderDirection, startOffset, requestCount);
        }

        public void DeleteFaxListEntry(string faxId)
        {
            PhoneClient.DeleteFaxListEntry(faxId);
        }

        public void DeleteFaxListEntries(List<string> faxIds)
        {
            PhoneClient.DeleteFaxListEntries(faxIds);
        }

        public void MoveFaxListEntry(string faxId, UccFaxFolder faxFolder)
        {
            PhoneClient.MoveFaxListEntry(faxId, faxFolder);
        }

        public void MoveFaxListEntries(List<string> faxIds, UccFaxFolder faxFolder)
        {
            PhoneClient.MoveFaxListEntries(faxIds, faxFolder);
        }

        public string GetFaxFileUrl(string faxId)
        {
            return PhoneClient.GetFaxFileUrl(faxId);
        }

        /// <summary>The caller disposes the stream; null when there is none.</summary>
        public FileStream GetFaxFile(string faxId)
        {
            return PhoneClient.GetFaxFile(faxId);
        }

        /// <summary>Opens the fax in the desktop's viewer.</summary>
        public void ShowFaxAsync(string faxId)
        {
            PhoneClient.ShowFaxAsync(faxId);
        }

        /// <summary>Sends in the background; the progress comes as fax events under newFaxId.</summary>
        public void SendFaxAsync(string faxNumber, string newFaxId, string textFileName, string pdfFileName, bool deletePdfAfterSent)
        {
            PhoneClient.SendFaxAsync(faxNumber, newFaxId, textFileName, pdfFileName, deletePdfAfterSent);
        }

        /// <summary>The server's id of the fax; empty when it was not sent.</summary>
        public string SendFax(string faxNumber, string newFaxId, string textFileName, string pdfFileName, bool deletePdfAfterSent)
        {
            return PhoneClient.SendFax(faxNumber, newFaxId, textFileName, pdfFileName, deletePdfAfterSent);
        }

        /// <summary>Ids of the faxes being sent.</summary>
        public List<string> GetFaxIds()
        {
            return PhoneClient.GetFaxIds();
        }

        public UccFax GetFaxState(string faxId)
        {
            return PhoneClient.GetFaxState(faxId);
        }

        #endregion

        #region Monitor list

        public List<UccMonitorListEntry> GetMonitorList(DateTime endDate, DateTime startDate, UccMonitorListEntryProperties orderBy,
            UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            return PhoneClient.GetMonitorList(endDate, startDate, orderBy, orderDirection, startOffset, requestCount);
        }

        public void DeleteMonitorListEntry(string monitoringId)
        {
            PhoneClient.DeleteMonitorListEntry(monitoringId);
        }

        public void DeleteMonitorListEntries(List<string> monitoringIds)
        {
            PhoneClient.DeleteMonitorListEntries(monitoringIds);
        }

        public string GetMonitorFileUrl(string entryId)
        {
            return PhoneClient.GetMonitorFileUrl(entryId);
        }

        /// <summary>The caller disposes the stream; null when there is none.</summary>
        public FileStream GetMonitorFile(string entryId)
        {
            return PhoneClient.GetMonitorFile(entryId);
        }

        #endregion

        #region Soft phone levels

        /// <summary>Microphone level of the soft phone's part of the call, 0 (mute) to 1.</summary>
        public void SetTxLevel(string uciCallId, float level)
        {
            PhoneClient.SetTxLevel(uciCallId, level);
        }

        /// <summary>Speaker level of the soft phone's part of the call, 0 (mute) to 1.</summary>
        public void SetRxLevel(string uciCallId, float level)
        {
            PhoneClient.SetRxLevel(uciCallId, level);
        }

        public void SetTxMute(string uciCallId, bool mute)
        {
            PhoneClient.SetTxMute(uciCallId, mute);
        }

        public void SetRxMute(string uciCallId, bool mute)
        {
            PhoneClient.SetRxMute(uciCallId, mute);
        }

        #endregion
    }
}
