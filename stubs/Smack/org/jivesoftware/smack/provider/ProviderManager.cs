// Stand-in for Smack's org.jivesoftware.smack.provider.ProviderManager: the registry of extension and IQ providers,
// keyed by element name and namespace, that parse received stanzas.
using System.Collections.Generic;
using org.jivesoftware.smackx.forward.provider;

namespace org.jivesoftware.smack.provider
{
    public class ProviderManager
    {
        private static readonly ProviderManager s_instance = new ProviderManager();

        private readonly Dictionary<string, object> m_extensionProviders = new Dictionary<string, object>();
        private readonly Dictionary<string, object> m_iqProviders = new Dictionary<string, object>();

        /// <summary>
        /// Only these two providers are registered, while Smack also loads the providers listed in
        /// its smack.providers files.
        /// </summary>
        private ProviderManager()
        {
            addExtensionProvider("event", smackx.packet.Namespaces.PubSubEvent, new smackx.provider.EventElementProvider());
            addExtensionProvider("forwarded", smackx.packet.Namespaces.Forward, new ForwardedProvider());
        }

        public static ProviderManager getInstance() => s_instance;

        public void addIQProvider(string elementName, string ns, object provider)
        {
            lock (m_iqProviders) m_iqProviders[elementName + " " + ns] = provider;
        }

        public void addExtensionProvider(string elementName, string ns, object provider)
        {
            lock (m_extensionProviders) m_extensionProviders[elementName + " " + ns] = provider;
        }

        internal IQProvider GetIQProvider(string elementName, string ns)
        {
            lock (m_iqProviders) return m_iqProviders.TryGetValue(elementName + " " + ns, out var provider) ? provider as IQProvider : null;
        }

        internal PacketExtensionProvider GetExtensionProvider(string elementName, string ns)
        {
            lock (m_extensionProviders) return m_extensionProviders.TryGetValue(elementName + " " + ns, out var provider) ? provider as PacketExtensionProvider : null;
        }
    }
}
