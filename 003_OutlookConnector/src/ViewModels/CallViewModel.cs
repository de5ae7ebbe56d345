/*
 * Holds the display state of one call for a list row. The constructor copies peer, direction,
 * state and connect time out of a UccCall, and each settable property raises PropertyChanged
 * through ViewModelBase so bindings refresh. Duration is computed on every read, not stored.
 * StartTimer and StopTimer bracket the period in which bindings are told each second to read
 * Duration again. HangUpCommand hands this row's CallId to the owning view model's call
 * controller.
 */
using System;
using System.Threading;
using UccWrapper.UccServiceReference;

namespace OutlookConnector.ViewModels
{
    /// <summary>One row of the live call list. While the call is active a timer refreshes Duration every second.</summary>
    public class CallViewModel : ViewModelBase
    {
        /// <summary>
        /// The owning view model; HangUpCommand reaches EndCallAsync through it, so it must be
        /// non-null by the time the command runs.
        /// </summary>
        private readonly MainControlViewModel m_mainControlViewModel;
        /// <summary>
        /// Serialises StartTimer and StopTimer so the null check and the assignment of m_timer
        /// happen as one step.
        /// </summary>
        private readonly object m_timerLock = new object();
        /// <summary>
        /// Null while no refresh runs; otherwise the one running timer.
        /// </summary>
        private Timer m_timer;
        private RelayCommand m_hangUpCommand;

        private string m_callId;
        private string m_fullName;
        private string m_number;
        private string m_companyName;
        private bool m_isActive;
        private bool m_isIncoming;
        /// <summary>
        /// Rows start out visible.
        /// </summary>
        private bool m_isVisible = true;
        private UccCallState m_state;
        private DateTime m_time;
        /// <summary>
        /// DateTime.MinValue stands for not yet connected; Duration converts other values with
        /// ToLocalTime, which treats an Unspecified kind as UTC.
        /// </summary>
        private DateTime m_connectedTimestamp;

        public CallViewModel(UccCall call, MainControlViewModel mainControlViewModel)
        {
            m_mainControlViewModel = mainControlViewModel;
            m_callId = call.UciCallId;
            m_number = call.PeerNumberWithoutPublicAccessPrefix;
            m_fullName = call.PeerName;
            // IsCaller marks the local side as the one that dialled, so the row counts as incoming
            // otherwise.
            m_isIncoming = !call.IsCaller;
            m_state = call.CallState;
            m_connectedTimestamp = call.ConnectedTimestamp;
            // The moment the row was created, which Duration uses as its start while
            // ConnectedTimestamp is still MinValue.
            m_time = DateTime.Now;
        }

        /// <summary>
        /// Each setter stores and notifies even when the value is unchanged, so bindings read again
        /// on every assignment.
        /// </summary>
        public string CallId { get { return m_callId; } set { m_callId = value; NotifyPropertyChanged(() => CallId); } }
        public string FullName { get { return m_fullName; } set { m_fullName = value; NotifyPropertyChanged(() => FullName); } }
        public string Number { get { return m_number; } set { m_number = value; NotifyPropertyChanged(() => Number); } }
        public string CompanyName { get { return m_companyName; } set { m_companyName = value; NotifyPropertyChanged(() => CompanyName); } }
        public bool IsActive { get { return m_isActive; } set { m_isActive = value; NotifyPropertyChanged(() => IsActive); } }
        public bool IsIncoming { get { return m_isIncoming; } set { m_isIncoming = value; NotifyPropertyChanged(() => IsIncoming); } }
        public bool IsVisible { get { return m_isVisible; } set { m_isVisible = value; NotifyPropertyChanged(() => IsVisible); } }
        public UccCallState State { get { return m_state; } set { m_state = value; NotifyPropertyChanged(() => State); } }
        public DateTime Time { get { return m_time; } set { m_time = value; NotifyPropertyChanged(() => Time); } }
        public DateTime ConnectedTimestamp { get { return m_connectedTimestamp; } set { m_connectedTimestamp = value; NotifyPropertyChanged(() => ConnectedTimestamp); } }

        /// <summary>A contact lookup was done for this call's number.</summary>
        public bool TriedResolve { get; set; }

        public string MapiEntryId { get; set; }
        public string MapiStoreId { get; set; }
        public string AddressbookEntryId { get; set; }

        /// <summary>Time since the call was connected (since it was listed while not connected yet).</summary>
        public TimeSpan Duration
        {
            get
            {
                // Example: connected at 10:00:00 UTC on a UTC+1 machine gives a local start of
                // 11:00:00; read at 11:02:30, Duration is 2:30.
                var start = m_connectedTimestamp > DateTime.MinValue ? m_connectedTimestamp.ToLocalTime() : m_time;
                var duration = DateTime.Now - start;
                // Clamps to zero when the start lies after this machine's current time.
                return duration < TimeSpan.Zero ? TimeSpan.Zero : duration;
            }
        }

        public RelayCommand HangUpCommand
        {
            get
            {
                // Created once and cached; the task from EndCallAsync is not awaited, so Execute
                // returns before the hang-up completes.
                return m_hangUpCommand ?? (m_hangUpCommand = new RelayCommand(_ => m_mainControlViewModel.CallController.EndCallAsync(CallId)));
            }
        }

        public void StartTimer()
        {
            lock (m_timerLock)
            {
                // A second StartTimer while a timer runs does nothing.
                if (m_timer == null)
                {
                    // First tick after one second, then every second; the callback runs on a
                    // thread-pool thread, so PropertyChanged for Duration is raised off the UI
                    // thread.
                    m_timer = new Timer(_ => NotifyPropertyChanged(() => Duration), null, 1000, 1000);
                }
            }
        }

        public void StopTimer()
        {
            lock (m_timerLock)
            {
                // The null-conditional makes StopTimer harmless when no timer runs, and clearing
                // the field lets a later StartTimer create a new one.
                m_timer?.Dispose();
                m_timer = null;
            }
        }
    }
}
