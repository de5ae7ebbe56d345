/*
 * Registers the client as the current user's default instant-messaging app by writing its name to
 * DefaultIMApp under HKCU, and removes that value on unregister. Registry errors are logged and
 * swallowed. A single instance exists, reached through Instance, and its event handler only traces
 * events.
 */
using System;
using Microsoft.Win32;
using NLog;
using UccAPI;

namespace UcClient
{
    /// <summary>
    /// The client as Office's instant-messaging provider: registered under HKCU
    /// "Software\IM Providers" while the setting asks for it; presence events reach it.
    /// </summary>
    public class UcOfficeContactManager
    {
        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();
        private const string ImProvidersKey = @"Software\IM Providers";
        private const string ProviderName = "UccClient";

        internal static bool m_isInstantMessagingEnabled;

        internal static UcOfficeContactManager Instance { get; } = new UcOfficeContactManager();

        private UcOfficeContactManager()
        {
        }

        internal void OnUccEvent(UccEventBase uccEvent)
        {
            m_logger.Trace("{0}, instant messaging {1}", uccEvent.EventType, m_isInstantMessagingEnabled);
        }

        internal void Register(bool register)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ImProvidersKey))
                {
                    if (register)
                    {
                        key.SetValue("DefaultIMApp", ProviderName);
                    }
                    else if (ProviderName.Equals(key.GetValue("DefaultIMApp") as string))
                    {
                        // The value is deleted only when it still names this client, so a
                        // registration by another provider is left alone.
                        key.DeleteValue("DefaultIMApp", false);
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.WarnException("", ex);
            }
        }
    }
}
