// Stand-in for IKVM's java.text namespace: imported by the client (UccPhoneClient.Audio.cs) without using a type of it,
// so it only needs to exist.
namespace java.text
{
    internal static class NamespaceMarker { }
}
