// Stand-in for IKVM's ikvm.extensions namespace: imported by the client (UccCallListEntry.cs) without using a type of
// it, so it only needs to exist.
namespace ikvm.extensions
{
    internal static class NamespaceMarker { }
}
