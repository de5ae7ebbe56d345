// Part of the device stand-ins (no SDK type of its own): the device names an environment variable
// lists, split by ';'.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceStandIns
{
    internal static class ConfiguredDevices
    {
        internal static IEnumerable<string> Names(string variable) =>
            (Environment.GetEnvironmentVariable(variable) ?? string.Empty).Split(';').Where(n => n.Trim().Length > 0).Select(n => n.Trim());
    }
}
