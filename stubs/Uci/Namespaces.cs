// Stand-in for the UCI library's exception type and for namespaces the client imports without using a type of them
// (exception, messages.actions, ipbx): each holds one internal marker so the namespace exists.
namespace de.cyteren.integration.uci.java.v30.exceptions
{
    /// <summary>Thrown by a request the logged-in user has no right to (the server answers with this error).</summary>
    public class UciIllegalAccessException : System.Exception
    {
        public UciIllegalAccessException(string message, int code = 0) : base(message) { Code = code; }

        /// <summary>The server's error code, e.g. 10006 for a login whose password must be changed; 0: none given.</summary>
        public int Code { get; }
    }
}

namespace de.cyteren.integration.uci.java.v30.exception
{
    internal static class NamespaceMarker { }
}

namespace de.cyteren.integration.uci.java.v30.messages.actions
{
    internal static class NamespaceMarker { }
}

namespace de.cyteren.integration.uci.java.v30.ipbx
{
    internal static class NamespaceMarker { }
}
