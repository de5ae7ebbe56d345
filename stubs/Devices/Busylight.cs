// Stand-in for the Busylight SDK (namespaces Busylight and BusylightSDK): the attached lights and
// a controller that lights them in a colour, or flashes them with a ring sound, or turns them off.
// Lights are attached only when named in the environment variable BUSYLIGHT_DEVICES (names split
// by ';', read at first use) or plugged in with BusylightDevice.Plug. The hardware side: each
// device's Color, IsAlerting, AlertSound and AlertVolume show what it does.
using System;
using System.Collections.Generic;
using System.Linq;
using BusylightSDK;

namespace BusylightSDK
{
    public struct BusylightColor
    {
        /// <summary>Each part 0..255.</summary>
        public BusylightColor(int red, int green, int blue)
        {
            if (new[] { red, green, blue }.Any(c => c < 0 || c > 255))
                throw new ArgumentOutOfRangeException(nameof(red), "colour parts are 0..255");
            Red = red;
            Green = green;
            Blue = blue;
        }

        public int Red { get; }
        public int Green { get; }
        public int Blue { get; }
        public bool IsOff => Red == 0 && Green == 0 && Blue == 0;

        public override string ToString() => $"({Red},{Green},{Blue})";
    }

    public class BusylightDevice
    {
        private static readonly object s_lock = new object();
        private static readonly List<BusylightDevice> s_attached = new List<BusylightDevice>();
        private static int s_plugged;

        static BusylightDevice()
        {
            foreach (var name in DeviceStandIns.ConfiguredDevices.Names("BUSYLIGHT_DEVICES"))
                Plug(name);
        }

        private BusylightDevice(string name, int number)
        {
            Name = name;
            Path = $@"\\?\hid#vid_27bb&pid_{number:x4}";
        }

        public string Name { get; }
        public string Path { get; }
        public BusylightColor Color { get; internal set; }
        public bool IsAlerting { get; internal set; }
        public string AlertSound { get; internal set; } = string.Empty;
        public int AlertVolume { get; internal set; }

        public static BusylightDevice Plug(string name)
        {
            lock (s_lock)
            {
                var device = new BusylightDevice(name, ++s_plugged);
                s_attached.Add(device);
                return device;
            }
        }

        public void Unplug()
        {
            lock (s_lock)
                s_attached.Remove(this);
        }

        internal static List<BusylightDevice> Attached
        {
            get { lock (s_lock) return new List<BusylightDevice>(s_attached); }
        }
    }
}

namespace Busylight
{
    public class BusylightController : IDisposable
    {
        /// <summary>The lights attached now.</summary>
        public IList<BusylightDevice> GetAttachedDevices()
        {
            return BusylightDevice.Attached;
        }

        /// <summary>All attached lights glow steadily in color.</summary>
        public void Light(BusylightColor color)
        {
            Set(color, false, string.Empty, 0);
        }

        /// <summary>All attached lights flash in color and play soundName at volume 0..100.</summary>
        public void Alert(BusylightColor color, string soundName, int volume)
        {
            if (volume < 0 || volume > 100)
                throw new ArgumentOutOfRangeException(nameof(volume), "volume is 0..100");
            Set(color, true, soundName ?? string.Empty, volume);
        }

        public void Off()
        {
            Set(new BusylightColor(0, 0, 0), false, string.Empty, 0);
        }

        public void Dispose()
        {
            Off();
        }

        private static void Set(BusylightColor color, bool alerting, string sound, int volume)
        {
            foreach (var device in BusylightDevice.Attached)
            {
                device.Color = color;
                device.IsAlerting = alerting;
                device.AlertSound = sound;
                device.AlertVolume = volume;
            }
        }
    }
}
