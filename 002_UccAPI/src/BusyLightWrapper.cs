/*
 * Turns a telephony mode and an on/off switch into colour, flash and sound commands for the
 * attached Busylight lamps. Every controller call goes through the EnqueueSequentialAction queue
 * that the class inherits. The property setters and the device-change hook only queue Apply, which
 * reads the shared fields when it runs and picks the lamp command. While an alert sample is
 * playing, a flag makes Apply do nothing until StopAlertSampleAsync clears the flag and applies
 * the current state again.
 */
using System;
using Busylight;
using BusylightSDK;
using NLog;

namespace UccAPI
{
    /// <summary>
    /// Shows the user's telephony state on the attached Busylight lamps: green available, red
    /// busy, red flashing with the ringing sound while a call rings, purple do not disturb,
    /// yellow queue pause. All SDK calls run one at a time on the wrapper's queue.
    /// </summary>
    internal class BusyLightWrapper : UccSequentialActionProcessor
    {
        private readonly Logger m_logger;
        private readonly BusylightController m_controller = new BusylightController();
        private UccBusyLightMode m_busyLightMode = UccBusyLightMode.UccBusylightOff;
        private bool m_useBusylight;
        private bool m_isAlertSampleRunning;

        internal BusyLightWrapper(bool isHeadlessClient, string loggerName)
        {
            // A headless client logs under the name the caller passes in; otherwise the logger is
            // named after this class.
            m_logger = isHeadlessClient ? LogManager.GetLogger(loggerName) : LogManager.GetCurrentClassLogger();
            BusyLightRingingSound = string.Empty;
            // This default volume is clamped to 0..100 only when it is used.
            BusyLightRingingVolume = 50;
        }

        /// <summary>Off: the lamps stay dark whatever the mode.</summary>
        internal bool UseBusylight
        {
            get { return m_useBusylight; }
            set
            {
                m_useBusylight = value;
                ApplyAsync();
            }
        }

        internal UccBusyLightMode BusyLightMode
        {
            get { return m_busyLightMode; }
            set
            {
                // Setting the same mode again queues nothing, but the UseBusylight setter queues
                // an Apply on every assignment.
                if (m_busyLightMode == value)
                {
                    return;
                }
                m_busyLightMode = value;
                ApplyAsync();
            }
        }

        /// <summary>Name of the lamp's sound played while a call rings.</summary>
        internal string BusyLightRingingSound { get; set; }

        /// <summary>0..100.</summary>
        internal int BusyLightRingingVolume { get; set; }

        internal void LightOffAsync()
        {
            EnqueueSequentialAction(() => m_controller.Off(), nameof(LightOffAsync), true);
        }

        /// <summary>Lets the user hear and see a ringing sound until StopAlertSampleAsync.</summary>
        internal void StartAlertSampleAsync(string ringingSoundName, int ringingVolume)
        {
            EnqueueSequentialAction(() =>
            {
                m_isAlertSampleRunning = true;
                // The volume is clamped into 0..100 before it reaches the SDK, for example 150
                // becomes 100 and -5 becomes 0.
                m_controller.Alert(new BusylightColor(255, 0, 0), ringingSoundName, Math.Max(0, Math.Min(100, ringingVolume)));
            }, nameof(StartAlertSampleAsync));
        }

        internal void StopAlertSampleAsync()
        {
            EnqueueSequentialAction(() =>
            {
                m_isAlertSampleRunning = false;
                // The flag is cleared before Apply is called, because Apply would otherwise return
                // at once and leave the sample showing.
                Apply();
            }, nameof(StopAlertSampleAsync), true);
        }

        /// <summary>A device was plugged in or out: light the lamps now attached.</summary>
        internal void OnWmDeviceChanged()
        {
            ApplyAsync();
        }

        private void ApplyAsync()
        {
            // Apply runs later on the queue, so it uses the field values at that time, not the
            // values when it was queued.
            EnqueueSequentialAction(Apply, nameof(ApplyAsync), !m_useBusylight || m_busyLightMode == UccBusyLightMode.UccBusylightOff);
        }

        private void Apply()
        {
            // Mode changes made during a sample are stored in the fields but not shown until the
            // sample stops.
            if (m_isAlertSampleRunning)
            {
                return;
            }

            try
            {
                // When the switch is off, the lamps go dark whatever mode is set.
                if (!m_useBusylight)
                {
                    m_controller.Off();
                    return;
                }

                switch (m_busyLightMode)
                {
                    case UccBusyLightMode.UccBusyLightAvailable:
                        m_controller.Light(new BusylightColor(0, 255, 0));
                        break;
                    case UccBusyLightMode.UccBusylightBusy:
                        m_controller.Light(new BusylightColor(255, 0, 0));
                        break;
                    case UccBusyLightMode.UccBusyLightRinging:
                        m_controller.Alert(new BusylightColor(255, 0, 0), BusyLightRingingSound, Math.Max(0, Math.Min(100, BusyLightRingingVolume)));
                        break;
                    case UccBusyLightMode.UccBusyLightDoNotDisturb:
                        m_controller.Light(new BusylightColor(128, 0, 128));
                        break;
                    case UccBusyLightMode.UccBusyLightQueuePause:
                        m_controller.Light(new BusylightColor(255, 255, 0));
                        break;
                    // This branch covers UccBusylightOff and any value not listed above.
                    default:
                        m_controller.Off();
                        break;
                }
                m_logger.Trace("Busylight: {0} on {1} lamps", m_busyLightMode, m_controller.GetAttachedDevices().Count);
            }
            catch (Exception e)
            {
                // Exceptions from the SDK are logged here and not thrown again.
                m_logger.ErrorException("Busylight", e);
            }
        }

        /// <summary>
        /// This method hides the base Dispose with new, so a call made through a base-type
        /// reference does not dispose the controller. The queue is disposed before the controller.
        /// </summary>
        internal new void Dispose()
        {
            base.Dispose();
            m_controller.Dispose();
        }
    }
}
