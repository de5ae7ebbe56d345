/*
 * Exposes the client's fax list, fax sending and call-monitor list features on top of the server
 * API's request objects. Query methods convert client enum values into the server API's values,
 * call the request object directly and wrap each returned server object in a client entry type;
 * failures are logged and become an empty list, an empty string or null. Deletes, moves and
 * asynchronous sends are queued through EnqueueSequentialAction so they run one after another, and
 * each successful delete or move posts a list-changed event to ServerConnection.EventQueue. Server
 * callbacks turn added, deleted and moved entries and fax states into client events on that same
 * queue. Fax tracking shares m_sentFaxes under m_activeCallsLock between receiveFaxState and
 * GetRunningFaxCalls, and the temporary-file maps filled when a fax is sent are emptied by
 * receiveFaxState once that fax reaches a finishing state.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

using java.util;

namespace UccAPI
{
    /// <summary>
    /// This is the UcC Client, that contains all the core functions used by a baseic Ucc Client.
    /// </summary>
    public partial class UccPhoneClient : UccSequentialActionProcessor,
        de.cyteren.integration.uci.java.v30.messages.events.UciCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciVoicemailListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciConferenceCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCallListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCdrDataEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciGroupEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciFaxListEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciFaxEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciPhoneEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciCcbsCallEvents,
        de.cyteren.integration.uci.java.v30.messages.events.UciMonitorListEvents
    {
        /// <summary>
        /// Runs on the caller's thread and returns one page of fax entries: startOffset and
        /// requestCount go to the server unchanged, and each date is converted with
        /// ConvertUciTimestampWithAdjustment before the call. The result is never null. It is empty
        /// when m_faxListRequests is null, when the server returns no list, or when the first step
        /// throws. If an exception happens partway through the loop, the entries already wrapped
        /// are still returned.
        /// </summary>
        public List<UccFaxListEntry> GetFaxList(DateTime endDate, DateTime startDate, UccFaxFolder folder, string groupRestriction, UccFaxListEntryProperties orderBy, UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            List<UccFaxListEntry> retList = new List<UccFaxListEntry>();

            try
            {
                // A null m_faxListRequests skips the server call entirely and produces the empty
                // list, and nothing is logged in that case.
                if (m_faxListRequests != null)
                {
                    // uci api faxlist
                    Date uciEnddate = UccUtils.ConvertUciTimestampWithAdjustment(endDate);
                    Date uciStartdate = UccUtils.ConvertUciTimestampWithAdjustment(startDate);

                    // NEW is the fallback, so any UccFaxFolder value not matched by the four cases
                    // below queries the new-fax folder.
                    de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
                    switch (folder)
                    {
                        case UccFaxFolder.FaxNew:
                            uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
                            break;

                        case UccFaxFolder.FaxOld:
                            uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.OLD;
                            break;

                        case UccFaxFolder.FaxPrivate:
                            uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.PRIVATE;
                            break;

                        case UccFaxFolder.FaxSent:
                            uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.SENT;
                            break;
                    }

                    // receptionTime is the fallback sort key for any UccFaxListEntryProperties
                    // value that has no case below.
                    de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.receptionTime;
                    switch (orderBy)
                    {
                        case UccFaxListEntryProperties.callDescription:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.callDescription;
                            break;
                        case UccFaxListEntryProperties.calledNumber:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.calledNumber;
                            break;
                        case UccFaxListEntryProperties.callerNumber:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.callerNumber;
                            break;
                        case UccFaxListEntryProperties.folder:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.folder;
                            break;
                        case UccFaxListEntryProperties.groupId:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.groupId;
                            break;
                        case UccFaxListEntryProperties.id:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.id;
                            break;
                        case UccFaxListEntryProperties.partial:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.partial;
                            break;
                        case UccFaxListEntryProperties.receptionTime:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.FaxListEntryProperties.receptionTime;
                            break;
                    }

                    // Descending is the fallback, so an unrecognised direction sorts newest-first
                    // when ordering by reception time.
                    de.cyteren.integration.uci.java.v30.values.OrderDirection uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.DESCENDING;
                    switch (orderDirection)
                    {
                        case UccOrderDirection.OrderAscending:
                            uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.ASCENDING;
                            break;
                        case UccOrderDirection.OrderDescending:
                            uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.DESCENDING;
                            break;
                    }

                    // The end date is passed before the start date, in the order the server method
                    // takes them. The null-conditional on the next line handles a null list object
                    // without throwing.
                    var faxList = m_faxListRequests.getFaxList(uciEnddate, uciStartdate, uciFolder, groupRestriction, uciOrderby, uciOrderDirection, startOffset, requestCount);
                    List faxEntries = faxList?.getEntries();
                    if (faxEntries != null)
                    {
                        for (int i = 0; i < faxEntries.size(); i++)
                        {
                            // The Java list is untyped, so each element must be cast. An element
                            // of another type throws InvalidCastException, which the outer catch
                            // logs, and the entries gathered up to that point are returned.
                            de.cyteren.integration.uci.java.v30.types.FaxListEntry faxEntry = (de.cyteren.integration.uci.java.v30.types.FaxListEntry)faxEntries.get(i);
                            if (faxEntry != null)
                            {
                                // Each wrapper receives the shared m_groupNameDictionary, which
                                // the newFaxListEntry and movedFaxListEntries callbacks also pass
                                // when they build entries.
                                UccFaxListEntry newFaxListEntry = new UccFaxListEntry(faxEntry, m_groupNameDictionary);

                                retList.Add(newFaxListEntry);
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                // Every exception from the conversions, the server call or the wrapping ends here,
                // and the method still returns whatever retList holds at this point.
                m_logger.ErrorException("getFaxList", e);
            }

            return retList;
        }

        /// <summary>
        /// Returns at once without a result. The deletion runs later on the sequential action
        /// queue, and callers learn that it succeeded only from the UccFaxListChangedEvent that
        /// DoDeleteFaxListEntry posts.
        /// </summary>
        public void DeleteFaxListEntry(string faxEntryId)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteFaxListEntry(faxEntryId);
            }, "DeleteFaxListEntry", false);
        }

        /// <summary>
        /// Runs on the sequential processor. A null or empty id, or a missing request object, ends
        /// the call silently, with no log entry and no event.
        /// </summary>
        private void DoDeleteFaxListEntry(string faxEntryId)
        {
            if (string.IsNullOrEmpty(faxEntryId))
            {
                return;
            }

            // Reading the field once into a local means the null check and the later call use the
            // same object, even if the field is reset on another thread in between.
            var faxListRequests = m_faxListRequests;
            if (faxListRequests == null)
            {
                return;
            }

            try
            {
                faxListRequests.deleteFaxListEntry(faxEntryId);
                // Enqueued only after deleteFaxListEntry returns normally, so a failed deletion
                // posts no change event.
                ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(false));
            }
            catch (Exception e)
            {
                m_logger.ErrorException("deleteFaxListEntry", e);
            }
        }

        /// <summary>
        /// Batch version of DeleteFaxListEntry. The caller's list is captured by the lambda and
        /// read only when the queued action runs, so changes the caller makes to the list before
        /// then are what gets deleted.
        /// </summary>
        internal void DeleteFaxListEntries(List<string> faxEntryIds)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteFaxListEntries(faxEntryIds);
            }, "DeleteFaxListEntries", false);
        }

        /// <summary>
        /// Filters out null and empty ids before a single batch request. For example, ["a", "",
        /// null, "b"] becomes a Java list holding "a" and "b". A null input list, a missing request
        /// object or a list with no usable id ends the call without a server call or an event.
        /// </summary>
        private void DoDeleteFaxListEntries(List<string> faxEntryIds)
        {
            if (faxEntryIds == null)
            {
                return;
            }

            var faxListRequests = m_faxListRequests;
            if (faxListRequests == null)
            {
                return;
            }

            // The server API takes a java.util.List, so the ids are copied into a Java LinkedList
            // rather than passed as the .NET list.
            java.util.List uciDeleteList = new java.util.LinkedList();

            foreach (string faxEntryId in faxEntryIds)
            {
                if (!string.IsNullOrEmpty(faxEntryId))
                {
                    uciDeleteList.add(faxEntryId);
                }
            }

            // Stops here when every id was empty, so the server never receives an empty batch and
            // no change event is posted.
            if (uciDeleteList.size() == 0)
            {
                return;
            }

            try
            {
                // The batch is sent as one request. If it throws, nothing is posted, including for
                // ids the server may already have handled.
                faxListRequests.deleteFaxListEntries(uciDeleteList);
                ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(false));

            }
            catch (Exception e)
            {
                m_logger.ErrorException("deleteFaxListEntries", e);
            }
        }

        /// <summary>
        /// Queues a single-entry folder move. Like the deletes, it returns before the move happens
        /// and reports success only through UccFaxListChangedEvent.
        /// </summary>
        public void MoveFaxListEntry(string faxId, UccFaxFolder faxFolder)
        {
            EnqueueSequentialAction(() =>
            {
                DoMoveFaxListEntry(faxId, faxFolder);
            }, "MoveFaxListEntry", false);
        }

        /// <summary>
        /// Ignores an empty id or a missing request object. Otherwise it maps the client folder to
        /// the server folder and asks the server to move the entry.
        /// </summary>
        private void DoMoveFaxListEntry(string faxId, UccFaxFolder faxFolder)
        {
            if (string.IsNullOrEmpty(faxId))
            {
                return;
            }

            var faxListRequests = m_faxListRequests;
            if (faxListRequests == null)
            {
                return;
            }

            // Uses the same folder mapping as GetFaxList. A value that matches no case moves the
            // entry to NEW.
            de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
            switch (faxFolder)
            {
                case UccFaxFolder.FaxNew:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
                    break;

                case UccFaxFolder.FaxPrivate:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.PRIVATE;
                    break;

                case UccFaxFolder.FaxOld:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.OLD;
                    break;

                case UccFaxFolder.FaxSent:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.SENT;
                    break;
            }

            try
            {
                // A successful move posts the same UccFaxListChangedEvent(false) as a delete, so
                // listeners cannot tell the two own-initiated changes apart from this event alone.
                faxListRequests.moveFaxListEntry(faxId, uciFolder);
                ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(false));

            }
            catch (Exception e)
            {
                m_logger.ErrorException("MoveFax", e);
            }
        }

        /// <summary>
        /// Batch move, queued on the sequential processor so it cannot overlap other queued fax
        /// list actions.
        /// </summary>
        internal void MoveFaxListEntries(List<string> faxIds, UccFaxFolder faxFolder)
        {
            EnqueueSequentialAction(() =>
            {
                DoMoveFaxListEntries(faxIds, faxFolder);
            }, "MoveFaxListEntries", false);
        }

        /// <summary>
        /// Filters the ids the same way as DoDeleteFaxListEntries, then sends one
        /// moveFaxListEntries request for all remaining ids into one target folder.
        /// </summary>
        private void DoMoveFaxListEntries(List<string> faxIds, UccFaxFolder faxFolder)
        {
            if (faxIds == null)
            {
                return;
            }

            var faxListRequests = m_faxListRequests;
            if (faxListRequests == null)
            {
                return;
            }

            java.util.List uciMoveList = new java.util.LinkedList();

            foreach (string faxId in faxIds)
            {
                if (!string.IsNullOrEmpty(faxId))
                {
                    uciMoveList.add(faxId);
                }
            }

            // An input such as ["", null] leaves the list empty, and the method returns before any
            // folder mapping or server call.
            if (uciMoveList.size() == 0)
            {
                return;
            }


            // Same fallback as the single move: an unmatched folder value becomes NEW.
            de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
            switch (faxFolder)
            {
                case UccFaxFolder.FaxNew:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.NEW;
                    break;

                case UccFaxFolder.FaxPrivate:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.PRIVATE;
                    break;

                case UccFaxFolder.FaxOld:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.OLD;
                    break;

                case UccFaxFolder.FaxSent:
                    uciFolder = de.cyteren.integration.uci.java.v30.values.FaxListEntryFolder.SENT;
                    break;
            }

            try
            {
                faxListRequests.moveFaxListEntries(uciMoveList, uciFolder);
                ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(false));
            }
            catch (Exception e)
            {
                m_logger.ErrorException("MoveFax", e);
            }
        }

        /// <summary>
        /// Synchronous lookup. An empty string stands for every failure here: an empty id, a
        /// missing request object or an exception from the server call. Callers therefore cannot
        /// tell a failure apart from a server that really returned an empty URL.
        /// </summary>
        internal string GetFaxFileUrl(string faxId)
        {
            if (string.IsNullOrEmpty(faxId))
            {
                return string.Empty;
            }

            if (m_faxListRequests == null)
            {
                return string.Empty;
            }

            string retVal = string.Empty;

            try
            {
                // Whatever the server returns is passed through as-is, including null, because the
                // empty-string default is overwritten.
                retVal = m_faxListRequests.getFaxFileUrl(faxId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("getFaxFileUrl", e);
            }

            return retVal;
        }

        /// <summary>
        /// Returns an open FileStream on the local file the server API hands back, or null. The
        /// caller owns the stream and must dispose it.
        /// </summary>
        internal FileStream GetFaxFile(string faxId)
        {
            if (string.IsNullOrEmpty(faxId))
            {
                return null;
            }

            if (m_faxListRequests == null)
            {
                return null;
            }

            try
            {
                java.io.File faxFile = m_faxListRequests.getFaxFile(faxId);
                string faxFileName = faxFile?.getAbsolutePath();
                if (!string.IsNullOrEmpty(faxFileName))
                {
                    // The FileStream(path, FileMode) constructor opens the file for both reading
                    // and writing. A file that is missing, read-only or locked therefore throws,
                    // and the catch below turns that into a null result.
                    return new FileStream(faxFileName, FileMode.Open);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("getFaxFile", e);
            }

            return null;
        }

        // ShowFaxAsync()
        // Parameter: faxId
        // Returns: Nothing
        // Shows Fax in default viewer (e.g. pdf reader)
        public void ShowFaxAsync(string faxId)
        {
            // Logs an empty trace message, which marks only that the method was entered.
            m_logger.Trace("");

            // Starts ShowFax on a thread-pool task that nothing waits for, so the caller returns
            // at once. Download and launch errors are logged inside ShowFax or by this catch and
            // are never reported back.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    ShowFax(faxId);
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("ShowFaxAsync", e);
                }
            });
        }


        /// <summary>
        /// Opens a fax in the application associated with its file. The first call for an id
        /// downloads the file and stores its local path in m_downloadedFaxes, and later calls for
        /// that id reuse the stored path without contacting the server. For example, calling this
        /// twice with id "7" downloads once and launches the same local file twice.
        /// </summary>
        internal void ShowFax(string faxId)
        {
            if (string.IsNullOrEmpty(faxId))
            {
                return;
            }
            if (m_faxListRequests == null)
            {
                return;
            }

            // Try to find a previously downloaded fax file
            string downloadedFaxFileName = "";
            // TryGetValue sets the out value to null when the id is not cached, so the
            // IsNullOrEmpty test below covers both a missing and an empty cached path.
            m_downloadedFaxes.TryGetValue(faxId, out downloadedFaxFileName);

            if (string.IsNullOrEmpty(downloadedFaxFileName))
            {
                // Download fax file from server
                try
                {
                    java.io.File faxFile = m_faxListRequests.getFaxFile(faxId);
                    if (faxFile == null)
                    {
                        return;
                    }

                    downloadedFaxFileName = faxFile.getAbsolutePath();
                    if (string.IsNullOrEmpty(downloadedFaxFileName))
                    {
                        return;
                    }

                    // Save filename to dictionary of downloaded fax files
                    m_downloadedFaxes[faxId] = downloadedFaxFileName;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException("ShowFax", e);
                }
            }

            // Reached with an empty path when the download threw; the exception was already
            // logged, so this just stops.
            if (string.IsNullOrEmpty(downloadedFaxFileName))
            {
                return;
            }

            // Launch file
            try
            {
                // Only FileName is set, so launching a document rather than an executable depends
                // on shell execution being in effect. The Process object is not kept after Start
                // returns.
                System.Diagnostics.Process proc = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo();

                proc.StartInfo = procStartInfo;
                procStartInfo.FileName = downloadedFaxFileName;

                proc.Start();
            }
            catch (Exception e)
            {
                m_logger.ErrorException("ShowFax", e);
            }
        }

        /**
		 * Called every time a new fax list entry was added on the server.
		 */
        public void newFaxListEntry(de.cyteren.integration.uci.java.v30.types.FaxListEntry faxListEntry)
        {
            // Server callback. It wraps the new entry and posts it as a UccFaxListChangedEvent
            // that carries the entry itself.
            m_logger.Trace("");

            try
            {
                var faxFolder = UccFaxFolder.FaxNew;
                var faxId = faxListEntry.getId();
                try
                {
                    // Maps the server folder to UccFaxFolder by its ordinal position, which
                    // matches only while both enums list the folders in the same order. If the
                    // folder or the conversion throws, FaxNew is kept. This value feeds only the
                    // support log line.
                    faxFolder = (UccFaxFolder)faxListEntry.getFolder().ordinal();
                }
                catch (Exception)
                {
                }
                UccUtils.WriteSupportLog($"New fax with ID {faxId} in folder {faxFolder}");
                var faxListEntryChanged = new UccFaxListEntry(faxListEntry, m_groupNameDictionary);
                ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(faxListEntryChanged));
            }
            catch (Exception e)
            {
                // Catches failures in the wrapping or enqueuing, for example a null faxListEntry,
                // so that no exception is thrown back into the calling library.
                m_logger.ErrorException("", e);
            }
        }

        /**
		 * Called whenever one or more fax entries are deleted on the server.
		 */
        public void deletedFaxListEntries(java.util.List deletedFaxListEntries)
        {
            // Server callback. Copies the deleted ids into a .NET list and skips null and empty
            // ones. Unlike the client-side deletes, it posts the event even when no id survives
            // the filter, for example for an input of [""].
            if (deletedFaxListEntries == null)
            {
                return;
            }

            List<string> rawEntryList = new List<string>();
            for (int i = 0; i < deletedFaxListEntries.size(); i++)
            {
                // Each element is cast to string. This method has no try block, so a failing cast
                // propagates to the caller.
                string faxId = (string)deletedFaxListEntries.get(i);
                if (!string.IsNullOrEmpty(faxId))
                {
                    rawEntryList.Add(faxId);
                }
            }

            ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(rawEntryList));
        }

        /**
		 * Called whenever one or more fax entries are moved into another folder on the
		 * server.
		 */
        public void movedFaxListEntries(java.util.List movedFaxListEntryDataList)
        {
            // Server callback. Each element is cast to FaxListEntryMovedData and unwrapped to its
            // FaxListEntry, then wrapped with the group dictionary. No element is skipped, so a
            // null element or a null inner entry reaches the UccFaxListEntry constructor.
            if (movedFaxListEntryDataList == null)
            {
                return;
            }

            List<UccFaxListEntry> rawEntryList = new List<UccFaxListEntry>();
            for (int i = 0; i < movedFaxListEntryDataList.size(); i++)
            {
                de.cyteren.integration.uci.java.v30.types.FaxListEntry faxEntry = ((de.cyteren.integration.uci.java.v30.types.FaxListEntryMovedData)movedFaxListEntryDataList.get(i)).getFaxListEntry();
                rawEntryList.Add(new UccFaxListEntry(faxEntry, m_groupNameDictionary));
            }

            // UccFaxListChangedEvent is built in four forms here: with false after the client's
            // own delete or move, with a single entry for a new fax, with a list of id strings for
            // deletions, and with a list of entries for moves.
            ServerConnection.EventQueue.Enqueue(new UccFaxListChangedEvent(rawEntryList));
        }

        /// <summary>
        /// Queues a fax send on the sequential processor and returns without a fax id. Any
        /// temporary-file cleanup for this fax is tied to newFaxId.
        /// </summary>
        internal void SendFaxAsync(string faxNumber, string newFaxId, string textFileName, string pdfFileName, bool deletePdfAfterSent)
        {
            EnqueueSequentialAction(() =>
            {
                DoSendFaxAsync(faxNumber, newFaxId, textFileName, pdfFileName, deletePdfAfterSent);
            }, "SendFaxAsync", false);
        }

        /// <summary>
        /// Cleans the number, then requires a connected fax request object and an existing PDF
        /// file. Unlike SendFax, it has no empty-number or empty-file check before handing the
        /// files to sendFaxAsync.
        /// </summary>
        private void DoSendFaxAsync(string faxNumber, string newFaxId, string textFileName, string pdfFileName, bool deletePdfAfterSent)
        {
            m_logger.Info("SendFaxAsync to {0}. ID: {1}, text file: {2}, pdf file: {3}, delete after sent: {4}", faxNumber, newFaxId, textFileName, pdfFileName, deletePdfAfterSent);

            // Normalises the dial string before it is sent. The source is given as unknown, so no
            // source-specific rules are selected.
            faxNumber = m_phoneNumberConverter.CleanAndFixDialstring(faxNumber, UccPhoneNumberSource.IsFromUnknownSource);

            var faxRequests = m_faxRequests;
            if (faxRequests == null)
            {
                m_logger.Warn("Not connected.");
                return;
            }

            // A missing PDF ends the send with only a warning, because the PDF is the one file the
            // send requires.
            if (!File.Exists(pdfFileName))
            {
                m_logger.Warn("PDF File not found.");
                return;
            }

            try
            {
                java.io.File pdfFaxFile = new java.io.File(pdfFileName);

                // Text file is optional
                java.io.File textFaxFile = null;
                // The text file is used only if it exists. A null, empty or non-existent name
                // sends the fax without a text part, since File.Exists returns false for all
                // three.
                if (System.IO.File.Exists(textFileName))
                {
                    textFaxFile = new java.io.File(textFileName);
                }

                // Records the PDF for deletion under newFaxId, so receiveFaxState can delete it
                // when a fax with that id reaches a finishing state. Without an id, no cleanup is
                // ever recorded, even when deletePdfAfterSent is true.
                if (deletePdfAfterSent && !string.IsNullOrEmpty(newFaxId))
                {
                    m_tempFaxPdfFiles[newFaxId] = pdfFileName;
                }

                // The text file is registered for deletion only when it exists and was actually
                // attached, so a later delete never targets a name that was skipped above.
                if (deletePdfAfterSent && !string.IsNullOrEmpty(newFaxId) && textFaxFile != null)
                {
                    m_tempFaxTextFiles[newFaxId] = textFileName;
                }

                UccUtils.WriteSupportLog($"Sending fax to server (async): {faxNumber}, {pdfFaxFile}");
                // No id returned by the server is recorded here, so the temporary files are found
                // again only if fax states arrive under newFaxId.
                faxRequests.sendFaxAsync(faxNumber, newFaxId, textFaxFile, pdfFaxFile);
            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("SendFaxAsync caught exception.", e);
            }
        }

        /// <summary>
        /// Synchronous send that returns the server's fax id, or an empty string if the number is
        /// empty after cleaning, there is no connection, the PDF is missing or has zero length, or
        /// the send throws. For example, a 0-byte PDF returns "" before anything is registered for
        /// deletion.
        /// </summary>
        public string SendFax(string faxNumber, string newFaxId, string textFileName, string pdfFileName, bool deletePdfAfterSent)
        {
            m_logger.Info("SendFax to {0}. ID: {1}, text file: {2}, pdf file: {3}, delete after sent: {4}", faxNumber, newFaxId, textFileName, pdfFileName, deletePdfAfterSent);

            string faxSendId = "";

            faxNumber = m_phoneNumberConverter.CleanAndFixDialstring(faxNumber, UccPhoneNumberSource.IsFromUnknownSource);
            if (string.IsNullOrEmpty(faxNumber))
            {
                m_logger.Warn("No Fax number given");
                return faxSendId;
            }

            var faxRequests = m_faxRequests;
            if (faxRequests == null)
            {
                m_logger.Warn("Not connected.");
                return faxSendId;
            }

            if (!File.Exists(pdfFileName))
            {
                m_logger.Warn("PDF File not found.");
                return faxSendId;
            }

            FileInfo pdfFileInfo = new FileInfo(pdfFileName);
            // The size is logged before the check, so an empty file still shows up in the trace
            // log as size 0.
            m_logger.Trace("Fax pdf file size: {0}", pdfFileInfo.Length);
            if (pdfFileInfo.Length == 0)
            {
                m_logger.Warn("PDF File is empty.");
                return faxSendId;
            }

            try
            {
                java.io.File pdfFaxFile = new java.io.File(pdfFileName);

                // Text file is optional
                java.io.File textFaxFile = null;
                if (System.IO.File.Exists(textFileName))
                {
                    textFaxFile = new java.io.File(textFileName);
                }

                // Registered before sendFax runs, so a fax state reported under newFaxId can find
                // the files even if it is handled before sendFax returns.
                if (deletePdfAfterSent && !string.IsNullOrEmpty(newFaxId))
                {
                    m_tempFaxPdfFiles[newFaxId] = pdfFileName;
                }

                if (deletePdfAfterSent && !string.IsNullOrEmpty(newFaxId) && textFaxFile != null)
                {
                    m_tempFaxTextFiles[newFaxId] = textFileName;
                }

                m_logger.Info("Sending fax");
                faxSendId = faxRequests.sendFax(faxNumber, newFaxId, textFaxFile, pdfFaxFile);
                m_logger.Info("Fax transmitted to server. New fax id: {0}", faxSendId);

                // If the server assigns a different id, the same files are registered under that
                // id too. For example, with newFaxId "A" and a returned "B", both keys map to one
                // PDF. Whichever id finishes first deletes the file, and a later File.Delete on
                // the missing path does not throw. The entry under "A" stays in the map until a
                // finishing state for "A" arrives.
                if (deletePdfAfterSent && !string.IsNullOrEmpty(faxSendId) && faxSendId != newFaxId)
                {
                    m_tempFaxPdfFiles[faxSendId] = pdfFileName;

                    if (textFaxFile != null)
                    {
                        m_tempFaxTextFiles[faxSendId] = textFileName;
                    }
                }

            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("SendFaxAsync caught exception.", e);
            }

            // Empty on every failure path. A send that throws returns "" even though the files may
            // already be registered for deletion.
            return faxSendId;
        }

        /// <summary>
        /// Returns the fax ids the server currently reports, or an empty list when there is no
        /// connection, the server returns null or the call throws. Only null ids are skipped; empty
        /// strings are kept, unlike the list filters above.
        /// </summary>
        internal List<string> GetFaxIds()
        {
            m_logger.Info("GetFaxIds");

            List<string> retList = new List<string>();

            var faxRequests = m_faxRequests;
            if (faxRequests == null)
            {
                m_logger.Warn("Not connected.");
                return retList;
            }

            try
            {
                List uciFaxIds = faxRequests.getFaxIds();
                if (uciFaxIds == null)
                {
                    return retList;
                }

                m_logger.Info("Got {0} fax IDs", uciFaxIds.size());
                for (int i = 0; i < uciFaxIds.size(); i++)
                {
                    string faxId = (string)uciFaxIds.get(i);
                    if (faxId != null)
                    {
                        retList.Add(faxId);
                    }
                }
            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("GetFaxIds caught exception.", e);
            }

            return retList;
        }

        /// <summary>
        /// Fetches one fax state and wraps it in a new UccFax. The result is not stored in
        /// m_sentFaxes and posts no event. It returns null when there is no connection, the id is
        /// empty or the call throws; connection is checked first, so with neither available, only
        /// the connection warning is logged.
        /// </summary>
        internal UccFax GetFaxState(string faxId)
        {
            m_logger.Info("GetFaxState for {0}", faxId);

            UccFax retFax = null;

            var faxRequests = m_faxRequests;
            if (faxRequests == null)
            {
                m_logger.Warn("Not connected.");
                return retFax;
            }

            if (string.IsNullOrEmpty(faxId))
            {
                m_logger.Warn("No faxId. Invalid parameter.");
                return retFax;
            }

            try
            {
                retFax = new UccFax(faxRequests.getFaxState(faxId));
            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("GetFaxState caught exception.", e);
            }

            return retFax;
        }

        /// <summary>
        /// Replays the state of every fax the server still reports through receiveFaxState, so each
        /// fax not yet tracked produces a UccNewFaxEvent. If one fax's state query fails, it is
        /// logged and skipped, and the remaining ids are still processed.
        /// </summary>
        private void GetRunningFaxCalls()
        {
            m_logger.Trace("");

            var faxRequests = m_faxRequests;
            if (faxRequests == null)
            {
                return;
            }

            try
            {
                List uciFaxIds = faxRequests.getFaxIds();
                if (uciFaxIds == null)
                {
                    return;
                }
                for (int i = 0; i < uciFaxIds.size(); i++)
                {
                    string faxId = (string)uciFaxIds.get(i);
                    if (faxId != null)
                    {
                        de.cyteren.integration.uci.java.v30.types.Fax uciFax = null;
                        try
                        {
                            uciFax = faxRequests.getFaxState(faxId);
                        }
                        catch (Exception e)
                        {
                            m_logger.ErrorException("getFaxState", e);
                        }
                        if (uciFax != null)
                        {
                            // The lock covers both the ContainsKey check and receiveFaxState, so a
                            // state callback arriving at the same moment cannot also create an
                            // entry for this id. receiveFaxState takes the same lock again, which
                            // a Monitor lock allows on the thread that already holds it.
                            lock (m_activeCallsLock)
                            {
                                if (m_sentFaxes.ContainsKey(faxId))
                                {
                                    m_logger.Trace("Ignore existing fax call {0}, we already received a fax state", faxId);
                                    // continue leaves the lock block normally, so the lock is
                                    // released before the next id is processed.
                                    continue;
                                }

                                m_logger.Trace("Add existing fax call {0}", faxId);

                                // We have an existing fax call
                                receiveFaxState(uciFax);
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                m_logger.ErrorException("GetRunningFaxCalls", e);
            }
        }

        /// <summary>
        /// Server callback, also called from GetRunningFaxCalls. The first state for an id creates
        /// and stores a UccFax and posts UccNewFaxEvent with a separate copy. Later states update
        /// the stored instance and post UccFaxStateChangedEvent with that same shared instance. The
        /// state is then classified to decide whether to post UccFaxRemovedEvent and delete the
        /// temporary files.
        /// </summary>
        public void receiveFaxState(de.cyteren.integration.uci.java.v30.types.Fax fax)
        {
            try
            {
                UccFax existingFax = null;
                string faxId = fax.getId();
                // A fax without an id cannot be tracked or matched to temporary files, so it is
                // dropped without an event. A null fax throws here, and the outer catch logs it.
                if (string.IsNullOrEmpty(faxId))
                {
                    return;
                }

                lock (m_activeCallsLock)
                {
                    if (m_sentFaxes.TryGetValue(faxId, out existingFax) == false)
                    {
                        existingFax = new UccFax(fax);
                        m_sentFaxes[faxId] = existingFax;

                        // copy from the cyteren api to the uccapi
                        ServerConnection.EventQueue.Enqueue(new UccNewFaxEvent(new UccFax(fax)));
                    }
                    else
                    {
                        // The stored instance is updated in place, so any listener still holding
                        // it from an earlier event sees the new values as well.
                        existingFax.Update(fax);
                        ServerConnection.EventQueue.Enqueue(new UccFaxStateChangedEvent(existingFax));
                    }
                }

                // Only FaxProceeding leaves the temporary files in place. FaxWating and FaxSending
                // trigger the file cleanup without posting a removal event. FaxNoFaxDevice,
                // FaxSent, FaxFailed and any unlisted state log a support line, post
                // UccFaxRemovedEvent and trigger the cleanup.
                bool isFaxFinished = false;
                // Fax call flow: FaxWating -> FaxSending -> FaxSent
                switch (existingFax.State)
                {
                    case UccFaxState.FaxWating:
                    case UccFaxState.FaxSending:
                        isFaxFinished = true;
                        break;
                    case UccFaxState.FaxProceeding:
                        break;
                    case UccFaxState.FaxNoFaxDevice:
                    case UccFaxState.FaxSent:
                    case UccFaxState.FaxFailed:
                    default:
                        UccUtils.WriteSupportLog($"Fax state changed. Fax ID: {faxId}, state: {existingFax.State}, called number: {existingFax.CalledNumber}, pages: {existingFax.SentPages}/{existingFax.TotalPages}");
                        isFaxFinished = true;
                        // The removal event is posted, but the entry in m_sentFaxes stays, so a
                        // later state for the same id takes the update branch above.
                        ServerConnection.EventQueue.Enqueue(new UccFaxRemovedEvent(faxId));
                        break;
                }

                // Each map entry is removed only after its File.Delete succeeds. If a delete
                // throws, for example because the file is locked, the outer catch logs it, the map
                // entry stays, and the text file is not handled on this call.
                if (isFaxFinished)
                {
                    // Delete temporary PDF file, if requested while queuing the fax
                    if (m_tempFaxPdfFiles.TryGetValue(faxId, out string pdfFileNameToDelete))
                    {
                        // File.Delete does not throw for a path that no longer exists, so a second
                        // fax id registered to the same file, as set up in SendFax, is cleaned up
                        // without error.
                        System.IO.File.Delete(pdfFileNameToDelete);
                        m_tempFaxPdfFiles.TryRemove(faxId, out string _);
                    }

                    // Delete temporary TEXT file, if requested while queuing the fax
                    if (m_tempFaxTextFiles.TryGetValue(faxId, out string textFileNameToDelete))
                    {
                        System.IO.File.Delete(textFileNameToDelete);
                        m_tempFaxTextFiles.TryRemove(faxId, out string _);
                    }
                }

            }
            catch (Exception e)
            {
                m_logger.ErrorException("", e);
            }
        }

        /// <summary>
        /// Monitor-list counterpart of GetFaxList, with the same empty-list fallbacks and paging.
        /// It passes the start date before the end date to getMonitorList, and it wraps entries
        /// without the group dictionary.
        /// </summary>
        public List<UccMonitorListEntry> GetMonitorList(DateTime endDate, DateTime startDate, UccMonitorListEntryProperties orderBy, UccOrderDirection orderDirection, int startOffset, int requestCount)
        {
            List<UccMonitorListEntry> retList = new List<UccMonitorListEntry>();

            try
            {
                if (m_monitorListRequests != null)
                {
                    // uci api monitorlist
                    Date uciEnddate = UccUtils.ConvertUciTimestampWithAdjustment(endDate);
                    Date uciStartdate = UccUtils.ConvertUciTimestampWithAdjustment(startDate);

                    // monitortimestart is the fallback sort key for any property value that has no
                    // case below.
                    de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.monitortimestart;
                    switch (orderBy)
                    {
                        case UccMonitorListEntryProperties.Callbacknumber:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.callbacknumber;
                            break;
                        case UccMonitorListEntryProperties.Calledcallerid:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.calledcallerid;
                            break;
                        case UccMonitorListEntryProperties.Callercallerid:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.callercallerid;
                            break;
                        case UccMonitorListEntryProperties.Duration:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.duration;
                            break;
                        case UccMonitorListEntryProperties.File:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.file;
                            break;
                        case UccMonitorListEntryProperties.Id:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.id;
                            break;
                        case UccMonitorListEntryProperties.Monitortimeend:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.monitortimeend;
                            break;
                        case UccMonitorListEntryProperties.Monitortimestart:
                            uciOrderby = de.cyteren.integration.uci.java.v30.values.MonitorListEntryProperties.monitortimestart;
                            break;
                    }

                    // Descending is the fallback direction, as in GetFaxList.
                    de.cyteren.integration.uci.java.v30.values.OrderDirection uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.DESCENDING;
                    switch (orderDirection)
                    {
                        case UccOrderDirection.OrderAscending:
                            uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.ASCENDING;
                            break;
                        case UccOrderDirection.OrderDescending:
                            uciOrderDirection = de.cyteren.integration.uci.java.v30.values.OrderDirection.DESCENDING;
                            break;
                    }

                    // The list object and its entry list are each checked for null, so a server
                    // reply without entries yields the empty list.
                    de.cyteren.integration.uci.java.v30.types.MonitorList monitorList = m_monitorListRequests.getMonitorList(uciStartdate, uciEnddate, uciOrderby, uciOrderDirection, startOffset, requestCount);
                    if (monitorList != null)
                    {
                        List monitorEntries = monitorList.getEntries();
                        if (monitorEntries != null)
                        {
                            for (int i = 0; i < monitorEntries.size(); i++)
                            {
                                // Same untyped-list cast as the fax list: a wrong element type
                                // ends the loop through the catch below, and the entries gathered
                                // so far are still returned.
                                de.cyteren.integration.uci.java.v30.types.MonitorListEntry monitorEntry = (de.cyteren.integration.uci.java.v30.types.MonitorListEntry)monitorEntries.get(i);
                                if (monitorEntry != null)
                                {
                                    UccMonitorListEntry newMonitorListEntry = new UccMonitorListEntry(monitorEntry);

                                    retList.Add(newMonitorListEntry);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetMonitorlList", e);
            }

            return retList;
        }

        /// <summary>
        /// Queues a monitor entry deletion and returns. Success is visible only through
        /// UccMonitorListChangedEvent.
        /// </summary>
        public void DeleteMonitorListEntry(string monitoringId)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteMonitorListEntry(monitoringId);
            }, "DeleteMonitorListEntry", false);
        }

        /// <summary>
        /// Ignores an empty id or a missing request object without logging. It posts the
        /// parameterless change event only after the server call returns normally.
        /// </summary>
        private void DoDeleteMonitorListEntry(string monitoringId)
        {
            if (string.IsNullOrEmpty(monitoringId))
            {
                return;
            }

            var monitorListRequests = m_monitorListRequests;
            if (monitorListRequests == null)
            {
                return;
            }

            try
            {
                monitorListRequests.deleteMonitorListEntry(monitoringId);
                // The parameterless event marks a change made by the client itself, in contrast to
                // the entry and id-list forms posted by the server callbacks below.
                ServerConnection.EventQueue.Enqueue(new UccMonitorListChangedEvent());
            }
            catch (Exception e)
            {
                m_logger.ErrorException("DeleteMonitoring", e);
            }
        }

        /// <summary>
        /// Batch deletion of monitor entries, queued so it runs in order with the other sequential
        /// actions.
        /// </summary>
        internal void DeleteMonitorListEntries(List<string> monitoringIds)
        {
            EnqueueSequentialAction(() =>
            {
                DoDeleteMonitorListEntries(monitoringIds);
            }, "DeleteMonitorListEntries", false);
        }

        /// <summary>
        /// Drops null and empty ids and returns without a server call when none remain. For
        /// example, [null, "m1"] sends a batch with only "m1".
        /// </summary>
        private void DoDeleteMonitorListEntries(List<string> monitoringIds)
        {
            if (monitoringIds == null)
            {
                return;
            }

            var monitorListRequests = m_monitorListRequests;
            if (monitorListRequests == null)
            {
                return;
            }

            java.util.List uciDeleteList = new java.util.LinkedList();

            foreach (string monitoringId in monitoringIds)
            {
                if (!string.IsNullOrEmpty(monitoringId))
                {
                    uciDeleteList.add(monitoringId);
                }
            }

            if (uciDeleteList.size() == 0)
            {
                return;
            }

            try
            {
                // One request carries the whole batch, and a failure posts no event for any of its
                // ids.
                monitorListRequests.deleteMonitorListEntries(uciDeleteList);
                ServerConnection.EventQueue.Enqueue(new UccMonitorListChangedEvent());

            }
            catch (Exception e)
            {
                m_logger.ErrorException("DeleteMonitorings", e);
            }
        }

        /// <summary>
        /// Returns the monitor file's URL, or an empty string for an empty id, a missing request
        /// object or a failed call. Unlike GetFaxFileUrl, it reads the request field once into a
        /// local.
        /// </summary>
        internal string GetMonitorFileUrl(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return string.Empty;
            }

            var monitorListRequests = m_monitorListRequests;
            if (monitorListRequests == null)
            {
                return string.Empty;
            }

            string retVal = string.Empty;

            try
            {
                retVal = monitorListRequests.getMonitorFileUrl(entryId);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetMonitorFileUrl", e);
            }

            return retVal;
        }

        /// <summary>
        /// Returns an open stream on the monitor file, or null. The caller must dispose the stream,
        /// and as in GetFaxFile it is opened for read and write, so a file that cannot be opened
        /// that way gives null.
        /// </summary>
        internal FileStream GetMonitorFile(string entryId)
        {
            if (string.IsNullOrEmpty(entryId))
            {
                return null;
            }

            var monitorListRequests = m_monitorListRequests;
            if (monitorListRequests == null)
            {
                return null;
            }

            try
            {
                java.io.File file = monitorListRequests.getMonitorFile(entryId);
                if (file != null)
                {
                    string fileName = file.getAbsolutePath();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        return new FileStream(fileName, FileMode.Open);
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("GetMonitorFile", e);
            }

            return null;
        }

        /**
		 * Called every time a new monitor list entry was added on the server.
		 */
        public void newMonitorListEntry(de.cyteren.integration.uci.java.v30.types.MonitorListEntry mle)
        {           
            // No try block surrounds this callback, so an exception from wrapping a null or
            // malformed entry propagates to the caller.
            UccMonitorListEntry newEntry = new UccMonitorListEntry(mle);
            UccUtils.WriteSupportLog($"newMonitorListEntry. Phone number: {newEntry.PhoneNumber}, name: {newEntry.Name}, timestamp: {newEntry.Timestamp}, duration: {newEntry.Duration}");
            // The event carries the single new entry, not a reload signal, so listeners can add it
            // without querying the list again.
            ServerConnection.EventQueue.Enqueue(new UccMonitorListChangedEvent(newEntry));
        }

        /**
		 * Called whenever one or more monitoring entries are deleted on the server.
		 */
        public void deletedMonitorListEntries(java.util.List deletedMonitorEntries)
        {
            // Server callback for deleted monitor entries. It ignores a null list, drops null and
            // empty ids, and posts the event even when the filtered list is empty.
            if (deletedMonitorEntries == null)
            {
                return;
            }

            List<string> rawEntryList = new List<string>();
            for (int i = 0; i < deletedMonitorEntries.size(); i++)
            {
                // Each element is cast to string. A non-string element throws, and with no try
                // block here the exception reaches the caller.
                string monitorId = (string)deletedMonitorEntries.get(i);
                if (!string.IsNullOrEmpty(monitorId))
                {
                    rawEntryList.Add(monitorId);
                }
            }

            ServerConnection.EventQueue.Enqueue(new UccMonitorListChangedEvent(rawEntryList));
        }
    }
}
