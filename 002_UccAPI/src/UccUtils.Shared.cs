using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace UccAPI
{
    /// <summary>
    /// The helpers that need nothing but the framework, kept apart so that other assemblies can
    /// link this file (with UccPhoneNumberConverter and UccCountryInfo) without the rest of the API.
    /// </summary>
    public static partial class UccUtils
    {
        private static List<ResourceManager> m_resourceManagers;
        private static readonly object m_resourceManagersLock = new object();

        /// <summary>
        /// Localized text for a key from the string tables built into this assembly, in the current
        /// UI culture. An unknown key comes back as the key itself, so a missing text never stops
        /// the caller.
        /// </summary>
        public static string GetString(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            foreach (var resourceManager in ResourceManagers())
            {
                try
                {
                    var text = resourceManager.GetString(key, CultureInfo.CurrentUICulture);
                    if (text != null)
                    {
                        return text;
                    }
                }
                catch (Exception)
                {
                }
            }

            return key;
        }

        /// <summary>
        /// Loads the string tables of this assembly again, e.g. after the UI language changed.
        /// </summary>
        public static void LoadResources()
        {
            lock (m_resourceManagersLock)
            {
                m_resourceManagers = null;
            }
            ResourceManagers();
        }

        private static List<ResourceManager> ResourceManagers()
        {
            lock (m_resourceManagersLock)
            {
                if (m_resourceManagers != null)
                {
                    return m_resourceManagers;
                }

                var managers = new List<ResourceManager>();
                var assembly = typeof(UccUtils).Assembly;
                foreach (var name in assembly.GetManifestResourceNames())
                {
                    // Satellite-free neutral tables only: "Name.resources" gives the base name "Name".
                    if (name.EndsWith(".resources", StringComparison.Ordinal))
                    {
                        managers.Add(new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly));
                    }
                }
                m_resourceManagers = managers;
                return managers;
            }
        }

        /// <summary>
        /// Folder of the running program, ending with a directory separator.
        /// </summary>
        public static string ApplicationPath()
        {
            var path = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(path))
            {
                path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            }
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }
            return path;
        }

        /// <summary>
        /// The name to show for a contact: displayName when given, else "forename familyName",
        /// else the company. For example ("Anna", "Berg", "", "ACME") gives "Anna Berg".
        /// </summary>
        public static string MakeDisplayName(string forename, string familyName, string displayName, string company)
        {
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName.Trim();
            }

            var name = $"{forename?.Trim()} {familyName?.Trim()}".Trim();
            if (name.Length != 0)
            {
                return name;
            }

            return company?.Trim() ?? string.Empty;
        }
    }
}
