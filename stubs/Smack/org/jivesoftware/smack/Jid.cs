// Part of the Smack stand-in: splitting Jabber IDs (RFC 7622) into bare JID and resource.
namespace org.jivesoftware.smack
{
    internal static class Jid
    {
        internal static string Bare(string jid)
        {
            if (jid == null) return null;
            var slash = jid.IndexOf('/');
            return (slash < 0 ? jid : jid.Substring(0, slash)).ToLowerInvariant();
        }

        internal static string Resource(string jid)
        {
            var slash = jid?.IndexOf('/') ?? -1;
            return slash < 0 ? null : jid.Substring(slash + 1);
        }
    }
}
