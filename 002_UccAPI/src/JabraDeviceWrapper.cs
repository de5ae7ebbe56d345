/*
 * Wraps one Jabra HID telephony device. Its ButtonInput events go to JabraDeviceServiceWrapper
 * with this device's ID, and come back through HandleOnButtonInput, where each button becomes a
 * hook, flash, redial, reject, dial or DTMF event sent to the service. Hook, ringer and busylight
 * settings reach the device only after Lock has succeeded. The lock, unlock and setting calls log
 * failures instead of throwing. The off-hook flag set by SetHookState decides whether keypad
 * presses go out as DTMF or are collected as a number that the next off-hook press dials.
 */
using System;
using JabraHidTelephonyApi;
using NLog;

namespace UccAPI
{
    /// <summary>The headset's hook switch went off hook (true) or on hook.</summary>
    internal class JabraHookEventArgs : EventArgs
    {
        internal JabraHookEventArgs(int productId, bool hookOff)
        {
            ProductId = productId;
            HookOff = hookOff;
        }

        internal int ProductId { get; }
        internal bool HookOff { get; }
    }

    /// <summary>
    /// One attached Jabra headset: passes its button presses to the device service and sets its
    /// hook, ringer and busylight. Keypad digits are DTMF during a call; without a call they are
    /// collected and dialled when the hook switch goes off hook.
    /// </summary>
    internal class JabraDeviceWrapper
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        private readonly IHidTelephonyDevice m_device;
        private readonly JabraDeviceServiceWrapper m_service;
        private readonly string m_deviceId;
        /// <summary>
        /// Holds keypad digits pressed while on hook. It is cleared when they are dialled or when
        /// SetHookState(true) runs.
        /// </summary>
        private string m_dialedDigits = string.Empty;
        /// <summary>
        /// Only SetHookState changes this, so it follows the state last set on the device, not the
        /// hook button itself.
        /// </summary>
        private bool m_isOffHook;
        /// <summary>
        /// True only after Lock returned true. While it is false, Set skips every device setting.
        /// </summary>
        private bool m_isLocked;

        internal JabraDeviceWrapper(IHidTelephonyDevice device, JabraDeviceServiceWrapper service, string deviceId)
        {
            m_device = device;
            m_service = service;
            m_deviceId = deviceId;
            m_device.ButtonInput += OnButtonInput;
        }

        private void OnButtonInput(object sender, ButtonInputEventArgs e)
        {
            // The press is routed through the service together with this device's ID;
            // HandleOnButtonInput holds the button logic.
            m_service.OnButtonInput(m_deviceId, e);
        }

        internal void HandleOnButtonInput(ButtonInputEventArgs e)
        {
            switch (e.Button)
            {
                case ButtonId.HookSwitch:
                    // Going off hook (Value true) with collected digits, while not already off
                    // hook, dials them instead of reporting the hook change. For example, pressing
                    // 1, 2, 3 on hook and then lifting sends "123" and no hook event.
                    if (e.Value && !m_isOffHook && m_dialedDigits.Length != 0)
                    {
                        var number = m_dialedDigits;
                        m_dialedDigits = string.Empty;
                        m_service.SendDialPhoneNumberEvent(number);
                        return;
                    }
                    // Otherwise both edges of the hook switch are reported as a hook event.
                    m_service.SendHardwareHookEvent(m_device.ProductId, e.Value);
                    break;
                // Flash, redial and reject act only on the press; releases (Value false) are
                // ignored.
                case ButtonId.Flash:
                    if (e.Value) m_service.SendHardwareFlashEvent(m_device.ProductId);
                    break;
                case ButtonId.Redial:
                    if (e.Value) m_service.SendHardwareRedialEvent(m_device.ProductId);
                    break;
                case ButtonId.RejectCall:
                    if (e.Value) m_service.SendHardwareRejectCallEvent(m_device.ProductId);
                    break;
                default:
                    // Any other button is handled as a keypad key, and only its press counts.
                    if (!e.Value)
                    {
                        return;
                    }
                    var digit = Digit(e.Button);
                    // During a call a digit goes out at once as DTMF. Otherwise it is appended to
                    // the number being collected.
                    if (m_isOffHook)
                    {
                        m_service.SendDialDtmfEvent(digit);
                    }
                    else
                    {
                        m_dialedDigits += digit;
                    }
                    break;
            }
        }

        private static string Digit(ButtonId button)
        {
            switch (button)
            {
                case ButtonId.KeyStar:
                    return "*";
                case ButtonId.KeyPound:
                    return "#";
                default:
                    // Maps a key by its offset from Key0, so Key7 gives "7". This assumes the
                    // digit keys follow Key0 in order in ButtonId.
                    return ((int)button - (int)ButtonId.Key0).ToString();
            }
        }

        internal bool Lock()
        {
            try
            {
                // The device's answer decides whether settings are applied; an exception counts as
                // not locked.
                m_isLocked = m_device.Lock();
            }
            catch (Exception e)
            {
                m_logger.Warn("Jabra {0}: lock failed: {1}", m_deviceId, e.Message);
                m_isLocked = false;
            }
            return m_isLocked;
        }

        internal void UnLock()
        {
            try
            {
                m_device.Unlock();
            }
            catch (Exception e)
            {
                m_logger.Warn("Jabra {0}: unlock failed: {1}", m_deviceId, e.Message);
            }
            // The flag is cleared even when Unlock throws, so later settings are skipped either
            // way.
            m_isLocked = false;
        }

        internal void SetHookState(bool offHook)
        {
            // The state is stored before the device call, so keypad handling follows it even if
            // the device is not locked or the call fails.
            m_isOffHook = offHook;
            if (offHook)
            {
                // Going off hook drops any half-typed number so it cannot be dialled later.
                m_dialedDigits = string.Empty;
            }
            Set(() => m_device.SetHookState(offHook), nameof(SetHookState));
        }

        internal void SetRinger(bool ringing)
        {
            Set(() => m_device.SetRinger(ringing), nameof(SetRinger));
        }

        internal void SetBuslight(bool busylightOn)
        {
            Set(() => m_device.SetBusylight(busylightOn), nameof(SetBuslight));
        }

        /// <summary>The headset has no display to show the ringing call's caller on.</summary>
        internal void SetCallerId(string callerId)
        {
        }

        /// <summary>The device takes settings only while locked for this soft phone.</summary>
        private void Set(Action set, string what)
        {
            if (!m_isLocked)
            {
                return;
            }
            try
            {
                set();
            }
            catch (Exception e)
            {
                m_logger.Warn("Jabra {0}: {1} failed: {2}", m_deviceId, what, e.Message);
            }
        }
    }
}
