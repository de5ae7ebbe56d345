using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UccSettingsUtils
{
    /// <summary>
    /// Keeps settings classes in files of the client's own folder (ApplicationData\applicationName)
    /// instead of the framework's per-version user.config folder, so they survive updates and can be
    /// preset by administrators. The files have the framework's user.config form:
    /// configuration/userSettings/ClassName/setting[@name][@serializeAs]/value, converted the way
    /// the framework converts them (SettingsPropertyValue).
    /// </summary>
    public static class UccSettingsLoader
    {
        /// <summary>
        /// The folder of the application's files, created when missing.
        /// </summary>
        public static string GetSettingsDirectory(string applicationName)
        {
            var directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), applicationName);
            Directory.CreateDirectory(directory);
            return directory;
        }

        public static bool ExistsSettingsFile(string applicationName, string fileName)
        {
            return File.Exists(Path.Combine(GetSettingsDirectory(applicationName), fileName));
        }

        public static void LoadSettings(ApplicationSettingsBase settings, string applicationName, string fileName)
        {
            ImportSettings(settings, Path.Combine(GetSettingsDirectory(applicationName), fileName));
        }

        /// <summary>
        /// Takes every setting of the file that the settings class has; the others keep their
        /// values. Works on any file of the user.config form, e.g. one an administrator prepared.
        /// </summary>
        public static void ImportSettings(ApplicationSettingsBase settings, string filePath)
        {
            var document = XDocument.Load(filePath);
            foreach (var element in document.Descendants("setting"))
            {
                var name = (string)element.Attribute("name");
                var property = name == null ? null : settings.Properties[name];
                var valueElement = element.Element("value");
                if (property == null || valueElement == null)
                {
                    continue;
                }
                var serialized = property.SerializeAs == SettingsSerializeAs.Xml
                    ? string.Concat(valueElement.Nodes().Select(n => n.ToString()))
                    : valueElement.Value;
                var propertyValue = new SettingsPropertyValue(property) { SerializedValue = serialized, Deserialized = false };
                settings[name] = propertyValue.PropertyValue;
            }
        }

        /// <summary>
        /// Writes all settings of the class; the file is replaced only once it was written whole.
        /// </summary>
        public static void SaveSettings(ApplicationSettingsBase settings, string applicationName, string fileName)
        {
            var group = new XElement(settings.GetType().FullName);
            foreach (var property in settings.Properties.Cast<SettingsProperty>().OrderBy(p => p.Name, StringComparer.Ordinal))
            {
                var propertyValue = new SettingsPropertyValue(property) { PropertyValue = settings[property.Name] };
                var serialized = propertyValue.SerializedValue as string;
                if (serialized == null)
                {
                    continue;
                }
                var value = new XElement("value");
                if (property.SerializeAs == SettingsSerializeAs.Xml)
                {
                    value.Add(XDocument.Parse(serialized).Root);
                }
                else
                {
                    value.Value = serialized;
                }
                group.Add(new XElement("setting", new XAttribute("name", property.Name), new XAttribute("serializeAs", property.SerializeAs), value));
            }

            var path = Path.Combine(GetSettingsDirectory(applicationName), fileName);
            var temporaryPath = path + ".tmp";
            new XDocument(new XElement("configuration", new XElement("userSettings", group))).Save(temporaryPath);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temporaryPath, path);
        }
    }
}
