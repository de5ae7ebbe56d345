using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using NLog;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The faxes the client has handed to the server and not yet seen finished, by fax id. Faxes
    /// go out through the phone client's SendFax, one PDF (with the optional text file) per fax;
    /// serial faxes run at most the given count at a time and each finished one writes a line of
    /// the report file.
    /// </summary>
    internal static class FaxQueue
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private static readonly ConcurrentDictionary<string, UccFax> m_faxesInProgress = new ConcurrentDictionary<string, UccFax>();
        private static readonly ConcurrentDictionary<string, FaxJob> m_sentFaxes = new ConcurrentDictionary<string, FaxJob>();
        private static readonly object m_reportLock = new object();
        private static UccServerConnection m_serverConnection;
        private static int m_serialFaxesWaiting;

        /// <summary>One PDF to one number; a serial fax's job also has its report file and the slot it holds.</summary>
        private class FaxJob
        {
            internal string Number;
            internal string PdfFile;
            internal string ReportFile;
            internal SemaphoreSlim Slot;
        }

        internal static void Initialize(UccServerConnection serverConnection)
        {
            m_serverConnection = serverConnection;
        }

        internal static bool AreFaxesWaitingInQueue()
        {
            return !m_faxesInProgress.IsEmpty || !m_sentFaxes.IsEmpty || m_serialFaxesWaiting > 0;
        }

        internal static void LoadFaxQueue()
        {
            m_logger.Trace("{0} faxes in progress", m_faxesInProgress.Count);
        }

        internal static void OnFaxStateChangedEvent(UccFaxStateChangedEvent faxStateChangedEvent)
        {
            if (faxStateChangedEvent?.Fax == null)
            {
                return;
            }
            m_faxesInProgress[faxStateChangedEvent.Fax.FaxId] = faxStateChangedEvent.Fax;
        }

        /// <summary>The fax has ended: its last state (seen just before) finishes the job that sent it.</summary>
        internal static void OnFaxRemovedEvent(UccFaxRemovedEvent faxRemovedEvent)
        {
            if (faxRemovedEvent != null)
            {
                m_faxesInProgress.TryRemove(faxRemovedEvent.FaxId, out UccFax fax);
                if (m_sentFaxes.TryRemove(faxRemovedEvent.FaxId, out FaxJob job))
                {
                    Finish(job, fax);
                }
            }
        }

        /// <summary>
        /// Sends each PDF as a fax to calledAddress; without a number the fax dialog asks for one
        /// first. A fax the server does not take is reported in a message.
        /// </summary>
        internal static void ShowSendFaxDialog(string calledAddress, string faxId, string textFile, List<string> pdfFiles, bool deletePdfAfterSent)
        {
            if (string.IsNullOrEmpty(calledAddress))
            {
                using (FormSendFax dialog = new FormSendFax(calledAddress, textFile, pdfFiles))
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    calledAddress = dialog.FaxNumber;
                }
            }
            foreach (string pdfFile in pdfFiles)
            {
                if (!Send(new FaxJob { Number = calledAddress, PdfFile = pdfFile }, faxId, textFile, deletePdfAfterSent))
                {
                    XtraMessageBox.Show(string.Format(UccUtils.GetString("MessageErrorFaxNotSent"), pdfFile, calledAddress),
                        UccUtils.GetString("ApplicationName"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                faxId = string.Empty;
            }
        }

        /// <summary>
        /// Each line of the input file ("number";"pdf file") is one fax. The report file is written
        /// anew; a line per fax as it ends:
        /// "number from csv";"dialed number";"pdf file";"result";"redial attempts";"sent pages/total pages";"timestamp".
        /// </summary>
        internal static void SendSerialFax(string serialFaxInputFile, string serialFaxOutputFile, bool deletePdfAfterSent, int countOfConcurrentSerialFaxes)
        {
            List<FaxJob> jobs;
            try
            {
                jobs = File.ReadAllLines(serialFaxInputFile).Where(line => line.Trim().Length != 0)
                    .Select(line => line.Split(';').Select(field => field.Trim().Trim('"')).ToArray())
                    .Select(fields => new FaxJob { Number = fields[0], PdfFile = fields.Length > 1 ? fields[1] : string.Empty, ReportFile = serialFaxOutputFile })
                    .ToList();
                File.WriteAllText(serialFaxOutputFile, string.Empty);
            }
            catch (Exception e)
            {
                m_logger.ErrorException("SendSerialFax", e);
                return;
            }

            m_logger.Info("Serial fax: {0} faxes, {1} at a time", jobs.Count, countOfConcurrentSerialFaxes);
            SemaphoreSlim slots = new SemaphoreSlim(countOfConcurrentSerialFaxes, countOfConcurrentSerialFaxes);
            Interlocked.Add(ref m_serialFaxesWaiting, jobs.Count);
            Task.Factory.StartNew(() =>
            {
                foreach (FaxJob job in jobs)
                {
                    slots.Wait();
                    job.Slot = slots;
                    Send(job, string.Empty, string.Empty, deletePdfAfterSent);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>Hands the fax to the server under a new id; false (and the job finished) when the server does not take it.</summary>
        private static bool Send(FaxJob job, string faxId, string textFile, bool deletePdfAfterSent)
        {
            if (string.IsNullOrEmpty(faxId))
            {
                faxId = Guid.NewGuid().ToString("N");
            }
            m_sentFaxes[faxId] = job;
            string sentFaxId = m_serverConnection.PhoneClient.SendFax(job.Number, faxId, textFile, job.PdfFile, deletePdfAfterSent);
            if (sentFaxId != faxId)
            {
                m_sentFaxes.TryRemove(faxId, out FaxJob _);
                if (string.IsNullOrEmpty(sentFaxId))
                {
                    Finish(job, null);
                    return false;
                }
                m_sentFaxes[sentFaxId] = job;
            }
            return true;
        }

        /// <summary>A fax with no last state is one the server did not take: it failed with no pages.</summary>
        private static void Finish(FaxJob job, UccFax fax)
        {
            if (job.ReportFile == null)
            {
                return;
            }
            string line = string.Join(";", new object[]
            {
                job.Number, fax?.CalledNumber ?? string.Empty, job.PdfFile, fax?.State ?? UccFaxState.FaxFailed, 0,
                $"{fax?.SentPages ?? 0}/{fax?.TotalPages ?? 0}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
            }.Select(field => "\"" + field + "\""));
            try
            {
                lock (m_reportLock)
                {
                    File.AppendAllText(job.ReportFile, line + Environment.NewLine);
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorException("Serial fax report", e);
            }
            Interlocked.Decrement(ref m_serialFaxesWaiting);
            job.Slot.Release();
        }

        internal static void Dispose()
        {
            m_faxesInProgress.Clear();
            m_sentFaxes.Clear();
        }
    }
}
