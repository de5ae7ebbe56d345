// Stand-in for the SIP engine's audio and video device descriptions (namespace UccSipPhone).
// The engine lists one microphone, one speaker, one camera and one screen; no media runs on them.
using System.Collections.Generic;

namespace UccSipPhone
{
    public class UccSipAudioDevice
    {
        /// <summary>A device known only by its saved name: not plugged in until matched with a listed one.</summary>
        public UccSipAudioDevice(string name)
        {
            Name = name;
            FriendlyName = name;
        }

        public int DeviceId { get; set; } = -1;
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public bool HasMicrophone { get; set; }
        public bool HasSpeaker { get; set; }
        public bool IsPluggedIn { get; set; }

        internal UccSipAudioDevice Copy()
        {
            return (UccSipAudioDevice)MemberwiseClone();
        }
    }

    public class UccSipVideoFormat
    {
        public UccSipVideoFormat(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public class UccSipVideoDevice
    {
        public int DeviceId { get; set; }
        public string Name { get; set; }
        /// <summary>For a screen: the display's device name, which the client matches against its screens.</summary>
        public string Driver { get; set; }
        public bool IsCaptureDevice { get; set; }
        public bool IsScreenCaptureDevice { get; set; }
        public bool IsTestPictureDevice { get; set; }
        /// <summary>Position of a screen on the desktop.</summary>
        public int XOffset { get; set; }
        public int YOffset { get; set; }
        /// <summary>Supported sizes, smallest first; for a screen the last one is its full size.</summary>
        public List<UccSipVideoFormat> VideoFormats { get; set; } = new List<UccSipVideoFormat>();

        internal UccSipVideoDevice Copy()
        {
            var copy = (UccSipVideoDevice)MemberwiseClone();
            copy.VideoFormats = new List<UccSipVideoFormat>(VideoFormats);
            return copy;
        }
    }

    /// <summary>Result of the audio device test; the client only passes it on.</summary>
    public class UccSipAudioTestResult
    {
    }
}
