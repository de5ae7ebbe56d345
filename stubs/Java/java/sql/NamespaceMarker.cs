// Stand-in for IKVM's java.sql namespace: imported by the client (UccCallListEntry.cs) without using a type of it,
// so it only needs to exist.
namespace java.sql
{
    internal static class NamespaceMarker { }
}
