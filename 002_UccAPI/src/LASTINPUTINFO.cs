using System;
using System.Runtime.InteropServices;

namespace UccAPI
{
    /// <summary>
    /// The Win32 structure GetLastInputInfo fills: its own size and the tick count of the last
    /// keyboard or mouse input.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        public UInt32 cbSize;
        public UInt32 dwTime;
    }
}
