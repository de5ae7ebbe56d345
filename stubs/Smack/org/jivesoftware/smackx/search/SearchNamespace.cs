// Part of the Smack stand-in: 002 imports org.jivesoftware.smackx.search without using a type from it; this marker
// keeps that namespace (and the using directive) valid.
namespace org.jivesoftware.smackx.search
{
    internal static class SearchNamespace
    {
    }
}
