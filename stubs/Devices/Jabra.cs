// Stand-in for the Jabra HID telephony SDK (namespace JabraHidTelephonyApi): a device service with
// the attached headsets and their added/removed events, button input, hook, ringer, busylight and
// lock, and the integration service a soft phone reports its state to.
// Headsets are attached only when named in the environment variable JABRA_DEVICES (names split by
// ';', read when the first service is created) or plugged in with HidTelephonyDevice.Plug. The
// hardware side of a headset: Press sends a button input; IsLocked, IsOffHook and IsRinging show
// what the soft phone set.
using System;
using System.Collections.Generic;

namespace JabraHidTelephonyApi
{
    public enum ClientStateId
    {
        Idle,
        Offhook
    }

    public enum ButtonId
    {
        HookSwitch,
        Flash,
        Redial,
        RejectCall,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        KeyStar,
        KeyPound
    }

    public class ButtonInputEventArgs : EventArgs
    {
        public ButtonInputEventArgs(ButtonId button, bool value)
        {
            Button = button;
            Value = value;
        }

        public ButtonId Button { get; }
        /// <summary>For the hook switch true means off hook; for the other buttons true means pressed.</summary>
        public bool Value { get; }
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(IHidTelephonyDevice device) { Device = device; }
        public IHidTelephonyDevice Device { get; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(IHidTelephonyDevice device) { Device = device; }
        public IHidTelephonyDevice Device { get; }
    }

    public interface IHidTelephonyDevice
    {
        string Name { get; }
        int ProductId { get; }
        string SerialNumber { get; }
        string UsbDevicePath { get; }
        string FirmwareVersion { get; }
        event EventHandler<ButtonInputEventArgs> ButtonInput;
        /// <summary>Takes the device for this soft phone; false when it is no longer attached.</summary>
        bool Lock();
        void Unlock();
        /// <summary>The setters below need the lock.</summary>
        void SetHookState(bool offHook);
        void SetRinger(bool ringing);
        void SetBusylight(bool on);
    }

    public class HidTelephonyDevice : IHidTelephonyDevice
    {
        private static readonly object s_lock = new object();
        private static readonly List<HidTelephonyDevice> s_attached = new List<HidTelephonyDevice>();
        private static int s_plugged;
        internal static event Action<HidTelephonyDevice, bool> AttachedChanged;

        static HidTelephonyDevice()
        {
            foreach (var name in DeviceStandIns.ConfiguredDevices.Names("JABRA_DEVICES"))
                Plug(name);
        }

        private HidTelephonyDevice(string name, int number)
        {
            Name = name;
            ProductId = 0x0100 + number;
            SerialNumber = $"STANDIN{number:D4}";
            UsbDevicePath = $@"\\?\hid#vid_0b0e&pid_{ProductId:x4}#{number}";
        }

        public string Name { get; }
        public int ProductId { get; }
        public string SerialNumber { get; }
        public string UsbDevicePath { get; }
        /// <summary>
        /// This stub always gives "1.0.0", whereas the SDK reports the firmware version read from
        /// the headset.
        /// </summary>
        public string FirmwareVersion => "1.0.0";
        public event EventHandler<ButtonInputEventArgs> ButtonInput;

        public bool IsAttached { get; private set; }
        public bool IsLocked { get; private set; }
        public bool IsOffHook { get; private set; }
        public bool IsRinging { get; private set; }

        public static HidTelephonyDevice Plug(string name)
        {
            HidTelephonyDevice device;
            lock (s_lock)
            {
                device = new HidTelephonyDevice(name, ++s_plugged) { IsAttached = true };
                s_attached.Add(device);
            }
            AttachedChanged?.Invoke(device, true);
            return device;
        }

        public void Unplug()
        {
            lock (s_lock)
            {
                if (!s_attached.Remove(this))
                    return;
                IsAttached = false;
                IsLocked = false;
            }
            AttachedChanged?.Invoke(this, false);
        }

        /// <summary>The user works a button of the headset.</summary>
        public void Press(ButtonId button, bool value)
        {
            if (!IsAttached)
                throw new InvalidOperationException($"{Name} is not attached");
            ButtonInput?.Invoke(this, new ButtonInputEventArgs(button, value));
        }

        internal static List<HidTelephonyDevice> Attached
        {
            get { lock (s_lock) return new List<HidTelephonyDevice>(s_attached); }
        }

        public bool Lock()
        {
            lock (s_lock)
            {
                IsLocked = IsAttached;
                return IsLocked;
            }
        }

        public void Unlock()
        {
            lock (s_lock)
                IsLocked = false;
        }

        public void SetHookState(bool offHook)
        {
            lock (s_lock)
                IsOffHook = CheckLocked(offHook);
        }

        public void SetRinger(bool ringing)
        {
            lock (s_lock)
                IsRinging = CheckLocked(ringing);
        }

        public void SetBusylight(bool on)
        {
            // This stub only checks the lock and keeps no light state, whereas the SDK switches
            // the headset's busylight on or off.
            lock (s_lock)
                CheckLocked(on);
        }

        private bool CheckLocked(bool value)
        {
            if (!IsLocked)
                throw new InvalidOperationException($"{Name} is not locked by this soft phone");
            return value;
        }
    }

    public interface IDeviceService : IDisposable
    {
        IEnumerable<IHidTelephonyDevice> AvailableDevices { get; }
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
    }

    public interface IIntegrationService
    {
        void ConnectClient(Guid clientId, string name, Version version);
        void DisconnectClient(Guid clientId);
        /// <summary>Needs a connected client.</summary>
        ClientStateId ClientState { get; set; }
        bool IsInFocus { get; }
        event EventHandler FocusChanged;
    }

    public static class ServiceFactory
    {
        public static IDeviceService CreateDeviceService()
        {
            return new DeviceService();
        }

        public static IIntegrationService CreateIntegrationService()
        {
            return new IntegrationService();
        }

        private class DeviceService : IDeviceService
        {
            public DeviceService()
            {
                HidTelephonyDevice.AttachedChanged += OnAttachedChanged;
            }

            public IEnumerable<IHidTelephonyDevice> AvailableDevices => HidTelephonyDevice.Attached;
            public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
            public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;

            private void OnAttachedChanged(HidTelephonyDevice device, bool attached)
            {
                if (attached)
                    DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(device));
                else
                    DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs(device));
            }

            public void Dispose()
            {
                HidTelephonyDevice.AttachedChanged -= OnAttachedChanged;
            }
        }

        private class IntegrationService : IIntegrationService
        {
            private Guid? m_client;
            private ClientStateId m_clientState;

            public void ConnectClient(Guid clientId, string name, Version version)
            {
                m_client = clientId;
            }

            public void DisconnectClient(Guid clientId)
            {
                if (m_client == clientId)
                    m_client = null;
            }

            public ClientStateId ClientState
            {
                get { return m_clientState; }
                set
                {
                    if (m_client == null)
                        throw new InvalidOperationException("No client connected");
                    m_clientState = value;
                }
            }

            /// <summary>The only soft phone connected is the one in focus.</summary>
            public bool IsInFocus => m_client != null;
            /// <summary>
            /// This stub never raises it, even when IsInFocus changes on ConnectClient or
            /// DisconnectClient, whereas the SDK raises it when the focus moves between soft
            /// phones.
            /// </summary>
            public event EventHandler FocusChanged;
        }
    }
}
