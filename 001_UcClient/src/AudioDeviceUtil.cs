using System;

namespace UcClient
{
    /// <summary>
    /// Notifications about the system's audio devices.
    /// </summary>
    public static class AudioDeviceUtil
    {
        public enum AudioDeviceNotificationEventType
        {
            DefaultDeviceChanged
        }

        public class AudioDeviceNotificationEventArgs : EventArgs
        {
            public AudioDeviceNotificationEventArgs(string deviceId, AudioDeviceNotificationEventType reason, int state)
            {
                DeviceId = deviceId;
                Reason = reason;
                State = state;
            }

            public string DeviceId { get; }

            public AudioDeviceNotificationEventType Reason { get; }

            /// <summary>
            /// The device state flags (active, disabled, not present, unplugged).
            /// </summary>
            public int State { get; }
        }
    }
}
