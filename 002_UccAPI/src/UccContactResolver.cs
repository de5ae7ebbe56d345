using System;
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace UccAPI
{
    /// <summary>A contact found for a phone number.</summary>
    public class UccResolvedContact
    {
        public UccResolvedContact()
        {
            Name = string.Empty;
            Company = string.Empty;
            PhoneNumber = string.Empty;
            PicturePath = string.Empty;
            Source = string.Empty;
        }

        public string Name { get; set; }
        public string Company { get; set; }
        public string PhoneNumber { get; set; }
        /// <summary>Local path of the contact's picture; empty when there is none.</summary>
        public string PicturePath { get; set; }
        /// <summary>Name of the resolver that found the contact.</summary>
        public string Source { get; set; }
    }

    /// <summary>
    /// Asks the registered external contact sources (e.g. an Outlook add-in) for the name of a
    /// phone number. A source counts only while it reports itself ready; the first ready source
    /// with a result wins, in the order the sources were registered.
    /// </summary>
    public class UccContactResolver
    {
        public delegate void ExternalResolverReadyHandler(bool resolverReady);

        private static readonly Logger m_logger = LogManager.GetCurrentClassLogger();

        private readonly List<Resolver> m_resolvers = new List<Resolver>();

        /// <summary>A source became ready (true) or stopped being ready (false).</summary>
        public event ExternalResolverReadyHandler ExternalResolverReady;

        /// <summary>Whether the client wants the sources' calendar busy state for its presence.</summary>
        public bool IsClientInterestedInCalendarState { get; set; }

        /// <summary>
        /// Adds a source (or replaces the one of that name). resolve gets a phone number and
        /// returns the contact or null. A new source is not ready until SetResolverReady.
        /// </summary>
        public void RegisterResolver(string name, Func<string, UccResolvedContact> resolve)
        {
            lock (m_resolvers)
            {
                m_resolvers.RemoveAll(r => r.Name == name);
                m_resolvers.Add(new Resolver { Name = name, Resolve = resolve });
            }
            m_logger.Info("Contact resolver {0} registered", name);
        }

        public void UnregisterResolver(string name)
        {
            bool wasReady;
            lock (m_resolvers)
            {
                wasReady = m_resolvers.Any(r => r.Name == name && r.IsReady);
                m_resolvers.RemoveAll(r => r.Name == name);
            }
            m_logger.Info("Contact resolver {0} removed", name);
            if (wasReady)
            {
                ExternalResolverReady?.Invoke(false);
            }
        }

        public void SetResolverReady(string name, bool ready)
        {
            lock (m_resolvers)
            {
                var resolver = m_resolvers.FirstOrDefault(r => r.Name == name);
                if (resolver == null || resolver.IsReady == ready)
                {
                    return;
                }
                resolver.IsReady = ready;
            }
            m_logger.Info("Contact resolver {0} ready: {1}", name, ready);
            ExternalResolverReady?.Invoke(ready);
        }

        public bool HasReadyResolvers()
        {
            lock (m_resolvers)
            {
                return m_resolvers.Any(r => r.IsReady);
            }
        }

        /// <summary>True with the contact's name (or company) when a ready source knows the number.</summary>
        public bool ResolveNumberToName(string phoneNumber, out string name, out UccResolvedContact resolvedContact)
        {
            name = string.Empty;
            resolvedContact = null;
            if (string.IsNullOrEmpty(phoneNumber))
            {
                return false;
            }

            List<Resolver> resolvers;
            lock (m_resolvers)
            {
                resolvers = m_resolvers.Where(r => r.IsReady).ToList();
            }

            foreach (var resolver in resolvers)
            {
                try
                {
                    var contact = resolver.Resolve(phoneNumber);
                    if (contact == null)
                    {
                        continue;
                    }
                    name = string.IsNullOrEmpty(contact.Name) ? contact.Company : contact.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        continue;
                    }
                    contact.Source = resolver.Name;
                    resolvedContact = contact;
                    return true;
                }
                catch (Exception e)
                {
                    m_logger.ErrorException($"Contact resolver {resolver.Name}", e);
                }
            }
            return false;
        }

        private class Resolver
        {
            public string Name;
            public Func<string, UccResolvedContact> Resolve;
            public bool IsReady;
        }
    }
}
